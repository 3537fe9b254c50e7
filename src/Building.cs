/*
 * Runs one building in a town, from setup through upgrades, damage, rebuilding, interior viewing
 * and sale. Awake sets the owner and sale state, names the object, registers it with a parent Town
 * and builds buildingID from the name, the parent and the sibling index. ApplyUpgrade turns on
 * child objects, spawns animals and changes the Work, Inventory and Production components on the
 * same object. Load replays saved upgrades and damage, then loads work and production data keyed
 * by buildingID. Update moves the building between damaged, rubble and repaired states as
 * damagedState changes, and ViewInside and ViewOutside swap the world camera, lights and audio
 * listener for the interior ones, so they are used as a pair.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Building : MonoBehaviour
{
    /// <summary>
    /// MakeDamaged clears this, and RepairDamage sets it again only if a child Camera is found;
    /// Start and ViewInside do their interior work only when it is set.
    /// </summary>
    public bool canGoInside;
    /// <summary>
    /// True between ViewInside and ViewOutside; Update reads it for the room keys, and upgrades
    /// that switch on lights leave those lights off while it is false.
    /// </summary>
    public bool insideCameraActive;
    /// <summary>
    /// Awake passes the member name as a string to Town.AddBuilding, so House becomes "House";
    /// BuyBuilding uses Business and House to choose its extra steps.
    /// </summary>
    public enum types
    {
        House, Civic, Business
    }
    public types buildingType;
    public string buildingName;
    /// <summary>
    /// Snapshot of the GameObject tag taken in Awake, because MakeDamaged sets the tag to
    /// "Untagged" and RepairDamage restores it from here.
    /// </summary>
    public string buildingTag;
    /// <summary>
    /// Snapshot of the layer taken in Awake; LightOnFire moves the object to layer 0, and
    /// RepairDamage puts it back from this value.
    /// </summary>
    public int buildingLayer;
    public bool cityOwned; //This building is owned by the city, so set player as owner
    public GameObject family; //The family of the owner of this building
    public GameObject primaryOwner; //Current person/AI that owns this building
    /// <summary>
    /// BuyBuilding charges this amount to the buyer, and RepairDamage compares it with the price of
    /// the owner's current house.
    /// </summary>
    public int price;
    public bool forSale; //Is this for sale by player
    /// <summary>
    /// Read every frame by Update: above 0 the building becomes damaged, at 100 or more an existing
    /// Fire turns it to rubble, and a useless building is repaired once it is back at 0 or below.
    /// DoRebuild lowers it by one every 0.6 seconds, so a full count from 100 takes about 60
    /// seconds.
    /// </summary>
    public int damagedState;
    public bool useless; //If this building is condemned, or burned down to rubble
    public bool destroyed; //If this building is completely destroyed
    /// <summary>
    /// UpdateInteractions refills this with every active child named Bed tagged Free or InUse
    /// outside ExtraFurniture; FindBed then chooses among the ones tagged Free.
    /// </summary>
    public List<Transform> beds = new List<Transform>(); //Empty beds of the inventory
    public List<Transform> seats = new List<Transform>(); //Empty seats of the inventory

    /// <summary>
    /// This list and upgradeCost are parallel: the index of an upgrade name here is the index of
    /// its price in upgradeCost.
    /// </summary>
    public List<string> availableUpgrades = new List<string>(); //The available upgrades for this building
    public List<int> upgradeCost = new List<int>(); //The cost for each upgrade
    public List<string> upgradeDescription = new List<string>(); //Description of what each upgrade does
    /// <summary>
    /// Load replays every name in this list through ApplyUpgrade. Storage Cellar and Thieves Den
    /// each remove the other from it, and MakeDestroyed clears it.
    /// </summary>
    public List<string> activeUpgrades = new List<string>(); //The upgrades applied to this building

    /// <summary>
    /// Set in Awake only when the building has a parent. It is used as the prefix for animal IDs
    /// and for the save tags that Load passes to Work and Production.
    /// </summary>
    public string buildingID;

    /// <summary>
    /// Found once in Awake and used to refresh the building list and selection panel after
    /// ownership or structure changes.
    /// </summary>
    private Interface gui;

    /// <summary>
    /// LightOnFire sets this even when rain keeps it from adding a Fire component; Update clears it
    /// on the next frame whenever no Fire component is present.
    /// </summary>
    public bool onFire;
    /// <summary>
    /// Load writes this and fireDamageMarks2 into the dissolve shader as _BurnSize and
    /// _SliceAmount, and only when this one is above 0.
    /// </summary>
    public float fireDamageMarks;
    public float fireDamageMarks2;
    /// <summary>
    /// DoRebuild sets this; when Load sees it on a damaged building, it turns the building to
    /// rubble and starts Rebuild again.
    /// </summary>
    public bool beingBuilt;

    private void Awake()
    {
        // A city-owned building takes its parent object, the town, as family and owner, and is not
        // for sale; any other building starts out for sale.
        if (cityOwned == true)
        {
            family = transform.parent.gameObject;
            primaryOwner = transform.parent.gameObject;
            forSale = false;
        }
        else
        {
            forSale = true;
        }

        gui = FindObjectOfType<Interface>();
        // The tag and layer are stored before any damage or fire can change them, so RepairDamage
        // has the original values to restore.
        buildingTag = tag;
        buildingLayer = gameObject.layer;

        //Name me, if I'm in a town, add me to the town list
        if (GetComponentInParent<Town>())
        {
            // Registers under the type name, for example "Business". This needs a Town somewhere
            // above the building in the hierarchy.
            GetComponentInParent<Town>().AddBuilding(buildingType.ToString(), this);
        }

        // A building with a Market component is always owned by its parent, and its name comes
        // from the parent's name unless it sits under a MerchantCamp.
        if (gameObject.GetComponent<Market>())
        {
            //Choose market/storehouse name and tag
            if (tag.Contains("Market"))
            {
                // A Market-tagged building under a MerchantCamp takes the townTitle of the Town
                // above it, so that branch also needs a Town parent.
                if (!GetComponentInParent<MerchantCamp>())
                {
                    buildingName = transform.parent.name + " Market";
                }
                else
                {
                    buildingName = GetComponentInParent<Town>().townTitle;
                }
            }
            else
            {
                buildingName = transform.parent.name + " Storehouse";
            }

            family = transform.parent.gameObject;
            primaryOwner = transform.parent.gameObject;
        }

        // The object is renamed only when a name was set above or in the scene, so unnamed
        // buildings keep their own object name.
        if (buildingName != null)
        {
            transform.name = buildingName;
        }

        //If I am in a town, make me something that can be known, useable
        if (transform.parent)
        {
            // The ID joins the name, parent name and sibling index: a building named "Bakery"
            // under "TownA" at index 3 gets "Name: Bakery, Parent: TownA, ChildNum: 3". Because
            // the index is part of the ID, DoRebuild moves the new building to the same index.
            buildingID = GetBuildingID();
        }

        // Collects the beds and seats now, so FindBed and FindSeat have lists as soon as the
        // building exists.
        UpdateInteractions();
    }

    public string GetBuildingID()
    {
        // Reads transform.parent directly, so it needs a parent; Awake calls it only when one
        // exists.
        return "Name: " + buildingName + ", Parent: " + transform.parent.name + ", ChildNum: " + transform.GetSiblingIndex();
    }

    private void Start()
    {
        // Interior and cellar lights start switched off and stay off until ViewInside turns them
        // on.
        if (canGoInside && transform.Find("Interior"))
        {
            List<Light> lights = new List<Light>();
            lights.AddRange(transform.Find("Interior").GetComponentsInChildren<Light>());

            if (transform.Find("Cellar"))
            {
                lights.AddRange(transform.Find("Cellar").GetComponentsInChildren<Light>());
            }

            //Light reduction to help PC performance for lights off
            foreach (Light light in lights)
            {
                light.enabled = false;
            }
        }

        // All fly effects inside the building stop while it is seen from outside, except those
        // whose object is named "Bees".
        if (canGoInside)
        {
            foreach (FliesSystem flies in GetComponentsInChildren<FliesSystem>())
            {
                if (flies.name != "Bees")
                {
                    flies.Disable();
                }
            }
        }
    }

    /// <summary>
    /// Returns the cost when the upgrade is applied and 0 when it is refused; it subtracts no money
    /// itself. The name must be in availableUpgrades, because its index is used to read
    /// upgradeCost.
    /// </summary>
    public int ApplyUpgrade(string _upgrade)
    {
        int index = availableUpgrades.IndexOf(_upgrade);
        int cost = upgradeCost[index];

        // && binds tighter than ||, so the test reads: loading, or (an owner exists and has at
        // least the cost). While loading, Load can replay saved upgrades whatever the owner's
        // money.
        if (Util.loading == true || primaryOwner && primaryOwner.GetComponent<CharacterBase>().GetMoney() >= cost)
        {
            //Apply upgrade
            activeUpgrades.Add(_upgrade);

            //Upgrade applied
            if (_upgrade == "Bee Hive")
            {
                transform.Find("Bee Hive").gameObject.SetActive(true);
            }

            if (_upgrade == "Shepherd Dogs")
            {
                // Counts corrals from 1 for the dog IDs, so the dog in the second corral gets
                // buildingID + "_Corral2_Shepherd Dog". Inactive corrals are included because of
                // the true argument.
                int corralCount = 0;

                foreach (Corral corral in GetComponentsInChildren<Corral>(true))
                {
                    corralCount++;

                    //Add dogs
                    GameObject dog = Instantiate(Resources.Load("Animals/Dog"), corral.transform.Find("Gate").position, Quaternion.identity) as GameObject;

                    AnimalManager animalManager = dog.GetComponent<AnimalManager>();

                    dog.transform.parent = corral.transform;
                    dog.name = "Shepherd Dog";
                    dog.tag = "Untagged";

                    animalManager.SetID(buildingID + "_Corral" + corralCount + "_Shepherd Dog");
                }
            }

            // The hidden field is found by the upgrade name, then renamed "Field" and registered
            // with Farm, so it is treated like the farm's base field.
            if (_upgrade == "Additional Field")
            {
                //Activate Field
                Transform addField = transform.Find(_upgrade);
                addField.name = "Field";
                addField.gameObject.SetActive(true);

                //Add to structures list
                GetComponent<Farm>().AddStructure(addField);

                // The building list is refreshed only in normal play, not while Load replays
                // upgrades.
                if (!Util.loading)
                {
                    gui.UpdateBuildings();
                }
            }

            if (_upgrade == "Additional Corral")
            {
                //Activate Corral
                Transform addCorral = transform.Find(_upgrade);
                addCorral.name = "Corral";
                addCorral.gameObject.SetActive(true);

                //Add to structures list
                GetComponent<Farm>().AddStructure(addCorral);

                if (!Util.loading)
                {
                    gui.UpdateBuildings();
                }
            }

            if (_upgrade == "Additional Farm Building")
            {
                //Activate Barn
                transform.Find(_upgrade).gameObject.SetActive(true);

                // Outside loading, the barn raises the work space and inventory level caps by one
                // each.
                if (!Util.loading)
                {
                    //Add max work space level, and inventory level, currently set to max work space budy allowed
                    GetComponent<Work>().maxWSLevel++;
                    GetComponent<Inventory>().maxInvLevel++;
                }
            }

            // The pet dog spawns at the ExternalSpawn child and is parented to the building;
            // BuyBuilding later finds it by the name "House Dog".
            if (_upgrade == "Pet Dog")
            {
                //Add dog
                GameObject dog = Instantiate(Resources.Load("Animals/Dog"), transform.Find("ExternalSpawn").position, Quaternion.identity) as GameObject;

                AnimalManager animalManager = dog.GetComponent<AnimalManager>();

                dog.transform.parent = transform;
                dog.name = "House Dog";
                animalManager.SetID(buildingID + "_PetDog");

                if (!Util.loading)
                {
                    gui.UpdateBuildings();
                }
            }

            if (_upgrade == "Brewing Cellar")
            {
                //Activate interior section
                transform.Find("InternalCamera2").gameObject.SetActive(true);

                //Work places
                transform.Find("WorkPoints/Cellar1").gameObject.SetActive(true);
                transform.Find("WorkPoints/Cellar2").gameObject.SetActive(true);
                transform.Find("WorkPoints/Cellar3").gameObject.SetActive(true);

                if (!Util.loading)
                {
                    //Add max work space level, and inventory level, currently set to max work space budy allowed
                    GetComponent<Work>().maxWSLevel++;
                    GetComponent<Inventory>().maxInvLevel++;
                }
            }

            if (_upgrade == "Surveying Range")
            {
                GetComponent<Mine>().miningRange = 80;
                GetComponent<Mine>().DetectResource();
            }

            // Only one person works alongside the horse: the employee at index 1 is fired, and the
            // limit and work space are fixed at 1 with no upgrade cost.
            if (_upgrade == "Mill Horse")
            {
                //Remove one person if there's more than one
                if (GetComponent<Work>().employees.Count > 1)
                {
                    GetComponent<Work>().Fire(GetComponent<Work>().employees[1]);
                }

                GetComponent<Work>().employeeLimit = 1;
                GetComponent<Work>().maxWSLevel = 1;
                GetComponent<Work>().workSpaceLevel = 1;
                GetComponent<Work>().workSpaceUpgradeCost = 0;

                //Add horse
                GameObject horse = Instantiate(Resources.Load("Animals/Horse"), transform.Find("CartPos").position, Quaternion.identity) as GameObject;

                AnimalManager animalManager = horse.GetComponent<AnimalManager>();

                horse.transform.parent = transform;
                horse.name = "Horse";
                animalManager.SetID(buildingID + "_MillHorse");
            }

            // The furniture object has to be active before UpdateInteractions runs, because that
            // scan only collects active children; the shelving also raises the inventory level cap
            // to 5.
            if (_upgrade == "Additional Shelving" || _upgrade == "Additional Seating" || _upgrade == "Additional Bedding")
            {
                //Shelving, Seating & Bedding
                transform.Find("Interior/Furniture/" + _upgrade).gameObject.SetActive(true);

                UpdateInteractions();

                if (_upgrade == "Additional Shelving")
                {
                    GetComponent<Inventory>().maxInvLevel = 5;
                }
            }

            if (_upgrade == "Fire Pit" || _upgrade == "Fireplace")
            {
                //Fire Pit or Fireplace
                transform.Find("Interior/Furniture/" + _upgrade).gameObject.SetActive(true);

                // Matches Start: a light switched on by this upgrade stays off unless the interior
                // view is open.
                if (!insideCameraActive)
                {
                    transform.Find("Interior/Furniture").GetComponentInChildren<Light>().enabled = false;
                }
            }

            // Swaps the basic bed model for the nice one on every bed in the list, and on the bed
            // under Additional Bedding through its own path.
            if (_upgrade == "Better Beds")
            {
                //Replace beds
                foreach (Transform bed in beds)
                {
                    bed.Find("BedBasic").gameObject.SetActive(false);
                    bed.Find("BedNice").gameObject.SetActive(true);
                }
                transform.Find("Interior/Furniture/Additional Bedding").Find("Bed/BedNice").gameObject.SetActive(true);
                transform.Find("Interior/Furniture/Additional Bedding").Find("Bed/BedBasic").gameObject.SetActive(false);
            }

            if (_upgrade == "Additional Chopping Block")
            {
                //Chopping Block
                transform.Find("Workspots/" + _upgrade).gameObject.SetActive(true);
                transform.Find("Workspots/" + _upgrade).name = "Chopping Block";
            }

            // Only employees whose current right-hand tool is named "Axe" are given a "Large Axe".
            if (_upgrade == "High Quality Axes")
            {
                foreach (GameObject emp in GetComponent<Work>().employees)
                {
                    if (emp.GetComponent<CharacterBase>().currentToolRight && emp.GetComponent<CharacterBase>().currentToolRight.name == "Axe")
                    {
                        emp.GetComponent<CharacterBase>().EquipTool("Large Axe", "Right");
                    }
                }
            }

            if (_upgrade == "Tanning Racks")
            {
                //Tanning Racks
                transform.Find("Tanning Racks").gameObject.SetActive(true);
            }

            if (_upgrade == "Drying Racks")
            {
                //Drying Racks
                transform.Find("Drying Racks").gameObject.SetActive(true);
            }

            // Storage Cellar and Thieves Den use the same cellar and replace each other: the den
            // is hidden and dropped from activeUpgrades here.
            if (_upgrade == "Storage Cellar")
            {
                //Activate interior section
                transform.Find("InternalCamera2").gameObject.SetActive(true);

                //Door & Storage Cellar
                transform.Find("Cellar/Door").gameObject.SetActive(true);
                transform.Find("Cellar/Storage").gameObject.SetActive(true);
                transform.Find("Cellar/Thieves Den").gameObject.SetActive(false);
                activeUpgrades.Remove("Thieves Den");

                //Increase size
                GetComponent<Inventory>().maxInvLevel = 5;
                // The inventory cap is set to 5 first, so all five UpgradeInventory calls have
                // room to raise the level.
                for (int i = 0; i < 5; i++)
                {
                    GetComponent<Inventory>().UpgradeInventory();
                }

                //Other stuff, if there's already been a thieves den
                if (GetComponent<Work>())
                {
                    // Loops over a copy of the employee list while firing, then removes the Work
                    // and Production components, so the cellar stops being a workplace.
                    foreach (GameObject emp in new List<GameObject>(GetComponent<Work>().employees))
                    {
                        GetComponent<Work>().Fire(emp);
                    }

                    //Update UI
                    gui.UpdateBuildings();

                    Destroy(GetComponent<Work>());
                }

                if (GetComponent<Production>())
                {
                    Destroy(GetComponent<Production>());
                }

                // For a player-owned building, the selection panel is reopened and the Steam
                // achievement "Underground" is set and stored.
                if (primaryOwner && primaryOwner.CompareTag("Player"))
                {
                    //Update UI
                    gui.OpenSelection(transform, false);

                    //Acheivement
                    Steamworks.SteamUserStats.SetAchievement("Underground");
                    Steamworks.SteamUserStats.StoreStats();
                }

                // The cellar lights are switched off unless the interior view is open, matching
                // Start.
                if (!insideCameraActive)
                {
                    foreach (Light light in transform.Find("Cellar").GetComponentsInChildren<Light>())
                    {
                        light.enabled = false;
                    }
                }
            }

            // Switches the cellar to the den, drops Storage Cellar from activeUpgrades, resets the
            // inventory limits to fixed values and adds a Work component for one thief working
            // from hour 9 to 20 at a wage of 100.
            if (_upgrade == "Thieves Den")
            {
                //Activate interior section
                transform.Find("InternalCamera2").gameObject.SetActive(true);

                //Door
                transform.Find("Cellar/Door").gameObject.SetActive(true);

                //Thieves den
                transform.Find("Cellar/Storage").gameObject.SetActive(false);
                transform.Find("Cellar/Thieves Den").gameObject.SetActive(true);
                activeUpgrades.Remove("Storage Cellar");

                //Limit Inv size
                Inventory inventory = GetComponent<Inventory>();
                inventory.maxInvLevel = 3;
                inventory.maxInventory = 4;
                inventory.maxStack = 15;
                inventory.inventoryLevel = 1;
                inventory.inventoryUpgradeCost = 300;

                //Add worke (if needed)
                Work work = gameObject.AddComponent<Work>();
                work.employeeLimit = 1;
                work.maxWSLevel = 3;
                work.jobTitle = "Career Thief";
                work.startHour = 9;
                work.finishHour = 20;
                work.wage = 100;
                work.UpdateCarts();

                // If the new Work already reports that work has started, production is marked as
                // started too.
                if (work.workStarted)
                {
                    work.productionStarted = true;
                }

                if (primaryOwner && primaryOwner.CompareTag("Player"))
                {
                    //Update UI
                    gui.OpenSelection(transform, false);

                    //Acheivement
                    Steamworks.SteamUserStats.SetAchievement("Underground");
                    Steamworks.SteamUserStats.StoreStats();
                }

                if (!insideCameraActive)
                {
                    foreach (Light light in transform.Find("Cellar").GetComponentsInChildren<Light>())
                    {
                        light.enabled = false;
                    }
                }

                UpdateInteractions();
            }

            // Shows the cart and raises its inventory twice; employees' carts are then updated if
            // the building has a Work component.
            if (_upgrade == "Horse Cart")
            {
                transform.Find("CartPos").gameObject.SetActive(true);
                GetComponentInChildren<Cart>().GetComponent<Inventory>().UpgradeInventory();
                GetComponentInChildren<Cart>().GetComponent<Inventory>().UpgradeInventory();

                if (GetComponent<Work>())
                {
                    //Update carts for employees
                    GetComponent<Work>().UpdateCarts();
                }
            }

            if (_upgrade == "Additional Cart")
            {
                transform.Find("AdditionalCartPos").gameObject.SetActive(true);
                // The extra cart position is renamed to the same name as the first one, "CartPos".
                transform.Find("AdditionalCartPos").name = "CartPos";

                if (GetComponent<Work>())
                {
                    //Update carts for employees
                    GetComponent<Work>().UpdateCarts();
                }
            }

            if (_upgrade == "More Tools" || _upgrade == "More Rods")
            {
                GetComponent<Work>().maxWSLevel++;
            }

            if (_upgrade == "Better Stacking" || _upgrade == "Better Refining")
            {
                GetComponent<Inventory>().maxInvLevel++;
            }

            // The cost goes back to the caller, which is left to take the money.
            return cost;
        }

        //Couldn't upgrade because not enough money
        return 0;
    }

    /// <summary>
    /// Coroutine that copies saved state from _toLoad, a Building holding the saved values, onto
    /// this instance. Upgrades are replayed first and use this building's buildingID, which Awake
    /// has already set.
    /// </summary>
    public IEnumerator Load(Building _toLoad)
    {
        //Apply the upgrades the building has
        foreach (string upgrade in _toLoad.activeUpgrades)
        {
            // Util.loading is expected to be true here, so the owner's money is not checked again
            // for each saved upgrade.
            ApplyUpgrade(upgrade);
        }

        forSale = _toLoad.forSale;
        damagedState = _toLoad.damagedState;
        useless = _toLoad.useless;
        destroyed = _toLoad.destroyed;
        beingBuilt = _toLoad.beingBuilt;

        // Relighting goes through LightOnFire, so rain at load time still keeps the Fire component
        // from being added.
        if (_toLoad.onFire)
        {
            LightOnFire();
        }

        // A saved condemned building that is not fully destroyed goes through MakeDamaged again,
        // which disables its components and kills its animals.
        if (useless && !destroyed)
        {
            MakeDamaged();
        }

        buildingTag = _toLoad.buildingTag;
        buildingLayer = _toLoad.buildingLayer;

        // Any damage reapplies the dissolve shader to every material of every Burnable child,
        // using the saved burn size and slice amount.
        if (damagedState > 0)
        {
            foreach (Burnable burnable in GetComponentsInChildren<Burnable>())
            {
                //Load fire shading
                foreach (Material mat in burnable.GetComponent<Renderer>().materials)
                {
                    if (_toLoad.fireDamageMarks > 0)
                    {
                        mat.shader = Shader.Find("Dissolving");
                        mat.SetTexture("_SliceGuide", Resources.Load<Texture2D>("Textures/burnSlice"));
                        mat.SetTexture("_BurnRamp", Resources.Load<Texture2D>("Textures/burnRamp"));
                        mat.SetFloat("_BurnSize", _toLoad.fireDamageMarks);
                        mat.SetFloat("_SliceAmount", _toLoad.fireDamageMarks2);
                    }
                }
            }

            //Load if still being built, or just rubbble
            if (beingBuilt)
            {
                //During being built, don't apply dissolve
                gameObject.AddComponent<Fire>().TurnToRubble();
                // A building saved mid-rebuild first becomes rubble, then Rebuild starts the
                // countdown again from the loaded damagedState.
                Rebuild();
            }
            else
            {
                // A finished building with damage of 100 or more is turned straight to rubble.
                if (damagedState >= 100)
                {
                    gameObject.AddComponent<Fire>().TurnToRubble();
                }
            }
        }

        //Wait until burnable and building is done, as loading may have destroyed it
        if (GetComponent<Work>())
        {
            // The save tag is Util.gameToLoad + "?tag=_" + buildingID + "_Work", so the ID must
            // match the one used when the game was saved.
            GetComponent<Work>().Load(Util.gameToLoad + "?tag=_" + buildingID + "_Work");
        }

        yield return new WaitForSeconds(0.5f);

        if (GetComponent<Production>())
        {
            GetComponent<Production>().Load(Util.gameToLoad + "?tag=_" + buildingID + "_Production_");
        }
    }

    void Update()
    {
        //Rooms
        if (insideCameraActive)
        {
            // Keys 1 to 4 select the rooms: key 1 gives an empty suffix (InternalCamera), and keys
            // 2 to 4 give InternalCamera2 to InternalCamera4.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                ChangeRoom(string.Empty);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                ChangeRoom("2");
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                ChangeRoom("3");
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                ChangeRoom("4");
            }
        }

        // Rubble happens only through an existing Fire component; damage without one does not
        // destroy the building here.
        if (damagedState >= 100 && !destroyed)
        {
            if (GetComponent<Fire>())
            {
                GetComponent<Fire>().TurnToRubble();
            }
        }

        // The useless flag set by MakeDamaged keeps this from running again every frame.
        if (damagedState > 0 && !useless)
        {
            MakeDamaged();
        }

        // A useless building whose damage has dropped to 0 or below is repaired automatically.
        if (useless && damagedState <= 0)
        {
            RepairDamage();
        }

        // Keeps onFire in step with the Fire component, so a fire that ended or never started is
        // cleared.
        if (onFire)
        {
            if (!GetComponent<Fire>())
            {
                onFire = false;
            }
        }
    }

    /// <summary>
    /// Destroyed buildings never catch fire. Otherwise onFire is set even when rain prevents the
    /// Fire component, and Update clears it again.
    /// </summary>
    public void LightOnFire()
    {
        if (destroyed == true)
        {
            return;
        }
        else
        {
            onFire = true;
        }

        //Only light on fire if not raining
        if (FindObjectOfType<DynamicWeather>().RainIntensity == 0)
        {
            // Fire is added only when RainIntensity is exactly 0; any rain at all stops it.
            gameObject.AddComponent<Fire>();

            // Moving to layer 0 is undone by RepairDamage, which restores the layer saved in
            // buildingLayer.
            gameObject.layer = 0;

            //Only give warning if can go inside, and player is close
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            // Only a player within 5 units of a building that can be entered is sent running to
            // ExternalSpawn with a "Grieve" task.
            if (player && canGoInside && Vector3.Distance(transform.position, player.transform.position) <= 5)
            {
                //Give reason to sadly look at building
                player.GetComponent<Player>().SetTask(transform.Find("ExternalSpawn"), "Grieve", Vector3.zero);
                player.GetComponent<CharacterNav>().running = true;
            }

            if (primaryOwner && primaryOwner.CompareTag("Player"))
            {
                Notifications.PopupNotification("Fire!", "Your " + name.ToUpper() + " is on fire and is in danger of bruning to rubble.", transform.position);
            }
        }
    }

    /// <summary>
    /// Coroutine that checks every 3 seconds while the offender's LineOfSight child is enabled. It
    /// sends the first dog, or else the owner's AI, after the offender.
    /// </summary>
    public IEnumerator Alert(Transform _badPerson)
    {
        // The loop ends once the LineOfSight component is disabled.
        while (_badPerson.GetComponentInChildren<LineOfSight>().enabled == true)
        {
            //Alert dog, or primary owner
            if (GetComponentInChildren<AnimalManager>())
            {
                // The owner branch below runs only when the building has no animal at all; a
                // building with animals but no dog alerts nobody.
                AnimalManager animalManager = null;

                //Send dog after thief
                foreach (AnimalManager anim in GetComponentsInChildren<AnimalManager>())
                {
                    // The first child animal whose type is "Dog" is used, and the search stops
                    // there.
                    if (anim.animalType == "Dog")
                    {
                        animalManager = anim;
                        break;
                    }
                }

                //If there is a dog
                if (animalManager != null)
                {
                    //If it is a shepherd dog
                    if (animalManager.CompareTag("Companion") || animalManager.CompareTag("CompanionPlayer") )
                    {
                        //Dog needs to not already be alerting, and be close enough to building
                        if (animalManager.onArrival != "Alert" && Vector3.Distance(transform.position + -Vector3.forward * 2, animalManager.transform.position) <= 15)
                        {
                            // The dog must carry a companion tag, not be on an "Alert" task
                            // already, and be within 15 units of a point 2 units toward world -z
                            // from the building.
                            animalManager.DoAction("Alert", _badPerson, Vector3.zero);
                        }
                    }
                }
            }
            else if (primaryOwner && primaryOwner.GetComponent<AIManager>())
            {
                //Alert the primary owner ai (Sheriff will go after bad people, so this is more good for civilian owners)
                AIManager aiManager = primaryOwner.GetComponent<AIManager>();

                //Primary owner needs to not already be alerting, and be close enough to building
                if (aiManager.onArrival != "Alert" && Vector3.Distance(transform.position, aiManager.transform.position) <= 10)
                {
                    // The owner's AI is alerted only when it is not already alerting and is within
                    // 10 units of the building.
                    aiManager.InitiateAlert(_badPerson);
                }
            }

            // A 3-second pause between checks keeps a dog or owner from being re-sent every frame.
            yield return new WaitForSeconds(3.0f);
        }
    }

    /// <summary>
    /// Rebuilds beds and seats from scratch, so it can be called again after furniture is switched
    /// on. GetComponentsInChildren skips inactive objects by default, so hidden furniture is never
    /// collected.
    /// </summary>
    void UpdateInteractions()
    {
        beds.Clear();
        seats.Clear();

        List<Transform> locs = new List<Transform>();
        locs.AddRange(GetComponentsInChildren<Transform>());

        foreach (Transform loc in locs)
        {
            // Both Free and InUse spots are kept, so a bed in use stays in the list and is only
            // skipped by FindBed.
            if (loc.CompareTag("Free") || loc.CompareTag("InUse"))
            {
                //Only add those that haven't been changed by extra furniture
                if (!loc.GetComponentInParent<ExtraFurniture>())
                {
                    //Sort into lists
                    if (loc.name == "Bed")
                    {
                        beds.Add(loc);
                    }
                    else if (loc.name == "Seat")
                    {
                        seats.Add(loc);
                    }
                }
            }
        }

        //Make sure all add-on furniture is updated after done
        foreach (ExtraFurniture furn in GetComponentsInChildren<ExtraFurniture>())
        {
            // Spots under ExtraFurniture are left out above and kept up to date by that
            // furniture's own UpdateInteractions.
            furn.UpdateInteractions();
        }
    }

    /// <summary>
    /// Chooses a random bed tagged Free and marks it InUse. With none free it falls back to
    /// FindSeat, and then to InternalSpawn. Nothing in this class sets a bed back to Free.
    /// </summary>
    public Transform FindBed()
    {
        List<Transform> available = new List<Transform>();
        Transform randomBed = null;

        foreach (Transform bed in beds)
        {
            if (bed.CompareTag("Free"))
            {
                available.Add(bed);
            }
        }

        if (available.Count > 0)
        {
            // Random.Range with integers excludes the upper bound, so with 3 free beds the index
            // is 0, 1 or 2.
            randomBed = available[Random.Range(0, available.Count)];
            randomBed.tag = "InUse";
            return randomBed;
        }
        else
        {
            return FindSeat();
        }
    }

    public Transform FindSeat()
    {
        List<Transform> available = new List<Transform>();
        Transform randomSeat = null;

        foreach (Transform seat in seats)
        {
            if (seat.CompareTag("Free"))
            {
                available.Add(seat);
            }
        }

        if (available.Count > 0)
        {
            randomSeat = available[Random.Range(0, available.Count)];
            randomSeat.tag = "InUse";
            return randomSeat;
        }
        else
        {
            // When nothing is free the InternalSpawn point is returned without any tag change.
            return transform.Find("InternalSpawn");
        }
    }

    /// <summary>
    /// "0" and "1" both mean the first room, whose camera is named InternalCamera with no suffix.
    /// </summary>
    public void ChangeRoom(string _room)
    {
        if (_room == "0" || _room == "1")
        {
            _room = string.Empty;
        }

        // The switch happens only if that camera exists and its object is active; InternalCamera2
        // is activated by the cellar upgrades.
        if (transform.Find("InternalCamera" + _room) && transform.Find("InternalCamera" + _room).gameObject.activeSelf)
        {
            // Every camera on a direct child is turned off first, so only the chosen room's camera
            // renders.
            foreach (Transform cam in transform)
            {
                if (cam.GetComponent<Camera>())
                {
                    cam.GetComponent<Camera>().enabled = false;
                }
            }

            transform.Find("InternalCamera" + _room).GetComponent<Camera>().enabled = true;

            // PlayerPrefs.GetInt returns 0 when the key is missing, so anti-aliasing stays off
            // until the setting is saved as any other value.
            int aaSetting = PlayerPrefs.GetInt("AASetting");

            if (aaSetting == 0)
            {
                transform.Find("InternalCamera" + _room).GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>().enabled = false;
            }
            else
            {
                transform.Find("InternalCamera" + _room).GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>().enabled = true;
            }

            GameObject.Find("Entry").GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Coroutine that switches to the interior view: it turns on the interior lights, hides other
    /// buildings' displays, moves audio to InternalCamera and shows the loading screen for 1.5
    /// seconds. It expects an Interior child and does nothing unless canGoInside is set.
    /// </summary>
    public IEnumerator ViewInside()
    {
        if (canGoInside)
        {
            //Hide map
            if (FindObjectOfType<GhostFreeRoamCamera>().showingMap)
            {
                FindObjectOfType<GhostFreeRoamCamera>().HideMap();
            }

            //Turn on interiro light
            List<Light> lights = new List<Light>();
            lights.AddRange(transform.Find("Interior").GetComponentsInChildren<Light>());

            if (transform.Find("Cellar"))
            {
                lights.AddRange(transform.Find("Cellar").GetComponentsInChildren<Light>());
            }

            foreach (Light light in lights)
            {
                light.enabled = true;
            }

            //Disable other manager displays
            foreach (ManagementDisplay manage in FindObjectsOfType<ManagementDisplay>())
            {
                // Displays on this building and on objects tagged "Character" stay on; every other
                // ManagementDisplay, with its InteractionDisplay, is disabled.
                if (manage.gameObject != gameObject)
                {
                    if (manage.transform.tag != "Character")
                    {
                        //Turn off if building wasn't character
                        manage.enabled = false;

                        if (manage.GetComponent<InteractionDisplay>())
                        {
                            manage.GetComponent<InteractionDisplay>().enabled = false;
                        }
                    }
                }
            }

            //Enable flies
            foreach (FliesSystem flies in GetComponentsInChildren<FliesSystem>())
            {
                flies.Enable();
            }

            //Sun & Moon off
            GameObject.Find("Sun").GetComponent<Light>().enabled = false;
            // Sun and moon lights are turned off, so only the interior lights light the room.
            GameObject.Find("Moon").GetComponent<Light>().enabled = false;

            insideCameraActive = true;

            GameObject.Find("Main Camera").GetComponent<Camera>().enabled = false;
            GameObject.Find("Main Camera").GetComponent<GhostFreeRoamCamera>().enabled = false;
            // The main camera's AudioListener is removed before one is added to InternalCamera, so
            // one listener is active at a time.
            Destroy(GameObject.Find("Main Camera").GetComponent<AudioListener>());

            //Audio Changes
            transform.Find("InternalCamera").gameObject.AddComponent<AudioListener>();
            transform.Find("InternalCamera").gameObject.AddComponent<AudioLowPassFilter>();
            // The low-pass filter at 900 Hz muffles sound heard inside; ViewOutside removes it.
            transform.GetComponentInChildren<AudioLowPassFilter>().cutoffFrequency = 900;

            Camera insideCamera = transform.Find("InternalCamera").GetComponent<Camera>();

            int aaSetting = PlayerPrefs.GetInt("AASetting");

            if (aaSetting == 0)
            {
                insideCamera.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>().enabled = false;
            }
            else
            {
                insideCamera.GetComponent<UnityStandardAssets.CinematicEffects.AntiAliasing>().enabled = true;
            }

            gui.Loading(true, insideCamera);

            // The loading screen stays up for 1.5 seconds before the entry sound plays.
            yield return new WaitForSeconds(1.5f);

            gui.Loading(false, insideCamera);
            GameObject.Find("Entry").GetComponent<AudioSource>().Play();

            // A MusicRequest component asks the music object for this building's track;
            // ViewOutside calls Restack when leaving.
            if (GetComponent<MusicRequest>())
            {
                FindObjectOfType<title>().RequestTrack(GetComponent<MusicRequest>().musicToPlay);
            }
        }
    }

    /// <summary>
    /// Undoes ViewInside and should follow it: it turns off the interior lights, turns displays
    /// back on, restores the sun, moon and main camera, and moves the audio listener back.
    /// </summary>
    public void ViewOutside()
    {
        //Turn off interior light
        List<Light> lights = new List<Light>();
        lights.AddRange(transform.Find("Interior").GetComponentsInChildren<Light>());

        if (transform.Find("Cellar"))
        {
            lights.AddRange(transform.Find("Cellar").GetComponentsInChildren<Light>());
        }

        foreach (Light light in lights)
        {
            light.enabled = false;
        }

        //Show other manager displays
        foreach (ManagementDisplay manage in FindObjectsOfType<ManagementDisplay>())
        {
            // Every ManagementDisplay in the scene is enabled, including ones that were off before
            // ViewInside ran.
            manage.enabled = true;

            if (manage.GetComponent<InteractionDisplay>())
            {
                manage.GetComponent<InteractionDisplay>().enabled = true;
            }
        }

        //Flies off
        foreach (FliesSystem flies in GetComponentsInChildren<FliesSystem>())
        {
            // Flies stop again except those named "Bees", matching Start.
            if (flies.name != "Bees")
            {
                flies.Disable();
            }
        }

        //Sun & Moon on
        GameObject.Find("Sun").GetComponent<Light>().enabled = true;
        GameObject.Find("Moon").GetComponent<Light>().enabled = true;

        insideCameraActive = false;

        GameObject.Find("Main Camera").GetComponent<Camera>().enabled = true;
        GameObject.Find("Main Camera").GetComponent<GhostFreeRoamCamera>().enabled = true;

        //Audio Changes
        foreach (Transform cam in transform)
        {
            // Every child camera is turned off and loses its filter and listener, whichever room
            // was active, before the main camera gets a listener again.
            if (cam.GetComponent<Camera>())
            {
                cam.GetComponent<Camera>().enabled = false;
                Destroy(cam.GetComponent<AudioLowPassFilter>());
                Destroy(cam.GetComponent<AudioListener>());
            }
        }

        GameObject.Find("Main Camera").AddComponent<AudioListener>();
        GameObject.Find("Entry").GetComponent<AudioSource>().Play();

        if (GetComponent<MusicRequest>())
        {
            FindObjectOfType<title>().Restack();
        }
    }

    /// <summary>
    /// Moves money and ownership to the buyer, rehouses the old owner if this was their home, and
    /// adjusts the work state for the new owner.
    /// </summary>
    public void BuyBuilding(Transform _buyer)
    {
        CharacterBase charBase = _buyer.GetComponent<CharacterBase>();
        GameObject oldOwner = primaryOwner;

        //Subtract buyer's money, add to owner's money (if they exist)
        charBase.SubtractMoney(price);

        // A city-owned building's owner is its town, which has no CharacterBase to pay.
        if (primaryOwner && primaryOwner.GetComponent<CharacterBase>())
        {
            // The seller is paid and loses the building from their property list only when they
            // have a CharacterBase.
            primaryOwner.GetComponent<CharacterBase>().AddMoney(price);
            primaryOwner.GetComponent<CharacterBase>().property.Remove(this);
        }

        // The buyer needs a CharacterBase with a family, because the family is copied from it.
        primaryOwner = _buyer.gameObject;
        family = charBase.family.gameObject;
        charBase.property.Add(this);
        forSale = false;

        //Check if building has a house dog
        if (transform.Find("House Dog"))
        {
            // A pet dog spawned by the Pet Dog upgrade is handed to the buyer and sent home.
            transform.Find("House Dog").GetComponent<AnimalManager>().animalOwner = _buyer;
            transform.Find("House Dog").GetComponent<AnimalManager>().DoAction("GoHome", null, Vector3.zero);
        }

        // The building list is refreshed when the player was the seller, so the sold building
        // leaves the player's list.
        if (oldOwner && oldOwner.CompareTag("Player"))
        {
            gui.UpdateBuildings();
        }

        //Make sure work building is robust, and ai properly know what to do
        if (primaryOwner.CompareTag("Player") && GetComponent<Work>())
        {
            Work work = GetComponent<Work>();
            GameTime gameTime = GameObject.Find("Game").GetComponent<GameTime>();

            // Production counts as started only inside [startHour, finishHour): with 9 and 20,
            // hour 19 is on and hour 20 is off.
            if (gameTime.GetHour() >= work.startHour && gameTime.GetHour() < work.finishHour)
            {
                work.productionStarted = true;
            }
            else
            {
                work.productionStarted = false;
            }

            // A building with a TradingPost also has its running coroutines stopped when the
            // player takes it over.
            work.productionStacked = false;

            if (GetComponent<TradingPost>())
            {
                GetComponent<TradingPost>().StopAllCoroutines();
            }
        }

        //Decrease neighbouring stores' relationship with player
        if (buildingType == types.Business)
        {
            foreach (Building build in transform.parent.GetComponentsInChildren<Building>())
            {
                // Other buildings under the same parent with the same name and a character owner
                // lower that owner's relationship with the buyer by 12.
                if (build.buildingName == buildingName && build != this && build.primaryOwner && build.primaryOwner.GetComponent<CharacterBase>())
                {
                    build.primaryOwner.GetComponent<RelationshipManager>().ChangeRelationship(charBase.gameObject, -12);
                }
            }

            //Add some staff if player bought and ai new owner
            if (GetComponent<Work>() && !primaryOwner.CompareTag("Player"))
            {
                // An AI buyer starts hiring when the building has fewer employees than its limit.
                if (GetComponent<Work>().currentEmp < GetComponent<Work>().employeeLimit)
                {
                    GetComponent<Work>().hiring = true;
                }
            }
        }

        // Applies when the old owner was living in this house; they are moved to another house
        // they own or to the town's Bunkhouse.
        if (oldOwner && buildingType == Building.types.House)
        {
            CharacterBase oldCharBase = oldOwner.GetComponent<CharacterBase>();

            //Make sure owner isn't homeless..
            if (oldCharBase.house == this)
            {
                Debug.Log(oldOwner.name + " sold their house, so get a new one from their property, or move to the bunkhouse");

                oldCharBase.house = null;

                // The loop does not stop early, so the last House-tagged building in the property
                // list wins, and the spouse is given the same house.
                foreach (Building building in oldCharBase.property)
                {
                    if (building.CompareTag("House"))
                    {
                        oldCharBase.house = building;

                        //Home owner couple
                        if (oldCharBase.spouse)
                        {
                            oldCharBase.spouse.house = building;
                        }
                    }
                }

                if (oldCharBase.house == null)
                {
                    // The fallback is the sibling object named "Bunkhouse" under the same parent
                    // as this building.
                    oldCharBase.house = transform.parent.Find("Bunkhouse").GetComponent<Building>();

                    //Home owner couple
                    if (oldCharBase.spouse)
                    {
                        oldCharBase.spouse.house = transform.parent.Find("Bunkhouse").GetComponent<Building>();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes the building unusable: it rehouses and resets a non-player owner, stops work, disables
    /// Production and Inventory, empties corrals and fields and kills animals. RepairDamage
    /// reverses most of this, and the useless flag keeps Update from calling it again.
    /// </summary>
    public void MakeDamaged()
    {
        useless = true;
        canGoInside = false;

        // Only a non-player owner is rehoused and reset here; a player owner keeps their house
        // assignment.
        if (primaryOwner && !primaryOwner.CompareTag("Player"))
        {
            //If house, move to new home
            if (primaryOwner.GetComponent<CharacterBase>() && primaryOwner.GetComponent<CharacterBase>().house == this)
            {
                //Set current owner to home to null
                primaryOwner.GetComponent<CharacterBase>().house = null;

                Building newHouse = null;

                // The new home is the last House-tagged building other than this one in the
                // owner's property list, or the Bunkhouse if there is none.
                foreach (Building build in primaryOwner.GetComponent<CharacterBase>().property)
                {
                    if (build != this && build.CompareTag("House"))
                    {
                        newHouse = build;
                    }
                }

                //Move to barracks
                if (newHouse == null)
                {
                    newHouse = transform.parent.Find("Bunkhouse").GetComponent<Building>();
                }

                primaryOwner.GetComponent<CharacterBase>().house = newHouse;

                //Home owner couple
                if (primaryOwner.GetComponent<CharacterBase>().spouse)
                {
                    primaryOwner.GetComponent<CharacterBase>().spouse.house = newHouse;
                }
            }

            // A city-owned building's owner is its town, which has no CharacterBase to reset.
            if (primaryOwner.GetComponent<CharacterBase>())
            {
                primaryOwner.GetComponent<CharacterBase>().ResetCharacter("All");
            }
        }

        if (GetComponent<Work>())
        {
            GetComponent<Work>().StopAllWork();
            // Work is stopped and disabled rather than destroyed, so RepairDamage can turn it back
            // on.
            GetComponent<Work>().enabled = false;
        }

        if (GetComponent<Production>())
        {
            GetComponent<Production>().enabled = false;
        }

        if (GetComponent<Inventory>())
        {
            GetComponent<Inventory>().enabled = false;
        }

        // Every corral and field is emptied, so the building stops producing animals or crops
        // while damaged.
        foreach (Corral corral in GetComponentsInChildren<Corral>())
        {
            corral.RePopulate("Empty");
        }

        foreach (Field field in GetComponentsInChildren<Field>())
        {
            field.Resow("Empty");
        }

        // Animals are told to "Die" rather than destroyed, and RepairDamage sends them "Revive".
        foreach (AnimalManager animal in GetComponentsInChildren<AnimalManager>())
        {
            animal.DoAction("Die", null, Vector3.zero);
        }

        //Reset for shiny light break
        tag = "Untagged";
    }

    /// <summary>
    /// Clears damage and restores the saved tag and layer, re-enables the components MakeDamaged
    /// disabled, puts back each Burnable's original shaders and revives animals.
    /// </summary>
    public void RepairDamage()
    {
        useless = false;
        damagedState = 0;

        // Entry is allowed again only if a child Camera is found, so buildings without interiors
        // stay closed.
        if (GetComponentInChildren<Camera>())
        {
            canGoInside = true;
        }

        tag = buildingTag;
        gameObject.layer = buildingLayer;

        // A repaired house replaces the owner's home only when it costs more; for example, 500
        // against a current house of 300 moves the owner and spouse here. The owner needs a
        // CharacterBase with a house set.
        if (primaryOwner && buildingTag == "House" && price > primaryOwner.GetComponent<CharacterBase>().house.GetComponent<Building>().price)
        {
            primaryOwner.GetComponent<CharacterBase>().house = this;

            //Home owner couple
            if (primaryOwner.GetComponent<CharacterBase>().spouse)
            {
                primaryOwner.GetComponent<CharacterBase>().spouse.house = this;
            }
        }

        //Activate original components
        if (GetComponent<Work>())
        {
            GetComponent<Work>().enabled = true;
        }

        if (GetComponent<Production>())
        {
            GetComponent<Production>().enabled = true;
        }

        if (GetComponent<Inventory>())
        {
            GetComponent<Inventory>().enabled = true;
        }

        if (GetComponentInChildren<Burnable>())
        {
            foreach (Burnable burnable in GetComponentsInChildren<Burnable>())
            {
                for (int i = 0; i < burnable.GetComponent<Renderer>().materials.Length; i++)
                {
                    // Material i gets back the shader named at burnable.shaders[i], so the names
                    // must follow the renderer's material order.
                    burnable.GetComponent<Renderer>().materials[i].shader = Shader.Find(burnable.shaders[i]);
                }
            }
        }

        foreach (AnimalManager animal in GetComponentsInChildren<AnimalManager>())
        {
            animal.DoAction("Revive", null, Vector3.zero);
        }
    }

    /// <summary>
    /// Final teardown: upgrades are cleared, so Load has none to replay. Employees are fired, the
    /// Work, Production and Inventory components are removed and animals and carts are deleted;
    /// LightOnFire and Update's rubble check then skip the building.
    /// </summary>
    public void MakeDestroyed()
    {
        destroyed = true;
        activeUpgrades.Clear();

        //Stop building from making stuffs
        if (GetComponent<Work>())
        {
            // A copy of the employee list is looped while firing, and Work itself is removed
            // afterwards.
            foreach (GameObject emp in new List<GameObject>(GetComponent<Work>().employees))
            {
                GetComponent<Work>().Fire(emp);
            }

            Destroy(GetComponent<Work>());
        }

        if (GetComponent<Production>())
        {
            Destroy(GetComponent<Production>());
        }

        if (GetComponent<Inventory>())
        {
            Destroy(GetComponent<Inventory>());
        }

        foreach (AnimalManager animal in GetComponentsInChildren<AnimalManager>())
        {
            Destroy(animal.gameObject);
        }

        foreach (Cart cart in GetComponentsInChildren<Cart>())
        {
            Destroy(cart.gameObject);
        }
    }

    /// <summary>
    /// Starts DoRebuild, which replaces this object with a fresh copy of the prefab named
    /// buildingName.
    /// </summary>
    public void Rebuild()
    {
        StartCoroutine(DoRebuild());
    }

    /// <summary>
    /// Coroutine: it shows a building site, counts damagedState down to 0, then creates the new
    /// building in this one's place and retires this object.
    /// </summary>
    IEnumerator DoRebuild()
    {
        //Put building into rebuild mode, so if load, doesn't move straight into drone stage
        beingBuilt = true;

        // beingBuilt is already true during this half-second wait, so a save made now still leads
        // Load to call Rebuild.
        yield return new WaitForSeconds(0.5f);

        //Build site
        GameObject buildingSite = Instantiate(Resources.Load<GameObject>("Buildings/Building Site"));

        //Remove Rubble
        if (transform.Find("Rubble(Clone)"))
        {
            Destroy(transform.Find("Rubble(Clone)").gameObject);
        }

        // The site is placed 20 units above the building's position and parented to it.
        buildingSite.transform.position = new Vector3(transform.position.x, transform.position.y + 20, transform.position.z);
        buildingSite.transform.SetParent(transform);
        buildingSite.name = "Building Site";

        gui.OpenSelection(transform, false);

        //From 100/0 to 0/100
        while (damagedState > 0)
        {
            // One point every 0.6 seconds: damage 100 takes about 60 seconds, and damage 40 about
            // 24.
            yield return new WaitForSeconds(0.6f);
            damagedState--;
        }

        //Can just skip 1 - 0, by destroying
        Destroy(buildingSite);
        // buildingName must match a prefab under Resources/Buildings. The new object is created
        // under the same parent, and its Awake runs at once with the last sibling index.
        GameObject newBuilding = Instantiate(Resources.Load<GameObject>("Buildings/" + buildingName), transform.parent);

        //Essential this is done BEFORE tried to find the town script below
        GetComponentInParent<Town>().houses.Remove(this);
        GetComponentInParent<Town>().businesses.Remove(this);
        GetComponentInParent<Town>().civics.Remove(this);

        // The new building takes the old index, pushing the old one down by one, and its ID is
        // recomputed: if the old building was at index 4, the new one gets "ChildNum: 4" and the
        // old one moves to 5.
        newBuilding.transform.SetSiblingIndex(transform.GetSiblingIndex());
        newBuilding.GetComponent<Building>().buildingID = newBuilding.GetComponent<Building>().GetBuildingID();

        // Carts and ObjectID children set their IDs again now that the parent's ID and index are
        // final.
        foreach (Cart cart in newBuilding.transform.GetComponentsInChildren<Cart>())
        {
            cart.SetID();
        }
        
        foreach (ObjectID obj in newBuilding.transform.GetComponentsInChildren<ObjectID>())
        {
            obj.SetID();
        }

        // A character owner's property list swaps the old building for the new one below.
        if (primaryOwner && primaryOwner.GetComponent<CharacterBase>())
        {
            primaryOwner.GetComponent<CharacterBase>().property.Remove(this);
        }

        //Position orientation of new building
        newBuilding.transform.position = transform.position;
        newBuilding.transform.rotation = transform.rotation;
        buildingSite.transform.position = new Vector3(transform.position.x, transform.position.y + 2f, transform.position.z);

        //Set new building story within old building
        Building newBuild = newBuilding.GetComponent<Building>();

        // Ownership, family and sale state carry over, replacing whatever the new building's own
        // Awake set.
        newBuild.primaryOwner = primaryOwner;

        if (primaryOwner && primaryOwner.GetComponent<CharacterBase>())
        {
            primaryOwner.GetComponent<CharacterBase>().property.Add(newBuilding.GetComponent<Building>());
            newBuild.family = family;

            if (primaryOwner.CompareTag("Player"))
            {
                //Update UI
                gui.UpdateBuildings();
            }
        }

        newBuild.forSale = forSale;

        // This object is not destroyed: it is renamed and retagged "DestroyedBuilding", moved to
        // the last index and deactivated.
        tag = "DestroyedBuilding";
        name = "DestroyedBuilding";

        // Moving it to the end leaves the new building alone at the old index, so its recomputed
        // ID stays correct.
        transform.SetAsLastSibling();
        gameObject.SetActive(false);
    }
}
