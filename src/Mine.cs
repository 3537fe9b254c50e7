/*
 * Keeps the iron, silver, gold and gem deposits that lie within miningRange of this mine, hands
 * out a random deposit of a requested kind, and swaps the deposits' shaders to show or hide an
 * outline. DetectResource fills the four lists from the scene's LandResources, so it has to run
 * before CheckResource or the highlight methods see current deposits; until then, they use
 * whatever the lists already hold.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mine : MonoBehaviour
{
    public List<GameObject> iron = new List<GameObject>();
    public List<GameObject> silver = new List<GameObject>();
    public List<GameObject> gold = new List<GameObject>();
    public List<GameObject> gems = new List<GameObject>();
    /// <summary>
    /// The radius is in world units, measured as straight-line distance from the mine's position,
    /// with height included.
    /// </summary>
    public int miningRange = 20;

    /// <summary>
    /// Returns null for an unknown type or an empty list. Integer Random.Range excludes its upper
    /// bound, so every index from 0 to Count - 1 can be returned.
    /// </summary>
    public GameObject CheckResource(string _type)
    {
        if (_type == "Iron Deposits" && iron.Count > 0)
        {
            return iron[Random.Range(0, iron.Count)];
        }
        else if (_type == "Silver Deposits" && silver.Count > 0)
        {
            return silver[Random.Range(0, silver.Count)];
        }
        else if (_type == "Gold Deposits" && gold.Count > 0)
        {
            return gold[Random.Range(0, gold.Count)];
        }
        else if ((_type == "Gem Deposits" || _type == "Gems Deposits") && gems.Count > 0)
        {
            return gems[Random.Range(0, gems.Count)];
        }
        return null;
    }

    public void HighlightResources()
    {
        foreach (GameObject deposit in iron)
        {
            // Reading material gives this renderer its own material instance, so the shader change
            // affects only this deposit.
            deposit.GetComponent<MeshRenderer>().material.shader = Shader.Find("Self-Illumin/Outlined Diffuse");
        }
        foreach (GameObject deposit in silver)
        {
            deposit.GetComponent<MeshRenderer>().material.shader = Shader.Find("Self-Illumin/Outlined Diffuse");
        }
        foreach (GameObject deposit in gold)
        {
            deposit.GetComponent<MeshRenderer>().material.shader = Shader.Find("Self-Illumin/Outlined Diffuse");
        }
        foreach (GameObject deposit in gems)
        {
            deposit.GetComponent<MeshRenderer>().material.shader = Shader.Find("Self-Illumin/Outlined Diffuse");
        }
    }

    public void UnHighlightResources()
    {
        foreach (GameObject deposit in iron)
        {
            // Each deposit is set to the named standard shader, whatever shader it used before
            // highlighting.
            deposit.GetComponent<MeshRenderer>().material.shader = Shader.Find("Lux Standard (Metallic setup)");
        }
        foreach (GameObject deposit in silver)
        {
            deposit.GetComponent<MeshRenderer>().material.shader = Shader.Find("Lux Standard (Metallic setup)");
        }
        foreach (GameObject deposit in gold)
        {
            deposit.GetComponent<MeshRenderer>().material.shader = Shader.Find("Lux Standard (Metallic setup)");
        }
        foreach (GameObject deposit in gems)
        {
            deposit.GetComponent<MeshRenderer>().material.shader = Shader.Find("Lux Standard (Metallic setup)");
        }
    }

    public void DetectResource()
    {
        // The lists are emptied first, so deposits no longer in range are dropped.
        iron.Clear();
        silver.Clear();
        gold.Clear();
        gems.Clear();
        // A LandResources component must exist in the scene; it is looked up once for each deposit
        // kind.
        foreach (GameObject deposit in FindObjectOfType<LandResources>().iron)
        {
            if (Vector3.Distance(transform.position, deposit.transform.position) <= miningRange)
            {
                iron.Add(deposit);
            }
        }
        foreach (GameObject deposit in FindObjectOfType<LandResources>().silver)
        {
            if (Vector3.Distance(transform.position, deposit.transform.position) <= miningRange)
            {
                silver.Add(deposit);
            }
        }
        foreach (GameObject deposit in FindObjectOfType<LandResources>().gold)
        {
            if (Vector3.Distance(transform.position, deposit.transform.position) <= miningRange)
            {
                gold.Add(deposit);
            }
        }
        foreach (GameObject deposit in FindObjectOfType<LandResources>().gems)
        {
            if (Vector3.Distance(transform.position, deposit.transform.position) <= miningRange)
            {
                gems.Add(deposit);
            }
        }
    }
}
