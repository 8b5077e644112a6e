/*
 * Each frame the space key goes down, a new copy of the assigned obj is spawned; Awake and Start
 * do nothing.
 */
using DevToDev.Analytics;
using UnityEngine;
using UnityEngine.UI;

public class DevTestUtility : MonoBehaviour
{
    public GameObject obj;
    private void Awake()
    {
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Instantiate(obj);
        }
    }
}
