/*
 * Each frame gives this object the rotation of a camera cached from Camera.current, keeping it
 * turned toward the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationLookAtCamera : MonoBehaviour
{
    Camera currentCam;

    void Update()
    {
        if (!currentCam)
        {
            currentCam = Camera.current;
        }
        if (currentCam)
        {
            transform.rotation = currentCam.transform.rotation;
        }
    }
}
