/*
 * Switches a fruit tree between bearing and bare after a random delay. It gives the same material
 * array to all three LOD meshes and toggles the tree's colliders and its MapOverviewObject. Both
 * methods are coroutines, so callers must start them with StartCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FruitTree : MonoBehaviour {
    GameObject tree0, tree1, tree2;

    private void Awake() {
        tree0 = transform.Find("Fruit Tree/LOD0").gameObject;
        tree1 = transform.Find("Fruit Tree/LOD1").gameObject;
        tree2 = transform.Find("Fruit Tree/LOD2").gameObject;
    }

    public IEnumerator DisableFruit() {
        // Integer Random.Range excludes the upper bound, so the delay is 1 to 14 whole seconds.
        yield return new WaitForSeconds(Random.Range(1, 15));

        // Only LOD0's materials are read, so the other LODs take its material layout.
        Material[] mats = tree0.GetComponent<Renderer>().materials;
        mats[3] = Resources.Load("Other/Crops/Fruit/Materials/NoFruit") as Material;
        mats[1] = Resources.Load("Other/Crops/Fruit/Materials/NoFruit") as Material;
        tree0.GetComponent<Renderer>().materials = mats;
        tree1.GetComponent<Renderer>().materials = mats;
        tree2.GetComponent<Renderer>().materials = mats;

        GetComponent<BoxCollider>().enabled = false;
        GetComponent<SphereCollider>().enabled = false;
        Destroy(GetComponent<MapOverviewObject>());
    }

    public IEnumerator EnableFruit() {
        yield return new WaitForSeconds(Random.Range(1, 15));

        Material[] mats = tree0.GetComponent<Renderer>().materials;
        mats[3] = Resources.Load("Other/Crops/Fruit/Materials/Fruit") as Material;
        mats[1] = Resources.Load("Other/Crops/Fruit/Materials/Leaf") as Material;
        tree0.GetComponent<Renderer>().materials = mats;
        tree1.GetComponent<Renderer>().materials = mats;
        tree2.GetComponent<Renderer>().materials = mats;

        GetComponent<BoxCollider>().enabled = true;
        GetComponent<SphereCollider>().enabled = true;
        gameObject.AddComponent<MapOverviewObject>();
    }
}
