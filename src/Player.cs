using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;

public class Player : CharacterNav

{
    int mouseClicks = 0; //How many times you have clicked on the terrain. Used for determining if you want to run at a spot or walk.
    bool mouseClicksStarted = false; //If your mouse has clicked once, it will stay true and start a coroutine counting up to two for running. Until that time we wont start another one.

    public float supervisorTimeOut;
    public float flirtTimeOut;
    public float talkTimeOut;

    RadialMenu radialMenu;

    // Use this for initialization
    void Start()
    {
        //Set up the GUI for buildings in town.
        GameObject.Find("GUI").GetComponent<Interface>().ClearBuildings();
        // Guards against a town with no market for this faction.
        if (GameObject.FindGameObjectWithTag("Market - " + town.faction))
            GameObject.Find("GUI").GetComponent<Interface>().AddBuilding(Util.FindClosest(GameObject.FindGameObjectsWithTag("Market - " + town.faction), transform).gameObject);
        chBase = GetComponent<CharacterBase>();

        GameObject[] markets = GameObject.FindGameObjectsWithTag("Market - " + town.faction);
        foreach (GameObject market in markets)
        {
            // The closest market was already added above. Merchant camps are left out.
            if (market != Util.FindClosest(GameObject.FindGameObjectsWithTag("Market - " + town.faction), transform).gameObject)
                if (!market.GetComponent<MerchantCamp>())
                    GameObject.Find("GUI").GetComponent<Interface>().AddBuilding(market);
        }
        foreach (Building build in property)
        {
            GameObject.Find("GUI").GetComponent<Interface>().AddBuilding(build.gameObject);
        }

        if(Util.loading)
            Load(Util.gameToLoad + "?tag=" + GetID() + "_");
        else
        {
            nav.Warp(house.transform.Find("ExternalSpawn").position); //Classes that inherit character base use the house spot for their (used to be) inside location, now they spawn outside.
            transform.LookAt(-transform.position); //Just make ourselves look at the map center.
            GhostFreeRoamCamera.WarpToLocation(transform.position);
        }

        if (walkAnimation == -1)
        {
            // -1 means no walk style was set. The integer range gives 0 to 3.
            walkAnimation = UnityEngine.Random.Range(0, 4);
            anim.SetInteger("Walk Animation", walkAnimation);
        }

        if (idleAnimation == -1)
        {
            // The integer range gives idle styles 0 to 2.
            idleAnimation = UnityEngine.Random.Range(0, 3);
            anim.SetInteger("Idle Animation", idleAnimation);
        }

        radialMenu = GameObject.Find("GUI").transform.Find("DynamicUI/RadialMenu").GetComponent<RadialMenu>();

        jobTitle = "Player";
        StartCoroutine(StaggeredNavUpdate());
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (player && !dead)
        {
            if(kill)
            {
                // Both components' coroutines are stopped before Die so no running task continues
                // on a dead character.
                StopAllCoroutines();
                GetComponent<CharacterBase>().StopAllCoroutines();
                Die();
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                running = !running;
            }

            //LOS - If anyone with a guard tag sees us, we are caught.
            if (los && los.enabled && los.SeeByTag("Guard"))
            {
                criminalRecord.Add(action);
                Transform guard = Util.FindClosest(GameObject.FindGameObjectsWithTag("Guard"), transform);
                // A guard already keeping the peace is not given the task again.
                if (guard.GetComponent<AIManager>().action != "Keep Peace")
                {
                    guard.GetComponent<AIManager>().Follow(transform);
                    guard.GetComponent<AIManager>().SetTask("Keep Peace");
                    guard.GetComponent<AIManager>().NavigateTo(transform.position, 2, "Keep Peace");
                }
                // Disabled after the first sighting, so the record entry and the guard dispatch
                // happen once, not every frame.
                los.enabled = false;
            }


            //Walking/Running
            if(Input.GetMouseButtonDown(1) && !EventSystem.current.IsPointerOverGameObject() && !GameObject.FindWithTag("LocationMarkerSub") && !GameObject.FindWithTag("AreaMarker") && !GhostFreeRoamCamera.firstPerson)
            {
                RaycastHit hit;
                // 2 << n equals 1 << (n + 1), so this mask selects layers 10 through 14, not 9
                // through 13.
                if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 2 << 9 | 2 << 10 | 2 << 11 | 2 << 12 | 2 << 13))
                {
                    if (hit.transform.gameObject.layer == 4)
                        return;
                    mouseClicks++;
                    // Only one CheckWalk runs at a time. Later clicks during its window only add
                    // to the count it reads.
                    if (mouseClicksStarted)
                        return;
                    mouseClicksStarted = true;
                    StartCoroutine(CheckWalk(hit));
                }
            }

