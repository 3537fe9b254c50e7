/*
 * Runs the daily behaviour of a non-player townsperson on top of CharacterNav: needs, jobs,
 * leisure, property, crime and town events. Start reads the task names from a text asset and sets
 * up either fresh needs or saved state, then launches two staggered coroutines. Update moves the
 * three needs every frame and reports crimes a guard can see, while StaggeredUpdate runs every 0.5
 * to 2.5 seconds as a watchdog that clamps needs, resets stuck characters and reacts to weather,
 * money and time. BeHuman chooses the next activity and sends the character off with NavigateTo
 * under a task name. DoTask, reached through SetTask, turns the current action into its on-site
 * behaviour by the action's position in the task list. The fields action, interaction, busy,
 * atWork and currentRoutine are shared by all these paths, and SetTask stops the running coroutine
 * before a new task begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Unity adds CustomCharacter, Inventory and InteractionPoints when this script is added to an
/// object, so the lookups of those components below find an instance.
/// </summary>
[RequireComponent(typeof(CustomCharacter))]
[RequireComponent(typeof(Inventory))]
[RequireComponent(typeof(InteractionPoints))]
public class AIManager : CharacterNav
{
    /// <summary>
    /// Task names read from the tasks text asset, one per line and trimmed. DoTask switches on the
    /// zero-based position of action in this list, so its case numbers depend on the line order of
    /// that asset; a name that is absent gives -1 and lands in the default case, which only logs
    /// it.
    /// </summary>
    ArrayList possibleTasks = new ArrayList();
    TextAsset tasks;

    /// <summary>
    /// Setup order matters here: components are cached and the task list is filled before needs,
    /// equipment and the two loops are started at the end.
    /// </summary>
    void Start()
    {
        // setLayer is read by the weather checks in StaggeredUpdate, so it must be cached before
        // that loop starts below.
        chBase = GetComponent<CharacterBase>();
        setLayer = GetComponent<SetLayer>();

        // If the asset cannot be loaded, the 'as' cast yields null and reading its text on the
        // next line throws before any other setup runs.
        tasks = Resources.Load("textData/tasks") as TextAsset;
        string _dataString = tasks.text;

        ArrayList _loadedData = new ArrayList();
        // Splitting on the first character of "\n" breaks the text at line feeds only; with CRLF
        // line endings each piece keeps a trailing carriage return, which the Trim below removes
        // so that IndexOf in DoTask matches the exact names.
        _loadedData.AddRange(_dataString.Split("\n"[0]));
        foreach(string s in _loadedData)
        {
            possibleTasks.Add(s.Trim());
        }

        // -1 marks an unset animation. A walk variant from 0 to 3 is picked, because Random.Range
        // with ints excludes the upper bound, and pushed to the Animator; the idle variant below
        // is picked from 0 to 2 the same way.
        if(walkAnimation == -1)
        {
            walkAnimation = Random.Range(0, 4);
            anim.SetInteger("Walk Animation", walkAnimation);
        }

        if(idleAnimation == -1)
        {
            idleAnimation = Random.Range(0, 3);
            anim.SetInteger("Idle Animation", idleAnimation);
        }

        // Guards are recognised by tag rather than by job title: the title is set here, and the
        // job location is the Town found above them in the hierarchy, so a guard object must sit
        // under a Town.
        if(CompareTag("Guard"))
        {
            jobTitle = "Guard";
            jobLocation = GetComponentInParent<Town>().transform;
        }

        // On a new game the needs start in fixed bands (hunger 80 to 90, energy 70 to 80, social
        // 80 to 100) and the character is warped inside its house, which requires house to be set
        // and to have an InternalSpawn child.
        if(!Util.loading)
        {
            hunger = Random.Range(80f, 90f);
            energy = Random.Range(70f, 80f);
            social = Random.Range(80f, 100f);

            nav.Warp(house.transform.Find("InternalSpawn").position);
            ResetCharacter("All");

            // Soldiers and guards get armour, split evenly between leather and chain, plus a
            // separate 30% chance of a hood.
            if(jobTitle == "Soldier" || CompareTag("Guard"))
            {
                if(Random.value <= 0.5f)
                {
                    EquipTool("Leather Armour", "Armour");
                }
                else
                {
                    EquipTool("Chain Armour", "Armour");
                }

                if(Random.value <= 0.3f)
                {
                    EquipTool("Leather Hood", "Hood");
                }
            }
        }
        else
        {
            // When loading, state is read under a key made of the game name, "?tag=", this
            // character's ID and an underscore, so the ID must be the same at save and load time.
            Load(Util.gameToLoad + "?tag=" + GetID() + "_");
        }

        // Dead characters never start the two staggered loops, so none of the watchdog checks run
        // for them.
        if(!dead)
        {
            StartCoroutine(StaggeredUpdate());
            StartCoroutine(StaggeredNavUpdate());
        }
    }

    /// <summary>
    /// Per-frame work is limited to the kill request, guard reporting and need drift; everything
    /// else waits for the slower StaggeredUpdate loop.
    /// </summary>
    void Update()
    {
        // kill is checked every frame. Coroutines are stopped on both this component and the
        // CharacterBase component before Die is called.
        if(kill)
        {
            StopAllCoroutines();
            GetComponent<CharacterBase>().StopAllCoroutines();
            Die();
        }

        //Keep Peace
        if(los && los.enabled && los.SeeByTag("Guard"))
        {
            // When the line-of-sight check sees a guard, whatever the current action is gets
            // recorded as a crime. los is disabled at the end of this block, so the sighting is
            // reported once rather than on every frame.
            criminalRecord.Add(action);

            // The nearest guard is dispatched unless it is already keeping peace. Follow, SetTask
            // and NavigateTo are called in that order, so the guard both tracks this character and
            // walks to it under Keep Peace.
            Transform closest = Util.FindClosest(GameObject.FindGameObjectsWithTag("Guard"), transform);
            if(closest.GetComponent<AIManager>().action != "Keep Peace")
            {
                closest.GetComponent<CharacterNav>().Follow(transform);
                closest.GetComponent<AIManager>().SetTask("Keep Peace");
                closest.GetComponent<AIManager>().NavigateTo(transform.position, 2, "Keep Peace");
            }

            los.enabled = false;
        }

        // Guards and the dead have fixed needs. Each need rises while its fufill flag is set and
        // falls otherwise, scaled by deltaTime into per-second rates: energy +0.48/−0.02, hunger
        // +1.0/−0.02, social +1.4/−0.08. For example social refills from 80 to 100 in about 14
        // seconds, while energy drains from 70 to 0 in about 3500 seconds. Values can pass 0 or
        // 100 here; StaggeredUpdate clamps them.
        if(!dead && !CompareTag("Guard"))
        {
            if(fufillEnergy)
            {
                energy += 0.004f * Time.deltaTime * 120;
            }
            else if(!fufillEnergy)
            {
                energy -= 0.004f * Time.deltaTime * 5;
            }

            if(fufillHunger)
            {
                hunger += 0.004f * Time.deltaTime * 250;
            }
            else if(!fufillHunger)
            {
                hunger -= 0.004f * Time.deltaTime * 5;
            }

            if(fufillSocial)
            {
                social += 0.004f * Time.deltaTime * 350;
            }
            else if(!fufillSocial)
            {
                social -= 0.004f * Time.deltaTime * 20;
            }
        }
    }

    /// <summary>
    /// Endless watchdog loop started from Start; it ends when StopAllCoroutines runs, as in the
    /// kill path of Update.
    /// </summary>
    IEnumerator StaggeredUpdate()
    {
        while(true)
        {
            // Each pass waits a random 0.5 to 2.5 seconds, so characters that started together
            // drift apart instead of all checking on the same frame.
            yield return new WaitForSeconds(Random.Range(0.5f, 2.5f));

            //Rogue Corral Worker
            if(weather.storm && interaction && currentRoutine != null && interaction.CompareTag("Corral") && currentToolRight.name == "Crook")
            {
                // A storm interrupts a corral worker holding the crook: the crook is destroyed,
                // the herding coroutine is stopped and cleared, the worker heads back to the
                // corral under the same action, every animal in it is sent home, and the corral is
                // tagged Free so CorralWorker can claim it again.
                Destroy(currentToolRight.gameObject);
                StopCoroutine(currentRoutine);
                currentRoutine = null;
                NavigateTo(interaction.position, 1, action);
                foreach(AnimalManager animal in interaction.GetComponentsInChildren<AnimalManager>())
                {
                    animal.DoAction("GoHome");
                }
                interaction.tag = "Free";
            }

            //Setup Guard
            if(CompareTag("Guard"))
            {
                // A torch is put away by day (hours 6 to 17) or in a storm; && binds tighter than
                // ||, so the storm alone is enough.
                if(currentToolLeft && currentToolLeft.name == "Torch")
                {
                    if(weather.storm || time.GetHour() >= 6 && time.GetHour() <= 17)
                    {
                        anim.SetBool("Torch", false);
                        Destroy(currentToolLeft.gameObject);
                    }
                }

                // At night (hours 0 to 5 and from 18) a guard with a free left hand takes a torch
                // unless a storm is on; the Animator bool is set together with the tool so the
                // pose matches.
                if(time.GetHour() <= 5 || time.GetHour() >= 18)
                {
                    if(!weather.storm && !currentToolLeft)
                    {
                        anim.SetBool("Torch", true);
                        EquipTool("Torch", "Left");
                    }
                }

                // A storm ends a patrol at once.
                if(weather.storm && action == "Patrol")
                {
                    ResetCharacter("All"); //Go home
                }

                //Failsafe
                if(onArrival == "Keep Peace" || action == "Keep Peace")
                {
                    // A guard on peace duty is reset when its target is gone or more than 100
                    // units away, so it stops chasing beyond that range.
                    if(!followTarget || (followTarget && Vector3.Distance(followTarget.transform.position, transform.position) > 100))
                    {
                        ResetCharacter("All"); //Go home
                    }
                }
            }

            //Failsafe
            if(action == "Extinguish Fire" || action == "Collect Water")
            {
                // Firefighting needs interaction to be a Fire or a Well-tagged object; if it was
                // destroyed or replaced by something else, the character is reset.
                if(!interaction || (interaction && !interaction.GetComponent<Fire>() && !interaction.CompareTag("Well")))
                {
                    ResetCharacter("All");
                }
            }

            if(becomeAdult)
            {
                // The flag is cleared before BecomeAdult is called, so the next pass does not call
                // it again.
                becomeAdult = false;
                BecomeAdult();
            }

            if(!dead && !CompareTag("Guard"))
            {
                //Clamp Needs
                energy = Mathf.Clamp(energy, 0, 100);
                // Clamping comes before the full check, so a need that overshot in Update reads
                // exactly 100 below.
                hunger = Mathf.Clamp(hunger, 0, 100);
                social = Mathf.Clamp(social, 0, 100);
                //Fufill Needs
                if(energy >= 100 || hunger >= 100 || social >= 100)
                {
                    // Full needs are set to 99 rather than 100, so the same value does not trip
                    // this check on the next pass. Characters in a conversation keep talking;
                    // everyone else is reset.
                    if(energy >= 100) { energy = 99; }
                    if(hunger >= 100) { hunger = 99; }
                    if(social >= 100) { social = 99; }

                    StopFufillment();
                    if(action != "Talk" && action != "TalkInitiate")
                    {
                        ResetCharacter("All");
                    }
                }

                //Tired - Fall asleep
                if(energy <= 0 && !busy)
                {
                    // A character whose energy reaches 0 while not busy is moved straight inside
                    // its house; social and hunger at 0 are raised to 20 so they do not stay at
                    // the floor.
                    if(social <= 0) { social = 20; }
                    if(hunger <= 0) { hunger = 20; }

                    nav.Warp(house.transform.Find("InternalSpawn").position);
                    ResetCharacter("All");
                }

                //Failsafe
                if(!Util.loading && action == "TalkInitiate" && talking && currentRoutine == null)
                {
                    // A TalkInitiate with talking still set but no routine running is a
                    // conversation that never started or already ended, and the reset clears it.
                    // This is skipped while a save is loading.
                    ResetCharacter("All");
                }

                //Adult Tasks
                if(age >= 16 && jobTitle != "Soldier")
                {
                    //No Money
                    if(GetMoney() <= 0 && !Util.loading)
                    {
                        // Bankruptcy: every owned building is put up for sale, after all staff of
                        // any workplace among them have been fired, and the character is given 800
                        // money.
                        Debug.Log(name + " has no money left!");

                        // Copies of property and employees are iterated, so the loops are not
                        // affected if Fire or the sale change the original lists.
                        foreach(Building building in new List<Building>(property))
                        {
                            if(building.GetComponent<Work>())
                            {
                                foreach(GameObject employee in new List<GameObject>(building.GetComponent<Work>().employees))
                                {
                                    building.GetComponent<Work>().Fire(employee);
                                }
                            }

                            building.forSale = true;
                        }

                        SetMoney(800);
                    }

                    //Give Birth
                    if(pregnant && babyDue == weather.season + " - " + time.year + " - " + time.GetHour())
                    {
                        CreateChild(1);
                    }
                }
                
                //Weather
                if(weather.storm && setLayer.curLayer == 15)
                {
                    // In a storm, while the layer reads 15, outdoor leisure is abandoned: fishing
                    // only when not busy (&& binds first), and foraging, strolling and social
                    // sitting in any case.
                    if(action == "Fish" && !busy || action == "Forage" || action == "Stroll" || action == "SocialSit")
                    {
                        ResetCharacter("All");
                    }
                }

                //Rain/Snow
                if(weather.RainIntensity > 0 && setLayer.curLayer == 15)
                {
                    // Rain or snow on layer 15 stops entertaining, pickpocketing and begging.
                    // Career thieves carry on; everyone else loses the job location and is reset.
                    if(action == "Entertain" || action == "Pickpocket" || action == "Beg")
                    {
                        if(jobTitle != "Career Thief")
                        {
                            jobLocation = null; //Change job to Beggar, but don't go to work
                            ResetCharacter("All");
                        }
                    }
                }
            }

            //Adult & working tasks
            if(action == "Wheat Flour" || action == "Barley Flour")
            {
                // Flour milling registers the worker once per shift with the matching production
                // child, preferring the shared "<action> production" child and falling back to the
                // personal "<name> <action> production" child; atWork keeps AddWorker from running
                // again.
                if(!atWork && jobLocation)
                {
                    if(jobLocation.Find(action + " production") || jobLocation.Find(name + " " + action + " production"))
                    {
                        atWork = true;

                        if(jobLocation.Find(action + " production"))
                        {
                            jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                        }
                        else
                        {
                            jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker();
                        }
                    }
                }
            }

            //Talk & TalkInitiate
            if(action == "Talk" || action == "TalkInitiate")
            {
                // A conversation stays valid only while interaction is a character whose own
                // interaction points back at this one; a partner that walked off or started
                // talking to someone else causes a reset.
                if(!interaction || (interaction
                    && !interaction.GetComponent<CharacterBase>())
                    || (interaction && interaction.GetComponent<CharacterBase>().interaction != transform))
                {
                    ResetCharacter("All");
                }
            }
        }
    }

    #region Adult Tasks
    //Behaviour tick
    public void BeHuman()
    {
        //Merchant camp residents are celibate
        if(transform.GetComponentInParent<MerchantCamp>())
        {
            // Anyone living under a MerchantCamp is marked celibate before any choice below, which
            // keeps them out of the courtship checks in DoTask.
            celibate = true;
        }

        //Health debuffs/buffs
        if(energy <= 20)
        {
            // Buff upkeep runs even for the dead, because the dead check comes after it. Energy at
            // or below 20 applies Tired and anything higher removes it. Hunger at or below 20
            // applies Hungry, 80 or more applies WellFed, and only the band between them removes
            // Hungry.
            health.ApplyDebuff(new HealthDebuff(HealthDebuff.debuffs.Tired));
        }
        else { health.Remove(new HealthDebuff(HealthDebuff.debuffs.Tired)); }

        if(hunger <= 20)
        {
            health.ApplyDebuff(new HealthDebuff(HealthDebuff.debuffs.Hungry));
        }
        else if(hunger >= 80)
        {
            health.ApplyBuff(new HealthBuff(HealthBuff.buffs.WellFed));
        }
        else { health.Remove(new HealthDebuff(HealthDebuff.debuffs.Hungry)); }

        //Can't do much since I dead. T-T
        if(dead) { return; }

        // The previous task is cleared before a new one is chosen; each branch below then sets
        // interaction and navigates, or returns.
        ResetCharacter("ActionsOnly"); // > Resets tasks, routines or interactions before starting new one

        if(!spouse || (spouse && !spouse.CompareTag("Player")))
        {
            //Level the family up as a whole
            if(family.socialClass == "Kotsetla" && GetMoney() > 15000)
            {
                Debug.Log("Upgrading class");
                family.socialClass = "Geneat";
                family.maxProperty = 10;
            }
        }

        //Jobs
        if(age >= 16 && !Util.loading && !GetComponent<Health>().unwell && jobTitle != "Minstrel" && jobTitle != "Beggar" && jobTitle != "Thief" && jobTitle != "Soldier" && jobLocation)
        {
            // Healthy adults who are not in a street or soldier role and have a job location go to
            // work as soon as either their own Work or the Work above the job location has
            // started. Both calls return, so nothing else is chosen this tick.
            if(jobLocWork && jobLocWork.workStarted) { GoToWork(); return; }
            if(jobLocation.GetComponentInParent<Work>() && jobLocation.GetComponentInParent<Work>().workStarted) { GoToWork(); return; }
        }

        //Buildings and business ownership
        if(age >= 16 && !Util.loading && jobTitle != "Monk" && jobTitle != "Soldier" && !family.name.Contains("Tutorial"))
        {
            //If unemployed get a job
            if(!jobLocation && jobTitle == string.Empty && GetMoney() < 4000)
            {
                // An unemployed adult with less than 4000 money takes an open post if the town
                // reports any; otherwise, if the town hosts beggars, minstrels or thieves,
                // JobCreation signs them up there.
                if(town.JobsAvailable() > 0)
                {
                    JobHunt();
                }
                else if(town.transform.GetComponent<Beggars>() || town.transform.GetComponent<Minstrels>() || town.transform.GetComponent<Thieves>())
                {
                    JobCreation();
                }
            }

            //Look for business & property - should this family own property >> have they got ready access to property >> afford to move >> do they already own a business being worked >> do they have a spouse to plan with
            if(!transform.GetComponentInParent<MerchantCamp>() && property.Count < family.maxProperty && GetMoney() > 500 && (!spouse || (spouse && !spouse.CompareTag("Player"))) && Random.value <= 0.2)
            {
                // Property shopping happens on a 20% roll, and only for characters outside a
                // merchant camp, below the family property cap, with more than 500 money and not
                // married to the player. 3000 or more goes to businesses; below that, only those
                // with no house or living in the Bunkhouse look at houses. Both paths return.
                if(GetMoney() >= 3000) { LookAtRealestate("Business"); return; }

                //Extra check, so that non-working poor NPC's don't move constantly
                if(!house || house && house.name == "Bunkhouse")
                {
                    if(GetMoney() > 500) { LookAtRealestate("Houses"); return; }
                }
            }
        }


        //Do we have an inventory to sell?
        if(inventory.inventory.Count > 0)
        {
            // Holding any item starts a selling trip. Markets of the same faction with an open
            // request for one of the held items are tried first, in FindObjectsOfType order, and
            // the first match wins.
            List<MonitorResources> markets = new List<MonitorResources>();
            foreach(MonitorResources m in FindObjectsOfType<MonitorResources>())
            {
                if(m.GetComponentInParent<Town>().faction == town.faction) { markets.Add(m); }
            }

            foreach(MonitorResources m in markets)
            {
                foreach(InventoryItem i in inventory.inventory)
                {
                    if(m.activeRequests.Contains(i.itemName))
                    {
                        interaction = m.transform;
                        NavigateTo(m.transform.position, 4, "Sell");
                        return;
                    }
                }
            }

            // With no matching request, the nearest object tagged "Market - <faction>" is used.
            // Selling always ends this tick's choice, whether or not a market takes the goods.
            Transform sellAt = Util.FindClosest(GameObject.FindGameObjectsWithTag("Market - " + town.faction), transform);
            interaction = sellAt;
            NavigateTo(sellAt.position, 4, "Sell");
            return;
        }

        int hour = time.GetHour();
        string priorityNeed = string.Empty;

        // The three checks run in order, so on a tie the later one wins: with all needs at 50 the
        // result is social, and with energy and hunger tied below social it is hungry.
        if(Mathf.Min(energy, hunger, social) == energy) { priorityNeed = "tired"; }
        if(Mathf.Min(energy, hunger, social) == hunger) { priorityNeed = "hungry"; }
        if(Mathf.Min(energy, hunger, social) == social) { priorityNeed = "social"; }

        //Chance to change tasks
        float chanceToChange = 0.3f;
        // Between hours 6 and 21 the chance rises as the lowest need falls: under 40 gives 0.5,
        // under 30 gives 0.8 and under 20 gives 0.9, each later test overriding the earlier one.
        // At hour 12 with hunger 25 the chance is 0.8. From hour 20 through 5 the next line forces
        // 1, so nights always go to a need.
        if(hour > 5 && hour < 22)
        {
            if(hunger < 40 || energy < 40 || social < 40)
            {
                chanceToChange = 0.5f;
            }

            if(hunger < 30 || energy < 30 || social < 30)
            {
                chanceToChange = 0.8f;
            }

            if(hunger < 20 || energy < 20 || social < 20)
            {
                chanceToChange = 0.9f;
            }
        }

        if(hour >= 20 || hour <= 5) { chanceToChange = 1; }

        // On success the most pressing need is served; otherwise the leisure list in the else
        // branch is used.
        if(Random.value <= chanceToChange)
        {
            if(priorityNeed == "tired")
            {
                //Nap if its daytime
                if(hour > 8 && hour < 20)
                {
                    // Between hours 9 and 19, tiredness is answered with an instant 10 energy and
                    // a reset instead of a walk to bed.
                    energy += 10;
                    ResetCharacter("All");
                    return;
                }

                // Otherwise the house supplies a bed through FindBed and the character walks to
                // the bed's Dismount child under the Sleep task.
                Transform bed = house.GetComponent<Building>().FindBed();
                interaction = bed;
                NavigateTo(bed.Find("Dismount").position, 0, "Sleep");

                if(house.transform.Find("House Dog") && Random.value <= 4)
                {
                    if(Random.value <= 5) { house.transform.Find("House Dog").GetComponent<AnimalManager>().DoAction("Follow", transform); }
                    else { house.transform.Find("House Dog").GetComponent<AnimalManager>().DoAction("GoHome"); }
                }
            }
            else if(priorityNeed == "hungry")
            {
                // Food sources start as home, tavern, the faction market and the bakery, plus the
                // storehouse in a military camp that has a Market. They are then struck out by
                // weather, money, age, inventory space, missing buildings and soldier duty. Home
                // is never removed, so the random pick below always has at least one entry.
                Transform buyFoodHere = null;
                Transform visit = null;

                List<string> locationsAv = new List<string>();
                locationsAv.Add("Home");
                locationsAv.Add("Tavern");
                locationsAv.Add("Market - " + town.faction);
                locationsAv.Add("Bakery");
                if(town.townTitle.Contains("Military Camp") && town.transform.GetComponentInChildren<Market>())
                {
                    locationsAv.Add("Storehouse");
                }

                //Remove options if they're unsuitable for the situation
                if(weather.storm) { locationsAv.Remove("Market - " + town.faction); }

                // At 200 money or less, and also when the inventory has no room for one more item,
                // the tavern, market and bakery are dropped.
                if(GetMoney() <= 200)
                {
                    locationsAv.Remove("Tavern");
                    locationsAv.Remove("Market - " + town.faction);
                    locationsAv.Remove("Bakery");
                }

                if(age < 16) { locationsAv.Remove("Tavern"); }
                if(!inventory.CheckSpace(1))
                {
                    locationsAv.Remove("Tavern");
                    locationsAv.Remove("Market - " + town.faction);
                    locationsAv.Remove("Bakery");
                }

                if(GameObject.FindGameObjectsWithTag("Tavern").Length == 0) { locationsAv.Remove("Tavern"); }
                if(GameObject.FindGameObjectsWithTag("Bakery").Length == 0) { locationsAv.Remove("Bakery"); }
                // Soldiers whose work has started lose the bakery and the market as food sources.
                if(jobTitle == "Soldier" && jobLocWork.workStarted)
                {
                    locationsAv.Remove("Bakery");
                    locationsAv.Remove("Market - " + town.faction);
                }

                // Random.Range with ints excludes the upper bound, so each remaining entry has
                // equal odds. The case labels cover the Saxon and Viking market tags; with any
                // other faction the market entry matches no case, both targets stay null and
                // nothing is done.
                string chosenLocation = locationsAv[Random.Range(0, locationsAv.Count)];
                switch(chosenLocation)
                {
                    case "Home":
                        buyFoodHere = house.GetComponent<Building>().FindSeat();
                        break;
                    case "Tavern":
                        buyFoodHere = Util.FindClosest(GameObject.FindGameObjectsWithTag("Tavern"), transform).GetComponent<Building>().FindSeat();
                        // A missing tavern seat, or one more than 120 units away, resets the
                        // character instead of starting a long walk; shops further than 120 units
                        // are handled the same way below.
                        if(!buyFoodHere || Vector3.Distance(transform.position, buyFoodHere.position) > 120)
                        {
                            ResetCharacter("All");
                            return;
                        }
                        break;
                    case "Market - Saxon":
                    case "Market - Viking":
                    case "Bakery":
                    case "Storehouse":
                        visit = Util.FindClosest(GameObject.FindGameObjectsWithTag(chosenLocation), transform);
                        if(Vector3.Distance(transform.position, visit.position) > 120)
                        {
                            ResetCharacter("All");
                            return;
                        }
                        break;
                }

                // A seat means eating there under Eat; a shop means walking up to it under Buy
                // Food. DoTask handles both tasks.
                if(buyFoodHere)
                {
                    interaction = buyFoodHere;
                    NavigateTo(buyFoodHere.Find("Dismount").position, 0, "Eat");
                }
                else if(visit)
                {
                    interaction = visit;
                    NavigateTo(visit.position, 4, "Buy Food");
                }
            }
            else if(priorityNeed == "social")
            {
                // Social outlets: adults may use taverns and, in dry weather without a storm,
                // places tagged Social. Only direct children of the town object are considered.
                Transform socialize = null; //could be natural spot or new building

                //Buildings
                List<string> locationsAv = new List<string>();
                List<GameObject> locations = new List<GameObject>();
                if(age >= 16)
                {
                    if(GameObject.FindGameObjectsWithTag("Tavern").Length > 0) { locationsAv.Add("Tavern"); }
                    if(weather.RainIntensity == 0 && !weather.storm)
                    {
                        locationsAv.Add("Social");
                    }
                }

                foreach(Transform t in town.transform)
                {
                    if(locationsAv.Contains(t.tag))
                    {
                        locations.Add(t.gameObject);
                    }
                }

                float chanceToVisit = Random.value;
                // 60% of the time, and always in a storm, the character looks for a seat at the
                // nearest such building within 60 units, falling back to a seat in its own house.
                if(chanceToVisit <= 0.6 || weather.storm) //Should the find a spot at a building
                {
                    if(locations.Count > 0)
                    {
                        socialize = Util.FindClosest(locations.ToArray(), transform);
                        if(Vector3.Distance(transform.position, socialize.position) < 60)
                        {
                            socialize = socialize.GetComponent<Building>().FindSeat();
                        }
                        else
                        {
                            socialize = null; //Otherwise stay at home
                        }
                    }

                    if(!socialize && house)
                    {
                        socialize = house.GetComponent<Building>().FindSeat();
                    }
                }


                //NPC's
                if(chanceToVisit > 0.6 && !weather.storm && !Util.loading)
                {
                    //Prioritise spouse
                    if(spouse && Random.value <= 0.6 && !spouse.busy && spouse.action != "Pray" && !spouse.action.Contains("Sermon"))
                    {
                        // The spouse is chosen on a 60% roll when it is not busy, praying or in a
                        // sermon, and is either idle or seated, fishing or foraging.
                        if(!spouse.interaction || (spouse.interaction
                            && (spouse.interaction.name == "Seat" || spouse.action == "Fish" || spouse.action == "Forage")))
                        {
                            socialize = spouse.transform;
                        }
                    }

                    //Prioritise family
                    if(!socialize && family.familyMembers.Count > 1 && Random.value <= 0.4)
                    {
                        // On a 40% roll with more than one family member, a dead relative whose
                        // object is still active is picked at random; its CharacterDead tag then
                        // leads to grieving at its grave below.
                        List<CharacterBase> deadNPCs = new List<CharacterBase>();
                        foreach(CharacterBase cb in family.familyMembers)
                        {
                            if(cb.dead && cb.gameObject.activeSelf) { deadNPCs.Add(cb); }
                        }

                        if(deadNPCs.Count > 0)
                        {
                            socialize = deadNPCs[Random.Range(0, deadNPCs.Count)].transform;
                        }
                    }

                    //Find a enemy/friend
                    if(!socialize)
                    {
                        // Candidates are tagged characters plus the player within 60 units, in the
                        // same age band, not busy or praying, and either idle or, for non-players,
                        // seated, fishing or foraging. friend and enemy both start at the first
                        // candidate and then move to the highest and lowest relationship seen.
                        CharacterBase friend = null;
                        CharacterBase enemy = null;
                        List<GameObject> NPCs = new List<GameObject>();
                        NPCs.AddRange(GameObject.FindGameObjectsWithTag("Character"));
                        NPCs.Add(GameObject.FindGameObjectWithTag("Player"));

                        foreach(GameObject n in NPCs)
                        {
                            if(n != gameObject && Vector3.Distance(transform.position, n.transform.position) < 60)
                            {
                                CharacterBase c = n.GetComponent<CharacterBase>();
                                //Make sure they're both under 16 or both 16 and over
                                if((age >= 16 && c.age >= 16) || (age < 16 && c.age < 16))
                                {
                                    if(!c.busy && c.action != "Pray" && (!c.interaction || (c.interaction
                                        && !c.CompareTag("Player") && (c.interaction.name == "Seat" || c.action == "Fish" || c.action == "Forage"))))
                                    {
                                        if(!friend) { friend = c; }
                                        if(!enemy) { enemy = c; }

                                        if(GetComponent<RelationshipManager>().GetRelationship(n) > GetComponent<RelationshipManager>().GetRelationship(friend.gameObject))
                                        {
                                            friend = c;
                                        }
                                        if(GetComponent<RelationshipManager>().GetRelationship(n) < GetComponent<RelationshipManager>().GetRelationship(enemy.gameObject))
                                        {
                                            enemy = c;
                                        }
                                    }
                                }
                            }
                        }

                        // An enemy with a relationship of 38 or less is chosen before the friend;
                        // otherwise the friend with the highest relationship is used.
                        if(enemy && GetComponent<RelationshipManager>().GetRelationship(enemy.gameObject) <= 38 && Random.value < 5) { socialize = enemy.transform; }
                        if(!socialize && friend)
                        {
                            socialize = friend.transform;
                        }
                    }

                    //Don't chase a moving player
                    if(socialize && socialize.CompareTag("Player") && socialize.GetComponent<Player>().speed > 0) { socialize = null; }
                }

                //Action
                if(socialize)
                {
                    // Targets that are not characters are seats, reached at their Dismount child
                    // for SocialSit. Dead characters are grieved at their Grave child, or the
                    // character is reset when there is none. Living characters and the player get
                    // a conversation through SetupTalkTo.
                    if(!socialize.CompareTag("Character") && !socialize.CompareTag("Player") && !socialize.CompareTag("CharacterDead"))
                    {
                        interaction = socialize;
                        NavigateTo(socialize.Find("Dismount").position, 0, "SocialSit");
                    }
                    else if(socialize.CompareTag("CharacterDead"))
                    {
                        interaction = socialize;
                        if(socialize.Find("Grave")) { NavigateTo(socialize.Find("Grave").position, 3, "Grieve"); }
                        else { ResetCharacter("All"); return; }
                    }
                    else
                    {
                        SetupTalkTo(socialize);
                    }
                }
                else
                {
                    // With no person and no place found, WaitThenStop is started with a random 4
                    // to 7 instead.
                    currentRoutine = StartCoroutine(WaitThenStop(Random.Range(4, 8)));
                    return;
                }
            }
        }
        else
        {
            // Leisure starts from six tasks and is trimmed by time, weather, season, job,
            // property, age, money, marriage and missing scene objects. Children swap fishing,
            // strolling and shopping for Play. Soldiers add Training twice, doubling its odds,
            // plus Patrol: an off-shift soldier by day in dry summer, with property, 300 or more
            // money and fish, forage and church objects present, has nine entries before Sabotage,
            // two of them Training.
            List<string> tasksAv = new List<string>();
            tasksAv.Add("Stroll");
            tasksAv.Add("Fish");
            tasksAv.Add("InspectProperty");
            tasksAv.Add("Forage");
            tasksAv.Add("Pray");
            tasksAv.Add("Shopping");

            if(hour <= 5 || hour > 19) { tasksAv.Remove("Fish");tasksAv.Remove("Forage"); }
            if(weather.RainIntensity > 0) { tasksAv.Remove("Fish"); }
            if(weather.storm) { tasksAv.Remove("Stroll"); tasksAv.Remove("Forage"); }
            if(weather.season.ToString() == "Winter") { tasksAv.Remove("Forage"); }
            if(jobTitle == "Fisherman") { tasksAv.Remove("Fish"); }
            if(property.Count == 0) { tasksAv.Remove("InspectProperty"); }
            if(age < 16) { tasksAv.Remove("Fish"); tasksAv.Remove("Stroll"); tasksAv.Add("Play"); tasksAv.Remove("Shopping"); }
            if(jobTitle == "Soldier")
            {
                tasksAv.Add("Training"); tasksAv.Add("Training");
                tasksAv.Add("Patrol");

                if(jobTitle == "Soldier" && jobLocWork.workStarted)
                {
                    tasksAv.Remove("Fish"); tasksAv.Remove("Forage"); tasksAv.Remove("Pray");
                }
            }

            if(GetMoney() < 300)
            {
                tasksAv.Remove("Shopping");
            }

            if(spouse && spouse.CompareTag("Player"))
            {
                tasksAv.Remove("Shopping");
            }

            if(!GameObject.FindGameObjectWithTag("Fish")) { tasksAv.Remove("Fish"); }
            if(!GameObject.FindGameObjectWithTag("Forage")) { tasksAv.Remove("Forage"); }
            if(!GameObject.FindGameObjectWithTag("Church - " + town.faction)) { tasksAv.Remove("Pray"); }

            //Evil tasks
            if(GetComponent<RelationshipManager>().LowestRelationships().Count > 0) { tasksAv.Add("Sabotage"); }

            // When every task has been struck out, social is set to 20 and BeHuman runs again; at
            // 20, social is likely the lowest need and raises the change chance, which favours the
            // social branch.
            if(tasksAv.Count <= 0) { social = 20; BeHuman(); return; }
            string chosenTask = tasksAv[Random.Range(0, tasksAv.Count)];

            switch(chosenTask)
            {
                case "Stroll":
                    // Stroll targets are Civic or Social buildings directly under the town, and
                    // View spots under its Interaction Spots child.
                    ArrayList strollAt = new ArrayList();
                    foreach(Transform building in town.transform)
                    {
                        if(building.CompareTag("Civic") || building.CompareTag("Social")) { strollAt.Add(building); }
                    }
                    foreach(Transform viewPoint in town.transform.Find("Interaction Spots"))
                    {
                        if(viewPoint.CompareTag("View")) { strollAt.Add(viewPoint); }
                    }

                    Transform goTo = (Transform)strollAt[Random.Range(0, strollAt.Count)];
                    NavigateTo(goTo.position, 2, "Stroll");
                    break;

                case "Fish":
                    Transform fishSpot = Util.FindClosest(GameObject.FindGameObjectsWithTag("Fish"), transform);
                    // Fishing spots have children Point1 to Point4, and Random.Range(1, 5) picks
                    // one of those four.
                    interaction = fishSpot.Find("Point" + Random.Range(1, 5));
                    NavigateTo(interaction.position, 4, "Fish");
                    break;

                case "InspectProperty":
                    // A random owned building is visited at its ExternalSpawn, else its CartPos,
                    // else its own position.
                    GameObject inspectProp = property[Random.Range(0, property.Count)].gameObject;
                    Vector3 inspectPos;
                    if(inspectProp.transform.Find("ExternalSpawn")) { inspectPos = inspectProp.transform.Find("ExternalSpawn").transform.position; }
                    else if(inspectProp.transform.Find("CartPos")) { inspectPos = inspectProp.transform.Find("CartPos").transform.position; }
                    else { inspectPos = inspectProp.transform.position; }

                    NavigateTo(inspectPos, 2, "InspectProperty");
                    interaction = inspectProp.transform;
                    break;

                case "Forage":
                    List<GameObject> forageAt = new List<GameObject>(GameObject.FindGameObjectsWithTag("Forage"));

                    // A copy is iterated so that entries can be removed from the original list;
                    // tree forage is only offered in spring and summer.
                    foreach(GameObject f in new List<GameObject>(forageAt))
                    {
                        if(f.name.Contains("Tree") && weather.season.ToString() != "Summer" && weather.season.ToString() != "Spring")
                        {
                            forageAt.Remove(f);
                        }
                    }

                    Transform forage = Util.FindClosest(forageAt.ToArray(), transform);
                    NavigateTo(forage.position, 2, "Forage");
                    interaction = forage;
                    break;

                case "Pray":
                    // Relies on a church tagged with this faction, as the check above.
                    Transform church = Util.FindClosest(GameObject.FindGameObjectsWithTag("Church - " + town.faction), transform);
                    Transform seat = church.GetComponent<Building>().FindSeat();
                    interaction = seat;
                    NavigateTo(interaction.position, 1, "Pray");
                    break;

                case "Play":
                    //Chance they want to go play with someone already playing
                    if(Random.value <= 0.4)
                    {
                        // The child joins the first character in the town that is entertaining,
                        // dancing at that character's closest interaction point.
                        foreach(CharacterBase c in town.transform.GetComponentsInChildren<CharacterBase>())
                        {
                            if(c.action == "Entertain")
                            {
                                NavigateTo(c.GetComponent<InteractionPoints>().GetClosestPoint(transform, "None").position, 1.5f, "Dance");
                                return;
                            }
                        }
                    }

                    //Chance to play snowballs
                    if(Random.value < 0.5 && weather.AccumulatedSnow >= 0.6f)
                    {
                        // When at least 0.6 snow has built up, a 50% roll sends the child to the
                        // nearest social place or faction market for snowballs.
                        List<GameObject> snowplaySpots = new List<GameObject>();
                        snowplaySpots.AddRange(GameObject.FindGameObjectsWithTag("Social"));
                        snowplaySpots.AddRange(GameObject.FindGameObjectsWithTag("Market - " + town.faction));

                        Transform snowBallsSpot = Util.FindClosest(snowplaySpots.ToArray(), transform);
                        NavigateTo(snowBallsSpot.position, 6, "Snowballs");
                        return;
                    }

                    //Find parents
                    if(mother || father)
                    {
                        // A child follows the only living parent, or a random one when both are
                        // alive. With neither alive, followTarget stays empty and the fail-safe
                        // below resets the child.
                        if(!mother || (mother && mother.dead)) { if(father && !father.dead) { Follow(father.transform); } }
                        if(!father || (father && father.dead)) { if(mother && !mother.dead) { Follow(mother.transform); } }
                        if(mother && father && !mother.dead && !father.dead)
                        {
                            if(Random.value <= 0.5f) { Follow(mother.transform); }
                            else { Follow(father.transform); }
                        }

                    }

                    //Fail-safe
                    if(!followTarget) { ResetCharacter("All"); }
                    break;

                case "Training":
                    //Get an open spot to practice
                    List<Transform> practiceSpots = new List<Transform>();
                    // Only spots tagged Free under the town's Interaction Spots/Training count. A
                    // character with a bow on the hips may use every spot; one without a bow skips
                    // archery spots.
                    foreach(Transform t in transform.GetComponentInParent<Town>().transform.Find("Interaction Spots/Training"))
                    {
                        if(transform.Find("mixamorig:Hips/Bow") || !transform.Find("mixamorig:Hips/Bow") && !t.name.Contains("Archery"))
                        {
                            if(t.CompareTag("Free")) { practiceSpots.Add(t); }
                        }
                    }

                    if(practiceSpots.Count > 0) { interaction = practiceSpots[Random.Range(0, practiceSpots.Count)]; }
                    else { ResetCharacter("All"); break; }

                    if(interaction)
                    {
                        if(interaction.Find("Point"))
                        {
                            NavigateTo(interaction.Find("Point").position, 0, "Training");
                        }
                        else
                        {
                            NavigateTo(interaction.position, 0, "Training");
                        }

                        // The chosen spot is tagged InUse so other trainees pass over it.
                        interaction.tag = "InUse";
                    }
                    else { ResetCharacter("All"); }
                    break;
                case "Patrol":
                    // Patrol starts at once through SetTask with its flag set, rather than through
                    // NavigateTo.
                    SetTask("Patrol", true);
                    break;

                //Lower fufilment chance, has choice between lighting NPCs house on fire or a building
                case "Sabotage":
                    List<string> hatesAv = new List<string>();
                    hatesAv.AddRange(GetComponent<RelationshipManager>().LowestRelationships());

                    // The ID of a disliked person is looked up among all characters. With no
                    // match (the person is gone), hated stays null and nothing is sabotaged.
                    string hatedNPC = hatesAv[Random.Range(0, hatesAv.Count)];
                    CharacterBase hated = null;
                    foreach(CharacterBase c in FindObjectsOfType<CharacterBase>())
                    {
                        if(c.GetID() == hatedNPC)
                        {
                            hated = c;
                        }
                    }

                    // A target is set only on a 20% roll against a hated character who owns
                    // property. The fire is lit from a WindowSpot child when the building has one;
                    // otherwise no task is set on this tick.
                    if(Random.value <= 0.2f && hated && hated.property.Count > 0)
                    {
                        interaction = hated.property[Random.Range(0, hated.property.Count)].transform;
                        if(interaction.Find("WindowSpot"))
                        {
                            NavigateTo(interaction.Find("WindowSpot").position, 0, "Light Fire");
                        }
                        else
                        {
                            NavigateTo(interaction.position, 2, "Light Fire");
                        }
                    }
                    break;

                case "Shopping":
                    // Shopping sends the character to the nearest faction market under the Buy
                    // Luxury task.
                    Transform market = Util.FindClosest(GameObject.FindGameObjectsWithTag("Market - " + town.faction), transform);
                    interaction = market;
                    NavigateTo(market.position, 2, "Buy Luxury");
                    break;
            }
        }
    }

    //Ticked To Work
    public void SetTask(string _task, bool _doTask = false)
    {
        // The action is changed before the old routine is stopped, and currentRoutine still refers
        // to the stopped coroutine afterwards. With _doTask the new action runs at once through
        // DoTask.
        action = _task;

        if(currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
        }

        if(_doTask)
        {
            DoTask();
        }
    }

    //Ticked to Work || Main Task
    public void GoToWork()
    {
        //Don't work if unwell
        if(GetComponent<Health>().unwell)
        {
            // An unwell worker is reset instead of being sent to work.
            ResetCharacter("All");
            return;
        }

        // busy marks the worker as occupied, which GoToEvent and the watchdog read. The action
        // becomes Work without running DoTask, and the destination depends on the job location:
        // the market stall, the trading post's CartPos, the well, a church or graveyard seat, the
        // thieves den seat in the cellar for career thieves, or the location itself.
        ResetCharacter("ActionsOnly");
        busy = true;

        SetTask("Work");

        if(jobLocation.name == "Market Stall")
        {
            NavigateTo(jobLocation.position, 0, "MarketStall");
        }
        else if(jobLocation.name == "Trading Post")
        {
            NavigateTo(jobLocation.Find("CartPos").position, 5, "None");
        }
        else if(jobLocation.name == "Well")
        {
            NavigateTo(jobLocation.position, 2, "Fireman");
        }
        else if(jobLocation.GetComponent<Church>() || jobLocation.CompareTag("Graveyard"))
        {
            interaction = jobLocation.GetComponent<Building>().FindSeat();
            NavigateTo(interaction.position, 1, "Work Sit");
        }
        else if (jobTitle == "Career Thief")
        {
            interaction = jobLocation.Find("Cellar/Thieves Den").GetComponent<ExtraFurniture>().FindSeat();
            NavigateTo(interaction.position, 1, "Work Sit");
        }
        else
        {
            NavigateTo(jobLocation.position, 2, "None");
        }
    }

    //Ticked When Called || Main Task
    public void GoToEvent(string _type, Transform _eventTrans, bool _important = false)
    {
        // Dead characters ignore events, and busy ones ignore every event that is not marked
        // important.
        if(dead) { return; }
        if(!_important && busy) { return; }

        // An important event first takes a busy worker off its started production and lets go of
        // any cart it is driving in place.
        if(busy)
        {
            if(jobLocation && jobLocWork && jobLocWork.workStarted && jobLocation.GetComponent<Production>())
            {
                jobLocation.GetComponent<Production>().RemoveWorker(action, gameObject);
            }

            if(walkInPlace && interaction && interaction.GetComponent<Cart>())
            {
                interaction.GetComponent<Cart>().ReleaseDriver(true);
            }
        }

        ResetCharacter("ActionsOnly");

        Vector3 eventPos;
        // A fire call sends the character to the nearest Well under Collect Water rather than
        // straight to the fire. A funeral goes to the Grave child of the event object, or to the
        // object itself; a sermon goes to a seat in the building.
        if(_type == "Extinguish Fire")
        {
            interaction = Util.FindClosest(GameObject.FindGameObjectsWithTag("Well"), transform);
            eventPos = interaction.position;
            NavigateTo(eventPos, 2, "Collect Water");
        }

        if(_type == "Funeral")
        {
            interaction = _eventTrans;
            if(interaction.Find("Grave")) { eventPos = interaction.Find("Grave").position; }
            else { eventPos = interaction.position; }

            NavigateTo(eventPos, 3, "Grieve");
        }

        if(_type == "Sermon")
        {
            interaction = _eventTrans.GetComponent<Building>().FindSeat();
            NavigateTo(interaction.position, 1, "Attend Sermon");
        }
    }

    /// <summary>
    /// Carries out the current action on the spot. It is reached through SetTask with its flag set,
    /// including the Talk partner, Patrol and fire pit restarts in this file.
    /// </summary>
    void DoTask()
    {
        // running is cleared and animations are reset before any task-specific setup.
        running = false;
        ClearAnimations();

        switch(possibleTasks.IndexOf(action))
        {
            case 0: //Work
                GoToWork();
                break;
            case 1: //Tend
            case 2: //Harvest
            case 3: //Plough
            case 4: //Plant
            case 39: //GrassCut
                busy = true;

                // Field work restarts crop growth and then picks the animation: a single pose
                // while a crop is growing; otherwise grain gets a scythe, and vegetables and any
                // other crop a basket, each with its own pose.
                if(interaction
                && interaction.GetComponentInParent<Field>())
                {
                    //Set animation
                    Field field = interaction.GetComponentInParent<Field>();
                    field.StartCropGrow();
                    if(field.growingCrop)
                    {
                        anim.SetInteger("Work_Animation", 3);
                    }
                    else if(!field.growingCrop)
                    {
                        if(field.resource == Field.resources.Barley || field.resource == Field.resources.Oats || field.resource == Field.resources.Wheat)
                        {
                            anim.SetInteger("Work_Animation", 1);
                            EquipTool("Scythe", "Right");
                        }
                        else if(field.resource == Field.resources.Vegetables)
                        {
                            anim.SetInteger("Work_Animation", 0);
                            EquipTool("Basket", "Left");
                        }
                        else
                        {
                            anim.SetInteger("Work_Animation", 4);
                            EquipTool("Basket", "Left");
                        }
                    }

                    //Add production if not already
                    if(!atWork)
                    {
                        // The first arrival of a shift registers production. When the job location
                        // has neither the shared "<action> production" child nor this worker's own
                        // "<name> <action> production" child, the Work's Production stacks a new
                        // one; otherwise the worker joins the shared child, or its own when there
                        // is no shared one. The cases below repeat this pattern.
                        atWork = true;
                        if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                        {
                            jobLocWork.GetComponent<Production>().StackProduction();
                        }
                        else
                        {
                            if(jobLocation.Find(action + " production"))
                            {
                                jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                            }
                            else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                        }
                    }
                }
                break;
            case 5: //Butcher
            case 38: //Milking
                // Butchering and milking use one pose, and the worker turns toward the interaction
                // on the horizontal plane only, keeping its height.
                busy = true;
                anim.SetInteger("Work_Animation", 2);

                if(interaction)
                {
                    transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
                }

                //Add production if not already
                if(!atWork)
                {
                    atWork = true;
                    if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                    {
                        jobLocWork.GetComponent<Production>().StackProduction();
                    }
                    else
                    {
                        //Add worker
                        if(jobLocation.Find(action + " production"))
                        {
                            jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                        }
                        else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                    }
                }
                break;
            case 7: //Graze
            case 8: //Graze
            case 64: //Graze
                // Grazing work runs in its own CorralWorker coroutine, which replaces any previous
                // routine.
                busy = true;

                if(currentRoutine != null) { StopCoroutine(currentRoutine); }
                currentRoutine = StartCoroutine(CorralWorker());
                break;
            case 6: //Smoking
            case 72: //Smoking
            case 77: //Ceramicist (use Smoking ID)
            case 78: //Brewer
            case 79: //Blacksmith
            case 80: //Tannery
                // Workshop tasks snap the worker onto the interaction point's position and
                // rotation with Warp. Without an interaction nothing is set up, but busy is still
                // true.
                busy = true;
                if(interaction)
                {
                    if(interaction.name == "Rack" || interaction.name == "Smoker")
                    {
                        anim.SetInteger("Work_Animation", 2);
                    }

                    transform.eulerAngles = interaction.eulerAngles;
                    nav.Warp(interaction.position);

                    //Add production
                    if(!atWork)
                    {
                        atWork = true;
                        if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                        {
                            jobLocWork.GetComponent<Production>().StackProduction();
                        }
                        else
                        {
                            if(jobLocation.Find(action + " production"))
                            {
                                jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                            }
                            else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                        }
                    }
                }
                break;
            case 9: //Lumberjack
                busy = true;
                PlayCharAnimation("Swing Axe");
                if(interaction) { transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z)); }

                // The axe depends on whether the building has the High Quality Axes upgrade
                // active.
                if(jobLocation.GetComponent<Building>().activeUpgrades.Contains("High Quality Axes"))
                {
                    EquipTool("Large Axe", "Right");
                }
                else
                {
                    EquipTool("Axe", "Right");
                }

                //Add production if not already
                if(!atWork)
                {
                    atWork = true;
                    if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                    {
                        jobLocWork.GetComponent<Production>().StackProduction();
                    }
                    else
                    {
                        //Add worker
                        if(jobLocation.Find(action + " production"))
                        {
                            jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                        }
                        else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                    }
                }
                break;
            case 10: //Miner
            case 11: //Miner
            case 12: //Miner
            case 41: //Drill
                if(interaction) { transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z)); }
                busy = true;
                PlayCharAnimation("Swing Axe");
                EquipTool("Pickaxe", "Right");

                //Add production if not already
                if(!atWork)
                {
                    atWork = true;
                    if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                    {
                        jobLocWork.GetComponent<Production>().StackProduction();
                    }
                    else
                    {
                        //Add worker
                        if(jobLocation.Find(action + " production"))
                        {
                            jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                        }
                        else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                    }
                }
                break;
            case 13: //Fishing
                // Fishing without an interaction resets. Non-fishermen run CatchFish and are not
                // marked busy; fishermen become busy and register production instead.
                if(interaction)
                {
                    transform.eulerAngles = interaction.localEulerAngles;
                }
                else
                {
                    ResetCharacter("All");
                    return;
                }

                EquipTool("Fishing Rod", "Right");
                PlayCharAnimation("Fishing Cast");

                if(jobTitle != "Fisherman")
                {
                    currentRoutine = StartCoroutine(CatchFish());
                }
                else //Fisherman
                {
                    busy = true;
                    if(!atWork)
                    {
                        atWork = true;
                        if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                        {
                            jobLocWork.GetComponent<Production>().StackProduction();
                        }
                        else
                        {
                            //Add worker
                            if(jobLocation.Find(action + " production"))
                            {
                                jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                            }
                            else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                        }
                    }
                }
                break;

            case 14: //Stroll
                // A stroll lasts a random WaitThenStop span of 10 to 29.
                currentRoutine = StartCoroutine(WaitThenStop(Random.Range(10, 30)));
                break;

            case 15: //Eat
                if(!interaction)
                {
                    ResetCharacter("All");
                    return;
                }

                // On a Seat the character sits in place and gets Warm with 120 when the building
                // has a Fire Pit upgrade, a lit fire pit or a Tavern tag. Any other spot has a 40%
                // chance of giving up.
                if(interaction.name == "Seat")
                {
                    anim.SetBool("Sitting", true);
                    transform.eulerAngles = interaction.eulerAngles;
                    transform.position = interaction.position;

                    if(interaction.GetComponentInParent<Building>().activeUpgrades.Contains("Fire Pit")
                        || interaction.GetComponentInParent<FirePit>() && interaction.GetComponentInParent<FirePit>().fireStarted 
                        || interaction.GetComponentInParent<Building>().CompareTag("Tavern"))
                    {
                        GetComponent<Health>().ApplyBuff(new HealthBuff(HealthBuff.buffs.Warm, 120));
                    }
                }
                else if(Random.value <= 0.4f)
                {
                    ResetCharacter("All");
                    return;
                }

                // The hunger refill starts here; at a tavern, BuyFood also eats an item there.
                FufillNeed("Hunger");
                if(interaction.GetComponentInParent<Building>() && interaction.GetComponentInParent<Building>().CompareTag("Tavern"))
                {
                    BuyFood(interaction.GetComponentInParent<Building>().transform);
                }
                break;

            case 16: //Sleep
                if(!interaction)
                {
                    ResetCharacter("All");
                    return;
                }

                //Correct mattress position on lower bed
                Vector3 position = Vector3.zero;
                // An active BedNice child puts the body 0.2 above it; otherwise the bed's own
                // position is used.
                if(interaction.Find("BedNice"))
                {
                    if(interaction.Find("BedNice").gameObject.activeSelf)
                    {
                        position = interaction.Find("BedNice").position;
                        position.y += 0.2f;
                    }
                    else
                    {
                        position = interaction.position;
                    }
                }
                else
                {
                    position = interaction.position;
                }

                //Character transform
                transform.position = position;
                transform.eulerAngles = interaction.eulerAngles;

                //Animation
                if(interaction.name == "Bed")
                {
                    anim.SetBool("Sleeping", true);
                }
                else if(interaction.name == "Seat")
                {
                    anim.SetBool("Sitting", true); //Fallback, when no bed available
                }

                //Fufill Energy
                if(interaction && interaction.GetComponentInParent<Building>())
                {
                    // Better Beds gives WellRested with 200 and a Fire Pit upgrade gives Warm with
                    // 120. busy is set last, and the energy-zero check in StaggeredUpdate, which
                    // needs !busy, then leaves the sleeper alone.
                    if(interaction.GetComponentInParent<Building>().activeUpgrades.Contains("Better Beds"))
                    {
                        GetComponent<Health>().ApplyBuff(new HealthBuff(HealthBuff.buffs.WellRested, 200));
                    }

                    if(interaction.GetComponentInParent<Building>().activeUpgrades.Contains("Fire Pit"))
                    {
                        GetComponent<Health>().ApplyBuff(new HealthBuff(HealthBuff.buffs.Warm, 120));
                    }
                }

                FufillNeed("Energy");
                busy = true;
                break;

            case 17: //Talk
            case 44: //Adult Talking
                // The social refill starts for both partners. Only the initiator picks the phase
                // and starts the other character's Talk task.
                FufillNeed("Social");

                if(!interaction)
                {
                    ResetCharacter("All");
                    return;
                }
                else
                {
                    //Find target & start them off if not already
                    if(action == "TalkInitiate")
                    {
                        CharacterBase otherChar = interaction.GetComponent<CharacterBase>();
                        if(interaction.GetComponent<AIManager>())
                        {
                            interaction.GetComponent<AIManager>().SetTask("Talk", true);
                        }

                        // The phase starts as Chat and is overridden in order, with later rules
                        // winning. Free, non-celibate adults flirt at relationship 85 or below
                        // when of opposite gender and less than 10 years apart, and go to Marriage
                        // above 85. 35 or below gives Punch (30%) or Yell. Two children always
                        // Play. If the other's spouse is this character, Random.Range(1, 4) picks
                        // Flirt, Kiss or Ask Sex, with Flirt for the player. Relationship 90
                        // between free adults gives Marriage.
                        string phaseToDo = "Chat";
                        //Determine Courtship
                        if(otherChar.celibate == false && celibate == false && !spouse && !otherChar.spouse)
                        {
                            if(GetComponent<RelationshipManager>().GetRelationship(interaction.gameObject) <= 85)
                            {
                                //Flirt because they're the opposite gender & close enough age
                                if(otherChar.gender != gender && Mathf.Abs(otherChar.age - age) < 10)
                                {
                                    phaseToDo = "Flirt";
                                }
                            }
                            else
                            {
                                phaseToDo = "Marriage";
                            }
                        }

                        //Determine fighting
                        if(GetComponent<RelationshipManager>().GetRelationship(interaction.gameObject) <= 35)
                        {
                            if(Random.value <= 0.3f)
                            {
                                phaseToDo = "Punch";
                            }
                            else
                            {
                                phaseToDo = "Yell";
                            }
                        }

                        //Change to play
                        if(age < 16 && otherChar && otherChar.age < 16)
                        {
                            phaseToDo = "Play";
                        }

                        //Determine advanced courtship
                        if(otherChar.spouse == this)
                        {
                            int chooseCourtship = Random.Range(1, 4);
                            if(chooseCourtship == 1) { phaseToDo = "Flirt"; }
                            if(chooseCourtship == 2) { phaseToDo = "Kiss"; }
                            if(chooseCourtship == 3) { if(!interaction.CompareTag("Player")) { phaseToDo = "Ask Sex"; } else { phaseToDo = "Flirt"; } }
                        }

                        currentRoutine = StartCoroutine(TalkInteractions(phaseToDo));
                    }
                }
                break;

            case 18: //Inspect Property
                busy = true;
                currentRoutine = StartCoroutine(InspectProperty());
                break;

            case 19: //Sell
                // Goods go to the interaction, and a MonitorResources there changes how
                // SellAllGoods treats them. A carried pack is sold the same way, then the
                // character is reset.
                bool monitors = false;
                if(interaction.GetComponent<MonitorResources>())
                {
                    monitors = true;
                }

                //Try sell our inventory, same for any pack or cart
                inventory.SellAllGoods(interaction, monitors);
                if(currentPack)
                {
                    currentPack.GetComponent<Inventory>().SellAllGoods(interaction, monitors);
                }

                ResetCharacter("All"); //Go home
                break;

            case 20: //Forage
                // Foraging faces the interaction and runs the Forage coroutine as the current
                // routine.
                transform.LookAt(interaction);
                currentRoutine = StartCoroutine(Forage());
                break;

            case 21: //Buy Food
                BuyFood(interaction);
                break;

            case 22: //Social Sit
                if(!interaction)
                {
                    ResetCharacter("All");
                    return;
                }

                // A social seat is handled like eating: sitting snaps into place, and any other
                // spot has a 40% chance of giving up.
                if(interaction.name == "Seat")
                {
                    transform.eulerAngles = interaction.eulerAngles;
                    transform.position = interaction.position;
                    anim.SetBool("Sitting", true);
                }
                else if(Random.value <= 0.4f)
                {
                    ResetCharacter("All");
                    return;
                }

                //Buildings
                if(interaction.GetComponentInParent<Building>())
                {
                    // At a fire pit that is out while it is dry, the sitter first relights it
                    // through ReLightFirePit and returns, so the social refill waits until the
                    // sitter is back at the seat. A lit pit gives Warm with 120.
                    if(interaction.GetComponentInParent<FirePit>())
                    {
                        if(!interaction.GetComponentInParent<FirePit>().fireStarted && weather.RainIntensity <= 0 && !weather.storm) //Not raining
                        {
                            currentRoutine = StartCoroutine(ReLightFirePit(interaction.GetComponentInParent<FirePit>()));
                            return;
                        }
                        else if(interaction.GetComponentInParent<FirePit>().fireStarted) //Is raining, no worries if still alight
                        {
                            GetComponent<Health>().ApplyBuff(new HealthBuff(HealthBuff.buffs.Warm, 120));
                        }
                    }

                    if(interaction.GetComponentInParent<Building>().activeUpgrades.Contains("Fire Pit")
                             || interaction.GetComponentInParent<Building>().CompareTag("Tavern"))
                    {
                        GetComponent<Health>().ApplyBuff(new HealthBuff(HealthBuff.buffs.Warm, 120));
                    }
                }

                FufillNeed("Social");
                break;

            case 23: //Social
                FufillNeed("Social");
                break;

            case 24: //Beg
                busy = true;
                // Begging turns on the Beggar component; playing music turns on Minstrel and puts
                // a lute in the right hand.
                GetComponent<Beggar>().enabled = true;
                anim.SetBool("Beg", true);
                break;
            case 25: //Play Music
                busy = true;
                GetComponent<Minstrel>().enabled = true;
                anim.SetBool("Instrument", true);
                EquipTool("Lute", "Right");
                break;
            case 26: //Stone Mason
            case 27: //Carpenter
            case 28: //Cloth Waver
            case 29: //Baker
            case 30: //Flour Miller
            case 33: //Woodcutter
            case 34: //Stone Breaker
            case 35: //Arable Farmer
            case 37: //Grass Cutting
            case 46: //Scribe
            case 47: //Altar Preperation
            case 48: //Mead Making
                busy = true;
                if(interaction) { transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z)); }

                //Add production if not already
                if(!atWork)
                {
                    atWork = true;
                    if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                    {
                        jobLocWork.GetComponent<Production>().StackProduction();
                    }
                    else
                    {
                        //Add worker
                        if(jobLocation.Find(action + " production"))
                        {
                            jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                        }
                        else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                    }
                }
                break;
            case 31: //Pickpocket
                busy = true;
                // Pickpocketing adds a Thief component if there is none and then enables it.
                if(!GetComponent<Thief>()) { gameObject.AddComponent<Thief>(); }
                GetComponent<Thief>().enabled = true;
                break;

            case 32: //Break In
                currentRoutine = StartCoroutine(BreakIn());
                break;

            case 36: //Miner (Copy of LumberJack)
                busy = true;

                anim.SetInteger("Work_Animation", 2);
                transform.eulerAngles = interaction.localEulerAngles;

                //Add production if not already
                if(!atWork)
                {
                    atWork = true;
                    if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                    {
                        jobLocWork.GetComponent<Production>().StackProduction();
                    }
                    else
                    {
                        //Add worker
                        if(jobLocation.Find(action + " production"))
                        {
                            jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                        }
                        else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                    }
                }
                break;

            case 40: //Pig rooting
                // Pig rooting aligns with the job location's rotation and moves to its x and z
                // while keeping the current height; the character is not marked busy.
                transform.rotation = jobLocation.rotation;
                transform.position = new Vector3(jobLocation.position.x, transform.position.y, jobLocation.position.z);
                break;

            case 42: //Planet
                currentRoutine = StartCoroutine(AnimalPlanet());
                break;

            case 43: //Attack
                // An attack needs followTarget. The attacker's relationship with the target drops
                // by 10 and the target's current action goes on its criminal record. A guard
                // within 60 units is sent to keep the peace while the attacker waits 10; otherwise
                // the attacker starts a conversation and punches. followTarget is cleared at the
                // end.
                if(!followTarget)
                {
                    ResetCharacter("All");
                    return;
                }

                transform.LookAt(new Vector3(followTarget.transform.position.x, transform.position.y, followTarget.transform.position.z));
                GetComponent<RelationshipManager>().ChangeRelationship(followTarget.gameObject, -10);
                followTarget.GetComponent<CharacterBase>().criminalRecord.Add(followTarget.GetComponent<CharacterBase>().action);

                PlayCharAnimation("Alert");

                Transform closest = Util.FindClosest(GameObject.FindGameObjectsWithTag("Guard"), transform);
                if(Vector3.Distance(closest.position, transform.position) <= 60)
                {
                    closest.GetComponent<CharacterNav>().Follow(followTarget.transform);
                    closest.GetComponent<AIManager>().SetTask("Keep Peace");
                    closest.GetComponent<AIManager>().NavigateTo(followTarget.GetComponent<InteractionPoints>().GetClosestPoint(transform, "FrontPoint").position, 1, "Keep Peace");

                    currentRoutine = StartCoroutine(WaitThenStop(10));
                }
                else
                {
                    SetupTalkTo(followTarget.transform);
                    currentRoutine = StartCoroutine(TalkInteractions("Punch"));
                }

                followTarget = null;
                break;
            case 49: //Pray
            case 71: //Real Pray
                if(interaction)
                {
                    // At a seat, Random.value >= 0.6 sits (40%) and otherwise kneels at the
                    // Dismount point's x and z, keeping the current height. Any other spot has a
                    // 40% chance of giving up, and every prayer that goes ahead has a 10% chance
                    // of a Miracle cure. Pray waits 20 to 49; the other action in this case waits
                    // 100.
                    if(interaction.name == "Seat")
                    {
                        if(Random.value >= 0.6f)
                        {
                            anim.SetBool("Sitting", true);
                            transform.eulerAngles = interaction.eulerAngles;
                            transform.position = interaction.position;
                        }
                        else
                        {
                            PlayCharAnimation("Pray Knees");
                            transform.eulerAngles = interaction.eulerAngles;
                            transform.position = new Vector3(interaction.Find("Dismount").position.x, transform.position.y, interaction.Find("Dismount").position.z);
                        }
                    }
                    else if(Random.value <= 0.4f)
                    {
                        ResetCharacter("All");
                        return;
                    }

                    //Miracles
                    if(Random.value <= 0.1f)
                    {
                        health.ApplyCure(new Cure(Cure.cures.Miracle));
                    }

                    if(action == "Pray")
                    {
                        currentRoutine = StartCoroutine(WaitThenStop(Random.Range(20, 50)));
                    }
                    else //Sermon
                    {
                        currentRoutine = StartCoroutine(WaitThenStop(100));
                    }
                }
                else { ResetCharacter("All"); }
                break;
            case 50: //Grieve
                // (Reached for "Work Sit".) A worker whose seat was cleared on the way has nothing to sit on.
                if(!interaction)
                {
                    ResetCharacter("All");
                    return;
                }

                anim.SetBool("Sitting", true);
                transform.eulerAngles = interaction.eulerAngles;
                transform.position = interaction.position;

                // Gravediggers stay seated without a timer; everyone else leaves after 20 to 39.
                if(jobTitle != "Gravedigger") { currentRoutine = StartCoroutine(WaitThenStop(Random.Range(20, 40))); }
                break;

            case 45: //Write Sermon
                PlayCharAnimation("Writing");
                transform.eulerAngles = interaction.eulerAngles;
                transform.position = interaction.position;

                //Add production if not already
                if(!atWork)
                {
                    atWork = true;
                    if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                    {
                        jobLocWork.GetComponent<Production>().StackProduction();
                    }
                    else
                    {
                        //Add worker
                        if(jobLocation.Find(action + " production"))
                        {
                            jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                        }
                        else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                    }
                }
                break;

            case 51: //Cry
                if(!interaction)
                {
                    ResetCharacter("All");
                    return;
                }

                PlayCharAnimation("Crying");
                transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
                currentRoutine = StartCoroutine(WaitThenStop(Random.Range(10, 30)));
                break;

            case 52: //Play
                anim.SetInteger("Talking Start", Random.Range(1, 4)); //For the standing animation
                PlayCharAnimation("Playing");
                currentRoutine = StartCoroutine(WaitThenStop(Random.Range(20, 50)));
                break;

            case 53: //Beginnings
                currentRoutine = StartCoroutine(WaitThenStop(Random.Range(30, 120)));
                break;

            case 54: //Snowballs
                currentRoutine = StartCoroutine(PlayGame("Snowballs"));
                break;

            case 55: //Extinguish Fire
                currentRoutine = StartCoroutine(ExtinguishFire());
                busy = true;
                break;

            case 56: //Collect Water
                currentRoutine = StartCoroutine(CollectWater());
                busy = true;
                break;

            case 57: //Patrol
                currentRoutine = StartCoroutine(Patrol());
                busy = true;
                break;

            case 58: //Light Fire
                //Check for fireable thing & their not already damaged
                if(interaction.GetComponentInChildren<Burnable>() && interaction.GetComponent<Building>().damagedState < 60)
                {
                    Debug.Log(name + " is lighting " + interaction.name + " on fire");
                    currentRoutine = StartCoroutine(LightFire());
                    busy = true;
                }
                else { ResetCharacter("All"); }
                break;

            case 59: //Keep Peace
                // KeepPeace is not stored in currentRoutine, so SetTask's StopCoroutine does not
                // stop it; StopAllCoroutines, as in the kill path of Update, does.
                StartCoroutine(KeepPeace());
                busy = true;
                break;

            case 60: //Exercise
                // The training spot's name picks the drill. Archery moves the bow to the left hand
                // and hides the one on the hips. Push-ups copy the spot's rotation. Sword targets
                // move the sword, and any shield, from the hips into the hands. Every drill then
                // runs for 20 to 119.
                if(interaction.name.Contains("Archery Target"))
                {
                    PlayCharAnimation("Archery");
                    EquipTool("Bow", "Left");
                    transform.Find("mixamorig:Hips/Bow").gameObject.SetActive(false);
                    transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
                }
                else if(interaction.name.Contains("Push-up"))
                {
                    PlayCharAnimation("Push-up");
                    transform.eulerAngles = interaction.eulerAngles;
                }
                else if(interaction.name.Contains("Sword Target"))
                {
                    PlayCharAnimation("Sword");
                    EquipTool("Sword", "Right");

                    transform.Find("mixamorig:Hips/Sword/Sword").gameObject.SetActive(false);
                    if(transform.Find("mixamorig:Hips/Shield"))
                    {
                        transform.Find("mixamorig:Hips/Shield").gameObject.SetActive(false);
                        EquipTool("Shield", "Left");
                    }

                    transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
                }

                currentRoutine = StartCoroutine(WaitThenStop(Random.Range(20, 120)));
                busy = true;
                break;

            case 61: //Grave Digger
                EquipTool("Spade", "Right");
                anim.SetInteger("Work_Animation", 5);
                atWork = true;
                break;

            case 62: //Beg
                if(!interaction) { ResetCharacter("All"); return; }
                anim.SetBool("Beg", true);
                transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
                currentRoutine = StartCoroutine(WaitThenStop(60));
                break;

            case 63: //Preacher Work
                if(!interaction) { ResetCharacter("All"); return; }
                anim.SetInteger("Work_Animation", 2);
                atWork = true;
                transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
                currentRoutine = StartCoroutine(WaitThenStop(20));
                break;

            case 69: //Lumberjack - Lumber Camp or Buy Wood
                // Chopping has two modes. At a LumberCamp the worker takes the chopping point as
                // production. Anywhere else interaction is a fire pit: wood is taken from the
                // town's Market if there is one, else from the nearest faction market, and an
                // empty stock resets the worker. Up to 3 wood is removed (a stock of 2 removes 2),
                // the pit gets 30 Firewood and hasWood, and the worker is warped to the nearest
                // ChoppingBlock for 25.
                if(!interaction) { ResetCharacter("All"); return; }

                busy = true;
                PlayCharAnimation("Swing Axe");
                EquipTool("Large Axe", "Right");

                if(interaction.GetComponentInParent<LumberCamp>())
                {
                    interaction.Find("ToolDynamic").gameObject.SetActive(false);
                    transform.eulerAngles = interaction.Find("Point").eulerAngles;
                    nav.Warp(interaction.Find("Point").position);

                    //Add production if not already
                    if(!atWork)
                    {
                        atWork = true;
                        if(!jobLocation.Find(action + " production") && !jobLocation.Find(name + " " + action + " production"))
                        {
                            jobLocWork.GetComponent<Production>().StackProduction();
                        }
                        else
                        {
                            //Add worker
                            if(jobLocation.Find(action + " production"))
                            {
                                jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
                            }
                            else { jobLocation.Find(name + " " + action + " production").GetComponent<ItemProduction>().AddWorker(); }
                        }
                    }
                }
                else //Buy Wood
                {
                    Inventory pitInventory = interaction.GetComponent<Inventory>();
                    Inventory market = null;
                    if(town.transform.GetComponentInChildren<Market>())
                    {
                        market = town.transform.GetComponentInChildren<Market>().GetComponent<Inventory>();
                    }
                    else
                    {
                        market = Util.FindClosest(GameObject.FindGameObjectsWithTag("Market - " + town.faction), transform).GetComponent<Inventory>();
                    }

                    if(market.CheckItemCount("Wood") <= 0)
                    {
                        ResetCharacter("All"); return;
                    }

                    List<GameObject> forestry = new List<GameObject>();
                    foreach(ChoppingBlock cb in FindObjectsOfType<ChoppingBlock>())
                    {
                        forestry.Add(cb.gameObject);
                    }

                    interaction = (Util.FindClosest(forestry.ToArray(), transform)).transform;
                    interaction.Find("ToolDynamic").gameObject.SetActive(false);
                    transform.eulerAngles = interaction.Find("Point").eulerAngles;
                    nav.Warp(interaction.Find("Point").position);

                    if(market.CheckItemCount("Wood") > 3) { market.RemoveItem("Wood", 3); }
                    else { market.RemoveItem("Wood", market.CheckItemCount("Wood")); }

                    pitInventory.AddItem("Firewood", 30);
                    pitInventory.GetComponent<FirePit>().hasWood = true;

                    currentRoutine = StartCoroutine(WaitThenStop(25));
                }
                break;

            case 70: //Advanced Tavern Task
                // The tavern task snaps the character onto the spot, plays a talking animation
                // with speech and holds for 115.
                busy = true;
                transform.eulerAngles = interaction.eulerAngles;
                transform.position = interaction.position;

                anim.SetInteger("Talking Start", Random.Range(1, 4));
                PlayCharAnimation("Talking");
                voice.StartSpeak("Chat", 0);

                currentRoutine = StartCoroutine(WaitThenStop(115));
                break;

            case 73: //Random Thief (Thief's Den)
                // When the den cannot take one more item, the player is notified if they own it,
                // and the pack's goods are deleted instead of moved. Only pack contents are
                // transferred: items begins as a copy of the character's own inventory but is
                // replaced when there is a pack.
                List<InventoryItem> items = new List<InventoryItem>();
                items.AddRange(inventory.inventory);
                bool lowStorage = false;

                //If no more storage in the den
                if(!interaction.GetComponent<Inventory>().CheckSpace(1))
                {
                    if(interaction.GetComponent<Building>().primaryOwner && interaction.GetComponent<Building>().primaryOwner.CompareTag("Player"))
                    {
                        Notifications.HiddenNotification("Low Storage", name + " is trying to offload goods into " + interaction.name
                            + " but there isn't enough room. These goods will be destroyed and "
                            + name + " will go back to the thieves den.");
                    }
                    lowStorage = true;
                }

                //If using a pack
                if(currentPack)
                {
                    items.Clear();
                    items.AddRange(currentPack.GetComponent<Inventory>().inventory);

                    foreach(InventoryItem i in items)
                    {
                        if(!lowStorage)
                        {
                            interaction.GetComponent<Inventory>().AddItem(i.itemName, i.quantity, currentPack);
                        }
                        else
                        {
                            currentPack.GetComponent<Inventory>().RemoveItem(i.itemName, i.quantity);
                        }
                    }
                }

                //Return to job spawnpoint to activate me if I was actually moving goods
                if(!lowStorage)
                {
                    // After unloading, the thief returns to the AIPlayerControl action location
                    // under Waylay.
                    NavigateTo(GetComponent<AIPlayerControl>().actionLocation, 0, "Waylay");
                }
                else { ResetCharacter("All"); }
                break;

            case 74: //Waylay
                gameObject.AddComponent<Waylay>();
                PlayCharAnimation("Waylay Trap");
                busy = true;
                break;
            case 75: //Career Thief
                busy = true;

                currentRoutine = StartCoroutine(this.Waylay());
                break;
            case 76: //Stealing Work
                anim.SetInteger("Work_Animation", 2);
                atWork = true;
                break;
            case 81: //Purchase Luxury
                if(!interaction) { ResetCharacter("All"); return; }
                if(!interaction.GetComponent<Inventory>()) { ResetCharacter("All"); return; }

                Inventory shop = interaction.GetComponent<Inventory>();

                // Util.luxuryItems is scanned in order, and the first purchase ends the loop
                // through break. A Leather Hood is bought only by soldiers or thieves who have no
                // hood and at least 250 money; the other items need 600. After equipping, the
                // bought item is removed from the carried inventory.
                foreach(string item in Util.luxuryItems)
                {
                    if(shop.CheckItemCount(item) > 0)
                    {
                        if(item == "Leather Hood")
                        {
                            if(jobTitle == "Soldier" || jobTitle == "Thief")
                            {
                                if(currentHood == string.Empty && GetMoney() >= 250)
                                {
                                    inventory.BuyGoods("Leather Hood", 1, shop.transform);
                                    EquipTool("Leather Hood", "Hood");
                                    inventory.RemoveItem("Leather Hood", 1);
                                    Debug.Log("Bought leather hood");
                                    break;
                                }
                            }
                        }

                        if(GetMoney() >= 600)
                        {
                            if(item == "Woollen Coat")
                            {
                                int numCoatsNeeded = 1;
                                numCoatsNeeded += children.Count;
                                if(spouse) { numCoatsNeeded++; }

                                // Coats cover the household: 1 plus the children plus a spouse, so
                                // a couple with two children wants 4 in the house store. In winter
                                // the coat is worn; otherwise it is stored in the house. A pack is
                                // bought on a 25% roll when none is carried.
                                if(currentCoat == string.Empty && house.GetComponent<Inventory>().CheckItemCount("Woollen Coat") < numCoatsNeeded)
                                {
                                    inventory.BuyGoods("Woollen Coat", 1, shop.transform);
                                    if(weather.season.ToString() == "Winter")
                                    {
                                        EquipTool("Woollen Coat", "Coat");
                                        inventory.RemoveItem("Woollen Coat", 1);
                                        Debug.Log("Bought coat, and putting it on");
                                    }
                                    else
                                    {
                                        house.GetComponent<Inventory>().AddItem("Woollen Coat", 1, transform);
                                        Debug.Log("Bought coat, and storing it in house");
                                    }
                                    break;
                                }
                            }

                            if(item == "Leather Pack")
                            {
                                if(Random.value <= 0.25f && !currentPack) //Chance to just update the pack
                                {
                                    inventory.BuyGoods("Leather Pack", 1, shop.transform);
                                    EquipTool("Leather Pack", "Pack");
                                    inventory.RemoveItem("Leather Pack", 1);
                                    Debug.Log("Bought leather pack");
                                    break;
                                }
                            }
                        }
                    }
                }

                ResetCharacter("All");
                break;

            default:
                Debug.Log("Invalid Task - " + action);
                break;
        }
    }
    #endregion

    #region Tasking
    /// <summary>
    /// Runs once per peace call: the guard fines the latest crime, notifies the player where
    /// relevant, then resets after 5 seconds. Without followTarget it resets at once.
    /// </summary>
    IEnumerator KeepPeace()
    {
        if(followTarget)
        {
            transform.LookAt(new Vector3(followTarget.transform.position.x, transform.position.y, followTarget.transform.position.z));

            // The latest criminal record entry sets the fine: Light Fire 500, Break In or any
            // Waylay 200, Pickpocket or Fist Assault 50, and Career Pickpocket 50, charged to the
            // owner of the den the thief works for. Any other entry costs 0.
            int fineAmount = 0;
            CharacterBase lawBreaker = followTarget.GetComponent<CharacterBase>();
            string crime = lawBreaker.criminalRecord[lawBreaker.criminalRecord.Count - 1];

            if(crime == "Light Fire")
            {
                fineAmount = 500;
            }
            else if(crime == "Break In" || crime.Contains("Waylay"))
            {
                fineAmount = 200;
            }
            else if(crime == "Pickpocket" || crime == "Fist Assault")
            {
                fineAmount = 50;
            }
            else if(crime == "Career Pickpocket")
            {
                lawBreaker = lawBreaker.jobLocation.GetComponent<Building>().primaryOwner.GetComponent<CharacterBase>();
                fineAmount = 50;
            }

            //Give npc's a chance to look the other way if they know each other, chance depends on their relationship & the fine amount
            int relationship = GetComponent<RelationshipManager>().GetRelationship(followTarget.gameObject);
            bool lookTheOtherWay = false;
            // A relationship above 70 waives fines of 70 or less, and above 90 waives up to 200;
            // Light Fire is never waived. At 75 a pickpocket escapes the 50 fine, and at 95 a
            // break-in escapes the 200 one.
            if(relationship > 70 && fineAmount <= 70) { lookTheOtherWay = true; }
            if(relationship > 90 && fineAmount <= 200) { lookTheOtherWay = true; }

            if(!lookTheOtherWay)
            {
                lawBreaker.SubtractMoney(fineAmount);
                lawBreaker.ResetCharacter("All");
            }

            // The player is told about a fine. When the guard looks the other way the player is
            // told that too, and the guard's relationship with the player drops by 5.
            if(followTarget.CompareTag("Player"))
            {
                if(!lookTheOtherWay)
                {
                    Notifications.HiddenNotification("Fined", "You have been fined " + fineAmount + " for being caught breaking the law.",
                        followTarget.transform.position);
                }
                else
                {
                    Notifications.HiddenNotification("Friendly Guard", "You have been caught breaking the law but the guard has decided to look the other way this time due to you two being old friends. However your relationship has suffered.",
                        followTarget.transform.position);
                    GetComponent<RelationshipManager>().ChangeRelationship(followTarget.gameObject, -5);
                }
            }

            //Player controls this thief
            if(lawBreaker.jobTitle == "Career Thief" && lawBreaker.jobLocWork.workStarted
                && lawBreaker.jobLocation.GetComponent<Building>().primaryOwner.CompareTag("Player"))
            {
                // A career thief whose den belongs to the player triggers a notice that the fine
                // was passed on to the player.
                Notifications.HiddenNotification("Fined", followTarget.name + " has been caught breaking the law while working for you. A fine of " + fineAmount + " has been passed on to you.",
                        followTarget.transform.position);
            }

            // The guard plays its alert, forgets the target and resets 5 seconds later.
            PlayCharAnimation("Alert");
            followTarget = null;
            yield return new WaitForSeconds(5);

            ResetCharacter("All");
        }
        else
        {
            ResetCharacter("All");
        }
    }

    /// <summary>
    /// Relights the fire pit next to a social seat, or supplies it with firewood first, then
    /// returns the character to the seat under the same action.
    /// </summary>
    IEnumerator ReLightFirePit(FirePit _fire)
    {
        // The pit can be relit when it does not burn wood or holds Firewood. The character walks
        // to the Fire child, waits 4 seconds, faces the particle system, relights it, waits 5 more
        // and walks back to the seat.
        if(!_fire.burnsWood || _fire.GetComponent<Inventory>() && _fire.GetComponent<Inventory>().CheckItemCount("Firewood") > 0) //Can light spot again
        {
            NavigateTo(_fire.transform.Find("Fire").position, 0, "None");

            yield return new WaitForSeconds(4);

            transform.LookAt(new Vector3(_fire.transform.GetComponentInChildren<ParticleSystem>().transform.position.x, transform.position.y,
                _fire.transform.GetComponentInChildren<ParticleSystem>().transform.position.z));
            anim.SetInteger("Work_Animation", 2);
            
            _fire.hasWood = true;
            _fire.ReLightFire();

            yield return new WaitForSeconds(5);

            NavigateTo(interaction.position, 1, action);
        }
        else if(_fire.burnsWood && _fire.GetComponent<Inventory>().CheckItemCount("Firewood") <= 0)
        {
            // The town's own Market is preferred; otherwise the nearest market tagged with the
            // faction supplies the wood.
            Market market = null;
            if(town.transform.GetComponentInChildren<Market>())
            {
                market = town.transform.GetComponentInChildren<Market>();
            }
            else
            {
                market = Util.FindClosest(GameObject.FindGameObjectsWithTag("Market - " + town.faction), transform).GetComponent<Market>();
            }

            // Half the market's firewood moves to the pit, rounded down; with 5 in stock, 2 move.
            // Needs more than 1 in stock. The task then restarts at the seat, kept, to light the pit,
            // a frame on, once this routine is the currentRoutine that the restart replaces.
            if(market.GetComponent<Inventory>().CheckItemCount("Firewood") > 1)
            {
                _fire.GetComponent<Inventory>().AddItem("Firewood", market.GetComponent<Inventory>().CheckItemCount("Firewood") / 2, market.transform);
                _fire.hasWood = true;

                yield return null;
                SetTask(action, true);
            }

            //Otherwise chop up some wood
            if(_fire.GetComponent<Inventory>().CheckItemCount("Firewood") <= 0)
            {
                ResetCharacter("Actions Only");

                if(market.GetComponent<Inventory>().CheckItemCount("Wood") <= 0)
                {
                    ResetCharacter("All");
                }
                else
                {
                    // With no firewood bought and wood in stock, the first Free chopping block
                    // within 40 units is tagged InUse, interaction is set to the pit, and the
                    // worker heads to the block's Point under Firewood.
                    foreach(ChoppingBlock cb in town.GetComponentsInChildren<ChoppingBlock>())
                    {
                        if(cb.CompareTag("Free") && Vector3.Distance(transform.position, cb.transform.position) <= 40)
                        {
                            interaction = _fire.transform;
                            cb.transform.tag = "InUse";
                            NavigateTo(cb.transform.Find("Point").position, 1, "Firewood");
                            break;
                        }
                    }

                    if(!interaction)
                    {
                        ResetCharacter("All");
                    }
                }
            }
        }
    }

    //Became my own job, because it was interfering with regular jobs
    IEnumerator CorralWorker()
    {
        // The 5 second delay comes before registering. With no production child for this action,
        // the worker is logged and sent back through GoToWork.
        yield return new WaitForSeconds(5);

        Transform animalHouse = null;
        AnimalManager dog = null;

        if(!atWork)
        {
            atWork = true;
            if(jobLocation.Find(action + " production"))
            {
                jobLocation.Find(action + " production").GetComponent<ItemProduction>().AddWorker();
            }
            else
            {
                Debug.Log(name + " can't find " + action + " production");
                GoToWork(); //Reset and go to work, this NPC's corral doesn't exist yet
            }
        }

        // The corral is the jobLoc of the ItemProduction whose item equals the action; when
        // several match, the last one wins.
        foreach(ItemProduction it in jobLocation.GetComponentsInChildren<ItemProduction>())
        {
            if(it.item == action) { animalHouse = it.jobLoc; }
        }

        // With no corral for this product the worker is reset and the routine ends.
        if(!animalHouse) { ResetCharacter("All"); yield break; }

        if(!weather.storm)
        {
            // In fair weather the worker takes the corral when it is not InUse or is already its
            // own. It tags the corral, takes the crook and sends every animal and any Shepherd Dog
            // to patrol around its position, warping those 30 or more units away. After 30 to 59
            // seconds the animals follow the worker to a random graze area, the corral itself
            // included.
            if(animalHouse && !animalHouse.CompareTag("InUse") || (interaction && interaction == animalHouse))
            {
                if(animalHouse.Find("Shepherd Dog")) { dog = animalHouse.Find("Shepherd Dog").GetComponent<AnimalManager>(); }

                interaction = animalHouse;
                interaction.tag = "InUse";
                EquipTool("Crook", "Right");

                foreach(AnimalManager a in animalHouse.GetComponentsInChildren<AnimalManager>())
                {
                    a.DoAction("Patrol", null, transform.position + a.followVariance);
                    a.working = true;
                    if(Vector3.Distance(a.transform.position, transform.position) >= 30)
                    {
                        a.GetComponent<NavMeshAgent>().Warp(transform.position + a.followVariance);
                    }
                }

                if(dog) { dog.DoAction("Patrol", null, transform.position + dog.followVariance); dog.working = true; }
                yield return new WaitForSeconds(Random.Range(30, 60));

                foreach(AnimalManager a in animalHouse.GetComponentsInChildren<AnimalManager>())
                {
                    a.DoAction("Follow", transform);
                }
                if(dog) { dog.DoAction("Follow", transform); }

                List<Transform> grazeAreas = new List<Transform>();
                grazeAreas.Add(animalHouse);
                foreach(Transform t in jobLocation.parent.Find("Interaction Spots"))
                {
                    if(t.name.Contains("Grazing"))
                    {
                        grazeAreas.Add(t);
                    }
                }
                Vector3 travelTo = grazeAreas[Random.Range(0, grazeAreas.Count)].position;

                NavigateTo(travelTo, 5, action);
            }
            else
            {
                // Otherwise the worker does chores. The WorkSpots list from
                // GetComponentsInChildren also holds the WorkSpots object itself. A worker more
                // than 3 units from its spot walks there; at the spot it digs straw with a spade
                // or works bare-handed for 20 to 39 seconds, then walks to another random spot.
                List<Transform> workSpots = new List<Transform>();
                workSpots.AddRange(animalHouse.Find("WorkSpots").GetComponentsInChildren<Transform>());

                if(!workSpots.Contains(interaction)) { interaction = workSpots[Random.Range(0, workSpots.Count)]; }

                if(Vector3.Distance(transform.position, interaction.position) > 3)
                {
                    NavigateTo(interaction.position, 1, action);
                }
                else
                {
                    if(interaction.name == "StrawDig")
                    {
                        EquipTool("Spade", "Right");
                        anim.SetInteger("Work_Animation", 5);
                    }
                    else
                    {
                        if(currentToolRight) { Destroy(currentToolRight.gameObject); }
                        anim.SetInteger("Work_Animation", 2);
                    }

                    yield return new WaitForSeconds(Random.Range(20, 40));

                    interaction = workSpots[Random.Range(0, workSpots.Count)];
                    NavigateTo(interaction.position, 1, action);
                }
            }
        }
        else
        {
            // In a storm the same chore routine runs with no herding.
            List<Transform> workSpots = new List<Transform>();
            workSpots.AddRange(animalHouse.Find("WorkSpots").GetComponentsInChildren<Transform>());

            if(!workSpots.Contains(interaction)) { interaction = workSpots[Random.Range(0, workSpots.Count)]; }

            if(Vector3.Distance(transform.position, interaction.position) > 3)
            {
                NavigateTo(interaction.position, 1, action);
            }
            else
            {
                if(interaction.name == "StrawDig")
                {
                    EquipTool("Spade", "Right");
                    anim.SetInteger("Work_Animation", 5);
                }
                else
                {
                    if(currentToolRight) { Destroy(currentToolRight.gameObject); }
                    anim.SetInteger("Work_Animation", 2);
                }

                yield return new WaitForSeconds(Random.Range(20, 40));

                interaction = workSpots[Random.Range(0, workSpots.Count)];
                NavigateTo(interaction.position, 1, action);
            }
        }
    }
    #endregion

    #region Adult Tasks
    /// <summary>
    /// A missing seller resets the character.
    /// </summary>
    void BuyFood(Transform _buyFrom)
    {
        if(!_buyFrom)
        {
            ResetCharacter("All");
            return;
        }

        //Buy Food
        string foodToBuy = GetFoodToEat();
        // GetFoodToEat decides what is eaten; an empty result still gives 5 hunger before the
        // reset.
        if(foodToBuy != string.Empty)
        {
            StartCoroutine(EatItem(foodToBuy));
        }
        else
        {
            hunger += 5;
            ResetCharacter("All");
        }
    }

    /// <summary>
    /// The character is hired at the first Work in the town's list that is hiring; with none
    /// hiring, nothing changes.
    /// </summary>
    public void JobHunt()
    {
        foreach(Work w in town.jobPositions)
        {
            if(w.hiring)
            {
                w.Hire(gameObject);
                return;
            }
        }
    }

    //Create job if none, but there are free beggars, minstrels or thieves employers
    void JobCreation()
    {
        // Begging is possible only with 300 money or less, where Random.Range(0, 3) gives 0, 1 or
        // 2 with equal odds; with more money the pick is 1 or 2, minstrel or thief. A pick whose
        // role the town lacks does nothing.
        int jobIndex = 0;
        if(GetMoney() <= 300)
        {
            jobIndex = Random.Range(0, 3);
        }
        else
        {
            jobIndex = Random.Range(1, 3);
        }

        switch(jobIndex)
        {
            case 0:
                if(town.transform.GetComponent<Beggars>())
                {
                    town.transform.GetComponent<Beggars>().AddBeggar(transform);
                }
                break;
            case 1:
                if(town.transform.GetComponent<Minstrels>())
                {
                    town.transform.GetComponent<Minstrels>().AddMinstrel(transform);
                }
                break;
            case 2:
                if(town.transform.GetComponent<Thieves>())
                {
                    town.transform.GetComponent<Thieves>().AddThief(transform);
                }
                break;
        }
    }

    //For adults
    IEnumerator Drunk()
    {
        // The drunk pose lasts 60 to 89 seconds.
        anim.SetBool("Drunk", true);
        yield return new WaitForSeconds(Random.Range(60, 90));
        anim.SetBool("Drunk", false);
    }
    #endregion

    #region Children
    IEnumerator EatItem(string _item)
    {
        //Let food be taken from the buildingInv.
        yield return new WaitForSeconds(3);

        //Eat
        hunger += 20;
        // Each item adds 20 hunger, and ale or mead has a 30% chance to start Drunk. Characters
        // not on a seat are reset; seated eaters stay where they are.
        if(_item == "Ale" || _item == "Mead")
        {
            if(Random.value <= 0.3) { StartCoroutine(Drunk()); }
        }

        if(!interaction || (interaction && interaction.name != "Seat"))
        {
            ResetCharacter("All");
        }
    }
    #endregion

    #region Responses
    /// <summary>
    /// Sends the character to raise an alarm with someone.
    /// </summary>
    public void InitiateAlert(Transform _alertTo)
    {
        // The current task is cleared, the character follows the source and heads to its
        // FrontPoint under Alert with running set, which DoTask clears again.
        ResetCharacter("ActionsOnly");

        Follow(_alertTo);
        NavigateTo(_alertTo.GetComponent<InteractionPoints>().GetClosestPoint(transform, "FrontPoint").position, 1, "Alert");
        running = true;
    }

    /// <summary>
    /// Sends a guard after an offender.
    /// </summary>
    public void GuardAlert(Transform _alertTo)
    {
        // The guard follows the offender and heads to its FrontPoint under Keep Peace; a null
        // offender resets the guard.
        if(_alertTo)
        {
            Follow(_alertTo);
            SetTask("Keep Peace");
            NavigateTo(followTarget.GetComponent<InteractionPoints>().GetClosestPoint(transform, "FrontPoint").position, 1, "Keep Peace");
        }
        else
        {
            ResetCharacter("All");
        }
    }
    #endregion

    //Not tasks, but process that effect AI
    #region Financial

    void LookAtRealestate(string _type)
    {
        ResetCharacter("ActionsOnly");

        if(_type == "Business")
        {
            foreach(Building b in town.businesses)
            {
                // A business is bought when at least 2000 would remain: with 5000 money a 2500
                // building qualifies and a 3500 one does not. The buyer quits any current job,
                // notifying the player when it was the player's business, becomes Business Owner
                // and goes to inspect the building.
                if(b.forSale && GetMoney() - b.price >= 2000)
                {
                    b.BuyBuilding(transform);
                    if(jobLocation)
                    {
                        if(jobLocWork)
                        {
                            if(jobLocWork.GetComponent<Building>().primaryOwner == GameObject.FindGameObjectWithTag("Player"))
                            {
                                Notifications.HiddenNotification("Worker", "One of your " + jobLocWork.name.ToUpper()
                                    + " workers has bought their own business and has quit working for you.", transform.position);
                            }
                            jobLocWork.Fire(gameObject);
                        }
                        else if(jobLocation.GetComponentInParent<Work>())
                        {
                            jobLocation.GetComponentInParent<Work>().Fire(gameObject);
                        }
                    }
                    jobTitle = "Business Owner";

                    NavigateTo(b.transform.position, 3, "InspectProperty");
                    interaction = b.transform;
                    return;
                }
            }
        }
        else if(_type == "Houses")
        {
            // Houses are searched in the home town first, then in other towns of the same faction
            // unless this is a military camp. A house is bought if more than 500 money would
            // remain.
            List<Town> towns = new List<Town>();
            towns.Add(town);

            //Reduce work commute if not in a military camp town
            if(!town.townTitle.Contains("Military Camp"))
            {
                foreach(Town t in FindObjectsOfType<Town>())
                {
                    if(t.faction == town.faction && !towns.Contains(t))
                    {
                        towns.Add(t);
                    }
                }
            }

            foreach(Town t in towns)
            {
                foreach(Building h in t.houses)
                {
                    if(h.forSale && GetMoney() - h.price > 500)
                    {
                        h.BuyBuilding(transform);

                        // The buyer, its spouse and its children under 16 all switch house and
                        // town and move under the new town's Population object.
                        if(town != h.GetComponentInParent<Town>()) { Debug.Log(name + " & close family are moving from " + town.name + " to " + h.GetComponentInParent<Town>().name); }
                        house = h;
                        town = h.GetComponentInParent<Town>();
                        transform.SetParent(town.transform.Find("Population"));
                        if(spouse)
                        {
                            spouse.house = h;
                            spouse.town = h.GetComponentInParent<Town>();
                            spouse.transform.SetParent(town.transform.Find("Population"));
                        }
                        foreach(CharacterBase cb in children)
                        {
                            if(cb.age < 16)
                            {
                                cb.house = h;
                                cb.town = h.GetComponentInParent<Town>();
                                cb.transform.SetParent(town.transform.Find("Population"));
                            }
                        }

                        NavigateTo(house.transform.position, 3, "InspectProperty");
                        interaction = house.transform;
                        return;
                    }
                }
            }
        }

        //Fail-safe
        ResetCharacter("All");
    }

    /// <summary>
    /// Tours an owned building. It repairs damage, rebuilds or sells a destroyed building, and on
    /// an intact one walks between inside and outside points while buying upgrades.
    /// </summary>
    public IEnumerator InspectProperty()
    {
        if(interaction)
        {
            //Repair
            if(interaction.GetComponent<Work>() && GetMoney() <= 300)
            {
                // An owner with 300 money or less puts a workplace up for sale but still inspects
                // it.
                interaction.GetComponent<Building>().forSale = true;
            }
            if(interaction.GetComponent<Building>())
            {
                if(interaction.GetComponent<Building>().damagedState > 0 && !interaction.GetComponent<Building>().destroyed)
                {
                    // Each damage point costs 10 and is paid only while more than 10 money is
                    // left. With 35 money and damage 5, three points are paid (35 to 25 to 15 to
                    // 5) and the damage ends at 2.
                    for(int i = interaction.GetComponent<Building>().damagedState; i > 0; i--)
                    {
                        if(GetMoney() - 10 > 0)
                        {
                            SubtractMoney(10);
                            interaction.GetComponent<Building>().damagedState--;
                        }
                    }
                }
                else if(interaction.GetComponent<Building>().destroyed)
                {
                    // A destroyed building is rebuilt when money exceeds half its price; otherwise
                    // it goes on sale. Either way interaction is cleared and the character reset.
                    if(GetMoney() > interaction.GetComponent<Building>().price / 2) //Half price for DIY
                    {
                        interaction.GetComponent<Building>().Rebuild();
                        interaction = null;
                        ResetCharacter("All");
                    }
                    else
                    {
                        interaction.GetComponent<Building>().forSale = true;
                        interaction = null;
                        ResetCharacter("All");
                    }
                }
                else if(!interaction.GetComponent<Building>() || (interaction.GetComponent<Building>() && interaction.GetComponent<Building>().damagedState <= 0))
                {
                    // Undamaged workplaces get the Supervise buff on every production child before
                    // the tour starts.
                    if(interaction.GetComponent<Work>() && interaction.GetComponentInChildren<ItemProduction>())
                    {
                        foreach(ItemProduction ip in interaction.GetComponentsInChildren<ItemProduction>())
                        {
                            ip.ApplyBuff(ItemProduction.buffs.Supervise);
                        }
                    }

                    yield return new WaitForSeconds(Random.Range(2, 5));

                    //Look at building stats
                    Vector3 inspectPos;
                    // Stops alternate between an inside and an outside point, each found as
                    // InternalSpawn or ExternalSpawn, else CartPos, else the building position,
                    // with random waits between them.
                    if(interaction.transform.Find("InternalSpawn")) { inspectPos = interaction.transform.Find("InternalSpawn").transform.position; }
                    else if(interaction.transform.Find("CartPos")) { inspectPos = interaction.transform.Find("CartPos").transform.position; }
                    else { inspectPos = interaction.transform.position; }

                    NavigateTo(inspectPos, 2, "None");

                    //Carts
                    if(interaction)
                    {
                        foreach(Transform unit in interaction)
                        {
                            if(unit.CompareTag("Cart") && Random.value <= 0.5)
                            {
                                Inventory cartInv = unit.GetComponent<Inventory>();
                                // Every upgrade follows one rule: money minus the cost must be at
                                // least twice the cost, so money must be three times the cost; an
                                // upgrade costing 100 needs 300. Carts also need a level below 5
                                // and a 50% roll.
                                if(GetMoney() - cartInv.inventoryUpgradeCost >= cartInv.inventoryUpgradeCost * 2
                                        && cartInv.inventoryLevel < 5)
                                {
                                    SubtractMoney(cartInv.UpgradeInventory());
                                }
                            }
                        }

                        yield return new WaitForSeconds(Random.Range(3, 6));

                        //Inventory Upgrade - Make sure there is actually an expandable inventory
                        if(interaction.transform.Find("ExternalSpawn")) { inspectPos = interaction.transform.Find("ExternalSpawn").transform.position; }
                        else if(interaction.transform.Find("CartPos")) { inspectPos = interaction.transform.Find("CartPos").transform.position; }
                        else { inspectPos = interaction.transform.position; }

                        NavigateTo(inspectPos, 2, "None");

                        Inventory buildingInv = interaction.GetComponent<Inventory>();
                        if(buildingInv)
                        {
                            if(GetMoney() - buildingInv.inventoryUpgradeCost >= buildingInv.inventoryUpgradeCost * 2
                                && buildingInv.inventoryLevel < buildingInv.maxInvLevel && Random.value <= 0.5)
                            {
                                SubtractMoney(buildingInv.UpgradeInventory());
                            }

                            yield return new WaitForSeconds(Random.Range(4, 7));

                            //Work WorkSpace Upgrade
                            if(interaction.transform.Find("InternalSpawn")) { inspectPos = interaction.transform.Find("InternalSpawn").transform.position; }
                            else if(interaction.transform.Find("CartPos")) { inspectPos = interaction.transform.Find("CartPos").transform.position; }
                            else { inspectPos = interaction.transform.position; }

                            NavigateTo(inspectPos, 2, "None");
                        }

                        if(interaction && interaction.GetComponent<Work>())
                        {
                            Work w = interaction.GetComponent<Work>();
                            // The workspace upgrade needs a level below the maximum and a 40%
                            // roll, on top of the cost rule.
                            if(GetMoney() - w.workSpaceUpgradeCost >= w.workSpaceUpgradeCost * 2 && w.workSpaceLevel < w.maxWSLevel
                                && Random.value <= 0.4)
                            {
                                SubtractMoney(w.UpgradeWorkSpace());
                            }
                        }

                        yield return new WaitForSeconds(Random.Range(5, 8));

                        //Activate random purchased upgrade
                        if(interaction.transform.Find("ExternalSpawn")) { inspectPos = interaction.transform.Find("ExternalSpawn").transform.position; }
                        else if(interaction.transform.Find("CartPos")) { inspectPos = interaction.transform.Find("CartPos").transform.position; }
                        else { inspectPos = interaction.transform.position; }

                        NavigateTo(inspectPos, 2, "None");

                        if(interaction && interaction.GetComponent<Building>())
                        {
                            Building b = interaction.GetComponent<Building>();
                            if(b && b.availableUpgrades.Count > 0)
                            {
                                // One random available upgrade is tried. It must not be active
                                // already, must not be Thieves Den or Horse Cart, and must pass
                                // the cost rule, with upgradeCost read at the same index as
                                // availableUpgrades.
                                int upgradeIndex = Random.Range(0, b.availableUpgrades.Count);
                                if(!b.activeUpgrades.Contains(b.availableUpgrades[upgradeIndex])
                                    && b.availableUpgrades[upgradeIndex] != "Thieves Den"
                                    && b.availableUpgrades[upgradeIndex] != "Horse Cart"
                                    && GetMoney() - b.upgradeCost[upgradeIndex] >= b.upgradeCost[upgradeIndex] * 2)
                                {
                                    SubtractMoney(b.ApplyUpgrade(b.availableUpgrades[upgradeIndex]));
                                }
                            }
                        }

                        yield return new WaitForSeconds(Random.Range(6, 9));
                    }

                    ResetCharacter("All");
                }
            }
        }
        else
        {
            ResetCharacter("All");
        }
    }
    #endregion
}
