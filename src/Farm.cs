/*
 * Groups a farm's Field and Corral structures and hands them out by resource type. Awake records
 * the Coop child and registers direct children named Field or Corral, and AddStructure can
 * register more later. CheckStructure first looks for a structure that already holds the requested
 * resource and marks it in use. If none matches, it can repurpose an unused one through
 * RepurposeStructure. DecommissionStructures decommissions every registered structure.
 */
using System.Collections;
using UnityEngine;

public class Farm : MonoBehaviour {

    /// <summary>
    /// Set in Awake from the child named Coop; null if the farm has no such child.
    /// </summary>
    public Transform coop;

    /// <summary>
    /// These are untyped lists holding Transforms, and each foreach below casts its entries back to
    /// Transform.
    /// </summary>
    public ArrayList fields = new ArrayList();
    public ArrayList corrals = new ArrayList();

    void Awake()
    {
        coop = transform.Find("Coop");

        // Only direct children are visited, so a Field or Corral nested deeper is not registered.
        foreach (Transform structure in transform)
        {
            if(structure.name == "Corral")
            {
                AddStructure(structure);             
            }
            else if (structure.name == "Field")
            {
                AddStructure(structure);
            }
        }
    }

    public void AddStructure(Transform _structure)
    {
        // Registration goes by object name alone; a transform with any other name is ignored.
        if (_structure.name == "Corral")
        {
            corrals.Add(_structure);
        }
        else if (_structure.name == "Field")
        {
            fields.Add(_structure); 
        }
    }

    public Transform CheckStructure(string _type, bool _repurpose = true)
    {
        // type check
        // farm has fields where wheat, barley, vegetables, or oats can grow
        if (_type == "Wheat" || _type == "Barley" || _type == "Vegetables" || _type == "Oats" || _type == "Fruit")
        {
            foreach (Transform field in fields)
            {
                Field thisField = field.GetComponent<Field>();

                // A match is returned and marked in use whether or not it was already in use, so
                // two callers can receive the same field.
                if (thisField.resource.ToString() == _type)
                {
                    thisField.inUse = true;
                    return field;
                }
            }

            // With _repurpose false, the caller only learns whether a structure already holding
            // the resource exists.
            if (_repurpose)
            {
                return RepurposeStructure(_type);
            }
            else
            {
                return null;
            }
        }
        // farm has corrals where cows, sheep, or pigs can live
        if (_type == "Cows" || _type == "Sheep" || _type == "Pigs")
        {
            foreach (Transform corral in corrals)
            {
                Corral thisCorral = corral.GetComponent<Corral>();

                if (thisCorral.resource.ToString() == _type)
                {
                    thisCorral.inUse = true;
                    return corral;
                }
            }

            if (_repurpose)
            {
                return RepurposeStructure(_type);
            }
            else
            {
                return null;
            }
        }

        return null;
    }

    Transform RepurposeStructure(string _type)
    {
        if (_type == "Wheat" || _type == "Barley" || _type == "Vegetables" || _type == "Oats" ||_type == "Fruit")
        {
            foreach (Transform field in fields)
            {
                // The first field not in use, in registration order, is resown; null comes back if
                // every field is in use.
                if (!field.GetComponent<Field>().inUse)
                {                 
                    field.GetComponent<Field>().Resow(_type);
                    return field;
                }
            }

            return null;
        }

        if (_type == "Cows" || _type == "Sheep" || _type == "Pigs")
        {
            foreach (Transform corral in corrals)
            {
                if(!corral.GetComponent<Corral>().inUse)
                {
                    // The first corral not in use is repopulated. This method itself does not set
                    // inUse on the structure it returns.
                    corral.GetComponent<Corral>().RePopulate(_type);
                    return corral;
                }
            }

            return null; 
        }

        return null;

    }

    public void DecommissionStructures()
    {
        // Every registered structure is decommissioned, fields before corrals, including ones
        // never handed out.
        foreach (Transform field in fields)
        {
            field.GetComponent<Field>().Decommission();
        }

        foreach (Transform corral in corrals)
        {
            corral.GetComponent<Corral>().Decommission();
        }
    }
    
}
