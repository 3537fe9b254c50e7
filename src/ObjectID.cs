/*
 * Builds a text ID for an object from its town's name, its own name, its parent's name and sibling
 * index and, inside a building, that building's name, parent and index, so the ID changes if the
 * object is renamed or moved in the hierarchy.
 */
using UnityEngine;

public class ObjectID : MonoBehaviour {

	public string objectID = string.Empty;

	void Awake ()
	{
		// SetID reads transform.parent, so root objects are skipped here.
		if (transform.parent)
		{
			SetID();
		}
	}

	public void SetID ()
	{
		if (GetComponentInParent<Town>())
		{
			objectID = "Town: " + GetComponentInParent<Town>().townName + ", ";
		}
		if (transform.GetComponentInParent<Building>())
		{
			string buildingID = "Name: " + transform.GetComponentInParent<Building>().buildingName + ", Parent: " + transform.GetComponentInParent<Building>().transform.parent.name + ", ChildNum: " + transform.GetComponentInParent<Building>().transform.GetSiblingIndex();
			objectID += "Name: " + name + ", Parent: " + transform.parent.name + transform.parent.GetSiblingIndex() + ", BuildingID: " + buildingID + ", ChildNum: " + transform.GetSiblingIndex();
		}
		else
		{
			objectID += "Name: " + name + ", Parent: " + transform.parent.name + transform.parent.name + transform.parent.GetSiblingIndex() + ", ChildNum: " + transform.GetSiblingIndex();
		}
	}
}
