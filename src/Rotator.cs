/*
 * Spins the object around Z at rotateSpeed degrees per second, so 180 means half a turn each
 * second.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    [SerializeField]
    private float rotateSpeed = 180f;

    void Start()
    {

    }

    void Update()
    {
        transform.eulerAngles += Vector3.forward * rotateSpeed * Time.deltaTime;
    }
}
