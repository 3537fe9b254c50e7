// Stand-in for the Standard Assets' legacy MouseLook script: turns its transform by the mouse axes times the
// sensitivity, keeping the pitch within its limits.
using UnityEngine;

public class MouseLook : MonoBehaviour
{
    public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
    public RotationAxes axes = RotationAxes.MouseXAndY;
    public float sensitivityX = 15f, sensitivityY = 15f;
    public float minimumY = -60f, maximumY = 60f;
    float rotationY;

    void Update()
    {
        if (axes == RotationAxes.MouseX)
        {
            transform.Rotate(new Vector3(0f, Input.GetAxis("Mouse X") * sensitivityX, 0f));
            return;
        }
        float rotationX = transform.localEulerAngles.y + (axes == RotationAxes.MouseXAndY ? Input.GetAxis("Mouse X") * sensitivityX : 0f);
        rotationY = Mathf.Clamp(rotationY + Input.GetAxis("Mouse Y") * sensitivityY, minimumY, maximumY);
        transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0f);
    }
}
