/*
 * Writes a fixed debug message when the mouse pointer enters this collider.
 */
using UnityEngine;

public class ToolTip : MonoBehaviour {
    void Start () {
    }
    void OnMouseEnter ()
    {
        Debug.Log("Cat");
    }
}
