/*
 * Runs one repeating production job for a building. Update and the DoProduction coroutine count a
 * timer down. When it reaches zero, the output goes into the parent's Production inventory, the
 * held ingredients leave heldItems, and StartProduction begins the next cycle with the same
 * settings. StartProduction moves ingredients from the inventory into Production.heldItems, while
 * CancelItem puts them back and destroys the job. PauseItem and ResumeItem stop and restart the
 * timer but keep the time left. Progress per second is scaled by worker count and by upgradeMod,
 * buffMod, eventMod and wageMod, and field jobs wait in a Growing Crop state until the field's
 * crop is done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Used for displaying progress on the production time for items in production facilities

public class ItemProduction : MonoBehaviour
{
    /// <summary>
    /// Output item name; a name containing "Hide &amp; Carcass" makes each cycle add both Hide and
    /// Carcass instead.
    /// </summary>
    public string item;
    /// <summary>
    /// Units per cycle. When it is 0 the output equals workerCount, so extra workers add output but
    /// not speed.
    /// </summary>
    public int quantity;
    /// <summary>
    /// Either "Being Produced" or "Growing Crop"; Update starts the timer when the state moves to
    /// "Being Produced".
    /// </summary>
    public string productionState;

    public float baseTime;
    /// <summary>
    /// Job time in unscaled units; DoProduction multiplies it by dayLength / 1300 to get timeLeft.
    /// </summary>
    public float eta;
    public int workerCount;
    /// <summary>
    /// Remaining progress, reduced once a second by DoProduction; Update completes the cycle when
    /// it is 0 or below.
    /// </summary>
    public float timeLeft;
    
    public bool beingProduced = false;
    public bool paused;
    
    public Transform jobLoc;
    public string jobLocID;

    public enum buffs { None, Storm, Supervise, Winter }
    public buffs currentBuff = buffs.None;
    /// <summary>
    /// Seconds left on a Supervise buff; Update counts it down and sets the buff back to None at 0.
    /// </summary>
    public float buffTime;

    public List<InventoryItem> cost = new List<InventoryItem>();
    /// <summary>
    /// Speed multipliers, all multiplied together in DoProduction; 1 means no effect.
    /// </summary>
    public float upgradeMod = 1f;
    public float buffMod = 1f;
    public float eventMod = 1f;
    public float wageMod = 1f;

    /// <summary>
    /// Unscaled time left, saved by ResumeItem; when above 0 it is used as eta in place of
    /// baseTime.
    /// </summary>
    float timeOverride;
    public string workerName;
    /// <summary>
    /// Handle of the running DoProduction, kept so every restart stops the previous timer first.
    /// </summary>
    Coroutine productionRoutine;
    
    Production production;
    DynamicWeather weather;
    Building building;
    Interface gui;
    Work work;

    void Awake()
    {
        weather = FindObjectOfType<DynamicWeather>();
        gui = FindObjectOfType<Interface>();
    }

    void Start()
    {
        building = transform.parent.GetComponent<Building>();
    }


    // Update is called once per frame
    void Update ()
    {
        // Upgrades
        if (building.activeUpgrades.Contains("High Quality Picks") || building.activeUpgrades.Contains("High Quality Axes")) {upgradeMod = 1.4f;}
        // Mill Horse is checked after the tool upgrades, so it wins when both are active.
        if (building.activeUpgrades.Contains("Mill Horse")) {upgradeMod = 2f;}
            
        // Check production status
        if (beingProduced)
        {
            // While a Field is growing its crop, the job only waits. The timer starts once
            // growingCrop turns false and the state below changes.
            if (jobLoc.name == "Field" && jobLoc.GetComponent<Field>().growingCrop){productionState = "Growing Crop";}
                
            if ((jobLoc.name != "Field") || ((jobLoc.name == "Field") && (!jobLoc.GetComponent<Field>().growingCrop)))
            {
                if (!paused) 
                {   
                    // Begin production
                    if (productionState != "Being Produced")
                    {
                        // Reached when the state was something else, such as after a crop
                        // finishes, so the timer starts here rather than in StartProduction.
                        productionState = "Being Produced";

                        if (gui.openInventory == building.GetComponent<Inventory>()) {gui.RefreshInvUI();}

                        // A saved resume time takes priority over the full baseTime.
                        if (timeOverride > 0f){eta = timeOverride;}
                        else {eta = baseTime;}
                        // A job resumed while its crop grew has a routine running already.
                        if (productionRoutine != null) {StopCoroutine(productionRoutine);}
                        // StartCoroutine runs DoProduction up to its first yield before returning,
                        // so timeLeft is already set (and one tick taken) before the finish check
                        // below.
                        productionRoutine = StartCoroutine(DoProduction());
                    }


                    // Finish production
                    if (timeLeft <= 0)
                    {
                        // Calculate final amount to output
                        int amount = 0;

                        // Example: quantity 0 with 3 workers gives 3 units; quantity 5 gives 5
                        // whatever the worker count.
                        if (quantity == 0) {amount = workerCount;}
                        else {amount = quantity;}

                        // Cleared so the next cycle runs the full baseTime again.
                        timeOverride = 0f;

                        // Add to production inventory

                        // Butcher
                        if (item.Contains("Hide & Carcass"))
                        {   
                            // Add carcasses
                            if (!production.inventory.AddItem("Carcass", amount))
                            {
                                // The output does not fit. A building with no owner or a
                                // non-player owner calls LoadCart. CancelItem then runs, which
                                // refunds the held ingredients, or pauses the job if a worker is
                                // still on the way.
                                if (!production.GetComponent<Building>().primaryOwner || (production.GetComponent<Building>().primaryOwner && !production.GetComponent<Building>().primaryOwner.CompareTag("Player"))) {production.LoadCart();}
                                
                                CancelItem(); 
                            } 
                            // Add hides
                            else if (!production.inventory.AddItem("Hide", amount)) 
                            {
                                if (!production.GetComponent<Building>().primaryOwner || (production.GetComponent<Building>().primaryOwner && !production.GetComponent<Building>().primaryOwner.CompareTag("Player"))) {production.LoadCart();}

                                CancelItem(); 
                            } 
                            else
                            {
                                // Working copy of cost, so each cost line is used once and can be
                                // removed. heldItems is copied too, because entries are removed
                                // from it while looping.
                                List<InventoryItem> toRelease = new List<InventoryItem>(cost);
                                foreach (InventoryItem held in new List<InventoryItem>(production.heldItems))
                                {
                                    foreach (InventoryItem costLine in toRelease)
                                    {
                                        // Held entries are matched by both name and quantity, and
                                        // each cost line releases one entry, so another job's equal
                                        // entry stays held.
                                        if (costLine.itemName == held.itemName && costLine.quantity == held.quantity)
                                        {
                                            production.heldItems.Remove(held);
                                            toRelease.Remove(costLine);
                                            break;
                                        }
                                    }
                                }
                                beingProduced = false;
                                // Passing the job's own cost list is fine here, because
                                // StartProduction replaces cost with a new list before copying
                                // _cost into it.
                                StartProduction(item, quantity, baseTime, workerCount, jobLoc, cost, 0f, workerName);
                            }
                        } 
                        else // General
                        {
                            // Add product
                            if (!production.inventory.AddItem(item, amount))
                            {
                                // Same overflow handling as the butcher branch: LoadCart for
                                // unowned or non-player buildings, then CancelItem.
                                if (!production.GetComponent<Building>().primaryOwner || (production.GetComponent<Building>().primaryOwner && !production.GetComponent<Building>().primaryOwner.CompareTag("Player"))) {production.LoadCart();}

                                CancelItem(); 
                            }
                            else 
                            {
                                // Releases this cycle's held entries as in the butcher branch,
                                // without adding them back to the inventory, unlike CancelItem.
                                List<InventoryItem> toRelease = new List<InventoryItem>(cost);
                                foreach (InventoryItem held in new List<InventoryItem>(production.heldItems))
                                {
                                    foreach (InventoryItem costLine in toRelease)
                                    {
                                        if (costLine.itemName == held.itemName && costLine.quantity == held.quantity)
                                        {
                                            production.heldItems.Remove(held);
                                            toRelease.Remove(costLine);
                                            break;
                                        }
                                    }
                                }
                                beingProduced = false;
                                StartProduction(item, quantity, baseTime, workerCount, jobLoc, cost, 0f, workerName);
                            }  
                        }
                    }
                }
            }
        }

        // Determine buffs

        // Storm
        if (transform.parent.name == "Farm" || transform.parent.name == "Mine" || transform.parent.name == "Woodcutting Hut"|| transform.parent.name == "Fishing Dock" || transform.parent.name == "Flour Mill")
        {
            // Storm replaces None or Supervise but not Winter. On a Farm in winter with no buff, a
            // storm first sets Storm and the Winter check below then sets Winter in the same
            // frame, so Winter wins.
            if (weather.storm) {if (currentBuff == buffs.None || currentBuff == buffs.Supervise) {ApplyBuff(buffs.Storm);}}
            else if (!weather.storm) {if (currentBuff == buffs.Storm) {ApplyBuff(buffs.None);}}
        }

        // Winter
        if (transform.parent.name == "Farm")
        {
            // Leaving winter clears the buff only if it is still Winter.
            if (weather.season == DynamicWeather.seasons.Winter && currentBuff != buffs.Winter) {ApplyBuff(buffs.Winter);}
            else if (weather.season != DynamicWeather.seasons.Winter && currentBuff == buffs.Winter) {ApplyBuff(buffs.None);}   
        }

        // Supervisor finish timer
        if (buffTime > 0) 
        {
            // A Supervise that Storm has replaced still runs out here and sets None. If the storm
            // still holds, Update applies Storm again on the next frame.
            buffTime -= Time.deltaTime;
            if (buffTime <= 0) {ApplyBuff(buffs.None);}
        }
    }
    
    // Starts production of an item
    public void StartProduction(string _item, int _quantity, float _baseTime, int _workerCount, Transform _jobLoc, List<InventoryItem> _cost = null, float _timeOverride = 0f, string _workerName = "")
    {
        // Stop previous production
        StopAllCoroutines();

        // Both come from the parent, so the job must be a child of a building with Production and
        // Work components before this is called.
        production = transform.parent.GetComponent<Production>();
        work = transform.parent.GetComponent<Work>();

        // Assign output name
        if (_workerName == string.Empty) {name = _item + " production";}
        else 
        {
            // Jobs are named worker + item + " production". Any other job in currentProduction
            // with that name is removed and destroyed, leaving one job per worker and item.
            name = _workerName + " " + _item + " production";

            foreach (ItemProduction itemPro in new List<ItemProduction>(production.currentProduction))
            {
                if (itemPro.name == (_workerName + " " + _item + " production") && itemPro != this)
                {
                    Debug.Log(name + " - We have a double-up - destroy one");
                    production.currentProduction.Remove(itemPro);
                    Destroy(itemPro.gameObject);
                }
            }
        }
        
        item = _item;
        quantity = _quantity;

        workerCount = _workerCount; 
        workerName = _workerName;
        baseTime = _baseTime;

        jobLoc = _jobLoc;

        // A separate list, so later changes to this job's cost never alter the list the caller
        // passed in.
        cost = new List<InventoryItem>();
    
        timeOverride = _timeOverride;
        if (timeOverride> 0f) {eta = timeOverride;}
        else {eta = baseTime;}

        // Assign cost
        if (_cost != null) {cost.AddRange(_cost);}

        // Check if we can make it - cancel if we can't
        if (!production.CheckCanMake(item, true)) {CancelItem();}

        // Set as Being Produced (if you aren't farming)
        if (jobLoc.name == "Field" && jobLoc.GetComponent<Field>().growingCrop){productionState = "Growing Crop";}
        else if ((jobLoc.name != "Field") || ((jobLoc.name == "Field") && (!jobLoc.GetComponent<Field>().growingCrop))) {productionState = "Being Produced";}
        beingProduced = true;
        // Stores the location as an ID from Building or ObjectID; it stays as it was if jobLoc has
        // neither.
        if (jobLoc.GetComponent<Building>()) {jobLocID = jobLoc.GetComponent<Building>().buildingID;}
        else if (jobLoc.GetComponent<ObjectID>()) {jobLocID = jobLoc.GetComponent<ObjectID>().objectID;}

        // Remove ingredients
        if (cost.Count > 0)
        {
            // Cost lines are checked and taken in order. The first missing one stops the loop, so
            // lines before it have already been moved into heldItems.
            foreach(InventoryItem ingredient in cost)
            {
                if (!production.inventory.CheckForItem(ingredient.itemName, ingredient.quantity)) 
                {
                    // Missing ingredient: if the building already holds some of the product, an
                    // AI-owned building loads its cart, otherwise it buys the whole cost list.
                    // Player-owned or unowned buildings cancel in both cases.
                    if (production.inventory.CheckItemCount(_item) > 0) 
                    {
                        if (production.GetComponent<Building>().primaryOwner && !production.GetComponent<Building>().primaryOwner.CompareTag("Player")) {production.LoadCart();}
                        else {CancelItem();}
                    }
                    else 
                    {
                        if (production.GetComponent<Building>().primaryOwner && !production.GetComponent<Building>().primaryOwner.CompareTag("Player"))
                        {
                            Debug.Log("Gotta reset bro");
                            production.BuySupplies(cost);
                        }
                        else {CancelItem();} 
                    }
                    // The check above has already cancelled (or paused) this job, so it takes no later ingredient.
                    break;
                }
                else if (!Util.loading)
                {
                    // Recorded as a new entry in heldItems so CancelItem can refund it and a
                    // finished cycle can release it by name and quantity. Nothing is taken or
                    // recorded while Util.loading is set.
                    InventoryItem itemCost = new InventoryItem(ingredient.itemName, ingredient.quantity);
                    production.heldItems.Add(itemCost);

                    production.inventory.RemoveItem(ingredient.itemName, ingredient.quantity);
                }
            }
        }

        // Update inventory UI
        Interface gui = FindObjectOfType<Interface>();
        if (gui.openInventory == production.inventory) {gui.RefreshInvUI();}

        if (productionState == "Being Produced")
        {
            if (productionRoutine != null) {StopCoroutine(productionRoutine);}
            productionRoutine = StartCoroutine(DoProduction());
        }
        // StartProduction only ever sets paused, never clears it. A job started while
        // work.productionStarted is false, or one already paused, waits for ResumeItem, and
        // DoProduction stops after its first one-second wait.
        if (!work.productionStarted) {paused = true;}
    }

    /// <summary>
    /// Storm and Winter slow progress to 0.8, Supervise speeds it to 1.2 for 60 seconds, and None
    /// restores 1. Only Supervise sets buffTime.
    /// </summary>
    public void ApplyBuff(buffs _type)
    {
        // None
        if (_type == buffs.None)
        {
            currentBuff = buffs.None;
            buffMod = 1f;
        }
        // Storm
        if (_type == buffs.Storm)
        {
            currentBuff = buffs.Storm;
            buffMod = 0.8f;
        }
        // Supervise
        if (_type == buffs.Supervise)
        {
            currentBuff = buffs.Supervise;
            buffMod = 1.2f;
            buffTime = 60f;
        }
        // Winter
        if (_type == buffs.Winter)
        {
            currentBuff = buffs.Winter;
            buffMod = 0.8f;
        }
    }

    // Applies temporary event modifier to production speed
    public void ApplyEventMod(float _amount, int _time)
    {
        eventMod = _amount;
        // Each call starts its own timer, so an earlier timer can reset eventMod to 1 before a
        // later event has ended. The timer runs on the building's ProductionEvents, as a new
        // cycle's StartProduction stops every coroutine of this job.
        transform.parent.GetComponent<ProductionEvents>().StartCoroutine(RemoveEventMod(_time));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so the event lasts _time seconds of game time.
    /// </summary>
    IEnumerator RemoveEventMod(int _time)
    {
        yield return new WaitForSeconds(_time);
        eventMod = 1f;
    }

    // Add/Remove Workers
    public void AddWorker() {workerCount ++; if (paused) {ResumeItem();}}
    /// <summary>
    /// Cancels only when no workers are left and the job is running; a paused job keeps its entry
    /// with zero workers.
    /// </summary>
    public void RemoveWorker() {workerCount --; if (workerCount <= 0 && !paused) {CancelItem();}}

    // Called when you have changed your mind
    public void CancelItem()
    {
        // Only quantity jobs are tied to employees. If one is not yet at work but heading to this
        // item, the job is paused instead and nothing is refunded. Employees already doing it are
        // reset, and the loop returns at the first en-route employee, so later ones are not reset.
        if(quantity > 0)
        {
            foreach (GameObject employee in work.employees)
            {
                AIManager aiman = employee.GetComponent<AIManager>();
                
                if (!aiman.atWork && aiman.onArrival == item)
                {
                    PauseItem();

                    return;
                } 
                else if (aiman.action == item) {aiman.ResetCharacter("All");}
            }
        }
        

        // Temporary items are cleared for every output the job makes, which is two names for the
        // butcher job.
        if (item.Contains("Hide & Carcass")) {production.RemoveTempItems("Hide"); production.RemoveTempItems("Carcass");}
        else {production.RemoveTempItems(item);}

        List<InventoryItem> toRelease = new List<InventoryItem>(cost);
        foreach (InventoryItem held in new List<InventoryItem>(production.heldItems))
        {
            foreach (InventoryItem costLine in toRelease)
            {
                if (costLine.itemName == held.itemName && costLine.quantity == held.quantity)
                {
                    // Ingredients held for this job (one entry a cost line) are put back into the
                    // building's inventory.
                    production.inventory.AddItem(held.itemName, held.quantity);
                    production.heldItems.Remove(held);
                    toRelease.Remove(costLine);
                    break;
                }
            }
        }

        if (transform.parent.name == "Flour Mill") {transform.parent.GetComponent<Mill>().StopAnimate();}  

        // Removed from currentProduction before the destroy, so Production no longer lists it.
        production.currentProduction.Remove(this);

        StopAllCoroutines();

        // Update inventory UI
        Interface gui = FindObjectOfType<Interface>();
        if (gui.openInventory == production.inventory) {gui.RefreshInvUI();}

        Destroy(gameObject);
    }

    IEnumerator DoProduction()
    {
        // Example: eta 60 with dayLength 650 gives timeLeft 60 * 650 / 1300 = 30. Each start of
        // the routine recomputes timeLeft from eta, so eta must already hold the wanted remaining
        // time.
        timeLeft = (eta * (production.time.dayLength / 1300f));

        gui = FindObjectOfType<Interface>();
        building = transform.parent.GetComponent<Building>();

        // Ticks once a second until paused or beingProduced is cleared; WaitForSeconds uses scaled
        // time, so ticks follow game speed.
        while(!paused && beingProduced)
        {
            // The float cast keeps the division fractional: a work.wageMod of 20 gives 1.2.
            wageMod = ((float)work.wageMod / 100) + 1;
            // Progress
            if (workerCount > 0) 
            {
                // Workers add speed by square root. With 4 workers, wageMod 1.2 and the other mods
                // at 1, each tick takes 2 * 1.2 = 2.4, so timeLeft 30 ends after 13 ticks. Jobs
                // with quantity 0 always use one worker's speed, and with no workers the timer
                // does not move.
                if (quantity > 0) {timeLeft -= (1f * (Mathf.Sqrt(workerCount)) * upgradeMod * buffMod * eventMod * wageMod);} 
                else {timeLeft -= (1f * (Mathf.Sqrt(1f))* upgradeMod * buffMod * eventMod * wageMod);}
            }
            // Display info (if viewing inventory)
            if (gui.openInventory && gui.openInventory == building.GetComponent<Inventory>())
            {
                // Writes the rounded seconds left, never below 0, into each Workers panel slot
                // whose item matches; when workerName is set, only into the slot with that name.
                // Needs an object named Workers(Clone) with Viewport/Content while the inventory
                // is open.
                Transform workersPanel = GameObject.Find("Workers(Clone)").transform;
                
                foreach (Transform slot in workersPanel.Find("Viewport/Content"))
                {           
                    if (slot.Find("Slot/Detail/Text"))
                    {
                        Text itemText = slot.Find("Slot/Detail/Text").GetComponent<Text>();
                        Text workerNameText = slot.Find("Worker/WorkerName").GetComponent<Text>();

                        if (itemText.text == item) 
                        {
                            if (workerName == string.Empty || workerName == workerNameText.text)
                            {
                                Text etaText = slot.Find("Producing").GetComponentsInChildren<Text>(true)[0];
                                etaText.text = string.Empty + Mathf.Clamp(Mathf.RoundToInt(timeLeft), 0, int.MaxValue);
                            }
                        }
                    }
                }
            }
            // Recalculate worker count (if applicable)
            if (quantity > 0)
            {
                // For quantity jobs, workerCount follows the employees whose action is this item,
                // so a leaving worker slows the next tick. At 0 the timer stops, but the job is
                // not cancelled here.
                int realCount = 0;
                foreach (GameObject employee in work.employees)
                {
                    if (employee.GetComponent<CharacterBase>().action == item) {realCount ++;}
                }
                workerCount = realCount;
            } 

            yield return new WaitForSeconds(1f);
        }
    }

    // Pauses production immediately (doesn't cancel and refund) - this is called when you stop the shift, or a worker goes without food.
    public void PauseItem() {paused = true;}

    // Resumes paused item - used when workers get added or food returns
    public void ResumeItem()
    {
        // Ingredients are checked again; a job that can no longer be made is cancelled instead of
        // resumed.
        if (!production.CheckCanMake(item, true)) {CancelItem();}
        else
        {
            // The time left (unscaled by day length, as eta) is kept so that the resumed job does
            // not start again from the full baseTime.
            timeOverride = eta = timeLeft / (production.time.dayLength / 1300f);
            paused = false;

            if (productionRoutine != null) {StopCoroutine(productionRoutine);}
            productionRoutine = StartCoroutine(DoProduction());
        }
    }
}
