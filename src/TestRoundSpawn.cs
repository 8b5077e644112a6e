/*
 * Spawns 1000 prefab copies at random points on a circle of radius 10 around Server2, leaving out
 * the 90-degree arc that faces Server1.
 */
using UnityEngine;

public class TestRoundSpawn : MonoBehaviour
{
    public GameObject Prefab;
    public Transform  Server1;
    public Transform  Server2;

    void Awake()
    {
        
    }

    void Start()
    {
        float sideRadians = Mathf.Atan2(Server2.position.y - Server1.transform.position.y, Server2.position.x - Server1.transform.position.x);
        float sideDegrees = Mathf.Rad2Deg * sideRadians;

        for (int i = 0; i < 1000; i++)
        {
            // Integer Random.Range gives 45 to 314 degrees, measured from the direction toward
            // Server1. With Server1 at the origin and Server2 at (10,0), the angles span -135 to
            // 134.
            float radians = (Random.Range(45, 315) + sideDegrees - 180) * Mathf.Deg2Rad;
            Vector3 playerPos = new Vector3(Server2.position.x + Mathf.Cos(radians) * 10f, Server2.position.y + Mathf.Sin(radians) * 10f);

            Instantiate(Prefab, playerPos, Quaternion.identity);
        }
    }

    void Update()
    {

    }
}
