/*
 * Builds and shows the right-click radial menu for a world object. Each right click copies the
 * object's button prefabs from its InteractionMenuItems asset. It then removes, adds and enables
 * buttons according to the Building or CharacterBase it finds and the player's state, and hands
 * the result to RadialMenu with itself as caller. The chosen button later calls back into
 * Interaction with this display. The hover cursor is set while the mouse is over the object and
 * restored when it leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Displays InteractionItems on a AbstractHoverHandler compenent
/// Set this script in the editor to the list of GameObjects to be take into account and the parent menu item
/// </summary>
public class InteractionDisplay : AbstractHoverHandler
{
    /// <summary>
    /// Must be set in the editor; Awake throws when it is missing.
    /// </summary>
    [SerializeField] InteractionMenuItems MenuOptions;              // Populate this in the edit: ScriptableObject

    Texture2D cursor;

    Color NormalColour = Color.red;         // As an example
    Color HoverColour = Color.green;    // As an example

    Material _debugMat;

    protected override void Awake()
    {
        base.Awake();

        _debugMat = null;

        if (MenuOptions == null)
            throw new MissingReferenceException("No InteractionMenuItems ScriptableObject attached to: " + gameObject.name);
        
        // Loaded once here and applied on every OnMouseOver frame.
        cursor = Resources.Load<Texture2D>("GUI/Cursors/hover cursor 2");
    }

    /// <summary>
    /// Display menu at the given position
    /// NB: does not depend on a AbstractHoverHandler
    /// </summary>
    public void OpenAnywhereMenu(Vector3 _pos)
    {
        // Closing first makes the new menu replace any open one.
        RadialMenu.Close(); // close existing menu
        var Options = new List<GameObject>();
        // Copied like the right-click path, though no filtering is applied here; the position
        // passed on makes Interaction send the task to that point.
        Options.AddRange(MenuOptions.Interactions);
        
        if(Options.Count > 0)
        {
            RadialMenu.DisplayMenu(this, Options, _pos);
        }
    }

    /// <summary>
    /// Unity3d callback
    /// Called every frame while the mouse is over the collider
    /// </summary>
    protected void OnMouseOver()
    {   
        // Skips while the pointer is over UI or the camera is in first-person mode, so menus only
        // open from the world view.
        if (!EventSystem.current.IsPointerOverGameObject() && !GhostFreeRoamCamera.firstPerson)
        {
            // Terrain objects keep the normal cursor and never open a menu.
            if(!GetComponent<Terrain>())
            {
                Cursor.SetCursor(cursor, Vector2.zero, CursorMode.Auto);       
            }

            Building building = null;

            // GetMouseButtonUp is true only on the frame the right button is released, so holding
            // it does not reopen the menu every frame.
            if (Input.GetMouseButtonUp(1) && !GetComponent<Terrain>())  // Right click
            {                                           // Close any existing menus that may have opened before displaying
                RadialMenu.Close();
                var options = new List<GameObject>();       // Copy all the options into a new list
                // The filtering works on a copy, because the removals and additions below would
                // otherwise change the asset's own list for every object sharing it.
                options.AddRange(MenuOptions.Interactions);

                if(GetComponent<Building>())
                {
                    building = GetComponent<Building>();
                }

                // As in Interaction, GetComponentInParent checks this object first, so its own
                // Building is kept when it has one.
                if(GetComponentInParent<Building>())
                {
                    building = GetComponentInParent<Building>();
                }
                
            
                if(building)
                {
                    // Each Remove matches the button by reference to the prefab loaded from
                    // Resources, so MenuOptions must list those same prefab assets; removing a
                    // button that is absent does nothing.
                    if(!building.canGoInside)
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Enter"));
                    }

                    // On the player's own building, Break In and Start Fire are removed, and
                    // Supervise is offered if the building can produce anything.
                    if(building.primaryOwner && building.primaryOwner == GameObject.FindGameObjectWithTag("Player"))
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Break In"));
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Start Fire"));

                        if(building.GetComponent<Production>() && building.GetComponent<Production>().canProduce.Count > 0)
                        {
                            options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Supervise"));

                            // Supervise is enabled only while something is being produced, the
                            // work's production has started and the player's supervisorTimeOut has
                            // run out. The flag is written on the prefab held in the list, so it
                            // is set one way or the other on every right click.
                            if(building.GetComponent<Production>().currentProduction.Count > 0 && GameObject.FindGameObjectWithTag("Player").GetComponent<Player>().supervisorTimeOut <= 0 && building.GetComponent<Work>().productionStarted)
                            {
                                options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Supervise"))].GetComponent<Button>().interactable = true;
                            }

                            else
                            {   
                                options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Supervise"))].GetComponent<Button>().interactable = false;
                            }
                        }
                    }

                    // Outside Social buildings, Sleep and Sit are left only on the player's own
                    // buildings.
                    if(!building.CompareTag("Social"))
                    {            
                        if(!building.primaryOwner || building.primaryOwner != GameObject.FindGameObjectWithTag("Player"))
                        {
                            options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Sleep"));
                            options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Sit"));
                        }
                    }

                    if(building.GetComponent<Church>())
                    {
                        options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Pray"));
                    }

                    if(building.CompareTag("Tavern"))
                    {
                        options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Buy Food"));
                    }

                    // Eat is added once, on the first inventory item whose name is in
                    // Util.foodsToBuy, for houses the player owns.
                    if(building.CompareTag("House") && building.primaryOwner && building.primaryOwner.CompareTag("Player"))
                    {
                        foreach(InventoryItem inventoryItem in building.GetComponent<Inventory>().inventory)
                        {
                            if(Util.foodsToBuy.Contains(inventoryItem.itemName))
                            {
                                options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Eat"));
                                break;
                            }
                        }
                    }

                    // Enter is hidden while the building's inside camera is already active.
                    if(building.insideCameraActive)
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Enter"));
                    }

                    // Break In and Start Fire are withheld from destroyed or burning buildings and
                    // from any type other than House or Business; Start Fire also needs a Burnable
                    // child.
                    if(building.destroyed || building.GetComponent<Fire>())
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Break In"));
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Start Fire"));
                    }

                    if(building.buildingType.ToString() != "House" && building.buildingType.ToString() != "Business")
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Break In"));
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Start Fire"));
                    }

                    // Extinguish Fire only appears on burning buildings.
                    if(!building.GetComponent<Fire>())
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Extinguish Fire"));
                    }

                    // Sleep and Sit need at least one bed or seat, whatever the ownership rules
                    // above left.
                    if(building.beds.Count == 0)
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Sleep"));
                    }

                    if(building.seats.Count == 0)
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Sit"));
                    }

                    if(!building.GetComponentInChildren<Burnable>())
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Start Fire"));
                    }
                }
            
                // For characters, MenuOptions must contain the Flirt, Yell, Punch and Chat
                // buttons, since the IndexOf results are used directly as indices.
                if(GetComponent<CharacterBase>())
                {   
                    Player player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
                    CharacterBase character = GetComponent<CharacterBase>();

                    // Flirt is disabled while the player's flirtTimeOut is running or the
                    // character is busy.
                    if(player.flirtTimeOut > 0 || character.busy)
                    {
                        options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Flirt"))].GetComponent<Button>().interactable = false;
                    }

                    else
                    {   
                        options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Flirt"))].GetComponent<Button>().interactable = true;
                    }

                    // Yell and Punch stay usable on busy characters doing one of the listed
                    // actions, but a career thief's thieving, as long as the talk timeout has run out.
                    if(player.talkTimeOut > 0 || (character.busy && character.action != "Entertain" && character.action != "Pickpocket" && character.action != "Beg" && character.action != "Break In" && character.action != "Patrol" && character.action != "Waylay") || (character.busy && character.jobTitle == "Career Thief" && (character.action == "Break In" || character.action == "Pickpocket" || character.action == "Waylay")))
                    {
                        options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Yell"))].GetComponent<Button>().interactable = false;
                        options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Punch"))].GetComponent<Button>().interactable = false;
                    }

                    else if(player.talkTimeOut  <= 0 && (!character.busy || character.action == "Entertain" || character.action == "Patrol" || character.action == "Beg" || (character.jobTitle != "Career Thief" && (character.action == "Break In" || character.action == "Pickpocket" || character.action == "Waylay"))))
                    {
                        options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Yell"))].GetComponent<Button>().interactable = true;
                        options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Punch"))].GetComponent<Button>().interactable = true;
                    }

                    // Chat is enabled only when talkTimeOut has run out and the character is idle
                    // or patrolling.
                    if(player.talkTimeOut > 0 || (character.busy && character.action != "Patrol"))
                    {
                        options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Chat"))].GetComponent<Button>().interactable = false;
                    }

                    else if(player.talkTimeOut  <= 0 && (!character.busy || character.action == "Patrol"))
                    {
                        options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Chat"))].GetComponent<Button>().interactable = true;
                    }

                    // Under-16 characters lose Punch here and Flirt below.
                    if(character.age < 16)
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Punch"));
                    }

                    // A character with any spouse skips the else block, so Kiss is never added
                    // twice when the spouse is the player. For example, a relationship of 80 adds
                    // Kiss only, and 90 adds both Kiss and Marriage.
                    if(player.gender == character.gender || character.celibate || character.age < 16 || character.spouse)
                    {
                        options.Remove(Resources.Load<GameObject>("GUI/Buttons/Action-Flirt"));
                    }

                    else
                    {
                        if(player.GetComponent<RelationshipManager>().GetRelationship(gameObject) >= 70)
                        {
                            options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Kiss"));

                            if(player.flirtTimeOut > 0 || character.busy)
                            {
                                options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Kiss"))].GetComponent<Button>().interactable = false;
                            }

                            else
                            {   
                                options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Kiss"))].GetComponent<Button>().interactable = true;
                            }
                        }

                        if(player.GetComponent<RelationshipManager>().GetRelationship(gameObject) >= 85)
                        {
                            options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Marriage"));

                            // Marriage depends only on the character being free, not on the flirt
                            // timeout.
                            if(character.busy)
                            {
                                options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Marriage"))].GetComponent<Button>().interactable = false;
                            }

                            else
                            {   
                                options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Marriage"))].GetComponent<Button>().interactable = true;
                            }
                        }
                    }
                    

                    // The player's spouse always gets Kiss and Sex, both gated by flirtTimeOut and
                    // busy in the same way as Flirt.
                    if(character.spouse && character.spouse.gameObject == player.gameObject)
                    {
                        options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Kiss"));
                        options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Sex"));

                        if(player.flirtTimeOut > 0 || character.busy)
                        {
                            options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Kiss"))].GetComponent<Button>().interactable = false;
                        }

                        else
                        {   
                            options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Kiss"))].GetComponent<Button>().interactable = true;
                        }

                        if(player.flirtTimeOut > 0 || character.busy)
                        {
                            options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Sex"))].GetComponent<Button>().interactable = false;
                        }

                        else
                        {   
                            options[options.IndexOf(Resources.Load<GameObject>("GUI/Buttons/Action-Sex"))].GetComponent<Button>().interactable = true;
                        }
                    }

                    // Death replaces everything built so far with a single Grieve button; these
                    // late checks override all the filtering above.
                    if(character.dead)
                    {
                        options.Clear();
                        options.Add(Resources.Load<GameObject>("GUI/Buttons/Action-Grieve"));
                    }

                    // Clicking the player's own character gives an empty list, so no menu opens.
                    if(character == player)
                    {
                        options.Clear();
                    }
                }

                // Animals other than the player's companion never get a menu.
                if(GetComponent<AnimalManager>() && !CompareTag("CompanionPlayer"))
                {
                    options.Clear();
                }

                    // Disabled buttons swap sprites and enabled ones tint, so their look follows
                    // the interactable flags set above.
                    foreach(GameObject option in options)
                    {
                        if(!option.GetComponent<Button>().interactable)
                        {
                            option.GetComponent<Button>().transition = Selectable.Transition.SpriteSwap;
                        }

                        else
                        {
                            option.GetComponent<Button>().transition = Selectable.Transition.ColorTint;
                        }
                    }

                if(options.Count > 0)
                {
                    // No position is passed, so Interaction treats the click as aimed at this
                    // object.
                    RadialMenu.DisplayMenu(this, options);
                }
            }
        }   
    }

    /// <summary>
    /// Unity3d callback
    /// Restores the default cursor when the mouse leaves the collider
    /// </summary>
    protected void OnMouseExit()
    {
        // The default cursor comes from the Util component on the object tagged Utility; without
        // one, the hover cursor stays.
        if(GameObject.FindWithTag("Utility"))
        {
            Cursor.SetCursor(GameObject.FindWithTag("Utility").GetComponent<Util>().cursor, Vector2.zero, CursorMode.Auto);
        }
    }

}
