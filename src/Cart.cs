using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using UnityEngine.EventSystems;

/// <summary>
/// Tracks one building's cart: driver, route, trade target, visible model tier and save state,
/// updated each LateUpdate.
/// </summary>
public class Cart : MonoBehaviour
{
  // Managers and connections
  public GameObject owner = null;
  public Building building = null;
  Inventory inventory = null;
  NavMeshAgent agent = null;
  Interface gui = null;
  
  // Position and unique ID
  public Vector3 homePos = new Vector3();
  public string cartID = string.Empty;
  
  // Animals
  public GameObject driver = null;
  public Transform tradingWith = null;
  
  // Booleans
  public bool inUse = false;
  public bool goingHome = false;
  
  // Rendered carts
  [Header("Tiny Cart")]
  public GameObject tiny = null;
  public Transform wheels1 = null;
  [Header("Small Cart")]
  public GameObject small = null;
  public Transform wheels2 = null;
  [Header("Big Cart")]
  public GameObject big = null;
  public GameObject pony = null;
  public Transform wheels3 = null;
  [Header("Horse Cart")]
  public GameObject large = null;
  public GameObject horse = null;
  public Transform wheels4 = null;
  public Transform wheels5 = null;
  GameObject activeHorse = null;
  
  // Active items
  public GameObject activeLoad = null;
  Transform activeWheels = null;
  Transform activeWheels2 = null;
  Coroutine checkStuck = null;
  
  // Route management
  GameObject locationMarker = null;
  GameObject fixedLocationMarker = null;
  bool returnTrip = false;
  
  // Player
  public List<InventoryItem> toBuy = new List<InventoryItem>();

  public bool beingWaylayed = false;
  public float speed = 0;
  int attempts = 0;
  public Vector3 destinationVector = new Vector3();
  
  // On instantiation
  void Awake() {
    // Set components and names
    agent = GetComponent<NavMeshAgent>();
    // Random priority so carts meeting each other do not all yield equally and deadlock.
    agent.avoidancePriority = UnityEngine.Random.Range(1, 100);
    transform.name = "Tiny Cart";
    
    activeWheels = wheels1;
    // Requires the cart to be spawned as a child of a Building, or Awake throws.
    building = transform.parent.GetComponent<Building>();
  }
  
  public void SetID() {
    // The ID depends on names and sibling order in the hierarchy, so reordering buildings or carts
    // breaks matching with saved data.
    string idName = "Name: " + building.buildingName + ", Parent: " + building.transform.parent.name + ", ChildNum: " + building.transform.GetSiblingIndex();
    cartID = idName + "_" + gameObject.transform.GetSiblingIndex() + "_Cart";
  }

  void Start()
  {
    // Set variables
    inventory = GetComponent<Inventory>();
    gui = GameObject.FindObjectOfType<Interface>();

    // Activate the correct cart load
    if(building.name == "Mine") {
      activeLoad = tiny.transform.Find("Load_Metal").gameObject;
    }
    else if(building.name == "Woodcutting Hut") {
      activeLoad = tiny.transform.Find("Load_Wood").gameObject;
    }
    else if(building.name == "Flour Mill") {
      activeLoad = tiny.transform.Find("Load_Flour").gameObject;
    }
    else{
      activeLoad = tiny.transform.Find("Load_Generic").gameObject;
    }

    // If loading
    if(Util.loading == true) {
      // Tag prefix matches the one Save writes, cartID plus an underscore.
      StartCoroutine(Load(Util.gameToLoad + "?tag=" + cartID + "_"));
    }
  }
  
