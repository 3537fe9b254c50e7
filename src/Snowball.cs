/*
 * On any collision or trigger contact, spawns particleBurst at the current position with no
 * rotation, then destroys this object.
 */
using UnityEngine;

public class Snowball : MonoBehaviour
{
    public GameObject particleBurst;

    void OnCollisionEnter(Collision collision)
    {
        Instantiate(particleBurst, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }

    void OnTriggerEnter(Collider other)
    {
        Instantiate(particleBurst, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }
}
