using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data structure listing the interaction buttons offered in a radial menu
/// </summary>
public class InteractionMenuItems : ScriptableObject
{
    public string InteractionType;
    /// <summary>
    /// Button prefabs for the menu; callers copy this list before changing it.
    /// </summary>
    public List<GameObject> Interactions;
}