            //Manage the timeout on supervisor action.
            if (supervisorTimeOut > 0)
                supervisorTimeOut -= Time.deltaTime;

            if (flirtTimeOut > 0)
                flirtTimeOut -= Time.deltaTime;

            if (talkTimeOut > 0)
                talkTimeOut -= Time.deltaTime;

            //While sleeping in a bed time is sped up. If you select another
            //task immediately after sleeping it puts your timescale back to normal.
            if (interaction) //When interaction is not null, we are doing something...
            {
                if (interaction.name == "Bed")
                {
                    // A time scale of 0 is left alone so a paused game stays paused while
                    // sleeping.
                    if(Time.timeScale != 0)
                    {
                        if(anim.GetBool("Sleeping"))
                            Time.timeScale = 3;
                        else
                            Time.timeScale = 1;
                    }
                }
                else if (Time.timeScale == 3)
                    Time.timeScale = 1;
            }
            else if (Time.timeScale == 3) //Otherwise we are not doing anything, so time goes back to normal.
                Time.timeScale = 1;

            //If we are pregnant then see if we need to have bebeh.
            if (pregnant && babyDue == weather.season.ToString() + " - " + time.year + " - " + time.GetHour())
                CreateChild(1);

            // Skipped while loading, so a game part way through loading cannot trigger bankruptcy.
            if (GetMoney() <= 0 && !Util.loading)
            {
                Notifications.PopupNotification("Bankrupt", "Your coffers are empty and anyone who works for you will now quit their job. A stranger has given you 200 gold in hopes that you can get back on your feet.", Vector3.zero);
                foreach(Building build in property)
                {
                    if(build.GetComponent<Work>())
                    {
                        // A copy is iterated so the loop stays valid if Fire changes the employees
                        // list.
                        foreach(GameObject emp in new List<GameObject>(build.GetComponent<Work>().employees))
                        {
                            build.GetComponent<Work>().Fire(emp);
                        }
                        FindObjectOfType<Interface>().UpdateBuildings();
                    }
                }
                // Setting money to 200 makes this branch fire once per bankruptcy, not every
                // frame.
                SetMoney(200);
            }

