/*
 * Drops the object onto the first layer-10 surface within 30 units below it and tilts it to that
 * surface's normal, retrying every LateUpdate until a hit.
 */
using UnityEngine;

public class LevelOnTerrain : MonoBehaviour {

    void LateUpdate()
    {
        RaycastHit hit;
        // 1 << 10 is a mask that hits layer 10 only.
        if (Physics.Raycast(transform.position, Vector3.down, out hit, 30, 1 << 10))
        {
            transform.position = hit.point;
            transform.rotation = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation;

            // Removing the component ends the retries after the first hit.
            Destroy(this);
        }
    }
}
