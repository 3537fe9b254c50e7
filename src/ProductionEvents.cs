/*
 * Randomly fires text-driven events at a production building while its work runs. StartEvents
 * launches a coroutine that loads event files for the building's name and waits a random interval.
 * It then picks a file, rolls its rarity and applies each listed result to workers, inventory,
 * money or production rates. StopEvents halts the coroutine. The doing flag is true while the loop
 * runs, and the player gets a popup only for buildings they own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProductionEvents : MonoBehaviour
{
    Building building;
    Production production;
    Work work;
    Inventory inventory;
    public bool doing;
    Coroutine eventsRoutine;
    public List<TextAsset> events = new List<TextAsset>();

    /// <summary>
    /// Start must have run before StartEvents, since DoEvents reads these cached components.
    /// </summary>
    void Start()
    {
        building = GetComponent<Building>();
        production = GetComponent<Production>();
        work = GetComponent<Work>();
        inventory = GetComponent<Inventory>();
    }

    /// <summary>
    /// Clearing doing here matters because a stopped coroutine never reaches its own final reset.
    /// </summary>
    public void StopEvents()
    {
        doing = false;
        if(eventsRoutine != null)
        {
            StopCoroutine(eventsRoutine);
        }
    }

    public void StartEvents()
    {
        // Each call starts a new loop and keeps only the latest handle for StopEvents.
        eventsRoutine = StartCoroutine(DoEvents());
    }

    IEnumerator DoEvents()
    {   
        // Files come from a Resources folder named after the building's GameObject and are
        // appended to any already in the list.
        events.AddRange(Resources.LoadAll<TextAsset>("Events/Production/" + building.name));

        // The conditions are checked only before each wait, so an event that comes due after
        // production stops still gets its attempt.
        while(work.workStarted && work.productionStarted && production.currentProduction.Count > 0 && events.Count > 0)
        {
            doing = true;
            // Integer Range excludes the top value, so waits last 90 to 259 whole seconds; after
            // each wait, 60% of cycles make an event attempt.
            yield return new WaitForSeconds(UnityEngine.Random.Range(90, 260));

            if(UnityEngine.Random.value <= 0.6f)
            {
                string eventText = events[UnityEngine.Random.Range(0, events.Count)].text;  
                string eventTitle = eventText.Split('\n')[0].Split(new char[] {':'}, 2)[1];
                string eventMessage = eventText.Split('\n')[2].Split(new char[] {':'}, 2)[1];
                List <string> eventResults = new List<string>();
                string eventResultsMessage = eventText.Split('\n')[4].Split(new char[] {':'}, 2)[1];
                string eventChance = eventText.Split('\n')[6].Split(new char[] {':'}, 2)[1];
                bool spawn = false;

                eventChance = eventChance.Trim();
                eventResultsMessage = eventResultsMessage.Trim();

                if(eventChance.ToUpper() == "COMMON")
                {
                    spawn = true;
                }
                // Common always spawns, Rare on 30% and Very Rare on 10% of attempts, so a drawn
                // Rare file spawns in about 0.6 × 0.3 = 18% of wait cycles; any other chance word
                // never spawns.
                if(eventChance.ToUpper() == "RARE" && UnityEngine.Random.value <= 0.3f)
                {
                    spawn = true;
                }
                if(eventChance.ToUpper() == "VERY RARE" && UnityEngine.Random.value <= 0.1f)
                {
                    spawn = true;
                }

                if(spawn)
                {
                    // Results are comma-separated, and each one is trimmed.
                    if(eventResultsMessage.Contains(","))
                    {
                        foreach(string eventResult in eventResultsMessage.Split(','))
                        {
                            eventResults.Add(eventResult.Trim());
                        }
                    }

                    else
                    {
                        eventResults.Add(eventResultsMessage);
                    }

                    Transform worker = null;
                    
                    // A worker is picked only when the message names one, so results that affect a
                    // worker need the *WORKER NAME* placeholder.
                    if(eventMessage.Contains("*WORKER NAME*"))
                    {
                        worker = work.employees[UnityEngine.Random.Range(0, work.employees.Count)].transform;
                        eventMessage = eventMessage.Replace("*WORKER NAME*", worker.name);
                    }

                    eventResultsMessage =string.Empty;

                    // Loops over a copy because the gold branches replace entries in eventResults
                    // during the loop.
                    foreach(string eventResult in new List<string>(eventResults))
                    {
                        if(eventResult.ToUpper() == "A WORKER DIES")
                        {
                            worker.GetComponent<CharacterBase>().Die();
                        }

                        if(eventResult.ToUpper() == "A WORKER BREAKS A BONE")
                        {
                            worker.GetComponent<Health>().ApplyAffliction(new Affliction(Affliction.afflictions.Broken_Bone, 500));
                        }

                        if(eventResult.ToUpper().Contains("GAIN"))
                        {
                            // For 'Gain +3 Wheat', the second word '+3' gives 3, and removing
                            // Gain, + and 3 leaves 'Wheat'.
                            int quantity = int.Parse(eventResult.Split(' ')[1].Split('+')[1]);
                            string item = eventResult.Replace("Gain", string.Empty).Replace("+", string.Empty).Replace(quantity.ToString(), string.Empty).Trim();

                            inventory.AddItem(item, quantity);
                        }

                        if(eventResult.ToUpper().Contains("GOLD"))
                        {
                            // For gains, the amount is the second word after its plus sign; a
                            // RANDOM(min/max) amount is rolled and written back into the result
                            // text for the popup.
                            if(eventResult.ToUpper().Contains("+"))
                            {
                                string eventResultAmount = eventResult.Split(' ')[1].Split('+')[1];

                                if(eventResultAmount.Contains("RANDOM"))
                                {
                                    int min = int.Parse(eventResultAmount.Split('/')[0].Split('(')[1]);
                                    int max = int.Parse(eventResultAmount.Split('/')[1].Split(')')[0]);
                                    // For example, RANDOM(10/30) parses min 10 and max 30, and the
                                    // integer Range yields 10 to 29.
                                    int randomAmount = UnityEngine.Random.Range(min, max);

                                    // Money goes to the owner's CharacterBase, or to the parent
                                    // Town's wealth when nobody owns the building.
                                    if(building.primaryOwner)
                                    {
                                        building.primaryOwner.GetComponent<CharacterBase>().AddMoney(randomAmount);

                                    }

                                    else
                                    {
                                        GetComponentInParent<Town>().wealth += randomAmount;
                                    }

                                    eventResults[eventResults.IndexOf(eventResult)] = "+" + randomAmount + " Gold";
                                }

                                else
                                {
                                    if(building.primaryOwner)
                                    {
                                        building.primaryOwner.GetComponent<CharacterBase>().AddMoney(int.Parse(eventResultAmount));
                                    }

                                    else
                                    {
                                        GetComponentInParent<Town>().wealth += int.Parse(eventResultAmount);
                                    }
                                }
                            }

                            if(eventResult.ToUpper().Contains("-"))
                            {
                                // For losses, the amount is the first word after its minus sign,
                                // so '-40 Gold' takes 40.
                                string eventResultAmount = eventResult.Split(' ')[0].Split('-')[1];

                                if(eventResultAmount.Contains("RANDOM"))
                                {
                                    int min = int.Parse(eventResultAmount.Split('/')[0].Split('(')[1]);
                                    int max = int.Parse(eventResultAmount.Split('/')[1].Split(')')[0]);
                                    int randomAmount = UnityEngine.Random.Range(min, max);

                                    if(building.primaryOwner)
                                    {
                                        building.primaryOwner.GetComponent<CharacterBase>().SubtractMoney(randomAmount);
                                    }

                                    else
                                    {
                                        GetComponentInParent<Town>().wealth -= randomAmount;
                                    }

                                    eventResults[eventResults.IndexOf(eventResult)] = "-" + randomAmount + " Gold";
                                }

                                else
                                {
                                    if(building.primaryOwner)
                                    {
                                        building.primaryOwner.GetComponent<CharacterBase>().SubtractMoney(int.Parse(eventResultAmount));
                                    }

                                    else
                                    {
                                        GetComponentInParent<Town>().wealth -= int.Parse(eventResultAmount);
                                    }
                                }
                            }
                        }

                        if(eventResult.ToUpper().Contains("PRODUCTION"))
                        {
                            // The first word is the modifier, and the fifth word cut at its first
                            // 's' is the day count; both are applied to every item currently in
                            // production.
                            float amount = float.Parse(eventResult.Split(' ')[0]);
                                int chosenDays = int.Parse(eventResult.Split(' ')[4].Split('s')[0]);

                            foreach(ItemProduction itemProduction in production.currentProduction)
                            {
                                itemProduction.ApplyEventMod(amount, chosenDays);
                            }
                        }
                    }

                    // Rejoins the results with ', ' between them and none after the last, so
                    // rolled gold amounts appear in the popup.
                    int joined = 0;
                    foreach(string result in eventResults)
                    {
                        eventResultsMessage += result;

                        if(++joined < eventResults.Count)
                        {
                            eventResultsMessage += ", ";
                        }
                    }

                    // Only the player's buildings notify; the popup points at the chosen worker,
                    // or else at the building.
                    if(building && building.primaryOwner && building.primaryOwner.CompareTag("Player"))
                    {
                        if(worker != null)
                        {
                            Notifications.PopupNotification(eventTitle, eventMessage + "\n\n" + eventResultsMessage, worker.position);
                        }

                        else
                        {
                            Notifications.PopupNotification(eventTitle, eventMessage + "\n\n" + eventResultsMessage, transform.position);
                        }
                    }
                }
            }
        }
    
        // Reached when the loop condition fails, not when StopEvents stops the coroutine.
        doing = false;
    }
}
