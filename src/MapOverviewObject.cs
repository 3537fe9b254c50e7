/*
 * Builds this object's map icons from its components, name and tag, then asks MapOverviewPanel for
 * one icon group placed above it on the overview canvas. MapIcons fills Icons and ends with
 * InitialiseOverviewIcons, which keeps the returned group and its MapOverviewIcons component;
 * DestroyIcons removes that group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapOverviewObject : MonoBehaviour
{
    [SerializeField]
    List<Sprite> Icons = new List<Sprite>();

    GameObject groups;
    MapOverviewIcons IconUI;

    void Awake()
    {
        IconUI = null;
    }

    public void MapIcons()
    {
        // Icons set in the inspector are discarded, and the list is rebuilt from scratch on every
        // call.
        Icons.Clear();

        if (GetComponent<Building>() && GetComponent<Building>().forSale)
        {
            Icons.Add(Resources.Load<Sprite>("GUI/Icons/Map/For Sale"));
        }

        if (GetComponent<Market>())
        {
            Icons.Add(Resources.Load<Sprite>("GUI/Icons/Map/Market"));
        }

        if (name.Contains("Fishies"))
        {
            Icons.Add(Resources.Load<Sprite>("GUI/Icons/Items/Small/Fish"));
        }

        if (name.Contains("Forage Area"))
        {
            Icons.Add(Resources.Load<Sprite>("GUI/Icons/Items/Small/Fruit"));
        }

        if (name.Contains("Coop"))
        {
            Icons.Add(Resources.Load<Sprite>("GUI/Icons/Items/Small/Eggs"));
        }

        // A House-tagged object must also carry Building, because primaryOwner is read without a
        // check.
        if (CompareTag("House"))
        {
            if (GetComponent<Building>().primaryOwner != GameObject.FindGameObjectWithTag("Player"))
            {
                Icons.Add(Resources.Load<Sprite>("GUI/Icons/Map/House"));
            }

            else
            {
                Icons.Add(Resources.Load<Sprite>("GUI/Icons/Map/House - Player"));
            }
        }

        if (GetComponent<Production>())
        {
            for (int i = 0; i < GetComponent<Production>().canProduce.Count; i++)
            {
                // A produced item with no matching sprite among the small item icons is skipped.
                if (Resources.Load<Sprite>("GUI/Icons/Items/Small/" + GetComponent<Production>().canProduce[i]))
                {
                    Icons.Add(Resources.Load<Sprite>("GUI/Icons/Items/Small/" + GetComponent<Production>().canProduce[i]));
                }
            }
        }

        InitialiseOverviewIcons();
    }

    public void DestroyIcons()
    {
        Destroy(groups);
    }

    public void InitialiseOverviewIcons()
    {
        // A group is only created while IconUI is null, so a later MapIcons call refreshes the
        // list but not an existing group.
        if (IconUI == null)
        {
            var groupsInstance = MapOverviewPanel.InstantiateIcons(new Vector3(transform.position.x, transform.position.y + 5, transform.position.z), Icons.ToArray());

            groups = groupsInstance;

            // The panel returns null when no MapOverviewPanel instance exists; IconUI then stays
            // null and the next call tries again.
            if (groupsInstance != null)
            {
                IconUI = groupsInstance.GetComponent<MapOverviewIcons>();
            }
        }
    }
}
