/*
 * Keeps the tree positions within 20 units of the camp and hands out random trees as temporary
 * marker transforms, which DestroyMarkers removes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LumberCamp : MonoBehaviour
{
    List<Vector3> treePositions = new List<Vector3>();
    List<GameObject> treeMarkers = new List<GameObject>();

    void Start()
    {
        LandResources resources = FindObjectOfType<LandResources>();

        foreach (Vector3 pos in resources.allTreesPos)
        {
            if (Vector3.Distance(transform.position, pos) <= 20f) {treePositions.Add(pos);}
        }
    }

    public Transform GetTreePos()
    {
        // With no tree in range, the camp's own transform is returned, so callers always get a
        // transform back.
        if (treePositions.Count > 0)
        {
            GameObject treeMarker = new GameObject();
            treeMarker.name = "Tree Marker";
            treeMarker.transform.parent = transform;
            treeMarkers.Add(treeMarker);

            // Any tree in range can be picked, including one an earlier marker already uses; the
            // marker is then lifted 0.2 units.
            treeMarker.transform.position = treePositions[Random.Range(0, treePositions.Count)];
            treeMarker.transform.position += new Vector3(0f, 0.2f, 0f);

            return treeMarker.transform;
        }
        else {Debug.Log("No Trees"); return transform;}
    }

    public void DestroyMarkers()
    {
        foreach (GameObject marker in treeMarkers) {Destroy(marker);}
    }
}