  // Update
  void LateUpdate() {
    // Update movement variable
    speed = Vector3.Project(agent.desiredVelocity, transform.forward).magnitude;
    
    // Check for sudden deactivations
    if(!agent.enabled && goingHome == true) {
      // A cart still marked goingHome whose agent was switched off is sent home again every frame
      // until the agent stays enabled.
      GoHome();
    }
    
    // Update owner variable
    if(owner != building.primaryOwner) {
      owner = building.primaryOwner;
    }
    
    // Change Tag based on Owner
    if(owner) {
      if(owner.CompareTag("Player")) {
        tag = "CartPlayer";
      }
      else{
        tag = "Cart";
      }
    }
    
    // In use and driver checks: Order is important!
    if(inUse == true) {
      // Release if null, agent disabled
      if(driver == null || agent.enabled == false) {
        inUse = false;
      }
    }
    else if(inUse == false && driver && agent.enabled == true) {
      inUse = true;
    }
    
    // Toggle visible cart contents
    if(inventory.inventory.Count > 0) {
      activeLoad.SetActive(true);
    }
    else {
      activeLoad.SetActive(false);
    }
    
    /* If player owned and has a marker to move */
    if(locationMarker) {
      // Instantiate raycast on mouse position
      Ray myRay = Camera.main.ScreenPointToRay(Input.mousePosition);
      RaycastHit hit;
      
      // If hit, move the marker
      if(Physics.Raycast(myRay, out hit, 300, 1 << 10)) {
        // Calculate position
        // Lifted 0.1 above the hit so the marker does not clip into the ground.
        Vector3 newPosition = new Vector3(hit.point.x, hit.point.y + 0.1f, hit.point.z);
        
        // Move marker
        locationMarker.transform.position = newPosition;
        locationMarker.transform.rotation = Quaternion.FromToRotation(transform.forward, hit.normal) * transform.rotation;
        
        // If clicked, assign task
        if(Input.GetMouseButtonUp(0) && !EventSystem.current.IsPointerOverGameObject()) {
          // Enable agent, move then kill
          agent.enabled = true;
          NavigateTo(newPosition);
          
          // Open
          gui.noSelect = false;
          gui.OpenSelection(transform);
          
          // The placed marker becomes fixed and loses its tag; OnArrival or the next order
          // destroys it.
          fixedLocationMarker = locationMarker;
          fixedLocationMarker.tag = "Untagged";
          locationMarker = null;
          goingHome = false;
          tradingWith = null;
          returnTrip = false;
          
          // Reset animation on characters
          if(driver && driver.CompareTag("Character")) {
            driver.GetComponent<CharacterBase>().ClearAnimations();
          }
        }
        
        // Kill on escape
        if(Input.GetMouseButtonUp(1) || Input.GetKeyDown(KeyCode.Escape) || gui.openWindow) {
          gui.noSelect = false;
          Destroy(locationMarker);
        }
      }
    }
    
    // Stopping locations
    if(agent.enabled && driver && !agent.pathPending) {
      // The extra 0.5 lets carts that stall just short of the stopping distance still count as
      // arrived.
      if(agent.remainingDistance <= agent.stoppingDistance + 0.5f) {
        // Arrival also fires when speed is zero with a path left, covering agents blocked near the
        // goal.
        if(!agent.hasPath || speed == 0) {
          OnArrival();
        }
      }
    }
    
    // If no driver, clear marker and path
    if(!driver && agent.hasPath) {
      agent.ResetPath();
      if(locationMarker) {
        Destroy(locationMarker);
      }
      goingHome = false;
      tradingWith = null;
      inUse = false;
    }
    
    /* Large and Big carts - set rotation based on surface */
    if(name == "Big Cart" || name == "Large Cart") {
      RaycastHit hit;

      if (Physics.Raycast(transform.position, Vector3.down, out hit, 1)) {
        transform.rotation = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation;
      }
    }
    
    /* Speed based logic */
    if(speed > 0) {
      // Rotate Wheels
      activeWheels.transform.Rotate(Vector3.right * Time.deltaTime * 200);
      if(activeWheels2) {
        activeWheels2.transform.Rotate(Vector3.right * Time.deltaTime * 200);
      }
      
      // Dynamic Cart Animations
      if(name == "Tiny Cart" && driver) {
        tiny.transform.eulerAngles = new Vector3(14, tiny.transform.eulerAngles.y, tiny.transform.eulerAngles.z);
        tiny.transform.localPosition = new Vector3(0.037f, 0.143f, -0.75f);
      }
      
      // Animal animations
      if(driver && driver.name == "Horse") {
        // If not playing
        if(!GetComponent<AudioSource>().isPlaying) {
          GetComponent<AudioSource>().Play();
        }
        
        driver.GetComponent<Animator>().SetBool("Trot", true);
        driver.GetComponent<Animator>().SetBool("Walk", false);
        driver.GetComponent<Animator>().SetBool("Misc", false);
        
        // Adjust position
        if(horse.transform.localPosition != new Vector3(0.025f, 0.04f, 3.186f)) {
          horse.transform.localPosition = new Vector3(0.025f, 0.04f, 3.186f);
        }
        if(pony.transform.localPosition != new Vector3(0, -0.102f, 1.42f)) {
          pony.transform.localPosition = new Vector3(0, -0.102f, 1.42f);
        }
        
        driver.transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
        
        // Called each moving frame, so DoAction("Haul") must be harmless to repeat.
        activeHorse.GetComponent<AnimalManager>().DoAction("Haul", null, new Vector3());
      }
    }
    else{
      // Stop animations
      if(driver && driver.name == "Horse") {
        driver.GetComponent<Animator>().SetBool("Trot", false);
        
        // If playing
        if(GetComponent<AudioSource>().isPlaying) {
          GetComponent<AudioSource>().Stop();
        }
      }
      
      // Static Cart Animations
      if(name == "Tiny Cart" && !driver) {
        tiny.transform.eulerAngles = new Vector3(0, tiny.transform.eulerAngles.y, tiny.transform.eulerAngles.z);
        tiny.transform.localPosition = new Vector3(0.037f, 0, -0.75f);
      }
    }
  }
  
