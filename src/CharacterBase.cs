/*
 * Holds the shared state and behaviour of one townsperson: identity, family links, money, needs,
 * worn items and the current task. It serves both AI characters and the player's character. Task
 * coroutines such as foraging, fishing, theft, fire fighting and talking run through
 * currentRoutine against an interaction target, and most of them end in ResetCharacter. That
 * method frees the target, clears animations and tools, and passes control back to the Player,
 * guard or AIManager logic according to the tag. Die and DoDeath hand property and money to an
 * heir, can turn that heir into the Player, and end with a grave or a pyre. Save and Load key
 * every value by the character's unique ID; buildings, objects and carts are resolved at once, and
 * family links a second later in LoadRelations.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Steamworks;

/// <summary>
/// Player components are stored wherever a CharacterBase is expected (family member lists, parent
/// links, family head), and AIManager exposes the same fields such as children and money, so
/// everything declared here is shared by both kinds of character.
/// </summary>
public class CharacterBase : MonoBehaviour
{
    [Header("Basic Info")]
    public bool player;
    /// <summary>
    /// Compared against the exact strings "Female" and "Male" when children are created,
    /// pregnancies are assigned and weddings are ordered.
    /// </summary>
    public string gender = string.Empty;
    public string firstName;
    /// <summary>
    /// Built by SetID as name + "_Born:" + dob + "_To:" + family name with " Family" removed. For
    /// example, a character named Tom, born in year 22, in the "Oak Family" gets
    /// "Tom_Born:22_To:Oak". Save, Load, LoadRelations and the CustomCharacter and relationship
    /// save tags all key on this value.
    /// </summary>
    private string uniqueID = string.Empty;
    public int age;
    public string baseChar = string.Empty;
    /// <summary>
    /// Birth year kept as a string. When it is empty, SetID fills it with the current game year
    /// minus age.
    /// </summary>
    public string dob = string.Empty;
    public bool dead;
    /// <summary>
    /// Year of death as a string, written by DoDeath from time.year and saved only for dead
    /// characters.
    /// </summary>
    public string dod = string.Empty;
    /// <summary>
    /// Set by DoDeath when the character holds at least 5000 money at death. SpawnTombstone then
    /// places a gravestone instead of sending the body to be burned.
    /// </summary>
    public bool buryCorpse;
    public Town town;
    public List<string> criminalRecord = new List<string>();

    [Header("Family")]
    public Family family;
    /// <summary>
    /// Money changes made through AddMoney, SubtractMoney and SetMoney are copied to this
    /// character, and a living spouse is the first choice of heir in DoDeath.
    /// </summary>
    public CharacterBase spouse;
    /// <summary>
    /// Scanned in list order for an heir aged 16 or more. It is saved as a list of unique IDs and
    /// rebuilt in LoadRelations.
    /// </summary>
    public List<CharacterBase> children = new List<CharacterBase>();
    public CharacterBase mother;
    public CharacterBase father;
    public bool pregnant;
    /// <summary>
    /// Text in the form "Season - year - hour" written by AnimalPlanet. CreateChild clears it back
    /// to empty together with pregnant.
    /// </summary>
    public string babyDue = string.Empty;
    public bool celibate;
    /// <summary>
    /// Buildings owned by this character. DoDeath passes them to the heir, or marks them for sale
    /// when there is no heir. Save stores them as building IDs in this list's order.
    /// </summary>
    public List<Building> property = new List<Building>();

    [Header("Economics")]
    private int money;
    public Building house;
    public Transform jobLocation;
    public string jobTitle = string.Empty;
    /// <summary>
    /// The Work component of the job. When it is set, firing goes through it; otherwise DoDeath and
    /// the heir handling look for a Work on jobLocation's parents.
    /// </summary>
    public Work jobLocWork;

    [Header("Needs")]
    public float hunger;
    public float energy;
    public float social;
    /// <summary>
    /// Flags raised by FufillNeed for the matching need and cleared together by StopFufillment.
    /// </summary>
    public bool fufillEnergy;
    public bool fufillHunger;
    public bool fufillSocial;
    
    [Header("Tasks")]
    public Transform interaction;
    /// <summary>
    /// Raised during robbery, punching and the AnimalPlanet routine, and lowered by
    /// ClearPlayerActions and ClearAIActions.
    /// </summary>
    public bool busy;
    /// <summary>
    /// Enabled with a per-task range: 16 for a break-in, 14 for setting a fire, 6 for a punch and
    /// 25 for a waylay. ResetCharacter disables it again.
    /// </summary>
    public LineOfSight los;
    /// <summary>
    /// Name of the current task. It is compared against string literals throughout, passed to
    /// navigation as the task to start on arrival, and restored on load to resume the task.
    /// </summary>
    public string action = string.Empty;
    public bool atWork;

    [Header("Tools")]
    public Transform toolSpotRight;
    public Transform toolSpotLeft;
    /// <summary>
    /// Every Transform prefab under Resources/Tools, loaded in Awake. EquipTool clones the entry
    /// whose name matches.
    /// </summary>
    public Transform[] allTools;
    /// <summary>
    /// Clones made by EquipTool. Replacing an item destroys the old clone, and both reset paths
    /// destroy the hand clones but leave currentPack in place.
    /// </summary>
    public Transform currentToolLeft;
    public Transform currentToolRight;
    public Transform currentPack;
    public Transform packSpot;
    public Animator anim;

    [Header("Animations")]
    public int walkAnimation = -1;
    public int idleAnimation = -1;

    [Header("Components")]
    public Inventory inventory;
    public GameTime time;
    public NavMeshAgent nav;
    public DynamicWeather weather;
    public SetLayer setLayer;
    public Voices voice;
    public Health health;

    /// <summary>
    /// Handle of the one task coroutine that ResetCharacter and SetupTalkTo stop. Coroutines
    /// started without storing the handle here are not stopped by it.
    /// </summary>
    public Coroutine currentRoutine;
    public bool running;
    /// <summary>
    /// Rolled once in Awake, between 3.5 and 3.8, for characters that have a CharacterNav.
    /// </summary>
    public float runSpeed;
    /// <summary>
    /// Raised by the old-age roll in ResetCharacter and cleared at the start of DoDeath.
    /// </summary>
    public bool kill;
    public bool becomeAdult;
    /// <summary>
    /// Raised for both partners while TalkInteractions runs; ResetCharacter lowers it.
    /// </summary>
    public bool talking;
    /// <summary>
    /// Name of the worn hood, armour or coat, or empty when none is worn. EquipTool and UnequipItem
    /// set these, and the non-empty ones are saved and re-equipped on load.
    /// </summary>
    public string currentHood = string.Empty;
    public string currentArmour = string.Empty;
    public string currentCoat = string.Empty;

    /// <summary>
    /// Finds its components and the scene-wide GameTime and DynamicWeather, which must sit on a
    /// GameObject named "Game". Tools, hand bones and the inventory are looked up here, so
    /// EquipTool depends on Awake having run.
    /// </summary>
    private void Awake()
    {
        anim = GetComponent<Animator>();
        los = GetComponentInChildren<LineOfSight>();
        nav = GetComponent<NavMeshAgent>();
        setLayer = GetComponent<SetLayer>();
        voice = GetComponent<Voices>();
        health = GetComponent<Health>();

        // Only characters with both a NavMeshAgent and a CharacterNav get a random avoidance
        // priority, the periodic re-roll in ChangePriority, a run speed and an initial
        // destination.
        if (nav && GetComponent<CharacterNav>())
        {
            // The integer Random.Range excludes its upper bound, so the priority falls between 21
            // and 99.
            nav.avoidancePriority = UnityEngine.Random.Range(21, 100);
            StartCoroutine(ChangePriority());
            runSpeed = UnityEngine.Random.Range(3.5f, 3.8f);
            // The navigation destination starts at the spawn position rather than the origin.
            GetComponent<CharacterNav>().destinationVector = transform.position;
        }

        allTools = Resources.LoadAll<Transform>("Tools");
        // Right-hand bone of the mixamorig skeleton. Hand tools are parented here, and Find
        // returns null if the model lacks this exact path.
        toolSpotRight = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:RightShoulder/mixamorig:RightArm/mixamorig:RightForeArm/mixamorig:RightHand");
        toolSpotLeft = transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:LeftShoulder/mixamorig:LeftArm/mixamorig:LeftForeArm/mixamorig:LeftHand");
        // Packs hang from the hips bone.
        packSpot = transform.Find("mixamorig:Hips");
        time = GameObject.Find("Game").GetComponent<GameTime>();
        weather = GameObject.Find("Game").GetComponent<DynamicWeather>();
        inventory = GetComponent<Inventory>();
    }

    /// <summary>
    /// Recognises only "Hunger", "Energy" and "Social". For example, a call with "Hunger" raises
    /// fufillHunger and takes 50 hunger down to 40, and any other string changes nothing. The flag
    /// stays raised until StopFufillment runs.
    /// </summary>
    public void FufillNeed(string _need)
    {
        if (_need == "Hunger")
        {
            fufillHunger = true;
            hunger -= 10;
        }
        else if (_need == "Energy")
        {
            fufillEnergy = true;
            energy -= 10;
        }
        else if (_need == "Social")
        {
            fufillSocial = true;
            social -= 10;
        }
    }

    /// <summary>
    /// Fills uniqueID from name, dob and family. If no family is assigned yet, it retries every
    /// half second through ReattemptID until one is, and uniqueID stays empty in the meantime.
    /// </summary>
    public void SetID()
    {
        if (dob == string.Empty)
        {
            dob = (time.year - age) + string.Empty;
        }

        if (family)
        {
            uniqueID = name + "_Born:" + dob + "_To:" + family.familyName;
            // Removes the " Family" suffix, so a family named "Oak Family" contributes just "Oak"
            // to the ID.
            uniqueID = uniqueID.Replace(" Family", string.Empty);
        }
        else
        {
            StartCoroutine(ReattemptID());
        }
    }

    private IEnumerator ReattemptID()
    {
        yield return new WaitForSeconds(0.5f);

        SetID();
    }

    /// <summary>
    /// Builds the ID on first use. If the family is still missing, this call returns an empty
    /// string while a retry is scheduled.
    /// </summary>
    public string GetID()
    {
        if (uniqueID == string.Empty || uniqueID == null)
        {
            SetID();
        }

        return uniqueID;
    }

    public void StopFufillment()
    {
        fufillEnergy = false;
        fufillHunger = false;
        fufillSocial = false;
    }

    /// <summary>
    /// Right, Left and Pack instantiate a prefab clone on a bone, while Hood, Armour and Coat
    /// switch on body meshes and only record the item name. Any position string other than those
    /// five is handled as Left.
    /// </summary>
    public void EquipTool(string _type, string _position = "Right")
    {
        int index = 0;

        // If the inventory window shows this character, it is refreshed before the equipment
        // changes.
        if (FindObjectOfType<Interface>().openInventory == GetComponent<Inventory>())
        {
            FindObjectOfType<Interface>().RefreshInvUI();
        }

        if (_position != "Hood" && _position != "Armour" && _position != "Coat")
        {
            // The clone already held in the target slot is destroyed first, so each slot holds at
            // most one item.
            if (_position == "Right")
            {
                if (currentToolRight)
                {
                    Destroy(currentToolRight.gameObject);
                }
            }
            else if (_position == "Pack")
            {
                if (currentPack)
                {
                    Destroy(currentPack.gameObject);
                }
            }
            else
            {
                if (currentToolLeft)
                {
                    Destroy(currentToolLeft.gameObject);
                }
            }

            // Finds the prefab by exact name. If several share the name the last one wins, and if
            // none matches, index stays 0 and the first loaded tool is cloned.
            foreach (var tool in allTools)
            {
                if (tool.name == _type)
                {
                    index = System.Array.IndexOf(allTools, tool);
                }
            }

            // The clone is created at the character and then re-parented, and the prefab's local
            // position, rotation and scale are copied onto it afterwards.
            Transform tempTool = Instantiate(allTools[index], transform.position, Quaternion.identity);
            tempTool.name = _type;
            if (_position == "Right")
            {
                tempTool.parent = toolSpotRight;
                currentToolRight = tempTool;
            }
            else if (_position == "Pack")
            {
                tempTool.parent = packSpot;
                currentPack = tempTool;
                tempTool.name = _type;

                // The pack is tagged "CompanionPlayer" on the player and "Companion" on everyone
                // else.
                if (CompareTag("Player"))
                {
                    tempTool.tag = "CompanionPlayer";
                }
                else
                {
                    tempTool.tag = "Companion";
                }
            }
            else
            {
                tempTool.parent = toolSpotLeft;
                currentToolLeft = tempTool;
            }
            // The prefab's own local transform is applied relative to the bone, so each tool
            // prefab carries its grip offset.
            tempTool.localPosition = allTools[index].localPosition;
            tempTool.localRotation = allTools[index].localRotation;
            tempTool.localScale = allTools[index].localScale;

            if (tempTool.GetComponent<BoxCollider>())
            {
                tempTool.GetComponent<BoxCollider>().enabled = true;
            }
        }
        else if (_position == "Hood")
        {
            // A hood turns on all four LOD meshes and hides the hair under it.
            currentHood = _type;
            transform.Find("Hood LOD_0").gameObject.SetActive(true);
            transform.Find("Hood LOD_1").gameObject.SetActive(true);
            transform.Find("Hood LOD_2").gameObject.SetActive(true);
            transform.Find("Hood LOD_3").gameObject.SetActive(true);
            transform.Find("Hair").gameObject.SetActive(false);
        }
        else if (_position == "Armour")
        {
            currentArmour = _type;

            // Armour names containing "Leather" get the leather material; every other armour gets
            // chain.
            if (_type.Contains("Leather"))
            {
                GetComponent<CustomCharacter>().ChangeArmourMaterial("Leather");
            }
            else
            {
                GetComponent<CustomCharacter>().ChangeArmourMaterial("Chain");
            }

            transform.Find("Armour LOD_0").gameObject.SetActive(true);
            transform.Find("Armour LOD_1").gameObject.SetActive(true);
            transform.Find("Armour LOD_2").gameObject.SetActive(true);
            transform.Find("Armour LOD_3").gameObject.SetActive(true);
        }
        else if (_position == "Coat")
        {
            currentCoat = _type;

            // Coat meshes are shown only if the model has them. Hair stays visible on models whose
            // resource tag contains "Wealthy_Female".
            if (transform.Find("Coat LOD_0"))
            {
                transform.Find("Coat LOD_0").gameObject.SetActive(true);
                transform.Find("Coat LOD_1").gameObject.SetActive(true);
                transform.Find("Coat LOD_2").gameObject.SetActive(true);
                transform.Find("Coat LOD_3").gameObject.SetActive(true);

                if (!GetComponent<CustomCharacter>().resourseTag.Contains("Wealthy_Female"))
                {
                    transform.Find("Hair").gameObject.SetActive(false);
                }
            }

            // The Warm buff with value 300 is applied even when the model has no coat meshes.
            health.ApplyBuff(new HealthBuff(HealthBuff.buffs.Warm, 300));

            // The hood meshes are hidden under the coat, but currentHood keeps its name, so
            // UnequipItem("Coat") can show the hood again.
            if (currentHood != string.Empty)
            {
				transform.Find("Hood LOD_0").gameObject.SetActive(false);
				transform.Find("Hood LOD_1").gameObject.SetActive(false);
				transform.Find("Hood LOD_2").gameObject.SetActive(false);
				transform.Find("Hood LOD_3").gameObject.SetActive(false);
			}
        }
    }

    /// <summary>
    /// Accepts only "Hood", "Armour" and "Coat". It hides the meshes and clears the name but puts
    /// nothing back into an inventory; ResetCharacter does that for coats outside winter.
    /// </summary>
    public void UnequipItem(string _type)
    {
        if (_type == "Hood")
        {
            currentHood = string.Empty;
            transform.Find("Hood LOD_0").gameObject.SetActive(false);
            transform.Find("Hood LOD_1").gameObject.SetActive(false);
            transform.Find("Hood LOD_2").gameObject.SetActive(false);
            transform.Find("Hood LOD_3").gameObject.SetActive(false);

            if (currentHood == string.Empty)
            {
				transform.Find("Hair").gameObject.SetActive(true);
			}
        }
        else if (_type == "Armour")
        {
            currentArmour = string.Empty;
            transform.Find("Armour LOD_0").gameObject.SetActive(false);
            transform.Find("Armour LOD_1").gameObject.SetActive(false);
            transform.Find("Armour LOD_2").gameObject.SetActive(false);
            transform.Find("Armour LOD_3").gameObject.SetActive(false);
        }
        else if (_type == "Coat")
        {
            currentCoat = string.Empty;
            if (transform.Find("Coat LOD_0"))
            {
                transform.Find("Coat LOD_0").gameObject.SetActive(false);
                transform.Find("Coat LOD_1").gameObject.SetActive(false);
                transform.Find("Coat LOD_2").gameObject.SetActive(false);
                transform.Find("Coat LOD_3").gameObject.SetActive(false);
            }

            // Removes the Warm buff added when the coat was equipped.
            health.Remove(new HealthBuff(HealthBuff.buffs.Warm));

            // With a hood still worn, the hood meshes return; otherwise the hair is shown again.
            if (currentHood == string.Empty)
            {
                transform.Find("Hair").gameObject.SetActive(true);
            }
            else
            {
                transform.Find("Hood LOD_0").gameObject.SetActive(true);
                transform.Find("Hood LOD_1").gameObject.SetActive(true);
                transform.Find("Hood LOD_2").gameObject.SetActive(true);
                transform.Find("Hood LOD_3").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Gathers food from the interaction target until the main inventory has no room, or until an
    /// NPC gives up. What is gathered depends on whether the target's name contains Bush, Tree or
    /// Coop.
    /// </summary>
    public IEnumerator Forage()
    {
        if (interaction.name.Contains("Bush") || interaction.name.Contains("Coop"))
        {
            // Work animation 2 is used for bushes and coops; trees use 4 and put a basket in the
            // left hand.
            anim.SetInteger("Work_Animation", 2);
        }

        if (interaction.name.Contains("Tree"))
        {
            anim.SetInteger("Work_Animation", 4);
            EquipTool("Basket", "Left");
        }

        // A worn pack is filled first; an item goes to the main inventory once the pack is full or
        // when no pack is worn.
        Inventory pack = null;
        if (currentPack)
        {
            pack = currentPack.GetComponent<Inventory>();
        }

        // The loop tests only the main inventory, so while a pack has room the main inventory
        // keeps its space and gathering continues.
        while (inventory.CheckSpace(1))
        {
            // The integer range gives 10 to 29 seconds per round.
            yield return new WaitForSeconds(Random.Range(10, 30));

            // Characters tagged "Character" stop with 40% chance after each wait, before they
            // gather anything. On average they gather 0.6 + 0.36 + 0.216 + … = 1.5 items, while
            // guards and the player carry on until the inventory is full.
            if (CompareTag("Character"))
            {
                if (UnityEngine.Random.value <= 0.4f)
                {
                    break;
                }
            }

            if (interaction.name.Contains("Bush"))
            {
                // A bush gives vegetables or fruit at even odds.
                if (UnityEngine.Random.value >= 0.5)
                {
                    if (pack && pack.CheckSpace(1))
                    {
                        pack.AddItem("Vegetables", 1, null);
                    }
                    else
                    {
                        inventory.AddItem("Vegetables", 1, null);
                    }
                }
                else
                {
                    if (pack && pack.CheckSpace(1))
                    {
                        pack.AddItem("Fruit", 1, null);
                    }
                    else
                    {
                        inventory.AddItem("Fruit", 1, null);
                    }
                }
            }

            if (interaction.name.Contains("Tree"))
            {
                if (pack && pack.CheckSpace(1))
                {
                    pack.AddItem("Fruit", 1, null);
                }
                else
                {
                    inventory.AddItem("Fruit", 1, null);
                }
            }

            if (interaction.name.Contains("Coop"))
            {
                if (pack && pack.CheckSpace(1))
                {
                    pack.AddItem("Eggs", 1, null);
                }
                else
                {
                    inventory.AddItem("Eggs", 1, null);
                }
            }
        }

        // Once the loop ends, the full reset returns the character to its normal routine.
        ResetCharacter("All");
    }

    /// <summary>
    /// Same scheme as Forage, with 10 to 49 seconds between catches and the same 40% chance for
    /// NPCs to stop after each wait.
    /// </summary>
    public IEnumerator CatchFish()
    {
        Inventory pack = null;
        if (currentPack)
        {
            pack = currentPack.GetComponent<Inventory>();
        }

        while (inventory.CheckSpace(1))
        {
            yield return new WaitForSeconds(Random.Range(10, 50));

            if (CompareTag("Character"))
            {
                if (UnityEngine.Random.value <= 0.4f)
                {
                    break;
                }
            }

            if (pack && pack.CheckSpace(1))
            {
                pack.AddItem("Fish", 1, null);
            }
            else
            {
                inventory.AddItem("Fish", 1, null);
            }
        }

        ResetCharacter("All");
    }

    /// <summary>
    /// Runs the break-in on the building in interaction: 10 seconds of the break-in animation, then
    /// the building's alarm, a crowbar, and 15 more seconds. After that, goods are taken if the
    /// building stores any, otherwise money is taken from the owner. Buildings without a primary
    /// owner lose nothing.
    /// </summary>
    public IEnumerator BreakIn()
    {
        los._maxDistance = 16;
        los.enabled = true;
        PlayCharAnimation("BreakIn");

        // The character is turned to face the same way as the building's WindowSpot, if it has
        // one.
        if (interaction.Find("WindowSpot"))
        {
            transform.eulerAngles = interaction.Find("WindowSpot").eulerAngles;
        }

        yield return new WaitForSeconds(10);

        // The building's Alert coroutine runs on the building and receives this character's
        // transform.
        StartCoroutine(interaction.GetComponent<Building>().Alert(transform));

        EquipTool("Crowbar", "Right");

        yield return new WaitForSeconds(15);

        Inventory buildingInv = interaction.GetComponent<Inventory>();

        if (interaction.GetComponent<Building>().primaryOwner)
        {
            GameObject owner = interaction.GetComponent<Building>().primaryOwner;
            int stolenMoney = 0;

            // Goods are taken when the building's inventory holds anything; money is taken only
            // when it is empty.
            if (buildingInv.inventory.Count > 0)
            {
                // The theft goes ahead if a pack is already worn, or if the own inventory has
                // room, in which case a Disposable Pack is equipped first.
                if ((!currentPack && GetComponent<Inventory>().CheckSpace(1)) || currentPack)
                {
                    if (!currentPack)
                    {
                        EquipTool("Disposable Pack", "Pack");
                    }

                    Inventory pack = currentPack.GetComponent<Inventory>();

                    while (pack.CheckSpace(1) && buildingInv.inventory.Count > 0)
                    {
                        // Each pass picks a random stack and adds its whole quantity to the pack,
                        // passing the building as the source, until the pack is full or the
                        // building's list is empty.
                        InventoryItem toSteal = buildingInv.inventory[Random.Range(0, buildingInv.inventory.Count)];
                        pack.AddItem(toSteal.itemName, toSteal.quantity, interaction);
                    }

                    if (interaction.GetComponent<Building>().primaryOwner)
                    {
                        if (interaction.GetComponent<Building>().primaryOwner.CompareTag("Player"))
                        {
                            Notifications.HiddenNotification("Crime!", "Your " + interaction.name.ToUpper() + " has been broken into and some goods were stolen.", interaction.position);
                        }
                    }
                }
            }
            else
            {
                if (owner)
                {
                    if (owner.GetComponent<AIManager>())
                    {
                        // The integer Random.Range excludes the upper bound. An owner with 500
                        // money loses between 0 and 99, and an owner with fewer than 5 gets
                        // Random.Range(0, 0), which is 0.
                        stolenMoney = UnityEngine.Random.Range(0, (owner.GetComponent<AIManager>().money / 5));
                        owner.GetComponent<AIManager>().money -= stolenMoney;
                    }

                    if (owner.GetComponent<Player>())
                    {
                        stolenMoney = UnityEngine.Random.Range(0, (owner.GetComponent<Player>().money / 5));
                        owner.GetComponent<Player>().money -= stolenMoney;
                    }
                }

                // The amount is added to the field directly, not through AddMoney.
                money += stolenMoney;

                if (interaction.GetComponent<Building>().primaryOwner)
                {
                    if (interaction.GetComponent<Building>().primaryOwner.CompareTag("Player"))
                    {
                        Notifications.HiddenNotification("Crime!", "Your " + interaction.name.ToUpper() + " has been broken into and " + stolenMoney + " gold was stolen.", interaction.position);
                    }
                }
            }
        }
 
        ResetCharacter("All");
    }

    /// <summary>
    /// Plays the fire-setting animation, shows a torch after 8 seconds, and sets the building
    /// alight 10 seconds later. When the player does it, a Steam achievement is unlocked and
    /// stored.
    /// </summary>
    public IEnumerator LightFire()
    {
        los._maxDistance = 14;
        los.enabled = true;
        PlayCharAnimation("LightFire");

        if (interaction.Find("WindowSpot"))
        {
            transform.eulerAngles = interaction.Find("WindowSpot").eulerAngles;
        }

        yield return new WaitForSeconds(8);

        EquipTool("Torch", "Left");

        yield return new WaitForSeconds(10);

        // The animations are cleared before the building ignites.
        ClearAnimations();

        interaction.GetComponent<Building>().LightOnFire();

        if (CompareTag("Player"))
        {
            SteamUserStats.SetAchievement("Fire");
            SteamUserStats.StoreStats();
        }

        ResetCharacter("All");
    }

    /// <summary>
    /// Equips a bucket and heads for the nearest burning Fire anywhere in the scene. The fire must
    /// be within 200 units; with no fire, or a farther one, the character resets.
    /// </summary>
    public IEnumerator CollectWater()
    {
        if (!interaction)
        {
            ResetCharacter("All");
        }

        EquipTool("Bucket", "Right");

        Vector3 pos = new Vector3();

        yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));

        List<GameObject> fireObjs = new List<GameObject>();

        foreach (Fire fire in FindObjectsOfType<Fire>())
        {
            fireObjs.Add(fire.gameObject);
        }

        if (fireObjs.Count > 0)
        {
            // The nearest Fire replaces the well or other target as the interaction.
            interaction = Util.FindClosest(fireObjs.ToArray(), transform);
        }
        else
        {
            interaction = null;
        }

        if (interaction)
        {
            if (Vector3.Distance(interaction.position, transform.position) <= 200)
            {
                if (interaction.Find("ExternalSpawn"))
                {
                    // The character stands 2 units in front of the fire object's ExternalSpawn
                    // child, or 1 unit along world z from it when that child is missing.
                    pos = interaction.Find("ExternalSpawn").position + interaction.Find("ExternalSpawn").forward * 2;
                }
                else
                {
                    pos = interaction.transform.position + new Vector3(0, 0, 1);
                }

                // On arrival the character continues with the "Extinguish Fire" task, which runs
                // ExtinguishFire.
                action = "Extinguish Fire";
                GetComponent<CharacterNav>().NavigateTo(pos, 3, "Extinguish Fire");
            }
            else
            {
                ResetCharacter("All");
            }
        }
        else
        {
            ResetCharacter("All");
        }
    }

    /// <summary>
    /// Throws one bucket of water on the Fire in interaction and then sends the character to the
    /// nearest object tagged "Well" with the task "Collect Water". Together with CollectWater this
    /// loops until no fire remains within range.
    /// </summary>
    public IEnumerator ExtinguishFire()
    {
        if (!interaction || !interaction.GetComponent<Fire>())
        {
            ResetCharacter("All");
        }
        else
        {
            // Turns toward the fire on the horizontal plane only, keeping its own height.
            transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
            yield return new WaitForSeconds(0.5f);

            // The bucket is re-equipped if the right hand is empty.
            if (!currentToolRight)
            {
                EquipTool("Bucket", "Right");
            }

            PlayCharAnimation("Throw Water");
            yield return new WaitForSeconds(1);

            // The fire is checked again after the one-second throw, because it can be gone by
            // then.
            if (interaction.GetComponent<Fire>())
            {
                // Each throw calls the fire's ExtinguishFire with 5.
                interaction.GetComponent<Fire>().ExtinguishFire(5);

                // The bucket's particle effect plays and its rigidbody child is launched forward
                // and upward. The particle object is detached and given DestroyAfter, so it is not
                // lost when the bucket clone is destroyed.
                currentToolRight.GetComponentInChildren<ParticleSystem>().Play();
                currentToolRight.GetComponentInChildren<Rigidbody>().useGravity = true;
                currentToolRight.GetComponentInChildren<Rigidbody>().isKinematic = false;
                currentToolRight.GetComponentInChildren<Rigidbody>().velocity = transform.forward * Time.deltaTime * 500 + transform.up * Time.deltaTime * 180;
                currentToolRight.GetComponentInChildren<ParticleSystem>().gameObject.AddComponent<DestroyAfter>();
                currentToolRight.GetComponentInChildren<ParticleSystem>().transform.parent = null;

                yield return new WaitForSeconds(2);

                interaction = Util.FindClosest(GameObject.FindGameObjectsWithTag("Well"), transform);
                action = "Collect Water";

                GetComponent<CharacterNav>().NavigateTo(interaction.position, 3, "Collect Water");
            }
            else
            {
                ResetCharacter("All");
            }
        }
    }
        
    /// <summary>
    /// Delay followed by a full reset. SetupTalkTo uses it as a 20-second timeout for the person
    /// being approached.
    /// </summary>
    public IEnumerator WaitThenStop(int _seconds)
    {
        yield return new WaitForSeconds(_seconds);

        ResetCharacter("All");
    }

    /// <summary>
    /// After the delay, characters with an AIManager start the named task; anything else resets.
    /// </summary>
    public IEnumerator WaitThenSetAction(int _seconds, string _action)
    {
        yield return new WaitForSeconds(_seconds);

        if (GetComponent<AIManager>())
        {
            GetComponent<AIManager>().SetTask(_action);
        }
        else
        {
            ResetCharacter("All");
        }
    }

    /// <summary>
    /// After the delay the character returns to idle, and the NavMeshAgent resumes only if it is
    /// still enabled.
    /// </summary>
    public IEnumerator PauseTask(int _seconds)
    {
        yield return new WaitForSeconds(_seconds);

        PlayCharAnimation("Idle");
        if (nav.enabled)
        {
            nav.isStopped = false;
        }
    }

    /// <summary>
    /// Called on the mother. The child gets a random gender and name, is created in the family at
    /// this house with the given age, and is linked to this character as mother and to a spouse, if
    /// any, as father.
    /// </summary>
    public void CreateChild(int _age)
    {
        string childGender = string.Empty;
        string childName = string.Empty;

        if (UnityEngine.Random.value < 0.5)
        {
            childGender = "Female";
            childName = FindObjectOfType<Util>().RandomName("first_f");
        }
        else
        {
            childGender = "Male";
            childName = FindObjectOfType<Util>().RandomName("first_m");
        }

        GameObject child = family.CreateMember(childName, childGender, _age, 0, house);
        children.Add(child.GetComponent<CharacterBase>());

        // Without a spouse the child has a mother but no father.
        if (spouse)
        {
            spouse.children.Add(child.GetComponent<CharacterBase>());
            child.GetComponent<CharacterBase>().father = spouse;
        }

        child.GetComponent<CharacterBase>().mother = this;

        pregnant = false;
        babyDue = string.Empty;

        // The birth notice and the Steam achievement apply when either parent is the player.
        if (CompareTag("Player") || (spouse && spouse.CompareTag("Player")))
        {
            StartCoroutine(Notifications.BirthNotification(child.transform, childName));
            SteamUserStats.SetAchievement("Mini");
            SteamUserStats.StoreStats();
        }
    }

    /// <summary>
    /// Every 20 to 59 seconds it re-rolls the avoidance priority (21 to 99) and the follow offset
    /// (up to 1.5 units on x and z). It stops once the agent is gone or the character is dead.
    /// </summary>
    public IEnumerator ChangePriority()
    {
        while (nav && !dead)
        {
            yield return new WaitForSeconds(Random.Range(20, 60));

            if (!nav || dead)
            {
                break;
            }

            nav.avoidancePriority = UnityEngine.Random.Range(21, 100);
            GetComponent<CharacterNav>().followVariance = new Vector3(UnityEngine.Random.Range(-1.5f, 1.5f), 0.2f, UnityEngine.Random.Range(-1.5f, 1.5f));

            // An enabled agent that has left the NavMesh is warped to the InternalSpawn point of
            // its house.
            if (nav.enabled && !nav.isOnNavMesh)
            {
                nav.Warp(house.transform.Find("InternalSpawn").position);
                Debug.Log(name + " we're not on a navmesh - go home");
            }
        }
    }

    /// <summary>
    /// The initiator stops the target, makes both point at each other, and gives the target the
    /// "Talk" task with a 20-second WaitThenStop. An NPC initiator then walks to the target's
    /// nearest interaction point with "TalkInitiate"; the player is not moved here.
    /// </summary>
    public void SetupTalkTo(Transform _talkTo)
    {
        CharacterBase talkTo = _talkTo.GetComponent<CharacterBase>();
        talkTo.ResetCharacter("Actions Only");
        talkTo.GetComponent<CharacterNav>().StopNav();
        talkTo.ClearAnimations();

        interaction = _talkTo;
        talkTo.interaction = transform;
        talkTo.action = "Talk";

        // Any task the target was running is stopped before the timeout takes its place as the
        // target's currentRoutine.
        if (talkTo.currentRoutine != null)
        {
            talkTo.StopCoroutine(talkTo.currentRoutine);
        }
        talkTo.currentRoutine = talkTo.StartCoroutine(talkTo.WaitThenStop(20));

        if (!CompareTag("Player"))
        {
            GetComponent<CharacterNav>().NavigateTo(_talkTo.GetComponent<InteractionPoints>().GetClosestPoint(transform, "None").position, 1, "TalkInitiate");
        }
    }

    /// <summary>
    /// Runs one conversation of the given kind, then resets both sides. The loop continues only
    /// while each side's interaction points at the other and they stand less than 5 units apart; if
    /// that is not true at the start, the body never runs and the code after the loop resets this
    /// character.
    /// </summary>
    public IEnumerator TalkInteractions(string _talkType = "Chat")
    {
        while (interaction && interaction.GetComponent<CharacterBase>() && interaction.GetComponent<CharacterBase>().interaction == transform && Vector3.Distance(transform.position, interaction.position) < 5)
        {
            CharacterBase talkTo = interaction.GetComponent<CharacterBase>();
            RelationshipManager relationships = GetComponent<RelationshipManager>();
            talking = true;
            talkTo.talking = true;

            // Stops the partner's currentRoutine, which includes the 20-second timeout from
            // SetupTalkTo. Without this, longer exchanges such as "Play", at 15 to 39 seconds,
            // would be cut off by it.
            if (talkTo.currentRoutine != null)
            {
                talkTo.StopCoroutine(talkTo.currentRoutine);
            }

            // The initiator is warped onto the partner's nearest interaction point, and both then
            // turn to face each other.
            nav.Warp(interaction.GetComponent<InteractionPoints>().GetClosestPoint(transform, "None").position);
            transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));
            interaction.LookAt(new Vector3(transform.position.x, transform.position.y, transform.position.z));

            // Both get a random "Talking Start" value from 1 to 3.
            anim.SetInteger("Talking Start", UnityEngine.Random.Range(1, 4));
            talkTo.anim.SetInteger("Talking Start", UnityEngine.Random.Range(1, 4));

            if (_talkType == "Chat")
            {
                PlayCharAnimation("Talking");
                talkTo.PlayCharAnimation("Talking");

                voice.StartSpeak("Chat", 0);
                if (talkTo.voice)
                {
                    talkTo.voice.StartSpeak("Chat", 1);
                }

                // Relationship changes by type: Chat +2, Yell −3, Flirt +5, Play +5, Kiss +6,
                // Punch −6. Marriage and Ask Sex change nothing here.
                relationships.ChangeRelationship(interaction.gameObject, 2);

                yield return new WaitForSeconds(Random.Range(8, 15));

                // Because interaction still points at a living partner, this reset also clears and
                // resets the partner.
                ResetCharacter();

                break;
            }
            else if (_talkType == "Yell")
            {
                PlayCharAnimation("Angry");
                talkTo.PlayCharAnimation("Scared");

                voice.StartSpeak("Yell", 0);
                if (talkTo.voice)
                {
                    talkTo.voice.StartSpeak("Shock", 1);
                }

                relationships.ChangeRelationship(interaction.gameObject, -3);
                yield return new WaitForSeconds(10);

                ResetCharacter();

                break;
            }
            else if (_talkType == "Flirt")
            {
                PlayCharAnimation("Flirt");
                talkTo.PlayCharAnimation("Be Flirted With");

                relationships.ChangeRelationship(interaction.gameObject, 5);
                yield return new WaitForSeconds(10);

                ResetCharacter();

                break;
            }
            else if (_talkType == "Play")
            {
                PlayCharAnimation("Playing");
                talkTo.PlayCharAnimation("Playing");

                relationships.ChangeRelationship(interaction.gameObject, 5);
                yield return new WaitForSeconds(Random.Range(15, 40));

                ResetCharacter();

                break;
            }
            else if (_talkType == "Kiss")
            {
                PlayCharAnimation("Kiss");
                talkTo.PlayCharAnimation("Kiss");

                nav.Warp(interaction.GetComponent<InteractionPoints>().GetClosestPoint(transform, "None").position + transform.forward / 2);
                relationships.ChangeRelationship(interaction.gameObject, 6);
                yield return new WaitForSeconds(7);

                interaction.GetComponent<CharacterBase>().ResetCharacter();
                ResetCharacter();

                break;
            }
            else if (_talkType == "Marriage")
            {
                // Marriage runs only when the partner is not the player; with the player as
                // partner the loop just ends.
                if (!talkTo.CompareTag("Player"))
                {
                    Debug.Log(name + " asking for marriage");

                    PlayCharAnimation("Marriage");
                    talkTo.PlayCharAnimation("Be Flirted With");

                    voice.StartSpeak("Chat", 0);

                    yield return new WaitForSeconds(7);

                    PlayCharAnimation("Kiss");
                    talkTo.PlayCharAnimation("Kiss");

                    nav.Warp(interaction.GetComponent<InteractionPoints>().GetClosestPoint(transform, "None").position + transform.forward / 2);
                    yield return new WaitForSeconds(8);

                    // Util.Wed receives the man first, whichever side asked.
                    if (gender == "Male")
                    {
                        Util.Wed(gameObject, interaction.gameObject);
                    }
                    else
                    {
                        Util.Wed(interaction.gameObject, gameObject);
                    }

                    interaction.GetComponent<CharacterBase>().ResetCharacter();
                    ResetCharacter();
                }

                break;
            }
            else if (_talkType == "Punch")
            {
                PlayCharAnimation("Punch");

                // Both interaction links are cleared so that later resets of either side do not
                // pull in the other, and the victim is marked busy.
                action = "Fist Assault";
                talkTo.action = "Be Assaulted";
                relationships.ChangeRelationship(interaction.gameObject, -6);

                los._maxDistance = 6;
                los.enabled = true;

                interaction = null;
                talkTo.interaction = null;
                talkTo.busy = true;

                yield return new WaitForSeconds(0.2f);
                talkTo.PlayCharAnimation("Be Punched");
                yield return new WaitForSeconds(2);

                if (CompareTag("Player"))
                {
                    SteamUserStats.SetAchievement("Smack");
                    SteamUserStats.StoreStats();
                }

                // With 30% chance the victim sets up a talk back toward the attacker one second
                // later and starts its own "Punch" conversation; this branch has no break.
                // Otherwise the victim resets after 2 seconds and the attacker resets at once.
                if (UnityEngine.Random.value <= 0.3f)
                {
                    yield return new WaitForSeconds(1);

                    talkTo.SetupTalkTo(transform);
                    talkTo.currentRoutine = talkTo.StartCoroutine(talkTo.TalkInteractions("Punch"));
                }
                else
                {
                    talkTo.currentRoutine = talkTo.StartCoroutine(talkTo.WaitThenStop(2));
                    ResetCharacter();

                    break;
                }
            }
            else if (_talkType == "Ask Sex")
            {
                PlayCharAnimation("Talking");

                voice.StartSpeak("Chat", 0);

                yield return new WaitForSeconds(5);

                // The spot is the Dismount point of a random bed in this character's house.
                Vector3 sexPos = house.beds[UnityEngine.Random.Range(0, house.beds.Count)].Find("Dismount").position;

                if (CompareTag("Player"))
                {
                    GetComponent<Player>().SetTask(house.transform, "Reproduce");
                }
                else
                {
                    GetComponent<CharacterNav>().NavigateTo(sexPos, 0, "Reproduce");
                }

                // The partner walks to the same bed spot with no task of its own, marked by the
                // action "Be Sexed".
                talkTo.action = "Be Sexed";
                talkTo.GetComponent<CharacterNav>().NavigateTo(sexPos, 0, "None");

                break;
            }
        }

        // Ask Sex and Punch leave the characters to the tasks set above, so no final reset is done
        // for them; every other type, or a loop that never ran, ends with a reset.
        if (_talkType != "Ask Sex" && _talkType != "Be Sexed" && _talkType != "Punch")
        {
            ResetCharacter();
        }
    }

    /// <summary>
    /// Player-side cleanup called from ResetCharacter: it drops hand tools and the location marker,
    /// gets up from a seat, and releases the interaction.
    /// </summary>
    private void ClearPlayerActions()
    {
        busy = false;

        if (currentToolRight)
        {
            Destroy(currentToolRight.gameObject);
        }

        if (currentToolLeft)
        {
            Destroy(currentToolLeft.gameObject);
        }

        // Destroys only the first object found with the "LocationMarker" tag.
        if (GameObject.FindWithTag("LocationMarker"))
        {
            Destroy(GameObject.FindWithTag("LocationMarker"));
        }

        if (interaction)
        {
            if (interaction.CompareTag("InUse"))
            {
                interaction.tag = "Free";
            }

            // For the player the seat is left when the Sitting flag is set, whether or not the
            // seat was tagged "InUse".
            if (interaction.name == "Seat" && interaction.Find("Dismount") && anim.GetBool("Sitting"))
            {
                anim.SetBool("Sitting", false);
                nav.Warp(interaction.Find("Dismount").position);
            }

            interaction = null;
            atWork = false;
        }

        // When any action was set, the player's street-job components are destroyed rather than
        // disabled.
        if (action != string.Empty)
        {
            Destroy(gameObject.GetComponent<Beggar>());
            Destroy(gameObject.GetComponent<Thief>());
            Destroy(gameObject.GetComponent<Minstrel>());
            Destroy(GetComponent<Waylay>());
            action = string.Empty;
        }
    }

    /// <summary>
    /// NPC-side cleanup: it drops hand tools, shows the weapons hung on the hips again, frees the
    /// interaction and returns its ToolDynamic object, and switches off street-job behaviour.
    /// </summary>
    private void ClearAIActions()
    {
        StopFufillment();

        busy = false;
        running = false;

        if (currentToolRight)
        {
            Destroy(currentToolRight.gameObject);
        }

        if (currentToolLeft)
        {
            Destroy(currentToolLeft.gameObject);
        }

        // The bow, sword and shield on the hips are re-activated if the model has them.
        if (transform.Find("mixamorig:Hips/Bow"))
        {
            transform.Find("mixamorig:Hips/Bow").gameObject.SetActive(true);
        }

        if (transform.Find("mixamorig:Hips/Sword/Sword"))
        {
            transform.Find("mixamorig:Hips/Sword/Sword").gameObject.SetActive(true);
        }

        if (transform.Find("mixamorig:Hips/Shield"))
        {
            transform.Find("mixamorig:Hips/Shield").gameObject.SetActive(true);
        }

        if (interaction)
        {
            if (interaction.CompareTag("InUse"))
            {
                interaction.tag = "Free";

                if (interaction.name == "Seat" && interaction.Find("Dismount") && anim.GetBool("Sitting"))
                {
                    anim.SetBool("Sitting", false);
                    nav.Warp(interaction.Find("Dismount").position);
                }
            }

            // The target's ToolDynamic child is re-activated before the target is released.
            if (interaction.Find("ToolDynamic"))
            {
                interaction.Find("ToolDynamic").gameObject.SetActive(true);
            }

            interaction = null;
        }

        // Beggar, Minstrel and Thief are only disabled and stay attached; Waylay is removed.
        if (GetComponent<Beggar>())
        {
            GetComponent<Beggar>().enabled = false;
        }

        if (GetComponent<Minstrel>())
        {
            GetComponent<Minstrel>().enabled = false;
        }

        if (GetComponent<Thief>())
        {
            GetComponent<Thief>().enabled = false;
        }

        if (GetComponent<Waylay>())
        {
            Destroy(GetComponent<Waylay>());
        }
    }

    /// <summary>
    /// Ends the current task. It stops navigation and speech, runs the old-age roll, handles winter
    /// coats for NPCs, frees the target (and resets a living partner), clears animations and stops
    /// currentRoutine. It then hands over by tag: the player gets ClearPlayerActions, guards go
    /// back to patrol or shelter, and other characters get BeHuman for "All" or only ClearAIActions
    /// for any other type.
    /// </summary>
    public void ResetCharacter(string _type = "All")
    {
        GetComponent<CharacterNav>().StopNav();

        if (voice)
        {
            voice.StopSpeak();
        }

        // Every reset from age 45 rolls for death of old age. The kill flag lets Update call Die
        // once the caller of this reset is done with the character.
        if (age >= 45 && !dead)
        {
            if (UnityEngine.Random.value <= (age / 100 - 0.35f))
            {
                kill = true;
            }
        }

        // Coats are handled only for non-player characters with a house, and the season is
        // compared by its enum name.
        if (!CompareTag("Player") && house)
        {
            if (weather.season.ToString() == "Winter")
            {
                if (currentCoat == string.Empty)
                {
                    if (inventory.CheckItemCount("Woollen Coat") > 0)
                    {
                        EquipTool("Woollen Coat", "Coat");
                        inventory.RemoveItem("Woollen Coat", 1);
                        Debug.Log("winter - we are equiping coat from our inventory");
                    }

                    // Only with none in the inventory is one taken from the house.
                    else if (house.GetComponent<Inventory>().CheckItemCount("Woollen Coat") > 0)
                    {
                        EquipTool("Woollen Coat", "Coat");
                        house.GetComponent<Inventory>().RemoveItem("Woollen Coat", 1);
                        Debug.Log("winter - we are equiping coat from our house");
                    }
                }
            }
            else
            {
                // Outside winter a worn coat is taken off and put into the house inventory.
                if (currentCoat != string.Empty)
                {
                    UnequipItem("Coat");
                    house.GetComponent<Inventory>().AddItem("Woollen Coat", 1, null);
                    Debug.Log("not winter - so we are storing coat in house");
                }
            }
        }

        if (los)
        {
            los.enabled = false;
        }

        talking = false;

        // A target tagged "InUse" is tagged "Free" again. A seat or bed in use is left by warping
        // to its Dismount point, provided the sitting or sleeping flag is set.
        if (interaction)
        {
            if (interaction.CompareTag("InUse"))
            {
                interaction.tag = "Free";

                if (interaction.name == "Seat")
                {
                    if (anim.GetBool("Sitting"))
                    {
                        anim.SetBool("Sitting", false);
                        nav.Warp(interaction.Find("Dismount").position);
                    }
                }

                if (interaction.name == "Bed")
                {
                    if (anim.GetBool("Sleeping"))
                    {
                        anim.SetBool("Sleeping", false);
                        nav.Warp(interaction.Find("Dismount").position);
                    }
                }
            }

            // The partner's link back to this character is cleared before the partner is reset.
            // With the link gone, the partner's reset skips this branch and does not reset this
            // character in turn.
            if (interaction.GetComponent<CharacterBase>())
            {
                if (!interaction.GetComponent<CharacterBase>().dead)
                {
                    interaction.GetComponent<CharacterBase>().interaction = null;
                    interaction.GetComponent<CharacterBase>().ResetCharacter();
                }
            }
                
            interaction = null;
        }

        if (action == "Do Sermon")
        {
            // The sermon is over before the church restarts its work, which resets its workers again.
            action = string.Empty;
            jobLocation.GetComponent<Church>().StopSermon();
        }

        GetComponent<CharacterNav>().followTarget = null;
        ClearAnimations();

        // Stops the stored task coroutine; when ResetCharacter is called from inside that routine,
        // the routine stops here too.
        if (currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
        }

        if (CompareTag("Player"))
        {
            ClearPlayerActions();
        }
        else if (CompareTag("Guard"))
        {
            ClearAIActions();

            // Guards return to patrol unless a storm is on, in which case they sit on a seat found
            // in their house.
            if (!weather.storm)
            {
                GetComponent<AIManager>().SetTask("Patrol", true);
            }
            else
            {
                GetComponent<AIManager>().SetTask("SocialSit", false);
                GetComponent<AIManager>().NavigateTo(house.GetComponent<Building>().FindSeat().position, 0, "SocialSit");
            }
        }
        else if (_type == "All")
        {
            atWork = false;
            GetComponent<AIManager>().BeHuman();
        }
        else
        {
            ClearAIActions();
        }
    }

    /// <summary>
    /// Resets the animator parameters used by tasks and then plays a base state. Torch takes
    /// priority over Drunk, and Idle is played when neither flag is set.
    /// </summary>
    public void ClearAnimations()
    {
        anim.StopPlayback();
        anim.SetInteger("Idle Animation", idleAnimation);
        anim.SetBool("Pushing", false);
        anim.SetBool("Sitting", false);
        anim.SetBool("Sleeping", false);
        anim.SetInteger("Work_Animation", -1);
        anim.SetInteger("Talking Start", 0);
        anim.SetBool("Beg", false);
        anim.SetBool("Instrument", false);
        anim.SetBool("Hauling", false);

        if (!anim.GetBool("Torch"))
        {
            if (!anim.GetBool("Drunk"))
            {
                PlayCharAnimation("Idle");
            }
            else
            {
                PlayCharAnimation("Drunk");
            }
        }
        else
        {
            PlayCharAnimation("Torch");
        }
    }

    /// <summary>
    /// Stops the coroutines of this component and of the first CharacterBase on the object, which
    /// can be a different component when the object carries more than one, and then starts DoDeath.
    /// </summary>
    public void Die()
    {
        StopAllCoroutines();
        GetComponent<CharacterBase>().StopAllCoroutines();
        StartCoroutine(DoDeath());
    }

    private IEnumerator DoDeath()
    {
        // Cleared and marked dead first so that a pending kill request or the old-age roll in the
        // reset below does not trigger a second death.
        kill = false;
        dead = true;

        // The cart is let go before the reset below clears the interaction that names it.
        if (interaction && interaction.CompareTag("Cart"))
        {
            interaction.GetComponent<Cart>().ReleaseDriver(true);
        }

        ResetCharacter("Actions Only");

        Debug.Log(name + " has died");

        // The last CharacterBase is the Player, also in the frame the player's AIManager is still
        // being destroyed.
        CharacterBase playerChar = GameObject.FindGameObjectWithTag("Player").GetComponents<CharacterBase>().Last();

        // The death pop-up is shown for the player, for anyone the player's character relates to
        // at more than 70, or for members of the player's family.
        if (player || GetComponent<RelationshipManager>().GetRelationship(playerChar.gameObject) > 70 || playerChar.family.familyMembers.Contains(this))
        {
			Notifications.PopupNotification("Death", "Sad news. " + name + " has died at the age of " + age + ".", transform.position);
		}

		// The burial threshold is 5000 money: 5000 gives a grave, and 4999 sends the body to be
		// burned. Only the player or the player's parents and children are told which.
		if (money >= 5000)
        {
            buryCorpse = true;

            if (player || father == playerChar || mother == playerChar || children.Contains(playerChar))
            {
                Notifications.HiddenNotification("Death", "Based on your families current wealth the town as decided to grant you a plot to bury " + name + " in. Once buried you will be able to vist their grave.", transform.position);
            }
        }
        else
        {
            if (player || father == playerChar || mother == playerChar || children.Contains(playerChar))
            {
                Notifications.HiddenNotification("Death", "Based on your families current wealth the town as decided to burn " + name + " on the pyre. Once the flames dies down " + name + " will be no more.", transform.position);
            }
        }

        // The agent, relationships, LOD group and layer components are removed at once, so the
        // body stops moving and drops out of those systems.
        Destroy(GetComponent<NavMeshAgent>());
        Destroy(GetComponent<RelationshipManager>());
        Destroy(GetComponent<LODGroup>());
        Destroy(GetComponent<SetLayer>());

        dod = time.year.ToString();
        CharacterBase heir = null;

        // Heir order: a living spouse, then the first living child aged 16 or more in list order,
        // then the first such sibling through the father, then through the mother. For example,
        // with a dead spouse and children aged 12 and 19, the 19-year-old inherits.
        if (spouse && !spouse.dead)
        {
            heir = spouse;
        }
        else
        {
            foreach (CharacterBase child in children)
            {
                if (child.age >= 16 && !child.dead)
                {
                    heir = child;
                    break;
                }
            }
        }

        if (!heir && father)
        {
            foreach (CharacterBase sibling in father.children)
            {
                if (sibling != this && sibling.age >= 16 && !sibling.dead)
                {
                    heir = sibling;
                    break;
                }
            }
        }

        if (!heir && mother)
        {
            foreach (CharacterBase sibling in mother.children)
            {
                if (sibling != this && sibling.age >= 16 && !sibling.dead)
                {
                    heir = sibling;
                    break;
                }
            }
        }

        if (heir)
        {
            // Each property moves to the heir and the heir's family, and is added to the heir's
            // list if not already there.
            foreach (Building propertyOwned in property)
            {
                propertyOwned.primaryOwner = heir.gameObject;
                propertyOwned.family = heir.family.gameObject;

                if (!heir.property.Contains(propertyOwned))
                {
                    heir.property.Add(propertyOwned);
                }
            }

            // A spouse already holds the same balance through the money methods, so only a
            // non-spouse heir receives this character's money.
            if (heir != spouse)
            {
                heir.AddMoney(money);
            }

            heir.family.familyHead = heir;
        }
        else
        {
            // With no heir, every property loses its owner and family and goes up for sale, and
            // the money goes to the wealth of the town above this character.
            foreach (Building propertyOwned in property)
            {
                propertyOwned.primaryOwner = null;
                propertyOwned.family = null;
                propertyOwned.forSale = true;
            }

            transform.GetComponentInParent<Town>().wealth += money;
        }

        // A dead guard is replaced in the family by a new male aged 17 to 49, drawn from one of
        // two soldier prefabs at even odds.
        if (CompareTag("Guard"))
        {
            if (UnityEngine.Random.value <= 0.5f)
            {
                family.CreateMember(FindObjectOfType<Util>().RandomName("first_m"), "Male", Random.Range(17, 50), 400, house, "Other/Soldier_A");
            }
            else
            {
                family.CreateMember(FindObjectOfType<Util>().RandomName("first_m"), "Male", Random.Range(17, 50), 400, house, "Other/Soldier_B");
            }
        }

        // A dead soldier is replaced the same way, and the new man is hired by the Work found on
        // the family's parents.
        if (jobTitle == "Soldier")
        {
            if (UnityEngine.Random.value <= 0.5f)
            {
                family.GetComponentInParent<Work>().Hire(family.CreateMember(FindObjectOfType<Util>().RandomName("first_m"), "Male", Random.Range(17, 50), 400, house, "Other/Soldier_A"));
            }
            else
            {
                family.GetComponentInParent<Work>().Hire(family.CreateMember(FindObjectOfType<Util>().RandomName("first_m"), "Male", Random.Range(17, 50), 400, house, "Other/Soldier_B"));
            }
        }

        if (jobTitle == "Monk")
        {
            // The dead monk leaves his place first, so the church has room to hire the new one.
            jobLocWork.Fire(gameObject);
            house.GetComponent<Work>().Hire(family.CreateMember(FindObjectOfType<Util>().RandomName("first_m"), "Male", Random.Range(17, 50), 400, house, "Other/Monk_A"));
        }

        tag = "CharacterDead";

        if (spouse)
        {
            spouse.spouse = null;
        }

        // If the player dies with no heir, the game ends. Otherwise the heir becomes the player.
        if (player)
        {
            player = false;

            if (!heir)
            {
                FindObjectOfType<Interface>().GameOver();
            }
            else
            {
                Notifications.PopupNotification("Death", heir.name + " will pick up the role as head of the family.", transform.position);
                heir.tag = "Player";

                // Any reset type other than "All" on a character now tagged "Player" runs
                // ClearPlayerActions.
                heir.ResetCharacter("ActionsOnly");

                // The Player component is added disabled, so its Start and Update do not run
                // before the fields below are copied across.
                heir.gameObject.AddComponent<Player>().enabled = false;
                heir.GetComponent<Player>().player = true;
                heir.GetComponent<Player>().firstName = heir.firstName;
                heir.GetComponent<Player>().age = heir.age;
                heir.GetComponent<Player>().gender = heir.gender;
                heir.GetComponent<Player>().baseChar = heir.baseChar;
                heir.GetComponent<Player>().dob = heir.dob;
                heir.GetComponent<Player>().town = heir.town;
                // Lists are appended with AddRange rather than shared with the old component.
                heir.GetComponent<Player>().criminalRecord.AddRange(heir.criminalRecord);
                heir.GetComponent<Player>().family = heir.family;
                heir.GetComponent<Player>().spouse = heir.spouse;
                heir.GetComponent<Player>().mother = heir.mother;
                heir.GetComponent<Player>().father = heir.father;
                heir.GetComponent<Player>().children.AddRange(heir.children);
                heir.GetComponent<Player>().pregnant = heir.pregnant;
                heir.GetComponent<Player>().babyDue = heir.babyDue;
                heir.GetComponent<Player>().house = heir.house;
                heir.GetComponent<Player>().property.AddRange(heir.property);
                heir.GetComponent<Player>().walkAnimation = heir.walkAnimation;
                heir.GetComponent<Player>().idleAnimation = heir.idleAnimation;
                heir.GetComponent<Player>().money = heir.money;

                // The family list is replaced in place by index, so the member keeps its position
                // in familyMembers; the head becomes the Player, not the AIManager destroyed below.
                heir.family.familyMembers[heir.family.familyMembers.IndexOf(heir)] = heir.GetComponent<Player>();
                heir.family.familyHead = heir.GetComponent<Player>();

                // The heir leaves a regular job; Minstrel, Beggar and Thief are not held at a Work
                // and are skipped.
                if (heir.jobLocation && heir.jobTitle != "Minstrel" && heir.jobTitle != "Beggar" && heir.jobTitle != "Thief")
                {
                    if (heir.jobLocWork)
                    {
                        heir.jobLocWork.Fire(heir.gameObject);
                    }
                    else
                    {
                        heir.jobLocation.GetComponentInParent<Work>().Fire(heir.gameObject);
                    }
                }

                // The heir's children and parents are relinked from the AIManager to the new
                // Player component before the AIManager is destroyed.
                foreach (CharacterBase child in heir.GetComponent<AIManager>().children)
                {
                    if (heir.gender == "Male")
                    {
                        child.father = heir.GetComponent<Player>();
                    }
                    else
                    {
                        child.mother = heir.GetComponent<Player>();
                    }
                }

                if (heir.father)
                {
                    heir.father.children.Remove(heir);
                    heir.father.children.Add(heir.GetComponent<Player>());
                }

                if (heir.mother)
                {
                    heir.mother.children.Remove(heir);
                    heir.mother.children.Add(heir.GetComponent<Player>());
                }

                // The heir's AI and street-job components are removed, and the Player is enabled
                // only after all links point at it.
                Destroy(heir.GetComponent<AIManager>());
                Destroy(heir.GetComponent<Beggar>());
                Destroy(heir.GetComponent<Minstrel>());
                Destroy(heir.GetComponent<Thief>());
                Destroy(heir.GetComponent<Waylay>());

                heir.GetComponent<Player>().enabled = true;

                heir.GetComponent<CustomCharacter>().UpdatePortrait();
            }
        }

        // Ownership, home, task and job are cleared from the dead character, and it is fired from
        // any regular job.
        property.Clear();
        pregnant = false;
        house = null;
        busy = false;
        interaction = null;

        if (jobLocation && jobTitle != "Minstrel" && jobTitle != "Beggar" && jobTitle != "Thief")
        {
            if (jobLocWork)
            {
                jobLocWork.Fire(gameObject);
            }
            else if (jobLocation.GetComponentInParent<Work>())
            {
                jobLocation.GetComponentInParent<Work>().Fire(gameObject);
            }
        }

        jobLocation = null;
        jobLocWork = null;
        jobTitle = string.Empty;

        if (currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
        }

        if (nav.enabled)
        {
            nav.ResetPath();
        }

        // Money is set to zero one second after it has passed to the heir or the town.
        yield return new WaitForSeconds(1);

        money = 0;

        PlayCharAnimation("Dying");
        // The first name is handed back to Util for reuse, and after 15 seconds of the dying
        // animation the grave or pyre is set up.
        Util.ReuseName(gender, firstName);

        yield return new WaitForSeconds(15);

        Destroy(GetComponent<Animator>());

        SpawnTombstone(buryCorpse);
    }

    /// <summary>
    /// Writes this character's state to the ES2 file, every key prefixed with its unique ID and
    /// "_". Optional values such as links, house, job, interaction, property, pack and clothing are
    /// written only when present, which is why Load tests for each key before reading it.
    /// </summary>
    public void Save(string _saveName)
    {
        string ID = GetID() + "_";

        using (var writer = ES2Writer.Create(_saveName))
        {
            // Family links are stored as the other characters' unique IDs and resolved again by
            // LoadRelations.
            if (spouse)
            {
                writer.Write(spouse.uniqueID, ID + "Spouse");
            }

            if (mother)
            {
                writer.Write(mother.uniqueID, ID + "Mother");
            }

            if (father)
            {
                writer.Write(father.uniqueID, ID + "Father");
            }

            // Death fields are written only for dead characters.
            if (dead)
            {
                writer.Write(dead, ID + "Dead");
                writer.Write(buryCorpse, ID + "BuryCorpse");
                writer.Write(dod, ID + "DOD");
            }

            writer.Write(dob, ID + "DOB");

            if (house)
            {
                writer.Write(house.buildingID, ID + "House");
            }

            writer.Write(money, ID + "Money");
            writer.Write(action, ID + "Action");
            writer.Write(busy, ID + "Busy");
            writer.Write(jobTitle, ID + "JobTitle");
            writer.Write(hunger, ID + "Hunger");
            writer.Write(energy, ID + "Energy");
            writer.Write(social, ID + "Social");
            writer.Write(transform.position, ID + "Position");
            writer.Write(transform.rotation, ID + "Rotation");
            writer.Write(walkAnimation, ID + "WalkAnimation");
            writer.Write(idleAnimation, ID + "IdleAnimation");
            writer.Write(atWork, ID + "AtWork");
            writer.Write(pregnant, ID + "Pregnant");
            writer.Write(babyDue, ID + "BabyDue");
            writer.Write(criminalRecord, ID + "CriminalRecord");

            if (GetComponent<Health>())
            {
                writer.Write<Health>(GetComponent<Health>(), ID + "Health");
            }

            // The navigation destination is saved only when an enabled agent exists.
            if (nav && nav.enabled)
            {
                writer.Write(nav.destination, ID + "Destination");
            }

            if (children.Count > 0)
            {
                List<string> childrenIDs = new List<string>();
                foreach (CharacterBase child in children)
                {
                    childrenIDs.Add(child.uniqueID);
                }

                writer.Write(childrenIDs, ID + "Children");
            }

            // A job location is saved only if it carries a Building or an ObjectID; other kinds of
            // location are not written.
            if (jobLocation)
            {
                if (jobLocation.GetComponent<Building>() || jobLocation.GetComponent<ObjectID>())
                {
                    if (jobLocation.GetComponent<Building>())
                    {
                        writer.Write(jobLocation.GetComponent<Building>().buildingID, ID + "JobLocation");
                    }
                    else
                    {
                        writer.Write(jobLocation.GetComponent<ObjectID>().objectID, ID + "JobLocation");
                    }
                }
            }

            // The interaction is stored by the first ID source found, checked in this order:
            // ObjectID, Building, CharacterBase, then a Cart on a parent. Anything else is stored
            // as "None".
            if (interaction)
            {
                if (interaction.GetComponent<ObjectID>())
                {
                    writer.Write(interaction.GetComponent<ObjectID>().objectID, ID + "Interaction");
                }
                else if (interaction.GetComponent<Building>())
                {
                    writer.Write(interaction.GetComponent<Building>().buildingID, ID + "Interaction");
                }
                else if (interaction.GetComponent<CharacterBase>())
                {
                    writer.Write(interaction.GetComponent<CharacterBase>().uniqueID, ID + "Interaction");
                }
                else if (interaction.GetComponentInParent<Cart>())
                {
                    writer.Write(interaction.GetComponentInParent<Cart>().cartID, ID + "Interaction");
                }
                else
                {
                    writer.Write("None", ID + "Interaction");
                }
            }

            if (property.Count > 0)
            {
                List<string> propertyIDs = new List<string>();
                foreach (Building building in property)
                {
                    propertyIDs.Add(building.buildingID);
                }

                writer.Write(propertyIDs, ID + "Property");
            }

            if (GetComponent<Player>())
            {
                writer.Write(GetComponent<Player>().supervisorTimeOut, ID + "SupervisorTimeout");
                writer.Write(GetComponent<Player>().flirtTimeOut, ID + "FlirtTimeout");
                writer.Write(GetComponent<Player>().talkTimeOut, ID + "TalkTimeout");
            }

            // The pack clone's name was set to the item type in EquipTool, so it can be passed
            // straight back to EquipTool on load.
            if (currentPack)
            {
                writer.Write(currentPack.name, ID + "Pack");
            }

            if (currentHood != string.Empty)
            {
                writer.Write(currentHood, ID + "Hood");
            }

            if (currentArmour != string.Empty)
            {
                writer.Write(currentArmour, ID + "Armour");
            }

            if (currentCoat != string.Empty)
            {
                writer.Write(currentCoat, ID + "Coat");
            }

            writer.Save();
        }
    }

    /// <summary>
    /// Restores a character from the save named by Util.gameToLoad: presence is tested with the
    /// _toLoad prefix, and values are read with unique-ID keys. After reading, it resolves
    /// buildings, ObjectIDs and carts by saved ID, rehires into jobs, and either resumes the saved
    /// task or resets. Family links are restored a second later by LoadRelations.
    /// </summary>
    public void Load(string _toLoad)
    {
        bool resetTask = false;
        List<string> propertyList = new List<string>();
        string jobID = string.Empty;
        string interactionID = string.Empty;
        string houseID = string.Empty;
        Vector3 destination = Vector3.zero;

        using (var reader = ES2Reader.Create(Util.gameToLoad))
        {
            string ID = GetID() + "_";

            // Save writes WalkAnimation for every character, so its absence means no record
            // exists. The character is then removed from its family and destroyed, and the family
            // is destroyed too if that leaves it empty.
            if (!ES2.Exists(_toLoad + "WalkAnimation"))
            {
                Debug.Log("Can't load person! :(");
                family.familyMembers.Remove(this);

                if (family.familyMembers.Count == 0)
                {
                    Destroy(family.gameObject);
                }

                Destroy(this.gameObject);
                return;
            }

            walkAnimation = reader.Read<int>(ID + "WalkAnimation");
            idleAnimation = reader.Read<int>(ID + "IdleAnimation");

            // Death data is read only when the saved Dead key exists.
            if (ES2.Exists(_toLoad + "Dead"))
            {
                dead = reader.Read<bool>(ID + "Dead");
                dod = reader.Read<string>(ID + "DOD");

                if (ES2.Exists(_toLoad + "BuryCorpse"))
                {
                    buryCorpse = reader.Read<bool>(ID + "BuryCorpse");
                }
            }

            dob = reader.Read<string>(ID + "DOB");
            hunger = reader.Read<float>(ID + "Hunger");
            energy = reader.Read<float>(ID + "Energy");
            social = reader.Read<float>(ID + "Social");

            if (ES2.Exists(_toLoad + "Property"))
            {
                propertyList = reader.ReadList<string>(ID + "Property");
            }

            if (ES2.Exists(_toLoad + "CriminalRecord"))
            {
                criminalRecord.AddRange(reader.ReadList<string>(ID + "CriminalRecord"));
            }

            if (ES2.Exists(_toLoad + "House"))
            {
                houseID = reader.Read<string>(ID + "House");
            }

            if (ES2.Exists(_toLoad + "JobLocation"))
            {
                jobID = reader.Read<string>(ID + "JobLocation");
            }

            if (ES2.Exists(_toLoad + "Interaction"))
            {
                interactionID = reader.Read<string>(ID + "Interaction");
            }

            if (ES2.Exists(_toLoad + "JobTitle"))
            {
                jobTitle = reader.Read<string>(ID + "JobTitle");
            }

            if (ES2.Exists(_toLoad + "AtWork"))
            {
                atWork = reader.Read<bool>(ID + "AtWork");
            }

            money = reader.Read<int>(ID + "Money");

            if (ES2.Exists(_toLoad + "Action"))
            {
                action = reader.Read<string>(ID + "Action");
            }

            if (ES2.Exists(_toLoad + "Busy"))
            {
			    busy = reader.Read<bool>(ID + "Busy");
            }

            if (ES2.Exists(_toLoad + "Pregnant"))
            {
			    pregnant = reader.Read<bool>(ID + "Pregnant");
            }

            if (ES2.Exists(_toLoad + "BabyDue"))
            {
			    babyDue = reader.Read<string>(ID + "BabyDue");
            }

            transform.rotation = reader.Read<Quaternion>(ID + "Rotation");

            // Position is restored by warping the agent, so characters without a NavMeshAgent keep
            // their current position.
            if (GetComponent<NavMeshAgent>())
            {
				nav.Warp(reader.Read<Vector3>(ID + "Position"));
            }

            // Clothing and the pack are restored through EquipTool, so a saved coat also applies
            // its Warm buff again.
            if (ES2.Exists(_toLoad + "Pack"))
            {
                EquipTool(reader.Read<string>(ID + "Pack"), "Pack");
            }

            if (ES2.Exists(_toLoad + "Hood"))
            {
                EquipTool(reader.Read<string>(ID + "Hood"), "Hood");
            }

            if (ES2.Exists(_toLoad + "Armour"))
            {
                EquipTool(reader.Read<string>(ID + "Armour"), "Armour");
            }

            if (ES2.Exists(_toLoad + "Coat"))
            {
                EquipTool(reader.Read<string>(ID + "Coat"), "Coat");
            }

            if (ES2.Exists(_toLoad + "Destination"))
            {
                destination = reader.Read<Vector3>(ID + "Destination");
            }

            // Health values are copied across, and each saved affliction, buff and debuff is
            // re-applied through the Health methods.
            if (ES2.Exists(_toLoad + "Health"))
            {
                Health savedHealth = reader.Read<Health>(ID + "Health");

                GetComponent<Health>().health = savedHealth.health;
                GetComponent<Health>().immunity = savedHealth.immunity;

                foreach (Affliction loadAffliction in savedHealth.appliedAfflictions)
                {
                    GetComponent<Health>().ApplyAffliction(loadAffliction);
                }

                foreach (HealthBuff loadBuff in savedHealth.appliedBuffs)
                {
                    GetComponent<Health>().ApplyBuff(loadBuff);
                }

                foreach (HealthDebuff loadDebuff in savedHealth.appliedDebuffs)
                {
                    GetComponent<Health>().ApplyDebuff(loadDebuff);
                }
            }
        }

        Building[] buildings = FindObjectsOfType<Building>();
        // Properties are placed by their index in the saved list, which keeps the saved order. A
        // saved ID with no matching building leaves a null slot.
        Building[] tempProperty = new Building[propertyList.Count];

        foreach (Building building in buildings)
        {
            if (propertyList.Contains("" + building.buildingID))
            {
                tempProperty[propertyList.IndexOf("" + building.buildingID)] = building;
                building.family = family.gameObject;
                building.primaryOwner = gameObject;
            }

            // Buildings whose name contains "Easy Save" are not taken as the house. The house sets
            // the town and moves this character under that town's Population object.
            if (houseID == "" + building.buildingID && !building.name.Contains("Easy Save"))
            {
                house = building;
                building.family = family.gameObject;
                town = house.GetComponentInParent<Town>();
                transform.SetParent(town.transform.Find("Population"));

                // With a saved owner, this character becomes primary owner only if its ID matches;
                // without one, it takes the house only if the house is unowned.
                if (ES2.Exists(Util.gameToLoad + "?tag=_" + building.buildingID + "_Owner"))
                {
                    string owner = ES2.Load<string>(Util.gameToLoad + "?tag=_" + building.buildingID + "_Owner");

                    if (GetID() == owner)
                    {
                        building.primaryOwner = gameObject;
                    }
                }
                else
                {
                    if (building.primaryOwner == null)
                    {
                        building.primaryOwner = gameObject;
                    }
                }
            }

            if (jobID == "" + building.buildingID)
            {
                jobLocation = building.transform;
            }

            if (interactionID == "" + building.buildingID)
            {
                interaction = building.transform;
            }
        }

        property.AddRange(tempProperty);

        // An ObjectID matching the job ID overrides a building matched above, while the
        // interaction is taken from an ObjectID only when no building matched and the saved value
        // is not "None".
        ObjectID[] objIDs = FindObjectsOfType<ObjectID>();
        foreach (ObjectID objID in objIDs)
        {
            if (jobID == "" + objID.objectID)
            {
                jobLocation = objID.transform;
            }

            if (interactionID != "None")
            {
                if (!interaction && interactionID == "" + objID.objectID)
                {
                    interaction = objID.transform;
                }
            }
        }

        // Carts are searched last, by cartID, when nothing else matched the interaction.
        if (!interaction)
        {
            Cart[] carts = FindObjectsOfType<Cart>();
            foreach (Cart cart in carts)
            {
                if (cart.cartID == interactionID)
                {
                    interaction = cart.transform;
                    break;
                }
            }
        }
                
        // Soldiers are rehired through the Work found on a parent, even with no job location, and
        // only there: the hire makes that Work their job location.
        if (jobTitle == "Soldier")
        {
            GetComponentInParent<Work>().Hire(gameObject);
        }
        else if (jobLocation)
        {
            // Other jobs are rehired at the job location only if the saved title matches that
            // Work's title. A Market Stall is hired through the Work two levels up.
            if (jobTitle != "Minstrel" && jobTitle != "Thief" && jobTitle != "Beggar")
            {
                if (jobLocation.GetComponent<Work>() && jobTitle == jobLocation.GetComponent<Work>().jobTitle)
                {
                    jobLocation.GetComponent<Work>().Hire(gameObject);
                }
                else if (jobLocation.name == "Market Stall")
                {
                    if (jobTitle == jobLocation.GetComponentInParent<Work>().jobTitle)
                    {
                        jobLocation.parent.parent.GetComponent<Work>().Hire(gameObject);
                    }
                }
            } 
        }

        // Street workers register with the manager on their grandparent transform, which is the
        // town when the house was found above.
        if (jobTitle == "Minstrel" || jobTitle == "Thief" || jobTitle == "Beggar")
        {
            if (jobTitle == "Minstrel")
            {
                transform.parent.parent.GetComponent<Minstrels>().AddMinstrel(transform);
            }
            else if (jobTitle == "Thief")
            {
                transform.parent.parent.GetComponent<Thieves>().AddThief(transform);
            }
            else if (jobTitle == "Beggar")
            {
                transform.parent.parent.GetComponent<Beggars>().AddBeggar(transform);
            }
        }

        // Task resumption runs only for living non-player characters older than 5.
        if (!CompareTag("Player") && !dead)
        {
            if (age > 5)
            {
                if (interaction)
                {
                    // A target saved while in use is claimed again; a cart gets this character
                    // back as its driver.
                    if (interaction.CompareTag("Free"))
                    {
                        interaction.tag = "InUse";
                    }

                    if (interaction.CompareTag("Cart"))
                    {
                        interaction.GetComponentInParent<Cart>().AssignDriver(gameObject);
                    }
                    else if (!atWork)
                    {
                        Transform point;

                        if (interaction.Find("Point"))
                        {
                            point = interaction.Find("Point");
                        }
                        else
                        {
                            point = interaction;
                        }

                        // Within 2 units of the target's Point child (or of the target itself),
                        // the task starts in place; otherwise the character walks there first.
                        if (Vector3.Distance(transform.position, point.position) <= 2)
                        {
                            GetComponent<AIManager>().SetTask(action);
                        }
                        else
                        {
                            GetComponent<AIManager>().NavigateTo(interaction.position, 2, action);
                        }
                    }
                }
                else
                {
                    // A saved interaction that could not be found in the scene forces a reset.
                    if (interactionID != "None" && interactionID != string.Empty)
                    {
                        resetTask = true;
                    }
                    else
                    {
                        // With no job, or a job whose work has not started, a saved destination is
                        // walked to and a missing one causes a reset. Once work has started, a
                        // missing destination restarts the task in place instead.
                        if (!jobLocWork || (jobLocWork && !jobLocWork.workStarted))
                        {
                            if (destination != Vector3.zero)
                            {
                                GetComponent<AIManager>().NavigateTo(ES2.Load<Vector3>(_toLoad + "Destination"), 1, action);
                            }
                            else
                            {
                                resetTask = true;
                            }
                        }
                        if (jobLocWork && jobLocWork.workStarted)
                        {
                            if (destination != Vector3.zero)
                            {
                                GetComponent<AIManager>().NavigateTo(ES2.Load<Vector3>(_toLoad + "Destination"), 1, action);
                            }
                            else
                            {
                                GetComponent<AIManager>().SetTask(action);
                            }
                        }
                    }
                }

                // Wandering, talking, grieving, following, and firewood work by anyone other than
                // a woodcutter are not resumed after a load.
                if (action == "Stroll" || action == "Talk" || action == "TalkInitiate" || action == "Grieve" || action == "Follow" 
                    || (action == "Firewood" && jobTitle != "Woodcutter"))
                {
                    resetTask = true;
                }

                // A street worker's job location is dropped, and the character resets.
                if (jobLocation)
                {
                    if (jobTitle == "Minstrel" || jobTitle == "Beggar" | jobTitle == "Thief")
                    {
                        if (jobLocation)
                        {
                            jobLocation = null;
                        }

                        resetTask = true;
                    }
                }

                // Without an interaction, a character with no job location, or one that was
                // sleeping or sitting socially, resets.
                if (!interaction)
                {
                    if ((!jobLocation) || action == "Sleep" || action == "SocialSit")
                    {
                        resetTask = true;
                    }
                }

                if (action == "Work")
                {
                    GetComponent<AIManager>().GoToWork();
                }

                // The reset runs after all checks, so one reset covers every reason found.
                if (resetTask)
                {
                    ResetCharacter();
                }
            }
        }
        else if (CompareTag("Player"))
        {
            if (ES2.Exists(_toLoad + "SupervisorTimeout"))
            {
                GetComponent<Player>().supervisorTimeOut = ES2.Load<float>(_toLoad + "SupervisorTimeout");
            }

            if (ES2.Exists(_toLoad + "FlirtTimeout"))
            {
                GetComponent<Player>().flirtTimeOut = ES2.Load<float>(_toLoad + "FlirtTimeout");
            }

            if (ES2.Exists(_toLoad + "TalkTimeout"))
            {
                GetComponent<Player>().talkTimeOut = ES2.Load<float>(_toLoad + "TalkTimeout");
            }

            if (interaction)
            {
                if (destination == Vector3.zero)
                {
                    GetComponent<Player>().SetTask(interaction, action);
                }
                else
                {
                    GetComponent<Player>().SetTask(interaction, action, destination);
                }
            }
        }

        // A dead character is rebuilt straight into its grave or pyre.
        if (dead)
        {
            SpawnTombstone(buryCorpse);
        }

        if (GetComponent<CustomCharacter>())
        {
            GetComponent<CustomCharacter>().Load(Util.gameToLoad + "?tag=_" + uniqueID + "_CustomCharacter");
        }

        if (!dead && GetComponent<RelationshipManager>())
        {
            GetComponent<RelationshipManager>().Load(Util.gameToLoad + "?tag=_" + uniqueID + "_Relationships");
        }

        Util.LoadedGameCleanup();

        // Links to spouse, parents and children are resolved after a delay.
        StartCoroutine(LoadRelations(_toLoad));
    }

    /// <summary>
    /// Compares saved IDs with each family member's uniqueID, which stays empty until that member's
    /// SetID has run. Links pointing outside this character's family are not restored.
    /// </summary>
    private IEnumerator LoadRelations(string _toLoad)
    {
        yield return new WaitForSeconds(1);

        if (ES2.Exists(_toLoad + "Spouse") || ES2.Exists(_toLoad + "Mother") || ES2.Exists(_toLoad + "Father") || ES2.Exists(_toLoad + "Children"))
        {
            foreach (CharacterBase member in family.familyMembers)
            {
                if (ES2.Exists(_toLoad + "Spouse"))
                {
                    if (member.uniqueID == ES2.Load<string>(_toLoad + "Spouse"))
                    {
                        spouse = member;
                    }
                }

                if (ES2.Exists(_toLoad + "Mother"))
                {
                    if (member.uniqueID == ES2.Load<string>(_toLoad + "Mother"))
                    {
                        mother = member;
                    }
                }

                if (ES2.Exists(_toLoad + "Father"))
                {
                    if (member.uniqueID == ES2.Load<string>(_toLoad + "Father"))
                    {
                        father = member;
                    }
                }

                if (ES2.Exists(_toLoad + "Children"))
                {
                    // The saved child ID list is loaded again for every member checked.
                    List<string> savedChildIDs = ES2.LoadList<string>(_toLoad + "Children");

                    if (savedChildIDs.Contains(member.uniqueID))
                    {
                        children.Add(member);
                    }
                }
            }
        }

        Util.LoadedGameCleanup();
    }

    /// <summary>
    /// Only "Snowballs" is handled. It runs ten rounds 3 to 7 seconds apart, each throwing at the
    /// nearest Character, Guard or Player other than this one if they are within 20 units, and ends
    /// with a reset.
    /// </summary>
    public IEnumerator PlayGame(string game)
    {
        if (game == "Snowballs")
        {
            int ballsThrown = 0;

            while (ballsThrown < 10)
            {
                yield return new WaitForSeconds(Random.Range(3, 8));

                ballsThrown++;

                List<GameObject> targets = new List<GameObject>();
                targets.AddRange(GameObject.FindGameObjectsWithTag("Character"));
                targets.AddRange(GameObject.FindGameObjectsWithTag("Guard"));
                targets.AddRange(GameObject.FindGameObjectsWithTag("Player"));
                targets.Remove(gameObject);

                Transform closestPerson = Util.FindClosest(targets.ToArray(), transform);

                if (Vector3.Distance(transform.position, closestPerson.position) <= 20)
                {
                    PlayCharAnimation("Throw Snowball");
                    yield return new WaitForSeconds(0.7f);
                    // The snowball appears in the right hand 0.7 seconds into the throw animation,
                    // and the character turns to the target before releasing it.
                    EquipTool("Snowball", "Right");
                    yield return new WaitForSeconds(0.8f);
                    transform.LookAt(new Vector3(closestPerson.position.x, transform.position.y, closestPerson.position.z));
                    yield return new WaitForSeconds(1);
                    // The snowball is detached and launched forward and slightly upward. Its
                    // sphere collider is enabled only 0.2 seconds after it leaves the hand.
                    currentToolRight.transform.parent = null;
                    currentToolRight.GetComponent<Rigidbody>().useGravity = true;
                    currentToolRight.GetComponent<Rigidbody>().isKinematic = false;
                    currentToolRight.GetComponent<Rigidbody>().velocity = transform.forward * Time.deltaTime * 800 + transform.up * Time.deltaTime * 80;
                    yield return new WaitForSeconds(0.2f);
                    currentToolRight.GetComponent<SphereCollider>().enabled = true;
                }

                yield return new WaitForSeconds(1);
                // The character's own box collider is enabled again after every round.
                GetComponent<BoxCollider>().enabled = true;
            }
               
            ResetCharacter();
        }
    }

    /// <summary>
    /// Turns the character into a grave marker or sends it to be burned. It removes all child
    /// objects and the animation, navigation, relationship, LOD and layer components, and takes the
    /// character off any thieves, minstrels or beggars list.
    /// </summary>
    private void SpawnTombstone(bool bury)
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

        Destroy(GetComponent<Animator>());
        Destroy(GetComponent<NavMeshAgent>());
        Destroy(GetComponent<RelationshipManager>());
        Destroy(GetComponent<LODGroup>());
        Destroy(GetComponent<SetLayer>());

        if (GetComponent<Thief>())
        {
            transform.GetComponentInParent<Thieves>().thieves.Remove(transform);
            Destroy(GetComponent<Thief>());
        }

        if (GetComponent<Minstrel>())
        {
            transform.GetComponentInParent<Minstrels>().minstrels.Remove(transform);
            Destroy(GetComponent<Minstrel>());
        }

        if (GetComponent<Beggar>())
        {
            transform.GetComponentInParent<Beggars>().beggars.Remove(transform);
            Destroy(GetComponent<Beggar>());
        }

        if (GetComponent<Waylay>())
        {
            Destroy(GetComponent<Waylay>());
        }

        tag = "CharacterDead";

        // The graveyard of the character's own town is used; when the town has none, the nearest
        // object tagged "Graveyard" is used instead.
        Graveyard graveyard = town.transform.GetComponentInChildren<Graveyard>();

        if (graveyard == null)
        {
            graveyard = Util.FindClosest(GameObject.FindGameObjectsWithTag("Graveyard"), transform).GetComponent<Graveyard>();
        }

        if (bury)
        {
            // The gravestone prefab is picked from idleAnimation: idleAnimation 2 loads
            // "gravestone3", and the default of -1 loads "gravestone0".
            GameObject tombstone = Instantiate(Resources.Load<GameObject>("Props/Graveyard/gravestone" + (idleAnimation + 1)));
            tombstone.name = "Grave";
            tombstone.transform.parent = transform;
            tombstone.transform.localPosition = Vector3.zero;
            graveyard.AddGrave(gameObject);
        }
        else
        {
            graveyard.BurnBody(gameObject);
        }
    }

    /// <summary>
    /// Replaces a child with a new adult family member housed in the town's Bunkhouse with the
    /// starting value 1500. The new member copies the name, gender, relationships, parent links and
    /// property, and the child object is then destroyed.
    /// </summary>
    public void BecomeAdult()
    {
        Debug.Log(uniqueID + " is going to grow up to an adult");

        if ((mother && mother.CompareTag("Player")) || (father && father.CompareTag("Player")))
        {
            Notifications.PopupNotification("FAMILY", "Your child, " + firstName + " has now reached the age of 16 and will now go out on their own to build their own life.", transform.position);
        }

        // Children younger than 16 are aged up to 16 before the copy is made.
        if (age < 16)
        {
            age = 16;
        }

        GameObject newAdult = family.CreateMember(firstName, gender, age, 1500, town.transform.Find("Bunkhouse").GetComponent<Building>());
        family.familyMembers.Remove(this);
        newAdult.GetComponent<RelationshipManager>().relationships.AddRange(gameObject.GetComponent<RelationshipManager>().relationships);

        // A parent who died before (or a father who died before the birth) is no longer linked.
        foreach (CharacterBase parent in new CharacterBase[] { mother, father })
        {
            if (parent)
            {
                parent.children.Remove(this);
                parent.children.Add(newAdult.GetComponent<CharacterBase>());
            }
        }
        newAdult.GetComponent<CharacterBase>().mother = mother;
        newAdult.GetComponent<CharacterBase>().father = father;
        newAdult.GetComponent<CharacterBase>().property.AddRange(property);

        foreach (Building building in newAdult.GetComponent<CharacterBase>().property)
        {
            building.GetComponent<Building>().primaryOwner = newAdult;
        }

        // The crib in the house stays active only if the mother still has a child aged 5 or under.
        // This child has already been replaced in her list by the 16-year-old copy, so only
        // siblings count.
        bool hasYoungChild = false;

        foreach (CharacterBase child in mother ? mother.children : new List<CharacterBase>())
        {
            if (child.age <= 5)
            {
                hasYoungChild = true;
            }
        }

        house.transform.Find("Interior/Crib").gameObject.SetActive(hasYoungChild);
        // Inactive, the child runs no more routines (no job hunt) in the frame before he is destroyed.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// After 5 to 19 seconds, it picks a random point from the "Patrol Points" children under the
    /// grandparent transform, plus one or two spots per undamaged building there. Guards always go;
    /// others go half the time and reset otherwise.
    /// </summary>
    public IEnumerator Patrol()
    {
        yield return new WaitForSeconds(Random.Range(5, 20));

        List<Transform> patrolPoints = new List<Transform>();
        patrolPoints.AddRange(transform.parent.parent.Find("Patrol Points").GetComponentsInChildren<Transform>());
        // GetComponentsInChildren includes the container itself, which is removed so only its
        // children remain.
        patrolPoints.Remove(transform.parent.parent.Find("Patrol Points").transform);

        foreach (Building building in transform.parent.parent.GetComponentsInChildren<Building>())
        {
            if (building.GetComponent<Building>())
            {
                // A building counts as undamaged when damagedState is 0 or less. It contributes
                // its ExternalSpawn and WindowSpot if present, or its own position when it has
                // neither.
                if (building.GetComponent<Building>().damagedState <= 0)
                {
                    if (building.transform.Find("ExternalSpawn"))
                    {
                        patrolPoints.Add(building.transform.Find("ExternalSpawn"));
                    }

                    if (building.transform.Find("WindowSpot"))
                    {
                        patrolPoints.Add(building.transform.Find("WindowSpot"));
                    }

                    if (!building.transform.Find("ExternalSpawn") && !building.transform.Find("WindowSpot"))
                    {
                        patrolPoints.Add(building.transform);
                    }
                }
            }
        }

        if (CompareTag("Guard"))
        {
            Transform patrolPoint = patrolPoints[Random.Range(0, patrolPoints.Count)];

            GetComponent<AIManager>().NavigateTo(patrolPoint.position, 1, "Patrol");
        }
        else
        {
            if (UnityEngine.Random.value < 0.5f)
            {
                Transform patrolPoint = patrolPoints[Random.Range(0, patrolPoints.Count)];

                GetComponent<AIManager>().NavigateTo(patrolPoint.position, 1, "Patrol");
            }
            else
            {
                ResetCharacter();
            }
        }
    }

    /// <summary>
    /// Reacts to event triggers for living, adult, sober non-player characters. A "Sermon" event
    /// draws them into the church; a "Fire" event may send them to fight it, depending on their
    /// relationship to the building's owner.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<EventTrig>())
        {
            if (!dead)
            {
                if (!GetComponent<Baby>())
                {
                    if (!GetComponent<Player>())
                    {
                        if (!anim.GetBool("Drunk"))
                        {
                            string _event = other.GetComponent<EventTrig>().GetEvent();

                            if (_event == "Sermon")
                            {
                                Transform church = other.GetComponentInParent<Church>().transform;
                                if (action != "Do Sermon" && action != "Attend Sermon")
                                {
                                    // Everyone except monks attends the sermon. A monk whose job
                                    // location is this church leads it, and monks of other
                                    // churches ignore it.
                                    if (jobTitle != "Monk")
                                    {
                                        GetComponent<AIManager>().GoToEvent("Sermon", church, false);
                                    }
                                    if (jobTitle == "Monk" && jobLocation == church)
                                    {
                                        GetComponent<AIManager>().GoToEvent("Sermon", church, true);
                                    }
                                }
                            }

                            if (_event == "Fire")
                            {
                                if (action != "Extinguish Fire" && action != "Collect Water")
                                {
                                    if (!CompareTag("Player"))
                                    {
                                        RelationshipManager relationships = GetComponent<RelationshipManager>();
                                        // Without an owner, the relationship counts as 100, so the
                                        // threshold of 45 is always met.
                                        int rel = 100;

                                        if (other.GetComponent<Building>().primaryOwner)
                                        {
                                            rel = relationships.GetRelationship(other.GetComponent<Building>().primaryOwner.gameObject);
                                        }

                                        if (CompareTag("Guard"))
                                        {
                                            GetComponent<AIManager>().GoToEvent("Extinguish Fire", other.transform, true);
                                        }
                                        else
                                        {
                                            bool enemy = true;

                                            // enemy is true only when the town's defined families
                                            // include "Town Watch".
                                            if (!town.definedFamilies.Contains("Town Watch"))
                                            {
                                                enemy = false;
                                            }

                                            if (enemy)
                                            {
                                                // In that case a character within 5 units of the
                                                // fire dies with 10% chance; otherwise it joins the
                                                // fire fighting if its relationship is above 45.
                                                // Farther away it joins with the same check but
                                                // without the third argument.
                                                if (Vector3.Distance(other.transform.position, transform.position) <= 5)
                                                {
                                                    if (UnityEngine.Random.value <= 0.1f)
                                                    {
                                                        Die();
                                                    }
                                                    else
                                                    {
                                                        if (rel > 45)
                                                        {
                                                            GetComponent<AIManager>().GoToEvent("Extinguish Fire", other.transform, true);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (rel > 45)
                                                    {
                                                        GetComponent<AIManager>().GoToEvent("Extinguish Fire", other.transform);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without a Town Watch, only characters of the
                                                // burning building's own town with a relationship
                                                // above 45 respond.
                                                if (rel > 45 && town == other.GetComponentInParent<Town>())
                                                {
                                                    GetComponent<AIManager>().GoToEvent("Extinguish Fire", other.transform, true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays an animator state by name.
    /// </summary>
    public void PlayCharAnimation(string _anim)
    {
        anim.Play(_anim);
    }

    /// <summary>
    /// Faces the spouse, plays the animation for 20 seconds, then with 60% chance (value above 0.4)
    /// starts a pregnancy for the female partner if neither is already pregnant. Both sides are
    /// reset at the end.
    /// </summary>
    public IEnumerator AnimalPlanet()
    {
        // The spouse's link to this character is dropped first, so her reset does not reset this one.
        spouse.interaction = null;
        spouse.ResetCharacter("Actions Only");
        busy = true;
        spouse.busy = true; 

        transform.LookAt(spouse.transform);
        spouse.transform.LookAt(transform);
        PlayCharAnimation("Sex");
        spouse.PlayCharAnimation("Sex");

        // The spouse is warped half a unit forward from this character's interaction point nearest
        // to the spouse.
        spouse.nav.Warp(GetComponent<InteractionPoints>().GetClosestPoint(spouse.transform, "None").position + spouse.transform.forward / 2);

        yield return new WaitForSeconds(20);

        if (UnityEngine.Random.value > 0.4f)
        {
            if (!spouse.pregnant && !pregnant)
            {
                string dueDate = string.Empty;

                // The due date is two seasons ahead. Summer gives Winter and Autumn gives Spring
                // in year plus yearsPerRound; Winter gives Summer and Spring gives Autumn in the
                // same year. For example, Summer of year 12 at hour 14 with one year per round
                // gives "Winter - 13 - 14".
                if (weather.season == DynamicWeather.seasons.Summer)
                {
                    int year = time.year + time.yearsPerRound;
                    dueDate = "Winter - " + year + " - " + time.GetHour();
                }
                else if (weather.season == DynamicWeather.seasons.Autumn)
                {
                    int year = time.year + time.yearsPerRound;
                    dueDate = "Spring - " + year + " - " + time.GetHour();
                }
                else if (weather.season == DynamicWeather.seasons.Winter)
                {
                    int year = time.year;
                    dueDate = "Summer - " + year + " - " + time.GetHour();
                }
                else if (weather.season == DynamicWeather.seasons.Spring)
                {
                    int year = time.year;
                    dueDate = "Autumn - " + year + " - " + time.GetHour();
                }
                 
                // The pregnancy goes to this character if female, otherwise to the spouse. The
                // notice is shown only when this character is the player.
                if (gender == "Female")
                {
                    pregnant = true;
                    babyDue = dueDate;

                    if (CompareTag("Player"))
                    {
                        Notifications.HiddenNotification("BABY ON THE WAY", "You are now pregant! Your baby is due " + babyDue + ":00.", transform.position);
                    }
                }
                else
                {
                    spouse.pregnant = true;
                    spouse.babyDue = dueDate;

                    if (CompareTag("Player"))
                    {
                        Notifications.HiddenNotification("BABY ON THE WAY", spouse.name + " is now pregant! Your baby is due " + spouse.babyDue + ":00.", spouse.transform.position);
                    }
                }
            }
        }

        spouse.ResetCharacter();
        ResetCharacter();
    }

    /// <summary>
    /// Robs the cart in interaction: it starts the cart's Waylayed routine, waits 4 seconds, then
    /// fills a pack from the cart's inventory. An NPC then carries the goods to a job location that
    /// has an inventory, or drops a "Waylay" job location and resets; the player resets at once.
    /// </summary>
    public IEnumerator Waylay()
    {
        busy = true;

        Inventory cartInv = interaction.GetComponent<Inventory>();

        transform.LookAt(new Vector3(interaction.position.x, transform.position.y, interaction.position.z));

        PlayCharAnimation("Waylay Target");

        interaction.GetComponent<Cart>().StartCoroutine(interaction.GetComponent<Cart>().Waylayed());
        los._maxDistance = 25;
        los.enabled = true;

        yield return new WaitForSeconds(4);

        PlayCharAnimation("Waylay Take");

        // The same pack rule as in BreakIn applies. Each pass adds a random stack's whole
        // quantity, with the cart as the source.
        if ((!currentPack && GetComponent<Inventory>().CheckSpace(1)) || currentPack)
        {
            if (!currentPack)
            {
                EquipTool("Disposable Pack", "Pack");
            }

            Inventory pack = currentPack.GetComponent<Inventory>();
            while (pack.CheckSpace(1) && cartInv.inventory.Count > 0)
            {
                InventoryItem toSteal = cartInv.inventory[Random.Range(0, cartInv.inventory.Count)];
                pack.AddItem(toSteal.itemName, toSteal.quantity, interaction);
            }

            if (interaction.GetComponent<Cart>().owner)
            {
                if (interaction.GetComponent<Cart>().owner.CompareTag("Player"))
                {
                    Notifications.HiddenNotification("Crime!", "Your cart has been ambushed and ransacked by thugs!", interaction.position);
                }
            }
        }

        los.enabled = false;

        // NPCs wait 6 seconds before leaving the scene of the robbery.
        if (!player)
        {
            yield return new WaitForSeconds(6);

            if (jobLocWork && jobLocWork.GetComponent<Inventory>())
            {
                interaction = jobLocation;
                GetComponent<CharacterNav>().NavigateTo(jobLocation.position, 1, "Waylay Offload Goods");
            }
            else
            {
                if (jobLocation)
                {
                    if (jobLocation.name.Contains("Waylay"))
                    {
                        jobLocation = null;
                    }
                }

                ResetCharacter();
            }
        }
        else
        {
            ResetCharacter();
        }
    }

    /// <summary>
    /// Chooses one food at the shop that owns the interaction target and moves it into this
    /// character's inventory, then removes it again as eaten. Taverns and bakeries offer only what
    /// they produce and have in stock, while other shops offer any in-stock food from
    /// Util.foodsToBuy. It returns the food's name, or an empty string when nothing is available.
    /// </summary>
    public string GetFoodToEat()
    {
        Inventory shopInv = interaction.GetComponentInParent<Inventory>();
        System.Collections.ArrayList canEat = new System.Collections.ArrayList();

        if (shopInv.CompareTag("Tavern") || shopInv.CompareTag("Bakery"))
        {
            foreach (string food in shopInv.GetComponent<Production>().canProduce)
            {
                if (shopInv.CheckItemCount(food) > 0)
                {
                    canEat.Add(food);
                }
            }
        }
        else
        {
            foreach (string food in Util.foodsToBuy)
            {
                if (shopInv.CheckItemCount(food) > 0)
                {
                    canEat.Add(food);
                }
            }
        }
            
        string foodToEat = string.Empty;

        if (canEat.Count > 0)
        {
            // Prices come from the nearest market of the town's faction.
            Market closestMarket = Util.FindClosest(GameObject.FindGameObjectsWithTag("Market - " + town.faction), transform).GetComponent<Market>();

            string cheapestFood = string.Empty;
            string expensiveFood = string.Empty;
            int lowestCost = 1000;
            int highestCost = 0;

            // With equal prices, the first food in the list keeps the cheapest or dearest slot,
            // since the checks are strict.
            foreach (string foodName in canEat)
            {
                if (closestMarket.GetMarketPrice(foodName, true, false, false) > highestCost)
                {
                    highestCost = closestMarket.GetMarketPrice(foodName, true, false, false);
                    expensiveFood = foodName;
                }

                if (closestMarket.GetMarketPrice(foodName, true, false, false) < lowestCost)
                {
                    lowestCost = closestMarket.GetMarketPrice(foodName, true, false, false);
                    cheapestFood = foodName;
                }
            }

            // Above 2000 money the dearest food is taken, below 800 the cheapest, and a random one
            // in between. For example, with 500 money, bread at 4 and stew at 9, bread is chosen.
            if (money > 2000)
            {
                foodToEat = expensiveFood;
            }
            else if (money < 800)
            {
                foodToEat = cheapestFood;
            }
            else
            {
                foodToEat = canEat[Random.Range(0, canEat.Count)] as string;
            }

            if (foodToEat != string.Empty)
            {
                // At a tavern owned by someone else the food is bought; anywhere else it is taken
                // from the shop's inventory without payment.
                if (shopInv.CompareTag("Tavern") && shopInv.GetComponent<Building>().primaryOwner != gameObject)
                {
                    GetComponent<Inventory>().BuyGoods(foodToEat, 1, shopInv.transform, null, true, false);
                }
                else
                {
                    GetComponent<Inventory>().AddItem(foodToEat, 1, shopInv.transform);
                }

                GetComponent<Inventory>().RemoveItem(foodToEat, 1);
            }
        }

        return foodToEat;
    }

    /// <summary>
    /// Returns the private balance.
    /// </summary>
    public int GetMoney()
    {
        return money;
    }

    /// <summary>
    /// Sets the balance and passes it to the spouse if theirs differs. The spouse's own call then
    /// finds both values equal and stops, so the pair never loops.
    /// </summary>
    public void SetMoney(int _money)
    {
        money = _money;

        if (spouse)
        {
            if (spouse.GetMoney() != money)
            {
                spouse.SetMoney(money);
            }
        }
    }

    /// <summary>
    /// For example, with both spouses at 100, AddMoney(50) makes this balance 150 and calls
    /// spouse.SetMoney(150). That call sees this side already at 150 and goes no further.
    /// </summary>
    public void AddMoney(int _amount)
    {
        money += _amount;

        if (CompareTag("Player"))
        {
            Debug.Log("Money Gained");
        }

        if (spouse)
        {
            if (spouse.GetMoney() != money)
            {
                spouse.SetMoney(money);
            }
        }
    }

    /// <summary>
    /// No lower bound is applied, so a balance can go below zero, and a spouse receives the same
    /// new value.
    /// </summary>
    public void SubtractMoney(int _amount)
    {
        money -= _amount;

        if (CompareTag("Player"))
        {
            Debug.Log("Money Lost");
        }

        if (spouse)
        {
            if (spouse.GetMoney() != money)
            {
                spouse.SetMoney(money);
            }
        }
    }
}
