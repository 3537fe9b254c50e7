/*
 * Runs one workplace's daily cycle from GameTime hours and keeps its staff list. Each LateUpdate
 * latches workStarted when the hour enters the start–finish window and sends employees to work. On
 * reaching finishHour it resets all staff who are not hauling and stops production. It then
 * recounts staff, recomputes hiring and starts or resumes production, depending on whether the
 * building's owner is the player. Hire, Fire and StopAllWork keep employees, each CharacterBase's
 * job fields, relationships and the daily flags in step. Wages go out once at hour 23 and their
 * latch resets at hour 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Work : MonoBehaviour {
    /// <summary>
    /// True while this workplace wants staff. LateUpdate recomputes it each frame for ownerless or
    /// NPC-owned buildings and forces it false under a player owner; Hire and Fire also recompute
    /// it.
    /// </summary>
    public bool hiring;

    public int workSpaceUpgradeCost = 300;
    public int workSpaceLevel = 1;
    /// <summary>
    /// Cap on staff: Hire refuses a candidate once employees.Count reaches it, and UpgradeWorkSpace
    /// raises it by one at levels 2 and 3.
    /// </summary>
    public int employeeLimit;
    public int maxWSLevel = 2;
    /// <summary>
    /// Cached employees.Count, refreshed each LateUpdate and after Hire or Fire; the hiring checks
    /// compare it with employeeLimit.
    /// </summary>
    public int currentEmp;
    public List<GameObject> employees = new List<GameObject>();

    /// <summary>
    /// The work window in game hours: work starts on the first frame whose hour is at least
    /// startHour and below finishHour, and ends once the hour reaches finishHour. With 8 and 17,
    /// hours 8 through 16 count as working.
    /// </summary>
    public int startHour = 8;
    public int finishHour = 17;

    /// <summary>
    /// Given to each hire as its job location, unless a market swaps in a free work point.
    /// </summary>
    private Transform jobLoc;

    public string jobTitle;

    /// <summary>
    /// Latch that makes the start block and the end block of LateUpdate each run once per day.
    /// </summary>
    public bool workStarted;
    /// <summary>
    /// Cleared at the end of work and by StopAllWork; while true, the NPC branch of LateUpdate
    /// starts no production.
    /// </summary>
    public bool productionStacked;
    /// <summary>
    /// Set when the production coroutine begins or player production resumes, so neither repeats
    /// until work ends.
    /// </summary>
    public bool productionStarted;

    /// <summary>
    /// Set only in Start; LateUpdate and MakeAllWorkersIdle read the hour from it.
    /// </summary>
    private GameTime time;

    public List<GameObject> carts = new List<GameObject>();

    /// <summary>
    /// Each employee receives wage + wageMod at hour 23, so with 100 and 20 each one gets 120.
    /// </summary>
    public int wage = 100;
    public int wageMod;

    /// <summary>
    /// Keeps PayWages from repeating on every frame of hour 23; it is cleared at hour 0.
    /// </summary>
    public bool wagesPaid;

    /// <summary>
    /// When true, the start of work sends nobody, and the end of work skips the staff reset,
    /// production stop and inventory refresh.
    /// </summary>
    public bool noWork;
    private Building building;

    private Production production;

    private void Awake() {
        jobLoc = transform;

        // Initial hiring state before LateUpdate takes over; an object named Church or one
        // carrying a Town never hires.
        if (currentEmp < employeeLimit && name != "Church" && !GetComponent<Town>())
            hiring = true;
        else
            hiring = false;

        // Called again in Start, so carts added as children in between are picked up.
        UpdateCarts();
    }

    private void Start() {
        time = GameObject.Find("Game").GetComponent<GameTime>();

        // Missing components leave these null, and later checks go through Unity's boolean
        // conversion.
        if (GetComponent<Building>()) building = GetComponent<Building>();
        if (GetComponent<Production>()) production = GetComponent<Production>();

        UpdateCarts();
    }

    /// <summary>
    /// Sets productionStarted at once, so LateUpdate starts no second coroutine during the random 1
    /// to 10 second wait. After the wait it stacks production and starts trading or grave digging
    /// if those components exist and are not already running.
    /// </summary>
    private IEnumerator StartProduction() {
        productionStarted = true;
        yield return new WaitForSeconds(Random.Range(1.0f, 10.0f));
        if (production) production.StackProduction();

        if (GetComponent<TradingPost>())
            if (!GetComponent<TradingPost>().tradingStarted)
                GetComponent<TradingPost>().StartCoroutine(GetComponent<TradingPost>().Trade());

        if (GetComponent<Graveyard>())
            if (!GetComponent<Graveyard>().diggingStarted)
                GetComponent<Graveyard>().StartCoroutine(GetComponent<Graveyard>().GraveDigger());
    }

    private void LateUpdate() {
        // Because workStarted stays true until finishHour, this fires on only the first frame
        // inside the window each day.
        if (!workStarted && time.GetHour() >= startHour && time.GetHour() < finishHour) {
            workStarted = true;

            if (!noWork)
                for (var i = 0; i < employees.Count; i++) {
                    var employee = employees[i];

                    // A destroyed or non-character entry is dropped, and the next one takes its index.
                    if (!employee || !employee.GetComponent<CharacterBase>()) {
                        employees.RemoveAt(i--);
                        continue;
                    }

                    employee.GetComponent<AIManager>().GoToWork();
                }
        }

        // End work
        if (workStarted && time.GetHour() >= finishHour) {
            workStarted = false;
            // Cleared so the next day's production can start again.
            productionStarted = false;

            if (GetComponent<ProductionEvents>())
                GetComponent<ProductionEvents>().StopEvents();

            if (GetComponent<Mill>())
                GetComponent<Mill>().StopAnimate();

            // Main call	
            if (!noWork) {
                // A copy is walked, as a reset can hire or fire here; a dropped entry is skipped.
                foreach (var employee in new List<GameObject>(employees)) {
                    if (!employee || !employee.GetComponent<CharacterBase>()) {
                        employees.Remove(employee);
                        continue;
                    }

                    // Haulers are left to finish their current task.
                    if (employee.GetComponent<CharacterBase>().action != "Hauling")
                        employee.GetComponent<CharacterBase>().ResetCharacter("All");
                }

                productionStacked = false;

                if (production) production.StopProduction();

                if (GetComponent<LumberCamp>()) GetComponent<LumberCamp>().DestroyMarkers();

                // The inventory panel is redrawn only when it is showing this workplace's
                // inventory.
                if (GetComponent<Inventory>() &&
                    FindObjectOfType<Interface>().openInventory == GetComponent<Inventory>())
                    FindObjectOfType<Interface>().RefreshInvUI();
            }
        }

        // Recounted here so the removals above are reflected before the hiring checks.
        currentEmp = employees.Count;

        if (building) {
            // Npc Owner commands 
            if (building.primaryOwner == null || building.primaryOwner && !building.primaryOwner.CompareTag("Player")) {
                // An NPC owner must hold at least 400 money, unless the building is city-owned. An
                // owner with 350 therefore stops advertising, though Hire only rejects below 300.
                if (currentEmp < employeeLimit && name != "Church" && (building.primaryOwner == null ||
                                                  building.cityOwned ||
                                                  building.primaryOwner.GetComponent<CharacterBase>().GetMoney() >=
                                                  400))
                    hiring = true;
                else
                    hiring = false;

                // Within startHour, production starts only when the hour and minute joined by a
                // colon equal startHour followed by :30, for example the text 8:30 when startHour
                // is 8. Any frame in a later hour before finishHour also qualifies.
                if (workStarted && !productionStacked && !productionStarted)
                    if (time.GetHour() + ":" + time.GetMinute() == startHour + ":30" ||
                        time.GetHour() > startHour && time.GetHour() < finishHour)
                        StartCoroutine(StartProduction());
            }
            else {
                // A player owner controls staffing, so the workplace never advertises itself.
                hiring = false;

                // Production	
                if (!productionStarted)
                    if (time.GetHour() + ":" + time.GetMinute() == startHour + ":30" ||
                        time.GetHour() > startHour && time.GetHour() < finishHour) {
                        productionStarted = true;
                        if (production) production.ResumeProductions();

                        if (GetComponent<Inventory>() &&
                            FindObjectOfType<Interface>().openInventory == GetComponent<Inventory>())
                            FindObjectOfType<Interface>().RefreshInvUI();
                    }
            }
        }

        // With several Work objects, each pays its own staff once during hour 23.
        if (time.GetHour() == 23 && !wagesPaid) PayWages();

        if (time.GetHour() == 0 && wagesPaid) wagesPaid = false;
    }

    /// <summary>
    /// Hires only if there is room and the candidate is unemployed or a minstrel, beggar or thief;
    /// while Util.loading is set, any job title passes so saved staff can be restored.
    /// </summary>
    public void Hire(GameObject newEmployee) {
        // When a non-player, non-city owner has under 300 money, the candidate's job is cleared
        // and hiring stops; the candidate is not hired.
        if (building && building.primaryOwner && !building.cityOwned &&
            building.primaryOwner.GetComponent<CharacterBase>().GetMoney() < 300 && !Util.loading &&
            !building.primaryOwner.CompareTag("Player")) {
            hiring = false;
            newEmployee.GetComponent<CharacterBase>().jobLocation = null;
            newEmployee.GetComponent<CharacterBase>().jobTitle = string.Empty;
            newEmployee.GetComponent<CharacterBase>().ResetCharacter("All");
            return;
        }

        if (employees.Count < employeeLimit) {
            // A candidate holding some other job is only logged and keeps its current job.
            if (newEmployee.GetComponent<CharacterBase>().jobTitle == "Minstrel" ||
                newEmployee.GetComponent<CharacterBase>().jobTitle == "Beggar" ||
                newEmployee.GetComponent<CharacterBase>().jobTitle == string.Empty ||
                newEmployee.GetComponent<CharacterBase>().jobTitle == "Thief" || Util.loading) {
                if (currentEmp < employeeLimit) {
                    // Each street role is taken off the list in the matching parent component and
                    // its role script destroyed before the character takes the job.
                    if (newEmployee.GetComponent<CharacterBase>().jobTitle == "Minstrel") {
                        GetComponentInParent<Minstrels>().minstrels.Remove(newEmployee.transform);
                        Destroy(newEmployee.GetComponent<Minstrel>());
                    }

                    if (newEmployee.GetComponent<CharacterBase>().jobTitle == "Beggar") {
                        GetComponentInParent<Beggars>().beggars.Remove(newEmployee.transform);
                        Destroy(newEmployee.GetComponent<Beggar>());
                    }

                    if (newEmployee.GetComponent<CharacterBase>().jobTitle == "Thief") {
                        GetComponentInParent<Thieves>().thieves.Remove(newEmployee.transform);
                        Destroy(newEmployee.GetComponent<Thief>());
                    }

                    employees.Add(newEmployee);
                    newEmployee.GetComponent<CharacterBase>().jobLocation = jobLoc;
                    newEmployee.GetComponent<CharacterBase>().jobLocWork = this;
                    newEmployee.GetComponent<CharacterBase>().jobTitle = jobTitle;

                    // Refreshed at once so the hiring check below sees the new hire.
                    currentEmp = employees.Count;

                    if (building) {
                        if (building.primaryOwner == null ||
                            building.primaryOwner && !building.primaryOwner.CompareTag("Player")) {
                            // Unlike LateUpdate, this check ignores the owner's money; the next
                            // LateUpdate applies that check again.
                            if (currentEmp < employeeLimit && name != "Church")
                                hiring = true;
                            else
                                hiring = false;
                        }

                        // Fire destroys this AIPlayerControl again for a Career Thief.
                        if (jobTitle == "Career Thief") newEmployee.AddComponent<AIPlayerControl>();
                    }

                    // At a market, the first child of WorkPoints tagged Free becomes the job
                    // location and is tagged InUse, and Fire tags it Free again. A market needs a
                    // child named WorkPoints; if no point is free, the job location stays on
                    // jobLoc.
                    if (GetComponent<Market>())
                        foreach (Transform child in transform.Find("WorkPoints"))
                            if (child.CompareTag("Free")) {
                                newEmployee.GetComponent<CharacterBase>().jobLocation = child;
                                newEmployee.GetComponent<CharacterBase>().jobLocWork = this;
                                child.tag = "InUse";
                                break;
                            }

                    // Relationships are left alone while loading. Otherwise the new hire gains 5
                    // toward the owner and toward each existing coworker, so 3 coworkers and an
                    // owner with a CharacterBase give 4 changes of +5.
                    if (!Util.loading && building) {
                        if (building.primaryOwner && building.primaryOwner.GetComponent<CharacterBase>())
                            newEmployee.GetComponent<RelationshipManager>()
                                .ChangeRelationship(GetComponent<Building>().primaryOwner, 5);

                        foreach (var employee in employees)
                            if (employee != newEmployee)
                                newEmployee.GetComponent<RelationshipManager>().ChangeRelationship(employee, 5);

                        // A mid-shift hire goes straight to work; for a non-player owner,
                        // production is stacked when at most one item is queued.
                        if (workStarted) {
                            newEmployee.GetComponent<AIManager>().GoToWork();

                            if (production && building.primaryOwner != GameObject.FindGameObjectWithTag("Player") &&
                                production.currentProduction.Count <= 1)
                                production.StackProduction();
                        }
                    }
                }
            }
            else {
                Debug.Log("Sorry potato, that person is already employed");
            }
        }
        else {
            // The building is full, so the candidate's job fields are cleared and the character is
            // reset.
            Debug.Log(name + ": We can't hire that person! " + newEmployee.name);
            newEmployee.GetComponent<CharacterBase>().jobLocation = null;
            newEmployee.GetComponent<CharacterBase>().jobTitle = string.Empty;
            newEmployee.GetComponent<CharacterBase>().ResetCharacter("All");
        }
    }

    /// <summary>
    /// Reads the employee's action, jobLocation and interaction before they are cleared below, so
    /// the resets must stay after these lookups.
    /// </summary>
    public void Fire(GameObject employee) {
        if (GetComponent<Market>()) employee.GetComponent<CharacterBase>().jobLocation.tag = "Free";

        if (production) {
            // Production entries are named "<action> production" or "<name> <action> production";
            // for a worker named Worker1 doing Baking, that is "Baking production" or "Worker1
            // Baking production".
            if (transform.Find(employee.GetComponent<CharacterBase>().action + " production"))
                production.RemoveWorker(employee.GetComponent<CharacterBase>().action, employee);
            if (transform.Find(employee.name + " " + employee.GetComponent<CharacterBase>().action + " production"))
                production.RemoveWorker(
                    employee.name + " " + employee.GetComponent<CharacterBase>().action, employee);

            // A copy is walked because cancelling an item can change currentProduction; every
            // paused item is cancelled.
            foreach (var schedule in new List<ItemProduction>(production.currentProduction))
                if (schedule.paused)
                    schedule.CancelItem();
        }

        if (employee.GetComponent<CharacterBase>().interaction &&
            employee.GetComponent<CharacterBase>().interaction.GetComponent<Cart>())
            employee.GetComponent<CharacterBase>().interaction.GetComponent<Cart>().ReleaseDriver(true);

        employees.Remove(employee);
        currentEmp = employees.Count;

        employee.GetComponent<CharacterBase>().jobLocation = null;
        employee.GetComponent<CharacterBase>().jobLocWork = null;
        employee.GetComponent<CharacterBase>().jobTitle = string.Empty;
        employee.GetComponent<CharacterBase>().ResetCharacter("All");
        if (jobTitle == "Career Thief") Destroy(employee.GetComponent<AIPlayerControl>());

        // A destroyed or useless building keeps its relationships and hiring flag unchanged.
        // Otherwise the owner loses 10 relationship with the fired employee, and hiring is
        // recomputed as in Hire.
        if (building && !building.destroyed && !building.useless) {
            if (building.primaryOwner && building.primaryOwner.GetComponent<CharacterBase>())
                employee.GetComponent<RelationshipManager>()
                    .ChangeRelationship(GetComponent<Building>().primaryOwner, -10);

            if (building.primaryOwner == null ||
                building.primaryOwner && !building.primaryOwner.CompareTag("Player"))
                if (currentEmp < employeeLimit && name != "Church")
                    hiring = true;
                else
                    hiring = false;
        }
    }

    /// <summary>
    /// Returns the first employee whose action is Work or Work Sit, or null if none. A seated
    /// worker's seat is tagged Free and released, so the caller can move that worker at once.
    /// </summary>
    public GameObject GetIdleWorker() {
        foreach (var employee in employees) {
            AIManager ai = employee.GetComponent<AIManager>();
            if (ai.action == "Work" || ai.action == "Work Sit") {
                if (ai.action == "Work Sit" && ai.interaction && ai.interaction.CompareTag("InUse")) {
                    ai.interaction.tag = "Free";
                    ai.interaction = null;
                }

                return employee;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same test as GetIdleWorker but changes nothing.
    /// </summary>
    public int GetIdleWorkerCount() {
        var count = 0;

        foreach (var employee in employees) {
            AIManager ai = employee.GetComponent<AIManager>();
            if (ai.action == "Work" || ai.action == "Work Sit") count++;
        }

        return count;
    }

    public void MakeAllWorkersIdle() {
        // A copy is walked, as a reset can fire here (as at the end of work).
        foreach (var employee in new List<GameObject>(employees)) {
            AIManager ai = employee.GetComponent<AIManager>();

            if (ai.action != "Hauling") {
                // Any hour before finishHour sends the worker to work, including hours before
                // startHour.
                if (time.GetHour() < finishHour)
                    ai.GoToWork();
                else
                    ai.GetComponent<CharacterBase>().ResetCharacter("All");
            }
        }
    }

    /// <summary>
    /// Clearing workStarted during working hours lets the next LateUpdate start work again and send
    /// staff back.
    /// </summary>
    public void StopAllWork() {
        if (GetComponent<Production>()) GetComponent<Production>().StopProduction();

        workStarted = false;
        productionStacked = false;
        productionStarted = false;

        foreach (var cart in carts) cart.GetComponent<Cart>().ReleaseDriver(true);

        foreach (var employee in employees) employee.GetComponent<CharacterBase>().ResetCharacter("All");
    }

    /// <summary>
    /// Only direct children are scanned.
    /// </summary>
    public void UpdateCarts() {
        carts.Clear();

        foreach (Transform child in transform)
            if (child.CompareTag("Cart") || child.CompareTag("CartPlayer"))
                carts.Add(child.gameObject);
    }

    /// <summary>
    /// Marks the first free cart inUse and returns it, or null if every cart is busy; a caller must
    /// release it.
    /// </summary>
    public GameObject FetchCart() {
        foreach (var cart in carts)
            if (!cart.GetComponent<Cart>().inUse) {
                cart.GetComponent<Cart>().inUse = true;
                return cart;
            }

        return null;
    }

    private void PayWages() {
        foreach (var employee in employees) {
            // One destroyed since the end of work is left for the next start of work to drop.
            if (!employee || !employee.GetComponent<CharacterBase>()) continue;

            employee.GetComponent<CharacterBase>().AddMoney(wage + wageMod);

            // With an owner that has a CharacterBase, the owner pays and the employee gains 1
            // relationship; 3 employees at 100 each cost the owner 300. Without a building or an
            // owner, the employee's parent Town pays from its wealth.
            if (building && building.primaryOwner) {
                if (building.primaryOwner.GetComponent<CharacterBase>()) {
                    building.primaryOwner.GetComponent<CharacterBase>().SubtractMoney(wage + wageMod);
                    employee.GetComponent<RelationshipManager>()
                        .ChangeRelationship(GetComponent<Building>().primaryOwner, 1);
                }
            }
            else {
                employee.GetComponentInParent<Town>().wealth -= wage + wageMod;
            }
        }

        wagesPaid = true;
    }

    /// <summary>
    /// Returns the price of the step just taken, or 0 at level 3 and above with nothing changed.
    /// From level 1 it returns 300, moves to level 2, adds one place and sets the next cost to 900;
    /// from level 2 it returns 900, reaches level 3 and sets 1400.
    /// </summary>
    public int UpgradeWorkSpace() {
        var upgradeCost = workSpaceUpgradeCost;

        if (workSpaceLevel < 3) {
            workSpaceLevel += 1;
            if (workSpaceLevel == 2) {
                employeeLimit += 1;
                workSpaceUpgradeCost = 900;
            }
            else if (workSpaceLevel == 3) {
                employeeLimit += 1;
                workSpaceUpgradeCost = 1400;
            }

            if (workSpaceLevel == 5) workSpaceUpgradeCost = 0;

            return upgradeCost;
        }

        return 0;
    }

    #region Save and Load

    public void Save(string _toSave) {
        // Stores the whole component under the given ES2 key.
        ES2.Save(this, _toSave);
    }

    /// <summary>
    /// Does nothing if the key is absent. Otherwise it copies settings and daily flags from the
    /// stored instance; the employee and cart lists are not copied here.
    /// </summary>
    public void Load(string _toLoad) {
        if (ES2.Exists(_toLoad)) {
            var data = ES2.Load<Work>(_toLoad);

            employeeLimit = data.employeeLimit;
            workSpaceUpgradeCost = data.workSpaceUpgradeCost;
            workSpaceLevel = data.workSpaceLevel;
            maxWSLevel = data.maxWSLevel;
            workStarted = data.workStarted;
            productionStacked = data.productionStacked;
            productionStarted = data.productionStarted;
            wage = data.wage;
            wageMod = data.wageMod;
            wagesPaid = data.wagesPaid;

            Util.LoadedGameCleanup();
        }
    }

    #endregion
}
