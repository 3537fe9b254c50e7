/*
 * Gathers scene data at Awake: tree positions from the attached Terrain into allTreesPos, and
 * objects tagged as iron, silver, gold and gem resources into four lists. Each active Mine then
 * re-runs DetectResource.
 */
using UnityEngine;
using System.Collections.Generic;

public class LandResources : MonoBehaviour {

    private Terrain terrain;
    private TerrainData data;

    public List<GameObject>iron = new List<GameObject>();
    public List<GameObject>silver = new List<GameObject>();
    public List<GameObject>gold = new List<GameObject>();
    public List<GameObject>gems = new List<GameObject>();
    public List<Vector3> allTreesPos = new List<Vector3>();

    private void Awake() {
        terrain = GetComponent<Terrain>();
        data = terrain.terrainData;
        TreeInstance[] trees = data.treeInstances;

        foreach (TreeInstance tree in trees)
        {
            allTreesPos.Add(tree.position);
        }

        foreach (TreeInstance tree in trees)
        {
            // Tree positions are normalized 0–1 across the terrain. Example: (0.5, 0, 0.25) on a
            // 1000 x 600 x 1000 terrain at the origin becomes (500, 0, 250).
            Vector3 treeWorldPos = Vector3.Scale(tree.position, data.size) + terrain.transform.position;

            allTreesPos.Add(treeWorldPos);
        }

        iron.Clear();
        silver.Clear();
        gold.Clear();
        gems.Clear();

        iron.AddRange(GameObject.FindGameObjectsWithTag("IronResource"));
        silver.AddRange(GameObject.FindGameObjectsWithTag("SilverResource"));
        gold.AddRange(GameObject.FindGameObjectsWithTag("GoldResource"));
        gems.AddRange(GameObject.FindGameObjectsWithTag("GemResource"));

        foreach (Mine mine in FindObjectsOfType<Mine>()) {mine.DetectResource();}
    }
}
