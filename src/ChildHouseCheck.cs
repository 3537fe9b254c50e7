using UnityEngine;

/// <summary>
/// Keeps a child's house tied to a living parent's house, falling back to its own house or the town
/// bunkhouse.
/// </summary>
public class ChildHouseCheck : MonoBehaviour
{
    private Building familyHouse;
    private CharacterBase cBase;
    private CharacterBase mother;
    private CharacterBase father;
	
	// Use this for initialization
	void Start () {
        cBase = GetComponent<CharacterBase>();
	}

    // Update is called once per frame. This ensures that the child will have a valid house, they will visit it to play with toys, go to the crib, etc.
    void Update ()
    {
        if (!mother && cBase.mother)
        {
            mother = cBase.mother.GetComponent<CharacterBase>();
        }
        if (!father && cBase.father)
        {
            father = cBase.father.GetComponent<CharacterBase>();
        }

        // A living mother takes priority over the father. Once both are dead, a found house is
        // kept.
        if(mother || father)
        {
            // Look at the family members to see if they have a house
            if (mother && !mother.dead)
            {
                familyHouse = mother.house;
            }
            else if (father && !father.dead)
            {
                familyHouse = father.house;
            }
            // If the family does not have one, pick one from their own properties
            else if (!familyHouse)
            {
                if (cBase.property.Count > 0)
                {
                    foreach (Building building in cBase.property)
                    {
                        if (building.CompareTag("House"))
                        {
                            familyHouse = building;
                        }
                    }
                }
                else
                {
                    // Assumes this object sits two levels under a town root that has a "Bunkhouse"
                    // child.
                    familyHouse = transform.parent.parent.Find("Bunkhouse").GetComponent<Building>();
                }
            }
        }

        if (familyHouse && cBase.house != familyHouse)
        {
            cBase.house = familyHouse;
            // Children aged 5 or under move into the crib only when their house changes, not every
            // frame.
            if (cBase.age <= 5)
            {
                // Put them in the crib
                transform.position = cBase.house.transform.Find("Interior/Crib").position;
                cBase.house.transform.Find("Interior/Crib").gameObject.SetActive(true);
            }
        } 
    }
}
