/*
 * Runs a building's production cycle. It picks items to make from market stock and recipe checks,
 * sends idle workers to job spots, and creates ItemProduction child objects that carry the work.
 * It also sends the building's cart to buy missing ingredients or to sell finished goods. Control
 * enters at StackProduction, called directly or through the restack flag in Update. That calls
 * CheckCanMake for each candidate and then AddWorker, which calls Produce and SendWorker;
 * StackProduction ends in BuySupplies or LoadCart instead when stock is high, space is short or
 * only purchases are possible. urgentItems, toProduce, toBuy, currentProduction and the markets
 * list are shared by these steps, and Save and Load carry them through ES2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Production : MonoBehaviour
{
    /// <summary>
    /// Item names this building can make. It is the candidate set for each stacking pass, and
    /// LoadCart's first pass moves only items named here.
    /// </summary>
    public List<string> canProduce = new List<string>();
    /// <summary>
    /// Candidates for the current pass: items whose combined market stock is low, or every
    /// producible item in random order. Produce removes an item once workers are sent, and a count
    /// of exactly one makes Produce send every idle worker.
    /// </summary>
    public List<string> urgentItems = new List<string>();
    /// <summary>
    /// Items that passed CheckCanMake in this pass. Produce compares its count with the number of
    /// idle workers.
    /// </summary>
    public List<string> toProduce = new List<string>();
    public List<InventoryItem> heldItems = new List<InventoryItem>();
    /// <summary>
    /// Filled as a side effect of CheckCanMake with missing ingredients and the amounts to buy.
    /// StackProduction hands it to BuySupplies only when nothing can be produced.
    /// </summary>
    public List<InventoryItem> toBuy = new List<InventoryItem>();
    /// <summary>
    /// ItemProduction components started by Produce. StopProduction removes them on AI or ownerless
    /// buildings and keeps them on player-owned ones so ResumeProductions can restart them.
    /// </summary>
    public List<ItemProduction> currentProduction = new List<ItemProduction>();
    public Inventory                inventory;
    /// <summary>
    /// Rebuilt by GetMarkets before each use, so it reflects the markets that exist at that moment.
    /// </summary>
    private List<GameObject>        markets = new List<GameObject>();
    private Recipes                 recipes;
    public GameTime                 time;
    public Work                     work;
    
    /// <summary>
    /// One-shot request for a stacking pass, consumed by Update.
    /// </summary>
    public  bool        restack;
    private Building    building;
    
    /// <summary>
    /// Caches sibling components and the GameTime and Recipes components on the object named
    /// "Game". Every other method relies on these references, so Awake must run first.
    /// </summary>
    void Awake()
    {
        time = GameObject.Find("Game").GetComponent<GameTime>();
        inventory = GetComponent<Inventory>();
        work = GetComponent<Work>();
        building = GetComponent<Building>();
        recipes = GameObject.Find("Game").GetComponent<Recipes>();
    }

    private void Start()
    {
        GetMarkets();
    }

    // Update is called once per frame
    void Update()
    {
        // The flag is cleared before the call, so one request produces exactly one stacking pass.
        if (restack)
        {
            restack = false;
            StackProduction();
        }
    }

    public void StackProduction()
    {
        // Both flags are set before any check, so they read true even when the pass ends in
        // LoadCart or finds nothing to make.
        work.productionStarted = true;
        work.productionStacked = true;
        
        // The whole pass runs only while the inventory reports room for one more item; otherwise
        // the building ships goods through LoadCart instead.
        if (inventory.CheckSpace(1))
        {
            // Totals the units held of this building's own products. A Leatherworker ships above
            // 5, a Butcher or Flour Mill above 10, and anything else above 20. For example, a
            // Butcher holding 11 units loads the cart, while one holding 10 keeps producing.
            int qty = 0;
            foreach(InventoryItem item in inventory.inventory)
            {
                if(canProduce.Contains(item.itemName))
                {
                    qty += item.quantity;
                }
            }
            if (gameObject.name == "Leatherworker")
            {
                if (qty > 5)
                {
                    LoadCart();
                    return;
                }
            }
            else if (name == "Butcher" || name == "Flour Mill")
            {
                if (qty > 10)
                {
                    LoadCart();
                    return;
                }
            }
            else if (qty > 20)
            {
                LoadCart();
                return;
            }
            
            urgentItems.Clear();
            toProduce.Clear();
            GetMarkets();
            // Sums each producible item across all faction markets, and a total under 30 marks it
            // urgent. For example, markets holding 12 and 15 Bread give 27, so Bread is urgent; 12
            // and 20 give 32, so it is not.
            foreach (string item in canProduce)
            {
                int itemqty = 0;
                foreach (GameObject market in markets)
                {
                    Inventory inv;
                    inv = market.GetComponent<Inventory>();
                    itemqty += inv.CheckItemCount(item);
                }
                if (itemqty < 30)
                {
                    urgentItems.Add(item);
                }
            }
            // When no item is short anywhere, every producible item becomes a candidate in
            // shuffled order.
            if (urgentItems.Count < 1)
            {
                urgentItems.AddRange(canProduce);
                Util.ShuffleArray(urgentItems);
            }
            
            // Iterates over a copy because rejected items are removed from urgentItems inside the
            // loop. Each CheckCanMake call may also append to toBuy.
            foreach (string item in new ArrayList(urgentItems))
            {
                if (CheckCanMake(item))
                {
                    toProduce.Add(item);
                }
                else
                {
                    urgentItems.Remove(item);
                }
            }
            // Fallback for when nothing urgent can be made and nothing is queued to buy.
            // urgentItems is empty here, so it is refilled with all of canProduce and checked
            // again, which may now queue purchases.
            if (toProduce.Count == 0 && toBuy.Count == 0)
            {
                urgentItems.AddRange(canProduce);
                foreach (string item in new ArrayList(urgentItems))
                {
                    if (CheckCanMake(item))
                    {
                        toProduce.Add(item);
                    }
                    else
                    {
                        urgentItems.Remove(item);
                    }
                }
            }
            // Drops the second candidate from the list, so a mill with two candidates works on
            // only one of them.
            if (transform.name == "Flour Mill" && toProduce.Count > 1)
            {
                toProduce.RemoveAt(1);
            }
            
            // Each candidate goes to AddWorker without a named worker, so Produce draws from the
            // idle pool.
            foreach (string item in toProduce)
            {
                AddWorker(item);
            }
            // Supplies are bought only when nothing at all can be produced. BuySupplies stops
            // production before sending the cart.
            if (toBuy.Count >= 1 && toProduce.Count == 0)
            {
                BuySupplies(toBuy);
                toBuy.Clear();
            }
        }
        else LoadCart();
    }

    /// <summary>
    /// Returns true when the recipe's upgrade, season, location and ingredient rules all pass.
    /// Recipes.CheckRecipe returns entries of the form "label:value": index 0 holds the
    /// ingredients, index 1 the locations and index 2 the required upgrade. With _ingredientsOnly
    /// the location checks are skipped. For buildings that are ownerless or not owned by the
    /// player, every missing ingredient some market stocks is also queued in toBuy.
    /// </summary>
    public bool CheckCanMake(string _item, bool _ingredientsOnly = false)
    {
        ArrayList   requirements;
        ArrayList   ingredientsList = new ArrayList();
        ArrayList   locationList = new ArrayList();
        string      owner = string.Empty;
        
        requirements    = recipes.CheckRecipe(_item);
        
        // This item adds two inventory entries (Hide and Carcass), so it needs two free slots.
        if (_item.Contains("Hide & Carcass") && !inventory.CheckSpace(2))
        {
            return false;
        }

        // Takes the text after the first colon and splits it on commas. Each ingredient entry is
        // "qty_name", and "None" means the recipe has no ingredients.
        if (requirements[0].ToString().Split(':').Length > 1)
        {
            var ingredients = requirements[0].ToString().Split(':')[1];
            ingredientsList.AddRange(ingredients.Split(','));
        }
        if (requirements[1].ToString().Split(':').Length > 1)
        {
            var locations = requirements[1].ToString().Split(':')[1];
            foreach (string locs in locations.Split(','))
            {
                // Leading spaces after commas are trimmed, so "Field, Summer" yields "Field" and
                // "Summer".
                locationList.Add(locs.TrimStart());
            }
        }
        if (requirements[2].ToString().Split(':').Length > 1)
        {
            // The owner value is used untrimmed, so it must match "None" or an upgrade name
            // exactly.
            owner = requirements[2].ToString().Split(':')[1];
        }
        
        // A recipe that names an upgrade can be made only once that upgrade is in the building's
        // activeUpgrades.
        if (owner != "None" && !building.activeUpgrades.Contains(owner))
        {
            return false;
        }
        // When any season is listed, the current DynamicWeather season must also be listed. For
        // example, locations "Field, Summer, Autumn" fail in Winter.
        if (locationList.Contains("Spring") ||
            locationList.Contains("Summer") ||
            locationList.Contains("Winter") ||
            locationList.Contains("Autumn"))
        {
            string season = FindObjectOfType<DynamicWeather>().season.ToString();

            if (!locationList.Contains(season))
            {
                return false;
            }
        }
        if (!_ingredientsOnly)
        {
            // The first location that a Farm or Mine branch handles decides the result by
            // returning, so later locations are not examined. A Coop location succeeds at once.
            foreach (string locs in locationList)
            {
                if (GetComponent<Farm>())
                {
                    if (locs == "Coop")
                    {
                        return true;
                    }
                    else if (locs != "Coop" && locs != "None" && locs != "Spring" && locs != "Summer" && locs != "Winter" && locs != "Autumn")
                    {
                        Transform structure;
                        // Ownerless and AI-owned farms call CheckStructure with its default second
                        // argument; player-owned farms pass false. AddWorker always passes false.
                        if (!building.primaryOwner || (building.primaryOwner && !building.primaryOwner.CompareTag("Player")))
                        {
                            structure =  GetComponent<Farm>().CheckStructure(locs);
                        }
                        else
                        {
                            structure =  GetComponent<Farm>().CheckStructure(locs, false);
                        }
                        if (structure != null)
                        {
                            return true;
                        }
                        return false;
                    }
                }
                if (GetComponent<Mine>())
                {
                    // A Mine returns on its first location, whatever that location is.
                    GameObject resource = GetComponent<Mine>().CheckResource(locs);
                    if (resource)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (GetComponent<LumberCamp>())
                {
                    // A lumber camp fails only when a "Chopping Block" location has no workspot of
                    // that name tagged Free. Other locations do not reject.
                    if (locs == "Chopping Block")
                    {
                        bool foundblock = false;
                        foreach (Transform point in transform.Find("Workspots"))
                        {
                            if (point.name == "Chopping Block" && point.CompareTag("Free"))
                            {
                                foundblock = true;
                            }
                        }
                        if (!foundblock)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        // A first ingredient of "None" ends the check as makeable once the location checks have
        // passed.
        if ((string) ingredientsList[0] == "None") return true;
        
        string  ingredient = string.Empty;
        int     qty = 0;
        
        bool    haveItem = true;
        bool    otherMarket = false;
        
        GetMarkets();
        foreach (string req in ingredientsList)
        {
            // For example, "2_Wheat" gives ingredient Wheat and qty 2. The loop keeps going after
            // a miss so that every missing ingredient can be queued.
            ingredient = req.Split('_')[1];
            qty = int.Parse(req.Split('_')[0]);
            
            if (!inventory.CheckForItem(ingredient, qty))
            {
                haveItem = false;
                // Player-owned buildings queue nothing and only report false; other buildings look
                // for a market that stocks the ingredient.
                if (!building.primaryOwner || (building.primaryOwner && !building.primaryOwner.CompareTag("Player")))
                {
                    otherMarket = false;
                    foreach (GameObject market in markets)
                    {
                        if (market.GetComponent<Inventory>().CheckItemCount(ingredient) > 0)
                        {
                            otherMarket = true;
                        }
                    }

                    // Buys a multiple of the recipe amount scaled by the owner's money: x10 at
                    // 3000 or more, x5 at 1000 or more, otherwise x2. An ownerless building is
                    // treated as having 1000, so for qty 2 it buys 10. Only an ingredient that some
                    // market stocks is queued.
                    if (otherMarket)
                    {
                        InventoryItem item = new InventoryItem();
                        int money;
                        if (building.primaryOwner && building.primaryOwner.GetComponent<CharacterBase>())
                        {
                            money = building.primaryOwner.GetComponent<CharacterBase>().GetMoney();
                        }
                        else
                        {
                            money = 1000;
                        }
                        item.itemName = ingredient;
                        if (money >= 3000)
                        {
                            item.quantity = qty * 10;
                        }
                        else if (money >= 1000 && money < 3000)
                        {
                            item.quantity = qty * 5;
                        }
                        else
                        {
                            item.quantity = qty * 2;
                        }
                        toBuy.Add(item);
                    }
                }
            }
        }
        // False if any ingredient is short in the building's own inventory, even when a purchase
        // was queued for it.
        return haveItem;
    }

    /// <summary>
    /// Reads the same recipe again, this time with index 3 as the output quantity and index 4 as
    /// the time allotted. It builds a cost list from the ingredients, picks a job location for the
    /// building type, and calls Produce. A quantity of 0 gives one production per worker in
    /// Produce.
    /// </summary>
    public void AddWorker(string _item, GameObject _worker = null)
    {
        // If this production was started with a specific worker, reset that worker, label them as Busy
        // and label this as an "Urgent" item production
        
        if (_worker)
        {
            _worker.GetComponent<CharacterBase>().ResetCharacter("ActionsOnly");
            _worker.GetComponent<AIManager>().busy = true;
        }
        
        ArrayList       requirements;
        List<string>    ingredientEntries = new List<string>();
        ArrayList       locationList = new ArrayList();
        
        requirements = recipes.CheckRecipe(_item);
        
        List<InventoryItem> ingredientsList = new List<InventoryItem>();
        if (requirements[0].ToString().Split(':').Length > 1)
        {
            string ingredients = requirements[0].ToString().Split(':')[1];
            // The check below for no ingredients reads the first of these entries.
            ingredientEntries.AddRange(ingredients.Split(','));
            foreach (string item in ingredientEntries)
            {
                // "None" entries are skipped, so a recipe without ingredients gets an empty cost
                // list.
                if (item != "None")
                {
                    InventoryItem ingredient =
                        new InventoryItem(item.Split('_')[1], int.Parse(item.Split('_')[0]));
                    ingredientsList.Add(ingredient);
                }
            }
        }
        if (requirements[1].ToString().Split(':').Length > 1)
        {
            var locations = requirements[1].ToString().Split(':')[1];
            locationList.AddRange(locations.Split(','));
        }
        
        // int.Parse throws if the entry has no colon or the value is not a number.
        int quantity = int.Parse(requirements[3].ToString().Split(':')[1]);
        float timeAllotted = float.Parse(requirements[4].ToString().Split(':')[1]);
        
        // Stops at the first location that starts a production. The Coop branch has no break, so
        // later locations are still examined after it.
        foreach (string location in locationList)
        {

            if (GetComponent<Farm>())
            {
                if (location == "Coop")
                {
                    Produce(_item, quantity, timeAllotted, transform.Find("Coop"), null, _worker);
                }
                else if (location != "Coop" && location != "None"  && location != "Spring" && location != "Summer" &&
                         location != "Winter" && location != "Autumn")
                {
                    // Unlike CheckCanMake, this always passes false, whoever owns the farm.
                    Transform structure = GetComponent<Farm>().CheckStructure(location, false);
                    Produce(_item, quantity, timeAllotted, structure, null, _worker);
                    break;
                }
            }
            if (GetComponent<Mine>())
            {
                GameObject resource = GetComponent<Mine>().CheckResource(location);
                if (resource)
                {
                    Produce(_item, quantity, timeAllotted, resource.transform, null, _worker);
                    break;
                }
            }
            if (GetComponent<LumberCamp>())
            {
                if (location == "Chopping Block")
                {
                    // The inner break only leaves the workspot loop. The outer break then ends the
                    // location loop whether or not a free block was found.
                    foreach (Transform point in transform.Find("Workspots"))
                    {
                        if (point.name == "Chopping Block" && point.CompareTag("Free"))
                        {
                            Produce(_item, quantity, timeAllotted, transform, ingredientsList, _worker);
                            break;
                        }
                    }
                    break;
                }
            }
            
            // A "None" location works at the building itself, except Honey, which works at the
            // child "Bee Hive". The cost list is passed only when the recipe has ingredients.
            if (location == "None")
            {
                if (ingredientEntries[0] == "None")
                {
                    if (_item == "Honey")
                    {
                        Produce(_item, quantity, timeAllotted, transform.Find("Bee Hive"),null, _worker);
                    }
                    else
                    {
                        Produce(_item, quantity, timeAllotted, transform, null, _worker);
                    }
                    break;
                }

                Produce(_item, quantity, timeAllotted, transform, ingredientsList, _worker);
                break;
            }
        }
        
        // Get and set the works positions of worker if worker is set
        if (_worker)
        {
            // The named worker has already been sent by Produce. When a shared production exists,
            // the worker is sent again to that production's jobLoc.
            if (transform.Find(_item + " production"))
            {
                var jobLoc = transform.Find(_item+ " production").GetComponent<ItemProduction>().jobLoc;
                SendWorker(_worker, _item, jobLoc);
            }
        }
    }

    public void RemoveWorker(string _item, GameObject _worker)
    {
        // Reset worker if they are working, if that's the only worker, delete the production. Otherwise tell the
        // production to remove a worker from production
        
        if (_worker.GetComponent<AIManager>().atWork)
        {
            // Looks for the shared production first and then for the per-worker one, named as
            // "<worker> <item> production". The worker is fully reset either way.
            if (transform.Find(_item + " production"))
            {
                transform.Find(_item + " production").GetComponent<ItemProduction>().RemoveWorker();
            }
            else if (transform.Find(_worker.name + " " + _item + " production"))
            {
                transform.Find(_worker.name + " " + _item + " production").GetComponent<ItemProduction>().RemoveWorker();
            }
        }
        
        _worker.GetComponent<AIManager>().ResetCharacter("All");
    }

    /// <summary>
    /// The order of the branches matters. The Firewood item is checked first, then the Mine and
    /// Flour Mill buildings, then a Corral job location, then specific items, then the patrolling
    /// group. The second NavigateTo argument is passed the way PatrolWorker passes its distance.
    /// </summary>
    public void SendWorker(GameObject _worker, string _item, Transform _jobLoc)
    {
        // Direct this worker towards their job location and set their task for this shift as the item they're making

        CharacterNav cn = _worker.GetComponent<CharacterNav>();
        
        // Setting action to the item is what keeps a PatrolWorker loop running for this worker.
        _worker.GetComponent<CharacterBase>().atWork = false;
        _worker.GetComponent<CharacterBase>().ResetCharacter("ActionsOnly");
        _worker.GetComponent<AIManager>().busy = true;
        _worker.GetComponent<CharacterBase>().action = _item;

        // Set worker to correct task tag/variables
        
        if(_item == "Firewood")
        {
            // Claims the first free chopping block by tagging it InUse so that the next worker
            // skips it. With none free, the worker gets the action but no destination.
            foreach (Transform point in transform.Find("Workspots"))
            {
                if (point.name == "Chopping Block" && point.CompareTag("Free"))
                {
                    point.tag = "InUse";
                    _worker.GetComponent<AIManager>().interaction = point;
                    cn.NavigateTo(point.Find("Point").position, 1,_item);
                    break;
                }
            }
        }
        else if (transform.name == "Mine")
        {
            cn.NavigateTo(_jobLoc.position, 3,_item);
            _worker.GetComponent<AIManager>().interaction = _jobLoc;
        }
        else if (transform.name == "Flour Mill")
        {
            Transform   leftSpot = transform.Find("Arms/Spots").GetChild(0);
            Transform   rightSpot = transform.Find("Arms/Spots").GetChild(1);
            Transform   horseSpot = transform.Find("Arms/HorseSpotWorker");
            
            // Without a Horse child, workers take the left spot and then the right, tagging each
            // InUse, and a third worker gets no destination. With a horse, every worker goes to
            // the untagged horse spot. The mill animation starts in both cases.
            if (!transform.Find("Horse"))
            {
                if (leftSpot.CompareTag("Free"))
                {
                    leftSpot.tag = "InUse";
                    _worker.GetComponent<AIManager>().interaction = leftSpot;
                    cn.NavigateTo(leftSpot.position, 0,_item);
                }
                else if (rightSpot.CompareTag("Free"))
                {
                    rightSpot.tag = "InUse";
                    _worker.GetComponent<AIManager>().interaction = rightSpot;
                    cn.NavigateTo(rightSpot.position, 0,_item);
                }
            }
            else
            {
                _worker.GetComponent<AIManager>().interaction = horseSpot;
                cn.NavigateTo(horseSpot.position, 0,_item);
            }
            GetComponent<Mill>().StartAnimate();
        }
        else if (_jobLoc.name == "Corral")
        {
            // Corral workers walk to the Gate, and no interaction is set for them.
            cn.NavigateTo(_jobLoc.Find("Gate").transform.position, 0, _item);
        }
        else if (_item == "Eggs")
        {
            _worker.GetComponent<AIManager>().interaction = _jobLoc;
            cn.NavigateTo( _jobLoc.position, 0,_item);
        }
        else if (_item == "Honey")
        {
            cn.NavigateTo(_jobLoc.position, 1,_item);
            _worker.GetComponent<AIManager>().interaction = _jobLoc;
        }
        else if (_item == "Scripture")
        {
            Transform bookDesk = _jobLoc.Find("Interior 2/ScriptureWorkSpot/Seat");
            cn.NavigateTo(bookDesk.position, 1,_item);
            _worker.GetComponent<AIManager>().interaction = bookDesk;
        }
        else if (_item == "Incense" || _item == "Sermon Materials")
        {
            cn.NavigateTo(_jobLoc.Find("Work Spot").position, 1, _item);
        }
        else if (_jobLoc.name == "Field" || CompareTag("Tavern") ||
                 CompareTag("Bakery") || name == "Butcher" || name == "Fishing Dock" || _item == "Wood" || 
                 name == "Leatherworker")
        {
            // These workers wander between points through a coroutine instead of making one trip.
            // Eggs, Honey and the other earlier branches take priority over this group.
            StartCoroutine(PatrolWorker(_worker, _jobLoc, _item));
        }
        else
        {
            cn.NavigateTo(_jobLoc.position, 1,_item);
        }
    }

    /// <summary>
    /// Decides how many idle workers to send, sends them, and creates the ItemProduction objects.
    /// It then starts ProductionEvents if present and adds placeholder inventory entries. With no
    /// idle workers nothing happens at all, including no production and no placeholder.
    /// </summary>
    public void Produce(string _item, int _quantity, float _eta, Transform _jobLoc,
        List <InventoryItem> _cost = null, GameObject _setWorker = null)
    {
        // Set how many times to say yes to a number of workers
        
        int setWorkers = 0;
        int idleWorkers = work.GetIdleWorkerCount();
        if (idleWorkers > 0)
        {
            // For example, 2 idle workers with 3 items to produce send 1, and 3 idle workers with
            // 2 items send 2.
            if (idleWorkers <= toProduce.Count)
            {
                setWorkers = 1;
            }
            else
            {
                setWorkers = 2;
            }
            
            if(_item == "Eggs" || _item == "Sermon Materials" || _item == "Scripture" || _item == "Honey" || _item == "Sermon")
            {
                // Some buildings can only have one worker
                
                setWorkers = 1;
            }
            else if (urgentItems.Count == 1 || _item == "Wheat Flour" || _item == "Barley Flour")
            {
                // When only one urgent item remains, or the item is a flour, every idle worker
                // goes. Because Produce removes each item from urgentItems, the last item in a
                // pass can take all remaining idle workers.
                setWorkers = idleWorkers;
            }
            if(_item == "Firewood")
            {
                // One worker per free chopping block, capped at the idle count. For example, 3
                // free blocks and 2 idle workers send 2.
                setWorkers = 0;
                foreach (Transform point in transform.Find("Workspots"))
                {
                    if (point.name == "Chopping Block" && point.CompareTag("Free"))
                    {
                        setWorkers += 1;
                    }
                }
                if (setWorkers > idleWorkers) setWorkers = idleWorkers;
            }
            // Goes to the worker assigned to this position, overrides total workers set as the worker is specified
            
            if (_setWorker != null)
            {
                setWorkers = 1;
            }

            for (int n = 0; n < setWorkers; n++)
            {
                // Sort out workers scheduled to this task specifically. If our setWorker variable is null, get the
                // next idle worker assigned to this place of business
                
                GameObject worker;
                
                if (_setWorker == null)
                {
                    worker = work.GetIdleWorker();
                }
                else
                {
                    worker = _setWorker;
                }
                
                SendWorker(worker, _item, _jobLoc);
                // Removing the item here lowers urgentItems.Count for the later Produce calls in
                // the same pass.
                if (urgentItems.Count > 0)
                {
                    urgentItems.Remove(_item);
                }
                
                // Each worker gets a separate production created with their name.
                // ResumeProductions relies on that naming when it matches workers to these
                // productions.
                if (_quantity == 0)
                {
                    // Some items are infinitely producable, so there's no need for multiple productions
                    
                    GameObject ip;
                    ip = new GameObject();
                    ip.transform.SetParent(transform);
                    ip.AddComponent<ItemProduction>()
                        .StartProduction( _item, _quantity, _eta, 0, _jobLoc, _cost, 0, worker.name);
                    currentProduction.Add(ip.GetComponent<ItemProduction>());
                }
            }
            // A limited quantity gets a single shared production, created after the workers are
            // sent with a worker count of 0. It is created only if no child named "<item>
            // production" exists yet.
            if (_quantity > 0 && !transform.Find(_item + " production"))
            {
                GameObject ip;
                ip = new GameObject();
                ip.transform.SetParent(transform);
                ip.AddComponent<ItemProduction>()
                    .StartProduction(_item, _quantity, _eta, 0, _jobLoc, _cost, 0);
                currentProduction.Add(ip.GetComponent<ItemProduction>());
            }
            
            // Events start once and are not restarted while already running.
            if (GetComponent<ProductionEvents>() && !GetComponent<ProductionEvents>().doing)
            {
                GetComponent<ProductionEvents>().StartEvents();
            }
            // Adds empty (quantity 0) inventory entries for the item (two for Hide & Carcass), so its
            // slot is held; RemoveTempItems clears them when the production ends.
            if (_item.Contains("Hide & Carcass"))
            {
                inventory.AddItem("Hide");
                inventory.AddItem("Carcass");
            }
            else
            {
                inventory.AddItem(_item);
            }
        }
    }

    /// <summary>
    /// Loops while production is on and the worker's action is still this item. StopProduction ends
    /// it by clearing the flag and stopping all coroutines. Each round waits 0.1 to 3 seconds,
    /// picks a target point, walks there, and then waits a longer random time.
    /// </summary>
    IEnumerator PatrolWorker(GameObject _worker, Transform _jobLoc, string _item)
    {
        // Make workers wander randomly from time to time to make the place of work more dynamic
        
        int patrolWaitTime = 5;
        AIManager manage = _worker.GetComponent<AIManager>();
        
        while (work.productionStarted && manage.action == _item)
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 3f));
            // The action may change during the short wait, so it is checked again before moving.
            if (manage.action != _item) break;
            ArrayList locList = new ArrayList();
            Transform target = null;
            int distance = 1;
            
            if (_jobLoc.name == "Field")
            {
                // GetComponentsInChildren includes the crop group's own transform, so the group
                // itself can be picked as a target.
                if (_jobLoc.Find("Crops/" + manage.action + " Crop"))
                {
                    locList.AddRange(_jobLoc.Find("Crops/" + manage.action + " Crop")
                        .GetComponentsInChildren<Transform>());
                    target = locList[Random.Range(0, locList.Count)] as Transform;
                    _worker.GetComponent<CharacterNav>().interaction = _jobLoc;
                }
            }
            else if ( CompareTag("Tavern") || CompareTag("Bakery") || name == "Butcher" || name == "Fishing Dock" || 
            name == "Leatherworker")
            {
                // A per-item point group is used when present; otherwise the building's shared
                // WorkPoints are used.
                if (transform.Find("WorkPoints - " + _item))
                {
                    locList.AddRange(transform.Find("WorkPoints - " + _item).GetComponentsInChildren<Transform>());
                }
                else
                {
                    locList.AddRange(transform.Find("WorkPoints").GetComponentsInChildren<Transform>());
                }
                // Only free points are kept. With none free the worker stays where he is this round.
                foreach (Transform point in new ArrayList(locList))
                {
                    if (!point.CompareTag("Free"))
                    {
                        locList.Remove(point);
                    }
                }
                if (locList.Count > 0)
                {
                    target = locList[Random.Range(0, locList.Count)] as Transform;
                }
            }
            else if (_item == "Wood")
            {
                // Wood workers walk to a tree position from the lumber camp and stop at distance
                // 2.
                target = gameObject.GetComponent<LumberCamp>().GetTreePos();
                distance = 2;
            }

            // The integer Random.Range excludes its maximum. Dock and wood workers wait 30 to 59
            // seconds between moves, and the others wait 5 to 29.
            if (name == "Fishing Dock" || _item == "Wood")
            {
                patrolWaitTime = Random.Range(30, 60);
            }
            else
            {
                patrolWaitTime = Random.Range(5, 30);
            }
            
            if (target != null)
            {
                // The previously claimed point is freed before a new one is tagged InUse, so each
                // worker holds at most one point that others cannot pick.
                if (_worker.GetComponent<CharacterNav>().interaction &&
                    _worker.GetComponent<CharacterNav>().interaction.CompareTag("InUse"))
                {
                    _worker.GetComponent<CharacterNav>().interaction.tag = "Free";
                }
                target.tag = "InUse";
                _worker.GetComponent<CharacterNav>().interaction = target;
                _worker.GetComponent<CharacterNav>().NavigateTo(target.position, distance, manage.action);
            }
            
            yield return new WaitForSeconds(patrolWaitTime);
        }
    }
    
    //**Public Methods**//
    public void StopProduction()
    {
        // Stops the mill animation. It then clears productionStarted, which ends the PatrolWorker
        // loops, stops every coroutine, idles all workers, and decommissions farm structures
        // before handling the productions.
        if (transform.name == "Flour Mill")
        {
            GetComponent<Mill>().StopAnimate();
        }
        
        work.productionStarted = false;
        StopAllCoroutines();
        work.MakeAllWorkersIdle();
        
        if (GetComponent<Farm>())
        {
            GetComponent<Farm>().DecommissionStructures();
        }

        // On ownerless or AI-owned buildings each production is cancelled, its zero-quantity
        // placeholder removed and its entry dropped. On player-owned buildings productions are
        // only paused and stay in currentProduction.
        ItemProduction[] itemProductions = transform.GetComponentsInChildren<ItemProduction>();
        foreach (ItemProduction ip in itemProductions)
        {
            if (!building.primaryOwner || 
                (building.primaryOwner && !building.primaryOwner.CompareTag("Player")))
            {
                ip.CancelItem();
                RemoveTempItems(ip.item);
                currentProduction.Remove(ip);
            }

            if (building.primaryOwner && building.primaryOwner.CompareTag("Player"))
            {
                ip.PauseItem();
            }
        }
    }
    
    public void ResumeProductions()
    {
        // Works on a copy of currentProduction. Per-worker productions resend their named
        // employee; shared ones take as many idle workers as the saved count, which is read before
        // the count is reset to 0.
        foreach (ItemProduction ip in new List<ItemProduction>(currentProduction))
        {
            if (ip.quantity == 0)
            {
                ip.workerCount = 0;
                foreach (GameObject worker in work.employees)
                {
                    if (ip.name == (worker.name + " " + ip.item + " production"))
                    {
                        SendWorker(worker, ip.item, ip.jobLoc);
                    }
                }
            }
            else
            {
                int prodWorkerCount = ip.workerCount;
                ip.workerCount = 0;
                for (int i = 0; i < prodWorkerCount; i++)
                {
                    GameObject worker = work.GetIdleWorker();
                    if (worker)
                    {
                        SendWorker(worker, ip.item, ip.jobLoc);
                    }
                }
            }
        }
    }
    
    public void RemoveTempItems(string _toRemove = null)
    {
        // With no name, every entry at or below zero is removed. With a name, only entries of that
        // name at exactly zero go.
        foreach (InventoryItem item in new List<InventoryItem>(inventory.inventory))
        {
            if ((item.quantity <= 0 && _toRemove == null) ||
                (_toRemove != null && item.quantity == 0 && item.itemName == _toRemove))
            {
                inventory.inventory.Remove(item);
            }
        }
    }
    
    public void BuySupplies(List<InventoryItem> _toBuy)
    {
        // Production stops first, and it stays stopped if no cart or driver is available.
        StopProduction();
        GameObject findCart = work.FetchCart();
        
        if (findCart)
        {
            Cart _cart = findCart.GetComponent<Cart>();
            
            if (!_cart.driver && work.GetIdleWorkerCount() > 0)
            {
                _cart.AssignDriver(work.GetIdleWorker());
            }

            if (_cart.driver)
            {
                // An oversized list is cut to one less than the cart's slot count. For example,
                // with maxInventory 4 and 6 entries, the first 3 are kept.
                if (_toBuy.Count > findCart.GetComponent<Inventory>().maxInventory)
                {
                    List<InventoryItem> trimmed = new List<InventoryItem>();

                    for (int n = 0; n < findCart.GetComponent<Inventory>().maxInventory - 1; n++)
                    {
                        trimmed.Add(_toBuy[n]);
                    }

                    _toBuy = trimmed;
                }

                Transform market = FindBestPrice(_toBuy, true);
                
                if (market)
                {
                    _cart.TradeWith(market, true, _toBuy);
                }
                else
                {
                    // If no market can supply the items, production stops and the driver is
                    // released.
                    Debug.Log(name + ": Stopping production because we can't buy anything");
                    StopProduction();
                    _cart.ReleaseDriver(false);
                }
            }
        }
    }
    
    private void GetMarkets()
    {
        // Collects every object tagged "Market - <faction>". In a town whose title contains
        // "Military Camp" it also adds child Markets tagged Storehouse.
        markets.Clear();
        markets.AddRange(GameObject.FindGameObjectsWithTag("Market - " + GetComponentInParent<Town>().faction));
        if ( transform.GetComponentInParent<Town>().townTitle.Contains("Military Camp"))
        {
            foreach (Market m in transform.GetComponentInParent<Town>().transform.GetComponentsInChildren<Market>())
            {
                if (m.CompareTag("Storehouse"))
                {
                    markets.Add(m.gameObject);
                }
            }
        }
    }
    
    /// <summary>
    /// Totals price times quantity for each candidate market. When buying, only markets stocking
    /// the first item count, and totals at or below zero are dropped. Multi-item buys and all sales
    /// use the closest market unless totals differ by 200 or more; otherwise the cheapest wins for
    /// buying and the dearest for selling. Single-item buys prefer the closest market that stocks
    /// the item. Returns null when no market qualifies.
    /// </summary>
    public Transform FindBestPrice(List<InventoryItem> _toTrade, bool _buying)
    {
        GetMarkets();
        
        List<GameObject> shopsThatSell = new List<GameObject>();
        List<int> itemPriceGoingThere = new List<int>();
        
        foreach (GameObject market in markets)
        {
            Inventory marketInventory = market.GetComponent<Inventory>();

            if (!_buying || (_buying && marketInventory.CheckItemCount(_toTrade[0].itemName) > 0))
            {
                int itemPrice = 0;
                foreach (InventoryItem stock in _toTrade)
                {
                    itemPrice += market.GetComponent<Market>()
                        .GetMarketPrice(stock.itemName, _buying) * stock.quantity;
                }

                itemPriceGoingThere.Add(itemPrice);
                shopsThatSell.Add(market);

            }
        }
        
        // Runs over a copy. IndexOf finds the first market with that total, so duplicate totals
        // are removed one at a time.
        foreach (int i in new List<int>(itemPriceGoingThere))
        {
            if (i <= 0)
            {
                if (_buying)
                {
                    shopsThatSell.RemoveAt(itemPriceGoingThere.IndexOf(i)); 
                    itemPriceGoingThere.Remove(i);
                }
            }
        }
        
        // Starts above any total, so the lowest total is always one of the markets'.
        int lowestPrice = int.MaxValue;

        foreach (int i in itemPriceGoingThere)
        {
            if (i < lowestPrice)
            {
                lowestPrice = i;
            }
        }
        
        int highestPrice = 0;
        
        foreach (int i in itemPriceGoingThere)
        {
            if (i > highestPrice)
            {
                highestPrice = i;
            }
        }

        GameObject closest = null;
        if (shopsThatSell.Count > 0)
        {
            closest = Util.FindClosest(shopsThatSell.ToArray(), transform).gameObject;
        }
        else
        {
            return null;
        }

        if (_toTrade.Count > 1 || !_buying)
        {
            if (highestPrice <= 0 || lowestPrice <= 0)
            {
                return closest.transform;
            }
            
            // For example, selling goods valued at 500 at the closest market and 800 elsewhere
            // differs by 300, so the 800 market wins. With 500 against 650, the closest market is
            // used.
            if (Mathf.Abs(highestPrice - lowestPrice) < 200)
            {
                return closest.transform;
            }

            if (_buying)
            {
                return shopsThatSell[itemPriceGoingThere.IndexOf(lowestPrice)].transform;
            }

            return shopsThatSell[itemPriceGoingThere.IndexOf(highestPrice)].transform;
        }

        if (_toTrade.Count == 1)
        {
            if (_buying)
            {
                if (closest.GetComponent<Inventory>().CheckItemCount(_toTrade[0].itemName) > 0)
                {
                    return closest.transform;
                }
                else
                {
                    foreach (GameObject market in shopsThatSell)
                    {
                        if (market.GetComponent<Inventory>().CheckItemCount(_toTrade[0].itemName) > 0)
                        {
                            return market.transform;
                        }
                    }
                }
            }
        }
        return null;
    }
    
    public void LoadCart()
    {
        // If the cart is full, load it with everything that's held in the private inventory and send the cart
        // to the closest market
        
        // If the cart has no driver and there's an idle worker, assign them as the driver
        
        if (time.GetHour() < work.finishHour - 1)
        {
            StopProduction();
            
            GameObject findCart = work.FetchCart();
            
            if (findCart != null)
            {
                Cart _cart = findCart.GetComponent<Cart>();
                _cart.inUse = true;

                if (!_cart.driver && work.GetIdleWorkerCount() > 0)
                {
                    _cart.AssignDriver(work.GetIdleWorker());
                }

                if (_cart.driver)
                {
                    Inventory cartInv = findCart.GetComponent<Inventory>();
                    // First pass: each held product from canProduce that is tradable and has a
                    // positive quantity is added to the cart. A failed add only breaks the loop
                    // over canProduce for that entry.
                    foreach (InventoryItem item in new List<InventoryItem>(inventory.inventory))
                    {
                        foreach (string product in canProduce)
                        {
                            if (item.itemName == product && !Util.untradable.Contains(item.itemName))
                            {
                                bool loaded = true;
                                if (item.quantity > 0)
                                {
                                    loaded = cartInv.AddItem(item.itemName, item.quantity, transform);
                                    if (!loaded) break;
                                }
                            }
                        }
                    }

                    // Only when the first pass loaded nothing: stock above maxStack is sent. For
                    // example, 130 held with maxStack 100 sends 30.
                    if (cartInv.inventory.Count == 0)
                    {
                        foreach (InventoryItem item in new List<InventoryItem>(inventory.inventory))
                        {
                            if (!Util.untradable.Contains(item.itemName) && inventory.CheckItemCount(item.itemName) >= inventory.maxStack)
                            {
                                int finalQty = inventory.CheckItemCount(item.itemName) - inventory.maxStack;
                                
                                if (!cartInv.AddItem(item.itemName, finalQty, transform)) break; 
                            }
                        }
                        
                            // If we didn't find any items that are over our max stack limit, just take anything
                            
                        if (cartInv.inventory.Count == 0)
                        {
                            // Last resort: every inventory entry is tried, without the untradable
                            // filter.
                            foreach (InventoryItem item in new List<InventoryItem>(inventory.inventory))
                            {
                                if (!cartInv.AddItem(item.itemName, item.quantity, transform)) break;
                            }
                        }
                        
                        AIManager manage = null;
                        if (building.primaryOwner)
                        {
                            manage = building.primaryOwner.GetComponent<AIManager>();
                        }
                        // The owner upgrades the inventory only if their money minus the upgrade
                        // cost stays at 1200 or more and the level is below the maximum. For
                        // example, 2000 money and a cost of 700 leave 1300, so the upgrade
                        // happens.
                        if (manage && manage.GetMoney() - inventory.inventoryUpgradeCost >= 1200 && 
                            inventory.inventoryLevel < inventory.maxInvLevel)
                        {
                            manage.SubtractMoney(inventory.UpgradeInventory());
                        }
                    }
                    // Production was stopped at the start of LoadCart and restarts here before the
                    // cart heads to the best selling market.
                    StackProduction();
                    _cart.TradeWith(FindBestPrice(cartInv.inventory, false));
                }
            }
        }
    }
    
    public void Save(string _toSave)
    {
        // Each list is written only when non-empty. Load then leaves any field whose key does not
        // exist at its current value.
        if (urgentItems.Count > 0)
        {
            ES2.Save(urgentItems, _toSave + "UrgentItems");
        }
        
        if (heldItems.Count > 0)
        {
            ES2.Save(heldItems, _toSave + "HeldItems");
        }
        
        if (toBuy.Count > 0)
        {
            ES2.Save(toBuy, _toSave + "ToBuy");
        }

        if (currentProduction.Count > 0)
        {
            ES2.Save(currentProduction, _toSave + "CurrentProduction");
        }
    }

    public void Load(string _toLoad)
    {
        if (ES2.Exists(_toLoad + "UrgentItems"))
        {
            urgentItems = ES2.LoadList<string>(_toLoad + "UrgentItems");
        }

        if (ES2.Exists(_toLoad + "HeldItems"))
        {
            heldItems = ES2.LoadList<InventoryItem>(_toLoad + "HeldItems");
        }

        if (ES2.Exists(_toLoad + "ToBuy"))
        {
            toBuy = ES2.LoadList<InventoryItem>(_toLoad + "ToBuy");
        }

        if (ES2.Exists(_toLoad + "CurrentProduction"))
        {
            // Each loaded production is parented back to this building. Its jobLoc is resolved
            // from the building ID, then from child ObjectIDs, then from a mine's "<item>
            // Deposits" resource. Fields are resown and corrals repopulated, and both are marked
            // in use.
            currentProduction = ES2.LoadList<ItemProduction>(_toLoad + "CurrentProduction");
            foreach (ItemProduction ip in new ArrayList(currentProduction))
            {
                ip.transform.SetParent(transform);
                Transform jobLoc = null;
                if (ip.jobLocID == building.buildingID)     // Default Job Loc is this building 
                {
                    jobLoc = transform;
                }
                else
                {
                    foreach (ObjectID oid in transform.GetComponentsInChildren<ObjectID>())       // Otherwise search
                    {
                        if (ip.jobLocID == oid.objectID)
                        {
                            jobLoc = oid.transform;
                            break;
                        }
                    }
                }
                
                // Mine Deposits don't have an ObjectID, so find the deposit over-riding jobLoc
                
                if (!jobLoc && GetComponent<Mine>())
                {
                    jobLoc = GetComponent<Mine>().CheckResource(ip.item + " Deposits").transform;
                }
                
                // Reset fields, sheds and corrals
                
                if (jobLoc.GetComponent<Field>())
                {
                    jobLoc.GetComponent<Field>().Resow(ip.item);
                    jobLoc.GetComponent<Field>().inUse = true;
                }

                if (jobLoc.GetComponent<Corral>())
                {
                    jobLoc.GetComponent<Corral>().RePopulate(ip.item);
                    jobLoc.GetComponent<Corral>().inUse = true;
                }
                
                int oldWorkerCount = ip.workerCount;
                
                // If the productions have been loaded at TOWN level initially on game start, wait until work has
                // been triggered to start, and set the worker count to 0
                
                if((work.workStarted && work.productionStarted) ||
                  (building.primaryOwner && building.primaryOwner.CompareTag("Player")))
                {
                    if (work.workStarted && work.productionStarted)
                    {
                        oldWorkerCount = 0;
                    }
                    ip.StartProduction(ip.item, ip.quantity, ip.baseTime, 
                        oldWorkerCount, jobLoc, ip.cost, ip.timeLeft / (time.dayLength / 1300f), ip.workerName);

                    if (work.workStarted && work.productionStarted)
                    {
                        foreach (GameObject worker in work.employees)
                        {
                            if (worker.GetComponent<CharacterBase>().action == ip.item)
                            {
                                SendWorker(worker,ip.item,ip.jobLoc);
                            }
                        }
                    }
                }
            }
        }
        
        // Cleanup runs after every Load, whether or not any key existed.
        Util.LoadedGameCleanup();
    }
}
