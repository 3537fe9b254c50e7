/*
 * Watches chosen items in this object's inventory. Every few minutes, it lists the items below
 * their threshold as active requests and raises a notice when that list grows. If consumeResource
 * is set, it also periodically removes one random monitored item that is in stock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonitorResources : MonoBehaviour
{
    public bool consumeResource;
    public List<string> itemsToMonitor = new List<string>();
    /// <summary>
    /// Thresholds pair with itemsToMonitor by index, so this list needs at least as many entries.
    /// </summary>
    public List<int> itemQntyThreshold = new List<int>();
    public List<string> activeRequests = new List<string>();
    Inventory inventory;
    // Use this for initialization
    void Start()
    {
        inventory = GetComponent<Inventory>();
        StartCoroutine(DoCheck());
        if (consumeResource)
        {
            StartCoroutine(ConsumeResource());
        }
    }

    public void CheckResources()
    {
        activeRequests.Clear();
        foreach (string item in itemsToMonitor)
        {
            // IndexOf finds the first match, so a repeated item name uses the first threshold.
            if (inventory.CheckItemCount(item) < itemQntyThreshold[itemsToMonitor.IndexOf(item)])
            {
                activeRequests.Add(item);
            }
        }
    }

    IEnumerator DoCheck()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(60,200));
            List<string> previousRequests = new List<string>(activeRequests);
            CheckResources();
            // Only a rise in the number of requests raises a notice; swapping one low item for
            // another at the same count stays silent.
            if (previousRequests.Count < activeRequests.Count && activeRequests.Count > 0)
            {
                Notifications.HiddenNotification("RESOURCE REQUESTS", name + " is running low on certain goods and is now requesting deliveries. They will pay a fixed price for each of the items they need.", transform.position, GetComponent<Inventory>());
            }
        }
    }

    IEnumerator ConsumeResource()
    {
        while (true)
        {
            // Each round waits 60 to 299 seconds, since integer Random.Range excludes its upper
            // bound.
            yield return new WaitForSeconds(Random.Range(60, 300));
            List<string> itemsWeHave = new List<string>();

            foreach (string item in itemsToMonitor)
            {
                if (inventory.CheckItemCount(item) > 0)
                {
                    itemsWeHave.Add(item);
                }
            }
            if (itemsWeHave.Count > 0)
            {
                inventory.RemoveItem(itemsWeHave[Random.Range(0, itemsWeHave.Count)]);
            }
        }
    }

}
