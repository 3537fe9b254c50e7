/*
 * Moves this minimap object each frame to stay over the object named Main Camera, keeping its own
 * height.
 */
using UnityEngine;

public class Minimap : MonoBehaviour
{
    private Transform gameCamera;

    void Start()
    {
        gameCamera = GameObject.Find("Main Camera").transform;
    }

    void Update()
    {
        transform.position = new Vector3(gameCamera.transform.position.x, transform.position.y, gameCamera.transform.position.z);
    }
}