            if(family.socialClass == "Kotsetla")
            {
                // Promotion happens only from Kotsetla, at more than 15000 money or at 4 or more
                // properties.
                if(GetMoney() > 15000 || property.Count > 3)
                {
                    family.socialClass = "Geneat";
                    family.maxProperty = 10;
                    Notifications.HiddenNotification("SOCIAL CLASS", "Your family's rise to prosperity has been noticed by those around you. Your family now has the social class of Geneat. With this new class you are entited to own more land, and any attempts you make to gain a position of power will be noticed.", Vector3.zero);
                }
            }
        }
	}
    /// <summary>
    /// Set what interaction to perform (action), what interaction to interact with and if you need to go somewhere else to perform this then _pos will be used.
    /// </summary>
    public void SetTask(Transform _interaction, string _action, Vector3 _pos = new Vector3())
    {
        busy = true;
        // The reset runs before the new action and interaction are stored, so it acts on the
        // previous task.
        ResetCharacter();
        action = _action;
        interaction = _interaction;

        // Talk actions also need the target set up. DoTask only starts the talk once the target's
        // interaction points back at us.
        if (_action == "Chat" || _action == "Yell" || _action == "Flirt" || _action == "Kiss" || _action == "Marriage" || _action == "Punch" || _action == "Ask Sex")
            SetupTalkTo(interaction);

        if (action == "Beg" || action == "Entertain" || action == "Pickpocket"|| action == "Waylay")
        {
            // The zero vector means no position was passed, so a target exactly at the world
            // origin is treated as not given.
            if (_pos == new Vector3())
                NavigateTo(interaction.position, 3);
            else
                NavigateTo(_pos);
        }
        else if (action == "Light Fire" || action == "Break In")
        {
            if (!interaction.Find("WindowSpot"))
                NavigateTo(interaction.position);
            else
                NavigateTo(interaction.Find("WindowSpot").position);
        }
        else if (action == "Grieve")
        {
            if (interaction.Find("Grave"))
                NavigateTo(interaction.Find("Grave").position, 3);
            else
                NavigateTo(interaction.position);
        }
        else if (action == "Enter")
        {
            NavigateTo(interaction.Find("InternalSpawn").position);
        }
        else if(action == "Follow")
        {
            Follow(_interaction);
            // Cleared so that DoTask does nothing for Follow and no interaction stays held.
            interaction = null;
        }
        else if(action == "Collect Water")
        {
            // The given interaction is replaced with the well closest to the player.
            interaction = Util.FindClosest(GameObject.FindGameObjectsWithTag("Well"), transform);
            NavigateTo(interaction.position, 2);
        }
        else
            NavigateTo(interaction.position, 1);
    }
    /// <summary>
    /// Perform the action that was set.
    /// </summary>
    public void DoTask()
    {
        if(interaction) //Just incase something didnt work out.
        {
            // Supervise falls through to the checks below, so a seat or bed interaction is still
            // used.
            if(action == "Supervise")
            {
                SuperviseWorkers();
            }
            //If we are supposed to be sitting, we start that animation and lock ourselves into the seat.
            if (interaction.name == "Seat")
            {
                anim.SetBool("Sitting", true);
                transform.eulerAngles = interaction.eulerAngles;
                transform.position = interaction.position;
                interaction.tag = "InUse";
                // Warmth comes from a Fire Pit upgrade, a lit FirePit, or a building tagged
                // Tavern.
                if (interaction.GetComponentInParent<Building>().activeUpgrades.Contains("Fire Pit") || (interaction.GetComponentInParent<FirePit>() && interaction.GetComponentInParent<FirePit>().fireStarted) || interaction.GetComponentInParent<Building>().CompareTag("Tavern"))
                {
                    GetComponent<Health>().ApplyBuff(new HealthBuff(HealthBuff.buffs.Warm, 120));
                }
            }
            else if (interaction.name == "Bed")//Same as sitting, but we lie down in the bed.
            {
                Vector3 spot = Vector3.zero;
                if(interaction.Find("BedNice"))
                {
                    if (interaction.Find("BedNice").gameObject.activeSelf)
                    {
                        spot = interaction.Find("BedNice").position;
                        // The nicer bed model needs the body raised 0.2 so it lies on top of the
                        // bed.
                        spot.y += 0.2f;
                    }
                    else
                        spot = interaction.position;
                }
                else
                    spot = interaction.position;
                transform.position = spot;
                transform.eulerAngles = interaction.eulerAngles;
                anim.SetBool("Sleeping", true);
                // Tagged InUse while occupied.
                interaction.tag = "InUse";
                if (interaction.GetComponentInParent<Building>().activeUpgrades.Contains("Better Beds"))
                {
                    GetComponent<Health>().ApplyBuff(new HealthBuff(HealthBuff.buffs.WellRested, 200));
                }
                if (interaction.GetComponentInParent<Building>().activeUpgrades.Contains("Fire Pit"))
                {
                    GetComponent<Health>().ApplyBuff(new HealthBuff(HealthBuff.buffs.Warm, 120));
                }
            }

            // Food bought at a tavern is eaten there, as food at home is.
            if (action == "Eat" || action == "Buy Food")
                GetFoodToEat();

            if (action == "Beg")
            {
                gameObject.AddComponent<Beggar>();
                anim.SetBool("Beg", true);
            }

            if (action == "Pickpocket")
            {
                gameObject.AddComponent<Thief>();
            }

            if (action == "Entertain")
            {
                gameObject.AddComponent<Minstrel>();
                anim.SetBool("Instrument", true);
                EquipTool("Lute");
            }

            if (action == "Forage")
            {
                transform.LookAt(interaction);
                currentRoutine = StartCoroutine(Forage());
            }

            if (action == "Fish")
            {
                EquipTool("Fishing Rod");
                PlayCharAnimation("Fishing Cast");
                transform.LookAt(new Vector3(interaction.parent.position.x, transform.position.y, interaction.parent.position.z));
                currentRoutine = StartCoroutine(CatchFish());
            }

            if (action == "Break In")
            {
                currentRoutine = StartCoroutine(BreakIn());
            }

            if (action == "Extinguish Fire")
            {
                currentRoutine = StartCoroutine(ExtinguishFire());
            }

            if (action == "Collect Water")
            {
                currentRoutine = StartCoroutine(CollectWater());
            }

            if (action == "Light Fire")
            {
                currentRoutine = StartCoroutine(LightFire());
            }

            if (action == "Grieve")
            {
                PlayCharAnimation("Crying");
                transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
                // The integer Random.Range excludes its upper bound, so this waits 10 to 29.
                currentRoutine = StartCoroutine(WaitThenStop(UnityEngine.Random.Range(10, 30)));
            }
            
            if (action == "Chat" || action == "Yell" || action == "Flirt" || action == "Kiss" || action == "Marriage" || action == "Punch" || action == "Ask Sex")
            {
                // The talk proceeds only if the target is also facing us through its own
                // interaction. Otherwise nothing happens.
                if (interaction.GetComponent<CharacterBase>().interaction == transform)
                {
                    if (action == "Chat" || action == "Yell" || action == "Punch")
                        talkTimeOut = 30;
                    interaction.GetComponent<AIManager>().SetTask("Talk", true);
                    if (action == "Flirt" || action == "Kiss" || action == "Ask Sex")
                        flirtTimeOut = 120;
                    currentRoutine = StartCoroutine(TalkInteractions(action));

                }
            }

            if(action == "Reproduce")
            {
                currentRoutine = StartCoroutine(AnimalPlanet());
            }

            if(action == "Waylay")
            {
                gameObject.AddComponent<Waylay>();
                PlayCharAnimation("Waylay Trap");
            }

            if(action == "Waylay Target")
            {
                currentRoutine = StartCoroutine(Waylay());
            }
        }
    }

    void SuperviseWorkers()
    {
        PlayCharAnimation("Supervise");
        foreach(ItemProduction prod in interaction.GetComponentsInChildren<ItemProduction>())
        {
            prod.ApplyBuff(ItemProduction.buffs.Supervise);
        }
        // Counts down in Update from 160 seconds.
        supervisorTimeOut = 160;
        // The selection panel is reopened only when it is already showing this building, so it
        // shows the new state.
        if (FindObjectOfType<Interface>().viewing && FindObjectOfType<Interface>().viewing == interaction.gameObject)
            FindObjectOfType<Interface>().OpenSelection(interaction);
    }

    IEnumerator CheckWalk(RaycastHit _hit)
    {
        float heldTime = 0;
        //Since we check in the update, we make sure that the button is held down 0.2 seconds longer before saying we are not walking but keeping the mouse here
        yield return new WaitForSeconds(0.2f);
        // heldTime counts 0.05 second ticks. The loop ends when the button is released or heldTime
        // reaches 6, about 0.55 seconds after the click counting the pause at 0.2.
        while(Input.GetMouseButton(1) && heldTime <= 5)
        {
            //We use this for the cursor changing to a hover as well. Just to be safe.
            yield return new WaitForSeconds(0.05f);
            heldTime++;
            // After 4 ticks of holding, roughly 0.4 seconds, the cursor flashes the hover image,
            // and the release will open a menu instead of walking.
            if (heldTime > 3)
            {
                Cursor.SetCursor(Resources.Load<Texture2D>("GUI/Cursors/hover cursor 2"), Vector2.zero, CursorMode.Auto);
                yield return new WaitForSeconds(0.1f);
                Cursor.SetCursor(GameObject.FindWithTag("Utility").GetComponent<Util>().cursor, Vector2.zero, CursorMode.Auto);
            }
        }
        // A release within 3 ticks counts as a click. Any extra clicks in this window raised
        // mouseClicks, so a double click makes the player run.
        if(heldTime <= 3) //If this happened then check to see if we were holding the mouse, otherwise we want to open the RadialMenu.
        {
            if(!RadialMenu.menuActive)
            {
                // Clicks on buildings or characters do not move the player, but they still set the
                // running flag below.
                if (!_hit.transform.GetComponent<Building>() && !_hit.transform.GetComponent<CharacterBase>())
                {
                    //First remove the marker, theres only one of these but using the tag makes things safe and better in the future if people want to add more than one for some reason.
                    if (GameObject.FindWithTag("LocationMarker"))
                        Destroy(GameObject.FindWithTag("LocationMarker"));
                    ResetCharacter();
                    //Walk to the specified spot and make the marker after navigation has called. Since this doesnt hook into the navigation code to say WHERE to put the marker we have it double check itself.
                    GameObject newMarker = Instantiate(Resources.Load("Player/LocationMarker"), NavigateTo(_hit.point), Quaternion.identity) as GameObject;
                    newMarker.transform.position = new Vector3(newMarker.transform.position.x, newMarker.transform.position.y + 0.1f, newMarker.transform.position.z);
                    // Tilts the marker to lie flat against the surface that was hit.
                    newMarker.transform.rotation = Quaternion.FromToRotation(transform.forward, _hit.normal) * transform.rotation;
                }
                if (mouseClicks > 1)
                    running = true;
                else
                    running = false;
            }
        }
        else //Otherwise they want to open the RadialMenu
        {
            // The anywhere menu opens only when the hit object has both an InteractionDisplay and
            // a Terrain.
            if(_hit.transform.GetComponent<InteractionDisplay>() && _hit.transform.GetComponent<Terrain>())
                _hit.transform.GetComponent<InteractionDisplay>().OpenAnywhereMenu(_hit.point);
        }
        // These are reset last, so Update can start the next CheckWalk only after this one has
        // finished.
        mouseClicksStarted = false;
        mouseClicks = 0;
    }
}
