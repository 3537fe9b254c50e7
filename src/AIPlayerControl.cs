using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Lets the player pick a ground spot with a marker that follows the mouse, then sends this
/// character there to perform the chosen action.
/// </summary>
public class AIPlayerControl : MonoBehaviour
{
	private Interface gui;
	private GameObject marker;
	public Vector3 actionLocation;
	private string action;

    private void Awake()
    {
	    gui 				= FindObjectOfType<Interface>();
    }

    private void Update ()
    {
	    if (marker)
	    {
		    Ray ray 			= Camera.main.ScreenPointToRay (Input.mousePosition);
		    RaycastHit hit;
				
		    // Only layer 10 is hit, up to 300 units, so the marker sticks to that layer and stays
		    // put when the cursor leaves it.
		    if (Physics.Raycast (ray, out hit, 300f, 1 << 10))
		    {
			    Vector3 markerPosition 			= new Vector3(hit.point.x, hit.point.y + 0.1f, hit.point.z);
			    marker.transform.position 		= markerPosition;
			    // Tilts the marker to the surface normal so it lies flat on slopes; the 0.1 lift
			    // keeps it from clipping into the ground.
			    marker.transform.rotation 		= Quaternion.FromToRotation(transform.forward, hit.normal) * transform.rotation;
			    
			    // Clicks over UI elements are ignored so pressing a window button does not also
			    // confirm the spot.
			    if (Input.GetMouseButtonUp(0) && !EventSystem.current.IsPointerOverGameObject())
			    {				
					gui.noSelect = false;
					gui.OpenSelection(transform, false);
					DoTask();
				    Destroy (marker);
			    }
		    }
			    
		    // Right click, Escape or any open window cancels placement without running the
		    // task, wherever the cursor is.
		    if(Input.GetMouseButtonUp(1) || Input.GetKeyDown(KeyCode.Escape) || gui.openWindow)
		    {
			    gui.noSelect = false;
			    gui.OpenSelection(transform, false);
			    Destroy(marker);
		    }
				
	    }
    }

	public void SetAction(string _action)
	{
		action = _action;
		SpawnMarker ();
	}

	private void SpawnMarker()
	{
		// Only one marker exists at a time; a second SetAction while one is live changes the
		// action but keeps the old sprite.
		if(!marker)
		{
			gui.noSelect = true;
			marker = Instantiate(Resources.Load<GameObject>("Player/AreaMarker"));
			marker.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("GUI/Art/Marker-" + action);
		}
	}
	
	private void DoTask()
	{
		actionLocation = marker.transform.position;
		
		// Clears current actions before navigating so the new task is not mixed with an old one;
		// busy, as a thief sent out by Thieves, so no one stops the thief on the way for a talk.
		GetComponent<CharacterBase>().ResetCharacter("Actions Only");
		GetComponent<CharacterBase>().busy = true;
		GetComponent<CharacterNav>().NavigateTo(actionLocation, 0, action);
		
		Destroy (marker);
	}
}
