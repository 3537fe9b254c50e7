using System.Collections;
using UnityEngine;

/// <summary>
/// Carried by a villager lying in wait by a road (action "Waylay"). Once a second it looks for a
/// driven, loaded cart within range that is not already being waylaid and not its own; the first
/// one found becomes the interaction and the villager goes for it as "Waylay Target", which starts
/// CharacterBase.Waylay. The component is removed then, or when the character is reset.
/// </summary>
public class Waylay : MonoBehaviour
{
    public float range = 15;

    void Start()
    {
        StartCoroutine(WatchRoad());
    }

    IEnumerator WatchRoad()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);

            foreach (Cart cart in FindObjectsOfType<Cart>())
            {
                if (cart.driver && !cart.beingWaylayed && cart.owner != gameObject && cart.GetComponent<Inventory>().inventory.Count > 0
                    && Vector3.Distance(cart.transform.position, transform.position) <= range)
                {
                    if (GetComponent<Player>())
                    {
                        GetComponent<Player>().SetTask(cart.transform, "Waylay Target");
                    }
                    else
                    {
                        GetComponent<CharacterBase>().interaction = cart.transform;
                        GetComponent<CharacterNav>().NavigateTo(cart.transform.position, 1, "Waylay Target");
                    }
                    // Its watch is over: a new one is set when the villager is back at the spot.
                    Destroy(this);
                    yield break;
                }
            }
        }
    }
}
