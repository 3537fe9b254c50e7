/*
 * Removes this object's Rigidbody once it collides with something tagged MainTerrain.
 */
using UnityEngine;

public class RemoveRigidbody : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.CompareTag("MainTerrain"))
        {
            Destroy(GetComponent<Rigidbody>());
        }
    }
}
