/*
 * Carries out the player's choice from a radial menu button, where interactionToDo names the
 * action. That name decides whether the player gets a task, a dog gets an order, or a selection
 * panel opens. With no position, the target comes from the clicked caller or its Building; with a
 * position, the task is sent to that point instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// A menu entry that displays at the Component position that was clicked
/// </summary>
public class Interaction : AbstractRadialMenuItem
{
    public override void CommandMethod(InteractionDisplay caller, Vector3 _pos = default(Vector3)) // Called when Button is clicked
    {
        if(caller != null)
        {
            // Vector3.zero counts as no position, which is what menus opened by right-clicking an
            // object pass.
            if(_pos == default(Vector3))
            {
                Player player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
                Building building = null;
                
                if(caller.GetComponent<Building>())
                {
                    building = caller.GetComponent<Building>();
                }

                // GetComponentInParent starts at the caller itself, so both lookups agree when the
                // caller has a Building; otherwise an ancestor's Building is used.
                if(caller.GetComponentInParent<Building>())
                {
                    building = caller.GetComponentInParent<Building>();
                }

                if(interactionToDo == "Sit" || interactionToDo == "Pray")
                {
                    player.SetTask(building.FindSeat(), interactionToDo, default(Vector3));
                }

                else if(interactionToDo == "Sleep")
                {    
                    player.SetTask(building.FindBed(), interactionToDo, default(Vector3));
                }

                else if(interactionToDo == "Eat")
                {
                    player.SetTask(building.FindSeat(), "Eat", default(Vector3));
                }

                else if(interactionToDo == "Supervise")
                {
                    player.SetTask(building.transform, "Supervise", default(Vector3));
                }

                else if(interactionToDo == "Fish")
                {
                    // Random.Range with ints excludes the top value, so one of the child points
                    // Point1 to Point4 is picked.
                    player.SetTask(caller.transform.Find("Point" + UnityEngine.Random.Range(1,5)), interactionToDo, default(Vector3));
                }

                else if(interactionToDo == "Extinguish Fire")
                {
                    // Sends the player to collect water at a well, so at least one object tagged
                    // "Well" must exist; CollectWater then carries it to the nearest fire.
                    player.SetTask(Util.FindClosest(GameObject.FindGameObjectsWithTag("Well"), caller.transform).transform, "Collect Water", default(Vector3));
                }

                else if(interactionToDo == "Dog Follow")
                {
                    // Dog orders go to the caller's AnimalManager: Follow targets the player,
                    // Patrol passes the player's current position, and the rest pass neither.
                    caller.GetComponent<AnimalManager>().DoAction("Follow", player.transform, default(Vector3));
                }

                else if(interactionToDo == "Dog Home")
                {
                    caller.GetComponent<AnimalManager>().DoAction("GoHome", null, default(Vector3));
                }

                else if(interactionToDo == "Dog Patrol")
                {
                    caller.GetComponent<AnimalManager>().DoAction("Patrol",null, player.transform.position);
                }

                else if(interactionToDo == "Dog Stay")
                {
                    caller.GetComponent<AnimalManager>().DoAction("Stay",null, default(Vector3));
                }

                else if(interactionToDo == "Select")
                {
                    // Selecting part of a building selects the whole building.
                    if(building)
                    {
                        GameObject.FindObjectOfType<Interface>().OpenSelection(building.transform, false);
                    }

                    else
                    {
                        GameObject.FindObjectOfType<Interface>().OpenSelection(caller.transform, false);
                    }
                }
                        
                else
                {
                    // Any other action name becomes a task on the clicked object itself.
                    player.SetTask(caller.gameObject.transform, interactionToDo, default(Vector3));
                }
            }
        }

        // Runs for menus opened at a point; the task carries interactionToDo together with that
        // world position.
        if(_pos != default(Vector3))
        {
            Player player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
            player.SetTask(caller.transform, interactionToDo, _pos);
        }
    }
}
