/*
 * At Start, tints this object's material by resource type. It also scales the object to areaSize
 * on both horizontal axes with a fixed height of 20.
 */
using UnityEngine;

public class ResourceArea : MonoBehaviour
{
    public enum resources
    {
        Fish,
        Iron,
        Gold,
        Silver,
        Trees
    }

    public resources resourceAtLocation;
    public int areaSize;
    Color resourceColour;

    void Start()
    {
        if (resourceAtLocation == resources.Fish) resourceColour = Color.blue;
        if (resourceAtLocation == resources.Iron) resourceColour = Color.red;
        if (resourceAtLocation == resources.Gold) resourceColour = Color.yellow;
        if (resourceAtLocation == resources.Silver) resourceColour = Color.grey;
        if (resourceAtLocation == resources.Trees) resourceColour = Color.green;

        transform.localScale = new Vector3(areaSize, 20, areaSize);
        // Accessing material rather than sharedMaterial gives this renderer its own copy, so the
        // tint does not spread to other objects using the same material.
        GetComponent<Renderer>().material.SetColor("_TintColor", resourceColour);
    }
}