  /* When cart is close to target */
  void OnArrival()
  {
    // If close to actual destination
    if(Vector3.Distance(transform.position, destinationVector) <= agent.stoppingDistance * 2) {
      // End path-blocking behaviours
      if(checkStuck != null) {
        StopCoroutine(checkStuck);
      }
      attempts = 0;
      
      // Stop agent and reset
      agent.ResetPath();
      agent.enabled = false;
      
      /* Player handling */
      if(owner && owner.CompareTag("Player")) {
        // Update GUI
        if(gui.openInventory) {
          gui.RefreshInvUI();
        }

        // Remove assigned marker
        if(fixedLocationMarker) {
          Destroy(fixedLocationMarker.gameObject);
        }
      }

      /* Buying for Player and NPCs */
      if(tradingWith) {
        // If no defined goods, sell all goods
        if(toBuy.Count == 0) {
          // With nothing to buy, everything is sold, and the cart goes home only if the sale
          // reports success and a return trip was requested.
          if(inventory.SellAllGoods(tradingWith) && returnTrip == true) {
            GoHome();
          }
        }
        else{
          // For each order to buy
          foreach(InventoryItem buy in toBuy) {
            string buyItem = buy.itemName;
            int countItem = buy.quantity;
            // Purchases per order are capped at one inventory stack.
            int theMax = inventory.maxStack;
            int amountToBuy = 0;
            int moneyLeft = 0;
            
            // Market, town and marketInventory variables
            Town town = tradingWith.parent.GetComponent<Town>();
            Market market = tradingWith.GetComponent<Market>();
            int marketPrice = market.GetMarketPrice(buyItem);
            Inventory marketInventory = tradingWith.GetComponent<Inventory>();
            
            // Variables to calculate amount willing to buy
            if(owner && owner.GetComponent<CharacterBase>()) {
              moneyLeft = owner.GetComponent<CharacterBase>().GetMoney();
            }
            else {
              moneyLeft = town.wealth;
            }
            
            // Buying Logic
            if(moneyLeft > marketPrice * countItem) {
              if(theMax >= countItem) {
                amountToBuy = countItem;
              }
              else{
                amountToBuy = theMax;
              }
            }
            else if(moneyLeft > marketPrice * (countItem / 2)) {
              // Integer halving: a count of 1 gives 0 here.
              amountToBuy = countItem / 2;
            }
            else{
              // With too little money one unit is still attempted; this branch does not check
              // affordability.
              amountToBuy = 1;
            }
            
            // If stock found
            if(marketInventory.CheckItemCount(buyItem) > 0) {
              if(marketInventory.CheckItemCount(buyItem) >= amountToBuy) {
                inventory.BuyGoods(buyItem, amountToBuy, tradingWith);
              }
              else{
                inventory.BuyGoods(buyItem, marketInventory.CheckItemCount(buyItem), tradingWith);
              }
            }
          }
          
          // Go Home
          GoHome();
        }
      }

      /* If at and going home */
      else if(!tradingWith && inUse == true && goingHome == true && Vector3.Distance(transform.position, homePos) <= 10) {
        // Empty inventory, populate stockpile then release
        List<InventoryItem> itemsToMove = new List<InventoryItem>();
        itemsToMove.AddRange(inventory.inventory);

        foreach(InventoryItem moving in itemsToMove) {
          if(building.GetComponent<Inventory>()) {
            building.GetComponent<Inventory>().AddItem(moving.itemName, moving.quantity, transform);
          }
        }
        
        // Release
        ReleaseDriver();
      }
      
    }
    // Otherwise retarget
    else{
      // Too far from the real destination, so retarget with up to 2 units of random offset.
      NavigateTo(destinationVector, 2);
    }
  }
  
