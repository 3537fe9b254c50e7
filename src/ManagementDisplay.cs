/*
 * Handles mouse input on a world object. Hovering shows a hover cursor, and clicks are counted
 * over half a second to tell a single click, which opens the selection panel, from a double click,
 * which on a Building also starts ViewInside.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ManagementDisplay : MonoBehaviour {

    Texture2D cursor;
    int mouseClicks;
    bool mouseClicksStarted;
    Interface UI;

    // Use this for initialization
    void Start () {
       if (GameObject.Find("GUI")) {UI = GameObject.Find("GUI").GetComponent<Interface>();}
        
       cursor = Resources.Load<Texture2D>("GUI/Cursors/hover cursor 2");
    }

    void OnMouseOver() {
        // Ignored while the pointer is over UI, so clicks on panels don't reach the object.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            Cursor.SetCursor(cursor, Vector2.zero, CursorMode.Auto);

            if (Input.GetMouseButtonDown(0))
            {
                mouseClicks ++;

                if (mouseClicksStarted) {return;}
               
                mouseClicksStarted = true;

                // Only the first click schedules CheckAction; further clicks within 0.5 s only
                // raise the count.
                Invoke("CheckAction", 0.5f);
            }
        }
    }

    void OnMouseExit()
    {
        if (GameObject.FindWithTag("Utility")) {Cursor.SetCursor(GameObject.FindWithTag("Utility").GetComponent<Util>().cursor, Vector2.zero, CursorMode.Auto);}
    }

    void CheckAction()
    {
        // A double click on an object without a Building does nothing; the counters are reset
        // afterwards either way.
        if (mouseClicks > 1) 
        {
            if (GetComponent<Building>()) 
            {
               GetComponent<Building>().StartCoroutine(GetComponent<Building>().ViewInside());
               UI.OpenSelection(transform, false); 
            }
        }
        else {InvokeGUI();}

        mouseClicksStarted = false;
        mouseClicks = 0;
    }

    public void InvokeGUI()
    {
        Cursor.SetCursor(GameObject.FindWithTag("Utility").GetComponent<Util>().cursor, Vector2.zero, CursorMode.Auto);
        UI.OpenSelection(transform, false);
    }
}
