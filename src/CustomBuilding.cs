/*
 * Gives a building its look from material sets loaded by resourseTag: walls, wall LODs, interior
 * walls, roof and timber. A saved index is used for each set when one was loaded, otherwise a
 * random index is picked. The chosen materials are written into the LOD0 material array at the
 * configured slots, and LOD1 gets the same array with the LOD wall variant. Save and Load keep
 * only the three chosen indices through ES2.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomBuilding : MonoBehaviour
{
    [Header("Tag For Loading Resources")]
    public string resourseTag;
    [Header("Renderer Material Index")]
    public int wallMatInt;
    public int roofMatInt;
    public int miscMatInt;

    List<Material> wallMaterialOptions = new List<Material> { };
    List<Material> wallMaterialOptionsLOD = new List<Material> { };
    List<Material> wallInteriorMaterialOptions = new List<Material> { };
    List<Material> roofMaterialOptions = new List<Material> { };
    List<Material> miscMaterialOptions = new List<Material> { };

    private MeshRenderer rendererLOD0;
    private MeshRenderer rendererLOD1;

    [Header("Selected Materials")]
    public int wallMaterial = -1;
    public int roofMaterial = -1;
    public int miscMaterial = -1;

    private void Start()
    {
        // Get the renderers
        rendererLOD0 = transform.Find("LOD0").GetComponent<MeshRenderer>();
        if (transform.Find("LOD1"))
        {
            rendererLOD1 = transform.Find("LOD1").GetComponent<MeshRenderer>();
        }

        // Add our material options to the lists
        wallMaterialOptions.AddRange(Resources.LoadAll<Material>("Buildings/Materials/" + resourseTag + "/Walls/Exterior"));
        wallMaterialOptionsLOD.AddRange(Resources.LoadAll<Material>("Buildings/Materials/" + resourseTag + "/Walls/LODs"));
        wallInteriorMaterialOptions.AddRange(Resources.LoadAll<Material>("Buildings/Materials/" + resourseTag + "/Walls/Interior"));
        roofMaterialOptions.AddRange(Resources.LoadAll<Material>("Buildings/Materials/" + resourseTag + "/Roof"));
        miscMaterialOptions.AddRange(Resources.LoadAll<Material>("Buildings/Materials/" + resourseTag + "/Timber"));

        // If loading, load in the saved materials
        if (Util.loading)
        {
            // Loading runs before the random picks, so the saved indices take precedence.
            Load(Util.gameToLoad + "?tag=_" + GetComponent<Building>().buildingID + "_CustomBuilding");
        }

        // Get the materials and passed in the variable stored ones
        Material[] mats = rendererLOD0.materials;
        if (wallMaterialOptions.Count > 0)
        {
            if (wallMaterial == -1)
            {
                wallMaterial = Random.Range(0, wallMaterialOptions.Count);
            }
            mats[wallMatInt] = wallMaterialOptions[wallMaterial];
            if (transform.Find("Interior"))
            {
                // The same wall index selects the interior material, so the Exterior and Interior
                // folders have to line up by position.
                transform.Find("Interior").GetComponent<MeshRenderer>().material = wallInteriorMaterialOptions[wallMaterial];
            }
        }
        if (roofMaterialOptions.Count > 0)
        {
            if (roofMaterial == -1)
            {
                roofMaterial = Random.Range(0, roofMaterialOptions.Count);
            }
            mats[roofMatInt] = roofMaterialOptions[roofMaterial];

            // Hacky solution to apply the roof to the wall colliders
            if (resourseTag == "House")
            {
                // House meshes also receive the roof material in the slot right after roofMatInt.
                mats[roofMatInt + 1] = roofMaterialOptions[roofMaterial];
            }
        }
        if (miscMaterialOptions.Count > 0)
        {
            if (miscMaterial == -1)
            {
                miscMaterial = Random.Range(0, miscMaterialOptions.Count);
            }
            mats[miscMatInt] = miscMaterialOptions[miscMaterial];
        }

        rendererLOD0.materials = mats;
        // matsLOD refers to the same array as mats. The LOD wall swap is therefore in the array
        // given to LOD1.
        Material[] matsLOD = mats;
        if (wallMaterial != -1 && wallMaterialOptionsLOD.Count > 0)
        {
            matsLOD[wallMatInt] = wallMaterialOptionsLOD[wallMaterial];
        }
        if (rendererLOD1)
        {
            rendererLOD1.materials = mats;
        }
    }

    public void Save(string _toSave)
    {
        ES2.Save(this, _toSave);
    }

    private void Load(string _toLoad)
    {
        CustomBuilding tempBuilding = ES2.Load<CustomBuilding>(_toLoad);
        wallMaterial = tempBuilding.wallMaterial;
        roofMaterial = tempBuilding.roofMaterial;
        miscMaterial = tempBuilding.miscMaterial;
        // ES2 loads a whole temporary CustomBuilding. Only its indices are kept, and its
        // GameObject is destroyed.
        Destroy(tempBuilding.gameObject);
    }
}
