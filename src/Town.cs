/*
 * Sets up one town. Start rolls how many dynasty and ordinary families to make and reads saved
 * creator data to decide whether the player starts here. It then either generates the families or
 * rebuilds them from a save. Each family comes from a prefab placed under "Families", gets a
 * social class from its wealth and, if possible, a for-sale house in its price band. A coroutine
 * refreshes the Work list that JobsAvailable counts. Save and Load use keys made of a prefix,
 * townName and a suffix, so the name must match between them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Town : MonoBehaviour {
    public string townName;
    public int wealth = 15000;
    public int population;
    public string townTitle = "Village";
    public int minDynasties = 2;
    public int maxDynasties = 4;
    /// <summary>
    /// Overwritten in Start. Integer Random.Range excludes its maximum, so the +1 there makes
    /// maxDynasties reachable: 2, 3 or 4 with the defaults.
    /// </summary>
    int dynastiesToCreate = 4;
    public int minFamilies = 16;
    public int maxFamilies = 20;
    int normalFamiliesToCreate = 15;
    public bool playerStart;
    public List<string> definedFamilies = new List<string>();
    public List<Building> houses = new List<Building>();
    public List<Building> businesses = new List<Building>();
    public List<Building> civics = new List<Building>();
    public List<Work> jobPositions = new List<Work>();
    public List<Family> families = new List<Family>();
    Util util;
    public string faction = "Saxon";
    void Start(){
        dynastiesToCreate = Random.Range(minDynasties, maxDynasties + 1);
        normalFamiliesToCreate = Random.Range(minFamilies, maxFamilies + 1);
        // If the key is missing, playerStart keeps its inspector value.
        if(ES2.Exists("CharacterCreator?tag=_StartTown")){
            if(ES2.Load<string>("CharacterCreator?tag=_StartTown") == townName){
                playerStart = true;
            } else {
                playerStart = false;
            }
        }
        StartCoroutine(UpdateWorkBuildings());
        // Load builds its keys from townName, so the name must be set before loading.
        transform.name = townName;
        util = FindObjectOfType<Util>();
        if(!Util.loading){
            if(playerStart){
                // Only the player family's starting money; the town's wealth stays as it is.
                int startMoney = 10000;
                if(ES2.Exists("CharacterCreator?tag=_StartMoney")){
                    // A stored value that is not a whole number makes int.Parse throw.
                    startMoney = int.Parse(ES2.Load<string>("CharacterCreator?tag=_StartMoney"));
                }
                // Families are created in order: player, dynasties with 10000 to 19999, ordinary
                // with 200 to 2499, then defined ones with 800. Earlier families therefore get
                // first pick of the houses.
                CreateFamily(util.RandomName("last", string.Empty) + " Family", startMoney, true, true);
            }
            for(int i = 0; i < dynastiesToCreate; i++){
                CreateFamily(util.RandomName("last", string.Empty) + " Family", Random.Range(10000, 20000), true);
            }
            for(int i = 0; i < normalFamiliesToCreate; i++){
                CreateFamily(util.RandomName("last", string.Empty) + " Family", Random.Range(200, 2500));
            }
            foreach(string familyName in definedFamilies){
                CreateFamily(familyName, 800, false);
            }
        } else {
            Load(Util.gameToLoad + "?tag=_");
        }
    }
    void Update(){
        // childCount counts only direct children of "Population", and it is recounted every frame.
        population = transform.Find("Population").childCount;
    }
    /// <summary>
    /// Walks every transform under "Population", including itself and nested children. The first
    /// character to pass a 20% roll is marked to be killed, so a call marks one character or none.
    /// </summary>
    void DoKill() {
        foreach (Transform person in transform.Find("Population").GetComponentsInChildren<Transform>()) {
            if (person.GetComponent<CharacterBase>() && Random.value <= 0.2f) {
                person.GetComponent<CharacterBase>().kill = true;
                break;
            }
        }
    }
    IEnumerator UpdateWorkBuildings(){
        while(true){
            jobPositions.Clear();
            jobPositions.AddRange(transform.GetComponentsInChildren<Work>());
            // The list is refreshed before each wait of 10 to 29 seconds, so JobsAvailable may
            // read a list up to that old.
            yield return new WaitForSeconds(Random.Range(10, 30));
        }
    }
    public int JobsAvailable(){
        int total = 0;
        foreach(Work job in jobPositions){
            if(job.hiring){
                total++;
            }
        }
        return total;
    }
    void CreateFamily(string familyName, int wealth, bool startWealthy = false, bool _player = false){
        GameObject family = Instantiate(Resources.Load("BASE/Family")) as GameObject;
        family.transform.parent = transform.Find("Families").transform;
        family.transform.localPosition = new Vector3(0, 0, 0);
        family.transform.name = familyName;
        Family f = family.GetComponent<Family>();
        f.familyName = familyName;
        f.startWealth = wealth;
        f.startWealthy = startWealthy;
        f.playerFamily = _player;
        // A dynasty rolling 12000 becomes Kotsetla with 3 properties. The player's default 10000
        // is also Kotsetla, and anything under 10000 is Gebura with 2.
        if(wealth >= 15000){
            f.socialClass = "Geneat";
            f.maxProperty = 10;
        } else if(wealth >= 10000 && wealth < 15000){
            f.socialClass = "Kotsetla";
            f.maxProperty = 3;
        } else {
            f.socialClass = "Gebura";
            f.maxProperty = 2;
        }
        // assign a house
        if(!Util.loading){
            // Medium means exactly 1500 and cheap means 800 or less. For-sale houses at any other
            // price are never handed out here.
            List<Building> cheaphouses = new List<Building>();
            List<Building> medhouses = new List<Building>();
            foreach(Building house in new List<Building>(houses)){
                if(house.forSale){
                    if(house.price == 1500){
                        medhouses.Add(house);
                    } else if(house.price <= 800){
                        cheaphouses.Add(house);
                    }
                }
            }
            Building newHouse = null;
            // The "Church", "Town Watch" and "Saxon Army" families get no house.
            if(familyName != "Church" && familyName != "Town Watch" && familyName != "Saxon Army"){
                if(wealth >= 1000 && medhouses.Count > 0){
                    newHouse = medhouses[Random.Range(0, medhouses.Count)];
                    medhouses.Remove(newHouse);
                }
                // Wealth 500 takes a cheap house. Wealth 2000 takes a medium house, or a cheap one
                // if no medium house was for sale. If the only medium house was just taken, the
                // count is 0, but newHouse is set, so it is not replaced.
                if((wealth < 1000 && cheaphouses.Count > 0) || (!newHouse && cheaphouses.Count > 0 && medhouses.Count == 0)){
                    newHouse = cheaphouses[Random.Range(0, cheaphouses.Count)];
                    cheaphouses.Remove(newHouse);
                }
                if(newHouse){
                    f.familyHome = newHouse;
                    newHouse.family = family;
                    // Clearing forSale keeps later families from picking this house, since each
                    // call rebuilds its lists from houses.
                    newHouse.forSale = false;
                }
            }
        }
        families.Add(f);
    }
    public void AddBuilding(string _buildingType, Building _building){
        if(_buildingType == "House"){
            houses.Add(_building);
        } else if (_buildingType == "Civic"){
            civics.Add(_building);
        } else if (_buildingType == "Business"){
            businesses.Add(_building);
        }
    }
    public void Save(string _toSave){
        ES2.Save(dynastiesToCreate, _toSave + townName + "_DynastiesToCreate");
        ES2.Save(normalFamiliesToCreate, _toSave + townName + "_FamiliesToCreate");
        ES2.Save(wealth, _toSave + townName + "_Wealth");
        ES2.Save(townTitle, _toSave + townName + "_TownTitle");
        ES2.Save(playerStart, _toSave + townName + "_PlayerStart");
        ES2.Save(families, _toSave + townName + "_Families");
        List<Building> allBuildings = new List<Building>();
        allBuildings.AddRange(houses);
        allBuildings.AddRange(businesses);
        allBuildings.AddRange(civics);
        // Houses, businesses and civics are stored as one list. Load matches the entries by
        // building ID, not by position.
        ES2.Save (allBuildings, _toSave + townName + "_Buildings");
        foreach(Family family in families){
            if(family){
                family.Save(_toSave);
                foreach(CharacterBase member in family.familyMembers){
                    member.Save(_toSave);
                    // Appearance and relationships are saved only for members older than 5.
                    if(member.age > 5){
                        if(member.GetComponent<CustomCharacter>()){
                            member.GetComponent<CustomCharacter>().Save(_toSave);
                        }
                        if(member.GetComponent<RelationshipManager>()){
                            member.GetComponent<RelationshipManager>().Save(_toSave);
                        }
                    }
                }
            }
        }
        foreach(Building building in allBuildings){
            if(building.GetComponent<Work>()){
                // Per-building keys use the building ID instead of the town name.
                building.GetComponent<Work>().Save(_toSave + building.buildingID + "_Work");
            }
            if(building.GetComponent<Production>()){
                building.GetComponent<Production>().Save(_toSave + building.buildingID + "_Production_");
            }
            if(building.GetComponent<CustomBuilding>()){
                building.GetComponent<CustomBuilding>().Save(_toSave + building.buildingID + "_CustomBuilding");
            }
        }
    }
    void Load(string _toLoad){
        List<Building> allBuildings = new List<Building>();
        allBuildings.AddRange(transform.GetComponentsInChildren<Building>());
        List<Building> savedBuildings = ES2.LoadList<Building>(_toLoad + townName + "_Buildings");
        // Each building in the scene is compared with every saved building by ID. Matches load
        // through a coroutine on the building itself. Those saved as "DestroyedBuilding" are also
        // renamed, deactivated and moved to the last sibling.
        foreach(Building _building in allBuildings){
            foreach(Building _savedBuilding in savedBuildings){
                if(_savedBuilding.buildingID == _building.GetBuildingID()){
                    _building.StartCoroutine(_building.Load(_savedBuilding));
                }
                if(_savedBuilding.buildingID == _building.GetBuildingID() && _savedBuilding.tag == "DestroyedBuilding"){
                    Debug.Log("Destroy building: " + _building.name);
                    _building.tag = "DestroyedBuilding";
                    _building.name = "DestroyedBuilding";
                    _building.gameObject.SetActive(false);
                    _building.transform.SetAsLastSibling();
                }
            }
        }
        dynastiesToCreate = ES2.Load<int>(_toLoad + townName + "_DynastiesToCreate");
        normalFamiliesToCreate = ES2.Load<int>(_toLoad + townName + "_FamiliesToCreate");
        wealth = ES2.Load<int>(_toLoad + townName + "_Wealth");
        townTitle = ES2.Load<string>(_toLoad + townName + "_TownTitle");
        playerStart = ES2.Load<bool>(_toLoad + townName + "_PlayerStart");
        List<Family> savedFamilies = ES2.LoadList<Family>(_toLoad + townName + "_Families");
        foreach(Family _family in new ArrayList(savedFamilies)){
            // Families are rebuilt through CreateFamily with their saved wealth, wealth flag and
            // player flag, and the saved name goes through util.RandomName with "Load".
            CreateFamily(util.RandomName("Load", _family.familyName), _family.startWealth, _family.startWealthy, _family.playerFamily);
        }
        Util.LoadedGameCleanup();
    }
}