  /* Assign the driver */
  public void AssignDriver(GameObject _driver) {
    _driver.GetComponent<CharacterBase>().ResetCharacter("ActionsOnly");
    driver = _driver;
    driver.GetComponent<AIManager>().interaction = transform;
    driver.GetComponent<AIManager>().SetTask("Hauling");
  }
  
  /* Remove the driver */
  public void ReleaseDriver(bool _restack = true) {
    // Reset characters and clear lists
    agent.enabled = false;
    tradingWith = null;
    returnTrip = false;
    goingHome = false;
    inUse = false;
    toBuy.Clear();
    attempts = 0;
    
    // If driver, release driver
    if(driver) {
      // Reset characters and animals
      if(driver.name != "Horse") {
        driver.GetComponent<CharacterBase>().ResetCharacter("All");
        driver = null;
      }
      else {
        activeHorse.GetComponent<AnimalManager>().DoAction("Roam");
      }
      
      // Restack
      if(_restack == true) {
        // If not owned by player, stack production
        if(owner == null || (owner && !owner.CompareTag("Player"))) {
          // Production is stacked only for non-player carts at buildings whose work has started.
          if(transform.GetComponentInParent<Production>() && transform.GetComponentInParent<Work>().workStarted == true) {
            transform.GetComponentInParent<Production>().StackProduction();
          }
        }
      }
      
      // Update UI
      if(gui.openInventory == building.GetComponent<Inventory>()) {
        gui.RefreshInvUI();
      }
      if(gui.viewing == gameObject) {
        gui.OpenSelection(transform);
      }
    }
  }

  /* Directly Move the cart */
  public void SendTo(Transform _pos) {
    // Destroy any assigned markers
    if(fixedLocationMarker) {
      Destroy(fixedLocationMarker);
    }
    
    agent.enabled = true;
    tradingWith = null;
    returnTrip = false;
    NavigateTo(_pos.position, 2);
  }
  
  /* Move to a location and trade */
  public void TradeWith(Transform _tradePos, bool _returnTrip = true, List<InventoryItem> _toBuy = null) {
    // Destroy any assigned markers
    if(fixedLocationMarker) {
      Destroy(fixedLocationMarker);
    }
    
    // Adjust lists and variables
    toBuy.Clear();
    if(_toBuy != null) {
      toBuy.AddRange(_toBuy);
    }
    returnTrip = _returnTrip;
    tradingWith = _tradePos;
    
    // Enable agent and nav to position
    agent.enabled = true;
    // Variance 1 keeps trade and home targets near the building while spreading arriving carts.
    NavigateTo(_tradePos.position, 1);
  }
  
  /* Return Home */
  public void GoHome() {
    // Destroy any assigned markers
    if(fixedLocationMarker) {
      Destroy(fixedLocationMarker);
    }
    
    // Reset to defaults and navigate
    agent.enabled = true;
    NavigateTo(homePos, 1);
    
    // Adjust variables
    returnTrip = false;
    tradingWith = null;
    goingHome = true;
  }
  
