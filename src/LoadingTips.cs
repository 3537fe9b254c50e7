/*
 * Shows one random tip from tips in the child Text at GUI/Tip on wake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingTips : MonoBehaviour
{
    public List<string> tips = new List<string>();

    void Awake()
    {
        // The int Random.Range excludes its upper bound, so any index from 0 to Count - 1 can come
        // up; tips needs at least one entry.
        transform.Find("GUI/Tip").GetComponent<Text>().text = tips[Random.Range(0, tips.Count)];
    }
}
