/*
 * Tracks one farm field's crop type and grows it visually from growth 0 to 1, showing the matching
 * child under "Crops" and scaling it each frame. Resow switches the crop, hiding every crop child
 * and resetting the previous one. Growth only advances once growthRate is nonzero, which
 * StartCropGrow or Load sets. Save and Load keep the state through ES2, and while Util.loading is
 * set the loaded growth is put back onto the crop each frame. Resowing "Empty" goes through
 * Decommission and marks the field unused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Field : MonoBehaviour {
    /// <summary>
    /// Current crop. Its enum name plus " Crop" must match a child under "Crops" for the crop to be
    /// shown or grown.
    /// </summary>
    public resources resource;
    public bool inUse, growingCrop;
    /// <summary>
    /// Growth added per Update call. It stays zero until StartCropGrow or Load sets it, so a resown
    /// field keeps its reset scale until then. At 0.0002 a crop needs 5000 frames to go from 0 to
    /// 1.
    /// </summary>
    float growthRate;
    /// <summary>
    /// Grown fraction from 0 to 1, used as the Y scale for field crops and as a uniform scale for
    /// fruit.
    /// </summary>
    public float growth;

    public enum resources {
        Empty,
        Wheat,
        Barley,
        Oats,
        Vegetables,
        Fruit
    }

    void Start() {
        if (Util.loading) {
            // Load waits 0.4 seconds before reading, so the hiding below always runs before the
            // saved crop is applied.
            StartCoroutine(Load());
        }

        transform.Find("Crops/Wheat Crop").gameObject.SetActive(false);
        transform.Find("Crops/Barley Crop").gameObject.SetActive(false);
        transform.Find("Crops/Oats Crop").gameObject.SetActive(false);
        transform.Find("Crops/Vegetables Crop").gameObject.SetActive(false);
        transform.Find("Crops/Fruit Crop").gameObject.SetActive(false);
    }

    void Update() {
        //If we've been told we're growing a crop
        if (growingCrop) {
            // Empty has no matching child, so a field being decommissioned skips all growth work
            // here.
            if (transform.Find("Crops/" + resource.ToString() + " Crop")) {
                transform.Find("Crops/" + resource.ToString() + " Crop").gameObject.SetActive(true);

                //For all crops except fruit, scale it up
                if (resource != resources.Fruit) {
                    //If the growth is 100%, we're done growing the crop
                    if (growth >= 1) {
                        growingCrop = false;
                    }
                    else {
                        transform.Find("Crops/" + resource.ToString() + " Crop").transform.localScale = new Vector3(1, growth, 1);
                        growth += growthRate;
                    }
                }
                else {
                    if (growth >= 1) {
                        growingCrop = false;

                        if (resource == resources.Fruit) {
                            foreach (Transform fruit in transform.Find("Crops/Fruit Crop")) {
                                foreach (Transform fruitMesh in fruit) {
                                    //Change the material
                                    Material[] mats = fruitMesh.GetComponent<Renderer>().materials;
                                    // When fully grown, material slot 3 of each fruit mesh gets
                                    // the Fruit material, and Resow puts NoFruit back. Each fruit
                                    // renderer therefore needs at least four materials.
                                    mats[3] = Resources.Load("Other/Crops/Fruit/Materials/Fruit") as Material;
                                    fruitMesh.GetComponent<Renderer>().materials = mats;
                                }
                            }
                        }
                    }
                    else {
                        growth += growthRate;
                        foreach (Transform fruit in transform.Find("Crops/Fruit Crop")) {
                            fruit.localScale = new Vector3(growth, growth, growth);
                        }
                    }
                }
            }
        }

        // While loading, a field that isn't growing still gets its loaded growth applied every
        // frame. This is needed because Resow, called from Load, resets a field crop's height to
        // 0.
        if (!growingCrop && Util.loading) {
            if (resource != resources.Fruit) {
                if (resource != resources.Empty) {
                    transform.Find("Crops/" + resource.ToString() + " Crop").transform.localScale = new Vector3(1, growth, 1);
                }
            }
            else {
                foreach (Transform fruit in transform.Find("Crops/Fruit Crop")) {
                    fruit.localScale = new Vector3(growth, growth, growth);
                }
            }
        }
    }

    /// <summary>
    /// _newCrop must be a resources name, because Enum.Parse throws on any other string. The reset
    /// step acts on the crop held before the switch, so Load sets resource first to make it act on
    /// the saved crop. For Fruit it scales the fruit to the loaded growth; for other crops it
    /// zeroes the height, which Update then restores from growth while loading.
    /// </summary>
    public void Resow(string _newCrop) {
        inUse = true;

        //If we're not loading a previous farm, after resowing a crop remove tasks from list
        if (!Util.loading) {
            growth = 0;

            // Production tasks tied to this field are found by their jobLoc among every
            // ItemProduction under the parent farm.
            Transform farm = transform.parent;

            foreach (ItemProduction prod in farm.GetComponentsInChildren<ItemProduction>()) {
                if (prod.jobLoc == transform) {
                    prod.CancelItem();
                }
            }
        }

        //Remove all current crops + fruit
        transform.Find("Crops/Wheat Crop").gameObject.SetActive(false);
        transform.Find("Crops/Barley Crop").gameObject.SetActive(false);
        transform.Find("Crops/Oats Crop").gameObject.SetActive(false);
        transform.Find("Crops/Vegetables Crop").gameObject.SetActive(false);
        transform.Find("Crops/Fruit Crop").gameObject.SetActive(false);

        if (resource == resources.Fruit) {
            foreach (Transform fruit in transform.Find("Crops/Fruit Crop")) {
                foreach (Transform fruitMesh in fruit) {
                    //Change the material
                    Material[] mats = fruitMesh.GetComponent<Renderer>().materials;
                    mats[3] = Resources.Load("Other/Crops/Fruit/Materials/NoFruit") as Material;
                    fruitMesh.GetComponent<Renderer>().materials = mats;
                }
            }

            foreach (Transform fruit in transform.Find("Crops/Fruit Crop")) {
                fruit.localScale = new Vector3(growth, growth, growth);
            }
        }
        else {
            //Reset the crop's height
            if (transform.Find("Crops/" + resource.ToString() + " Crop")) {
                transform.Find("Crops/" + resource.ToString() + " Crop").transform.localScale = new Vector3(1, 0, 1);
            }
        }

        //Set the crop to be the selected one
        resource = (resources)System.Enum.Parse(typeof(resources), _newCrop);

        // This is set even for Empty, and Decommission below also leaves it true.
        growingCrop = true;

        if (_newCrop == "Empty") {
            Decommission();
        }
    }

    public void StartCropGrow() {
        growthRate = 0.0002f;
    }

    public void Decommission() {
        inUse = false;
        growingCrop = true;
    }

    /// <summary>
    /// Resource, InUse and GrowingCrop are written only when not at their defaults, so Load tests
    /// each with ES2.Exists. GrowthRate and Growth are always written and are loaded without a
    /// check.
    /// </summary>
    public void Save(string _toSave) {
        //Save the current crop type
        if (resource != resources.Empty) {
            ES2.Save<int>((int)resource, _toSave + "Resource");
        }

        //Save the other bools and floats
        if (inUse) {
            ES2.Save<bool>(inUse, _toSave + "InUse");
        }

        if (growingCrop) {
            ES2.Save<bool>(growingCrop, _toSave + "GrowingCrop");
        }

        ES2.Save<float>(growthRate, _toSave + "GrowthRate");

        ES2.Save<float>(growth, _toSave + "Growth");
    }

    IEnumerator Load() {
        yield return new WaitForSeconds(0.4f);

        // Keys are read under an ES2 tag built from the saved game name and this object's
        // ObjectID.
        string _toLoad = Util.gameToLoad + "?tag=_" + GetComponent<ObjectID>().objectID + "_";

        //Load the bools
        if (ES2.Exists(_toLoad + "InUse")) {
            inUse = ES2.Load<bool>(_toLoad + "InUse");
        }
        if (ES2.Exists(_toLoad + "GrowingCrop")) {
            growingCrop = ES2.Load<bool>(_toLoad + "GrowingCrop");
        }

        //Load the floats
        growthRate = ES2.Load<float>(_toLoad + "GrowthRate");
        growth = ES2.Load<float>(_toLoad + "Growth");

        //Check if the field has something to grow
        if (ES2.Exists(_toLoad + "Resource")) {
            resource = (resources)ES2.Load<int>(_toLoad + "Resource");
            Resow(resource.ToString());
        }
    }
}