  /* Cart Upgrading */
  public void UpgradeCart(string _upgradeTo) {
    // Every upgrade adds another LevelOnTerrain component; repeated upgrades stack them.
    gameObject.AddComponent<LevelOnTerrain>();
    
    /* Apply an upgrade based on type */
    if(_upgradeTo == "Large") {
      // Reset character, set animation trigger
      if(driver && driver && driver.GetComponent<AIManager>()) {
        if(transform.parent.GetComponent<Work>().workStarted == false) {
          driver.GetComponent<CharacterBase>().ResetCharacter("All");
        }
        else{
          driver.GetComponent<AIManager>().GoToWork();
        }
      }
      
      // Swap, mask and adjust
      horse.gameObject.SetActive(true);
      pony.gameObject.SetActive(false);
      agent.speed = 3.2f;
      agent.radius = 0.8f;
      agent.stoppingDistance = 2;
      // The horse replaces the driver, so ReleaseDriver will not null it afterwards.
      driver = horse;
      activeHorse = horse;
      activeWheels = wheels4;
      activeWheels2 = wheels5;
      
      // Activate the correct cart load based on the building
      if(building.name == "Mine") {
        activeLoad = large.transform.Find("Load_Metal").gameObject;
      }
      else if(building.name == "Woodcutting Hut") {
        activeLoad = large.transform.Find("Load_Wood").gameObject;
      }
      else if(building.name == "Flour Mill") {
        activeLoad = large.transform.Find("Load_Flour").gameObject;
      }
      else{
        activeLoad = large.transform.Find("Load_Generic").gameObject;
      }
    }
    else if(_upgradeTo == "Small") {
      // Apply changes
      activeWheels = wheels2;
      
      // Activate the correct cart load based on the building
      if(building.name == "Mine") {
        activeLoad = small.transform.Find("Load_Metal").gameObject;
      }
      else if(building.name == "Woodcutting Hut") {
        activeLoad = small.transform.Find("Load_Wood").gameObject;
      }
      else if(building.name == "Flour Mill") {
        activeLoad = small.transform.Find("Load_Flour").gameObject;
      }
      else{
        activeLoad = small.transform.Find("Load_Generic").gameObject;
      }
    }
    else if(_upgradeTo == "Big") {
      // Reset character, set animation trigger
      activeWheels = wheels3;
      if(driver) {
        if(transform.parent.GetComponent<Work>().workStarted == false) {
          driver.GetComponent<CharacterBase>().ResetCharacter("All");
        }
        else{
          driver.GetComponent<AIManager>().GoToWork();
        }
      }
      
      // Swap, mask and adjust
      pony.gameObject.SetActive(true);
      agent.speed = 3;
      agent.radius = 0.8f;
      agent.stoppingDistance = 2;
      driver = pony;
      activeHorse = pony;
      
      // Activate the correct cart load based on the building
      if(building.name == "Mine") {
        activeLoad = big.transform.Find("Load_Metal").gameObject;
      }
      else if(building.name == "Woodcutting Hut") {
        activeLoad = big.transform.Find("Load_Wood").gameObject;
      }
      else if(building.name == "Flour Mill") {
        activeLoad = big.transform.Find("Load_Flour").gameObject;
      }
      else{
        activeLoad = big.transform.Find("Load_Generic").gameObject;
      }
    }
    
    // Common settings
    transform.Find("HaulPoint").transform.localPosition = new Vector3(0.035f, 0.04f, -1.1f);
    transform.Find("Tiny Cart").gameObject.SetActive(false);
    transform.Find("Small Cart").gameObject.SetActive(false);
    transform.Find("Big Cart").gameObject.SetActive(false);
    transform.Find("Large Cart").gameObject.SetActive(false);
    transform.Find(_upgradeTo + " Cart").gameObject.SetActive(true);
    
    // Update stats
    if(activeHorse) {
      // The animal ID combines building and cart IDs so each cart animal loads its own data.
      activeHorse.GetComponent<AnimalManager>().SetID(building.buildingID + "_" + cartID + "_Horse");
    }
    
    // The name drives the tilt and tiny-cart animation checks in LateUpdate.
    name = _upgradeTo + " Cart";
    if(owner && owner.CompareTag("Player")) {
      gui.UpdateBuildings();
    }
  }
  
