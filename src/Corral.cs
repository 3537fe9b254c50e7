using System.Collections;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A livestock pen that swaps its animals to match the product being made.
/// </summary>
public class Corral : MonoBehaviour
{
    public enum resources { Empty, Cows, Sheep, Pigs }
    public resources resource;
    public ArrayList animals = new ArrayList();
    public bool inUse;

    void Start()
    {
        // A loaded corral is stocked again with what it held at the save (its animals then load themselves);
        // it is in use again only when its job loads.
        string _toLoad = Util.gameToLoad + "?tag=_" + GetComponent<ObjectID>().objectID + "_Resource";
        if (Util.loading && ES2.Exists(_toLoad))
        {
            RePopulate(((resources)ES2.Load<int>(_toLoad)).ToString());
            inUse = false;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // Make sure a pen associated with a work location doesn't keep it in use (e.g. worker quit), all our live stock pens should be marked free
        if(GetComponentInParent<Work>() && !GetComponentInParent<Work>().workStarted)
        {
            tag = "Free";
        }
    }

    /// <summary>
    /// Accepts an animal name or a product name; products are mapped to animals, and the result
    /// must parse as a resources value.
    /// </summary>
    public void RePopulate(string _newAnimal)
    {
        Transform parent = transform.parent;
        ArrayList validAnimals = new ArrayList();

        // Make sure we don't have any production still heading to animals which are soon to be replaced
        if (!Util.loading)
        {
            // Cancels items heading to this pen before its animals are destroyed. Skipped while
            // loading.
            foreach (ItemProduction item in parent.GetComponentsInChildren<ItemProduction>())
            {
                if (item.jobLoc == transform)
                {
                    item.CancelItem();
                }
            }
        }

        // Destory existing animals which might be here
        foreach (Transform child in transform.Find("Animals"))
        {
            Destroy(child.gameObject);
        }
        inUse = true;

        if(_newAnimal == "Pig Hide & Carcass")
        {
            _newAnimal = "Pigs";
        }
        else if(_newAnimal == "Wool")
        {
            _newAnimal = "Sheep";
        }
        else if(_newAnimal == "Milk")
        {
            _newAnimal = "Cows";
        }

        resource = (Corral.resources)System.Enum.Parse(typeof(Corral.resources), _newAnimal);

        if (_newAnimal != "Empty")
        {
            // Else, look for one we can use
            GameObject newAnimals = Instantiate(Resources.Load("Animals/" + _newAnimal)) as GameObject;
            newAnimals.transform.parent = transform.Find("Animals");
            // Children are gathered first and then reparented, since moving them inside this loop
            // would alter the set being walked.
            foreach (Transform newAnimal in newAnimals.transform)
            {
                validAnimals.Add(newAnimal);
            }
            Destroy(newAnimals);

            foreach (Transform validAnimal in validAnimals)
            {
                // Unignore the parent, move them randomly in the area
                validAnimal.parent = transform.Find("Animals").parent;
                validAnimal.position = transform.Find("Animals").position;
                // Integer Random.Range gives offsets of -2 to 1 on x and z.
                validAnimal.position = new Vector3(validAnimal.position.x + Random.Range(-2,2), validAnimal.position.y, validAnimal.position.z + Random.Range(-2, 2));
                // Add back the required components
                validAnimal.parent = transform.Find("Animals");
                validAnimal.GetComponent<NavMeshAgent>().enabled = true;
                validAnimal.GetComponent<AnimalManager>().enabled = true;
                validAnimal.GetComponent<Animator>().enabled = true;
                if (validAnimal.GetComponent<AudioSource>())
                {
                    validAnimal.GetComponent<AudioSource>().enabled = true;
                }
                AnimalManager animal = validAnimal.GetComponent<AnimalManager>();
                // ID is built from building, resource, type and scale so saved animals match on
                // load.
                animal.SetID(GetComponentInParent<Building>().buildingID + "_" + resource.ToString() + "_" + animal.animalType + validAnimal.localScale);
            }
        }
    }

    public void Decommission()
    {
        inUse = false;
    }
}