  /* Plot a route for cart to take */
  public void PlotRoute() {
    // If not active
    if(!locationMarker) {
      // Kill old marker if still active
      if(fixedLocationMarker) {
        Destroy(fixedLocationMarker.gameObject);
      }
      
      // Instantiate a marker
      locationMarker = Instantiate(Resources.Load("Player/LocationMarkerSub")) as GameObject;
    }
  }

  /* Save the cart */
  public void Save(string _saveName) {
    // Variables
    string newTag = cartID + "_";
    
    // Every key is prefixed with cartID so many carts share one save file.
    using(ES2Writer writer = ES2Writer.Create(_saveName))
    {
      // Save booleans
      writer.Write(goingHome, newTag + "GoingHome");
      writer.Write(returnTrip, newTag + "ReturnTrip");

      // Position and rotation
      writer.Write(transform.position, newTag + "Position");
      writer.Write(transform.rotation, newTag + "Rotation");
      // Optional keys are written only when set; Load uses their presence as the flag.
      if(beingWaylayed == true) {
        writer.Write(beingWaylayed, newTag + "Waylayed");
      }
      
      // Save targets and contents
      if(toBuy.Count > 0) {
        writer.Write(toBuy, newTag + "ToBuy");
      }
      // A waylaid cart saves its destination even with the agent off, so it resumes after loading.
      if(agent.enabled == true || beingWaylayed == true) {
        writer.Write(agent.destination, newTag + "Destination");
      }
      if(tradingWith && tradingWith.GetComponent<Building>()) {
        writer.Write(tradingWith.GetComponent<Building>().buildingID, newTag + "TradeWithID");
      }
      
      // Save cart animal names
      if(horse) {
        writer.Write(horse.GetComponent<AnimalManager>().animalName, newTag + "HorseName");
      }
      if(pony) {
        writer.Write(pony.GetComponent<AnimalManager>().animalName, newTag + "PonyName");
      }

      // Save File
      writer.Save();
    }
  }
  
  /* Loading routine */
  IEnumerator Load(string _toLoad) {
    // Wait to allow populate to get the buildings
    yield return new WaitForSeconds(0.5f);
    
    /* Check if load file exists at all */
    if(ES2.Exists(_toLoad + "GoingHome")) {
      // Load goHome boolean
      goingHome = ES2.Load<bool>(_toLoad + "GoingHome");
      
      // Load remaining buy inventories for traders
      using(ES2Reader reader = ES2Reader.Create(Util.gameToLoad)) {
        if (ES2.Exists(_toLoad + "ToBuy")) {
          toBuy = reader.ReadList<InventoryItem>(cartID + "_ToBuy");
        }
      }

      // Load return trip boolean
      returnTrip = ES2.Load<bool>(_toLoad + "ReturnTrip");

      // Load transform
      agent.Warp(ES2.Load<Vector3>(_toLoad + "Position"));
      transform.rotation = ES2.Load<Quaternion>(_toLoad + "Rotation");

      // Tradewith for loading and unloading
      if(ES2.Exists(_toLoad + "TradeWithID")) {
        // Search all buildings
        string tradeID = ES2.Load<string>(_toLoad + "TradeWithID");
        
        // A linear scan of all buildings; with duplicate IDs the last match wins.
        foreach(Building searchBuilding in FindObjectsOfType<Building>()) {
          if(searchBuilding.buildingID == tradeID) {
            tradingWith = searchBuilding.transform;
          }
        }
      }
      
      // Navigate to location
      if(ES2.Exists(_toLoad + "Destination")) {
        agent.enabled = true;
        NavigateTo(ES2.Load<Vector3>(_toLoad + "Destination"), 2);
      }

      // If waylaid, reactivate
      if(ES2.Exists(_toLoad + "Waylayed")) {
        StartCoroutine(Waylayed());
      }
      
      // Reload cart animal names
      if(ES2.Exists(_toLoad + "HorseName")) {
        horse.GetComponent<AnimalManager>().animalName = ES2.Load<string>(_toLoad + "HorseName");
      }
      if(ES2.Exists(_toLoad + "PonyName")) {
        pony.GetComponent<AnimalManager>().animalName = ES2.Load<string>(_toLoad + "PonyName");
      }
      
      // Cleanup
      Util.LoadedGameCleanup();
    }
  }
  
  /* Plot route to take with variance and retargetting */
  void NavigateTo(Vector3 _pos, int _variance = 0) {
    // End path-blocking behaviours
    if(checkStuck != null) {
      StopCoroutine(checkStuck);
    }
    
    // Add variance
    Vector3 offset = _pos;
    // Random.Range with int bounds excludes the max. Example: variance 2 gives offsets -2 to 1.
    offset.x += UnityEngine.Random.Range(-_variance, _variance);
    offset.z += UnityEngine.Random.Range(-_variance, _variance);
    
    // Set agent and warp to navmesh
    agent.enabled = true;
    
    // A cart off the navmesh is warped home and released rather than left pathing.
    if(!agent.isOnNavMesh) {
      agent.Warp(homePos);
      ReleaseDriver();
      return;
    }

    NavMeshHit hit;
    NavMeshPath path = new NavMeshPath();
    
    // Calculate Destination
    if(NavMesh.SamplePosition(offset, out hit, 3, NavMesh.AllAreas)) {
      if(agent.CalculatePath(hit.position, path)) {
        agent.SetPath(path);
        checkStuck = StartCoroutine(CheckStuck());
        destinationVector = hit.position;
      }
      else{
        Debug.Log("Path Invalid: Cart Recalculating");
        // Retries from the already offset point with variance 3; repeated failures keep recursing.
        NavigateTo(offset, 3);
      }
    }
    
    // Character animation
    if(driver && driver.CompareTag("Character")) {
      driver.GetComponent<CharacterBase>().ClearAnimations();
      driver.GetComponent<Animator>().SetBool("Hauling", true);
    }
  }
  
  /* Check if stuck then warp to navmesh by disabling and re-enabling */
  IEnumerator CheckStuck() {
    // Any earlier check was stopped in NavigateTo; attempts counts on until the cart arrives or is
    // released, so a stuck cart gives up after 8 tries.
    Vector3 lastPos = transform.position;

    // Loop while still navigating
    while(!agent.pathPending && agent.hasPath && agent.enabled && agent.remainingDistance > agent.stoppingDistance) {
      // Wait for a while to check surroundings
      yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));
      
      // Check agent before continuing
      agent.enabled = true;
      if(!agent.isOnNavMesh) {
        agent.Warp(homePos);
        ReleaseDriver();
        StopCoroutine(checkStuck);
        break;
      }

      // If not stopped
      else if(!agent.isStopped) {
        // If stuck
        if(Vector3.Distance(transform.position, lastPos) <= 0.8f) {
          // End-action
          if(attempts >= 8) {
            agent.Warp(homePos);
            ReleaseDriver();
            StopCoroutine(checkStuck);
            break;
          }
          
          attempts = attempts + 1;
          NavigateTo(destinationVector, attempts);
        }

        // Not stuck
        else{
          lastPos = transform.position;
        }
      }
    }
  }

  /* Called on by animal manager when waylaid, hold still for a while */
  public IEnumerator Waylayed() {
    agent.isStopped = true;
    beingWaylayed = true;
    
    if(driver && driver.GetComponent<CharacterBase>()) {
      driver.GetComponent<CharacterBase>().PlayCharAnimation("Scared");
    }

    yield return new WaitForSeconds(20);
    
    if(driver && driver.GetComponent<CharacterBase>()) {
      driver.GetComponent<CharacterBase>().ClearAnimations();
    }

    // Empty carts or ones whose agent was disabled meanwhile return home (which enables it), and are let go.
    if(inventory.inventory.Count <= 0 || agent.enabled == false) {
      GoHome();
    }

    if(agent.enabled == true) {
      agent.isStopped = false;
      beingWaylayed = false;
    }
  }
}
