/*
 * Builds and tracks a household of characters inside a town. On start it either spawns members
 * from a named template or, while a save is loading, recreates them from saved data.
 * CreateFromTemplate picks a home building and calls CreateMember for each person. CreateMember
 * instantiates a prefab chosen by age, gender, wealth, saved base character or character-creator
 * data, then links the character to this family, its town's Population object and its home. The
 * first member created, or the player member, becomes familyHead, and Update moves familyHome to
 * the head's house. Save and Load use keys built from the town name and familyName.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Family : MonoBehaviour
{
    /// <summary>
    /// Filled by CreateMember in creation order; Save writes the whole list and Load rebuilds
    /// members from it.
    /// </summary>
    public List<CharacterBase> familyMembers = new List<CharacterBase>();

    public string familyName;
    /// <summary>
    /// Set to the first member created, or to the Player component of the player member; Update
    /// follows this member's house.
    /// </summary>
    public CharacterBase familyHead;
    /// <summary>
    /// Money given to each created member; couples split it with integer division, so 101 gives
    /// each spouse 50.
    /// </summary>
    public int startWealth;
    public Building familyHome;
    /// <summary>
    /// For new adults without a base character, this chooses the Wealthy prefab folders over the
    /// Poor ones in CreateMember.
    /// </summary>
    public bool startWealthy;
    public int maxProperty = 3;
    public int generations = 1;
    public bool playerFamily;
    public string socialClass;

    public Texture2D crest;

    Util util;

    // Use this for initialization
    void Start () {

        // Requires an object tagged Utility that carries a Util component; that instance supplies
        // RandomName for every generated member.
        util = GameObject.FindWithTag("Utility").GetComponent("Util") as Util;

        if (!Util.loading)
        {
            if (!playerFamily)
            {
                // The Church, Town Watch and Saxon Army families are renamed from the town
                // object's name, so a Church family in a town object named X becomes X Church, on
                // both the field and the object.
                if (familyName == "Church")
                {
                    familyName = GetComponentInParent<Town>().name + " Church";
                    gameObject.name = familyName;
                    CreateFromTemplate("Monks");
                }
                else if (familyName == "Town Watch")
                {
                    // The new name still contains Town Watch, which CreateMember checks when it
                    // tags members as Guard.
                    familyName = GetComponentInParent<Town>().name + " Town Watch";
                    gameObject.name = familyName;
                    CreateFromTemplate("Guards");
                }
                else if (familyName == "Saxon Army")
                {
                    // Unlike the other two, the Saxon Army family takes the bare town name with no
                    // suffix.
                    familyName = GetComponentInParent<Town>().name;
                    gameObject.name = familyName;
                    CreateFromTemplate("Soldiers");
                }
                else
                {
                    CreateFromTemplate("Random");
                }
            }
            else
            {
                CreateFromTemplate("Player");
            }
        }
        else
        {
            // No template runs while loading; the members come from the save. The key is built
            // from the load prefix, ?tag=_, the town's townName, an underscore, familyName and an
            // underscore, which matches the pieces Save appends to its own prefix.
            Load(Util.gameToLoad+"?tag=_"+transform.GetComponentInParent<Town>().townName + "_" + familyName + "_");
        }


	}

    public void CreateFromTemplate(string template)
    {
        // houseToAssign stays 0 unless the template is Random. In that case Random.Range(1, 5) on
        // ints gives 1 to 4 (the maximum is exclusive), which selects one of the four household
        // blocks below.
        int houseToAssign = 0;

        // find church
        if(template == "Monks")
        {
            // Expects transform.parent.parent to hold Church and Bunkhouse children; if Find
            // returns null, the GetComponent call throws.
            familyHome = transform.parent.parent.Find("Church").GetComponent<Building>();
        }
        else if (template == "Guards")
        {
            familyHome = transform.parent.parent.Find("Bunkhouse").GetComponent<Building>();
        }
        else if(familyHome == null)
        {
            familyHome = transform.parent.parent.Find("Bunkhouse").GetComponent<Building>();
        }

        if (template == "Player")
        {
            // The player starts as a 19-year-old male with a fixed name. CreateMember can replace
            // the name and gender with character-creator data.
            CreateMember("Lorvovex", "Male", 19, startWealth, familyHome, string.Empty, true);
        }

        if(template == "Random")
        {
            houseToAssign = UnityEngine.Random.Range(1, 5);
        }


        // Each block tests either its template string or the random household number, so a Random
        // family gets exactly one household shape and a named template matches only its own block.
        if (template == "Single Man" || houseToAssign == 1)
        {
            CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome);
        }

        if (template == "Single Woman" || houseToAssign == 2)
        {
            CreateMember(util.RandomName("first_f", string.Empty), "Female", Random.Range(17, 50), startWealth, familyHome);
        }

        if (template == "Couple, No Kids" || houseToAssign == 3)
        {
            // C# evaluates arguments left to right, so the husband is created before the wife. In
            // a family without a head, he therefore becomes familyHead before Wed runs.
            Util.Wed(CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), (startWealth / 2), familyHome), CreateMember(util.RandomName("first_f", string.Empty), "Female", Random.Range(17, 50), (startWealth / 2), familyHome));
        }

        if (template == "Couple, One Kid" || houseToAssign == 4)
        {
            GameObject woman;

            // The assignment inside the argument list captures the wife's object, so the child can
            // be created from her once both exist.
            Util.Wed(CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), (startWealth / 2), familyHome), woman = CreateMember(util.RandomName("first_f", string.Empty), "Female", Random.Range(17, 50), (startWealth / 2), familyHome));

            // Random.Range(1, 15) on ints gives a child age from 1 to 14.
            int kidAge = Random.Range(1, 15);
            woman.GetComponent<CharacterBase>().CreateChild(kidAge);

        }

        if(template == "Monks")
        {
            // Each of the four monks uses the Other/Monk_A base and is hired at the church's Work
            // component as soon as it is created.
            familyHome.GetComponent<Work>().Hire(CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Monk_A"));
            familyHome.GetComponent<Work>().Hire(CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Monk_A"));
            familyHome.GetComponent<Work>().Hire(CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Monk_A"));
            familyHome.GetComponent<Work>().Hire(CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Monk_A"));
        }

        if(template == "Guards")
        {
            // Guard counts depend on the town title: Town gets 4 Soldier_A and 10 Soldier_B,
            // Village 2 and 4, Hamlet 1 and 2, Merchant Camp a single Soldier_A. Any other title
            // gets no guards. These members are created but not hired here.
            if(GetComponentInParent<Town>().townTitle == "Town")
            {
                for (int i = 0; i < 4; i++)
                {
                    CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_A");
                }

                for (int i = 0; i < 10; i++)
                {
                    CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_B");
                }
            }

            if (GetComponentInParent<Town>().townTitle == "Village")
            {
                for (int i = 0; i < 2; i++)
                {
                    CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_A");
                }

                for (int i = 0; i < 4; i++)
                {
                    CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_B");
                }
            }

            if (GetComponentInParent<Town>().townTitle == "Hamlet")
            {
                for (int i = 0; i < 1; i++)
                {
                    CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_A");
                }

                for (int i = 0; i < 2; i++)
                {
                    CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_B");
                }
            }

            if (GetComponentInParent<Town>().townTitle == "Merchant Camp")
            {
                CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_A");

            }
        }

        // Soldiers are only created for a Small Military Camp: 10 Soldier_A and 2 Soldier_B. Each
        // is hired at the Work component on this object or its nearest parent that has one. Their
        // home is the preset familyHome, or the Bunkhouse if none was set.
        if(template == "Soldiers" && GetComponentInParent<Town>().townTitle == "Small Military Camp")
        {
                for (int i = 0; i < 10; i++)
                {
                    GetComponentInParent<Work>().Hire(CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_A"));
                    

                }

                for (int i = 0; i < 2; i++)
                {
                    GetComponentInParent<Work>().Hire(CreateMember(util.RandomName("first_m", string.Empty), "Male", Random.Range(17, 50), startWealth, familyHome, "Other/Soldier_B"));
                }
        }

    }

    /// <summary>
    /// Creates a new member of the family.
    /// </summary>
    /// <returns>GameObjects of type 'GameObject'.</returns>
    /// <param name="_name">String of type 'string'.</param>
    public GameObject CreateMember(string _name, string _gender, int _age, int _money, Building _startHouse = null, string _baseChar = "", bool _playerMember = false) {

        // One of four branches sets toReturn: a non-player member, a player member during a load,
        // a new player built from character-creator data, or a random wealthy male when no creator
        // data exists.
        GameObject toReturn = null;

        // if the player isn't in this family

        if (!_playerMember) { 
           
            // Adults with no base character get a random prefab from the poor or wealthy folder.
            // With a base character (a loaded adult or child), the prefab path is rebuilt from its name.
            if (_age >= 16 || _baseChar != string.Empty) {

                if (_baseChar == string.Empty)
                {
                    if (!startWealthy)
                    {
                        // create new poor adult

                        if(_gender == "Male")
                        {
                            // LoadAll is followed by a random index. An empty folder makes
                            // Random.Range(0, 0) return 0, and indexing the empty list then
                            // throws.
                            List<GameObject> maleAssetList = new List<GameObject>(Resources.LoadAll<GameObject>("Characters/New/Poor/Male"));
                            toReturn = Instantiate(maleAssetList[UnityEngine.Random.Range(0, maleAssetList.Count)], transform.position, Quaternion.identity);
                        }
                        else
                        {
                            List<GameObject> femaleAssetList = new List<GameObject>(Resources.LoadAll<GameObject>("Characters/New/Poor/Female"));
                            toReturn = Instantiate(femaleAssetList[UnityEngine.Random.Range(0, femaleAssetList.Count)], transform.position, Quaternion.identity);

                        }
  
                    }
                    else
                    {
                        // create new wealthy adult
                        if (_gender == "Male")
                        {
                            List<GameObject> maleAssetList = new List<GameObject>(Resources.LoadAll<GameObject>("Characters/New/Wealthy/Male"));
                            toReturn = Instantiate(maleAssetList[UnityEngine.Random.Range(0, maleAssetList.Count)], transform.position, Quaternion.identity);
                        }
                        else
                        {
                            List<GameObject> femaleAssetList = new List<GameObject>(Resources.LoadAll<GameObject>("Characters/New/Wealthy/Female"));
                            toReturn = Instantiate(femaleAssetList[UnityEngine.Random.Range(0, femaleAssetList.Count)], transform.position, Quaternion.identity);

                        }
                    }

                    // Instantiate names the copy after its prefab with (Clone) added; the suffix
                    // is removed later when baseChar is stored.
                    _baseChar = toReturn.name;

                }
                else
                {
                    // load the account template object
                    string resourceString = string.Empty;

                    if (_age >= 16)
                    {
                        // Base names that contain Other are already folder paths, so Other/Monk_A
                        // resolves to Characters/New/Other/Monk_A.
                        if (_baseChar.Contains("Other"))
                        {
                           resourceString = _baseChar;
                        }
                        else
                        {
                            // Any other adult base name goes to Wealthy unless it contains Poor,
                            // then gets a gender folder. A male name containing Poor becomes
                            // Poor/Male/ followed by that name.
                            resourceString = "Wealthy/";

                            if (_baseChar.Contains("Poor"))
                            {
                                resourceString = "Poor/";
                            }

                            if (_gender == "Male")
                                resourceString += "Male/";
                            else
                                resourceString += "Female/";

                            resourceString += _baseChar;
                        }
                    }
                    else
                    {
                        // child
                        resourceString = "Children/";

                        if (_gender == "Male")
                            resourceString += "Male/";
                        else
                            resourceString += "Female/";

                        resourceString += _baseChar;
                    }


                    // Resources.Load returns null for a missing path, and the as-cast gives null
                    // if the asset is not a GameObject.
                    toReturn = Instantiate(Resources.Load("Characters/New/" + resourceString), transform.position, Quaternion.identity) as GameObject;

                }

                
            }
            else
            {
                // baby
                if(_age <= 5)
                {
                    // create new baby
                    toReturn = Instantiate(Resources.Load("Characters/Baby"), transform.position, Quaternion.identity) as GameObject;
                }

                // kid
                if (_age > 5 && _age < 16)
                {
                    // create new kid
                    if (_gender == "Male")
                    {
                        List<GameObject> childList = new List<GameObject>(Resources.LoadAll<GameObject>("Characters/New/Children/Male"));
                        toReturn = Instantiate(childList[UnityEngine.Random.Range(0, childList.Count)], transform.position, Quaternion.identity);
                    }
                    else
                    {
                        List<GameObject> childList = new List<GameObject>(Resources.LoadAll<GameObject>("Characters/New/Children/Female"));
                        toReturn = Instantiate(childList[UnityEngine.Random.Range(0, childList.Count)], transform.position, Quaternion.identity);

                    }

                    // Only children record their prefab name here. Babies (every age up to 5, from
                    // the single Baby prefab) keep an empty _baseChar, so their stored baseChar is
                    // empty too.
                    _baseChar = toReturn.name;
                }
            }

        }else if (Util.loading){

            // load the account template object
            string resourceString = "Wealthy/";
            // During a load, the player's prefab path is rebuilt from the saved base name alone.
            // It uses Poor if the name contains Poor and Male if it contains Male, with
            // case-sensitive matching.
            if (_baseChar.Contains("Poor"))
            {
                resourceString = "Poor/";
            }

            if (_baseChar.Contains("Male"))
                resourceString += "Male/";
            else
                resourceString += "Female/";

            resourceString += _baseChar;

            toReturn = Instantiate(Resources.Load("Characters/New/" + resourceString), transform.position, Quaternion.identity) as GameObject;

            // if the player is in this family
        } else if (ES2.Exists("CharacterCreator?tag=_Base"))
        {
            // Creator data (_Base and the tags below) sits beside the menu's settings in the
            // "CharacterCreator" save and is deleted after use, so it applies to one new player only.
            string loadedInfo = ES2.Load<string>("CharacterCreator?tag=_Base");

            // The saved CustomCharacter supplies the gender, the wealth tag and the appearance
            // fields; the _Base string names the prefab inside the chosen folder.
            CustomCharacter loadedCreator = ES2.Load<CustomCharacter>("CharacterCreator?tag=_Creator");

            _gender = loadedCreator.gender;

            string resourceString = "Wealthy/";
            if (loadedCreator.resourseTag.Contains("Poor"))
            {
                resourceString = "Poor/";
            }

            if (_gender == "Male")
                resourceString += "Male/";
            else
                resourceString += "Female/";

            resourceString += loadedInfo;

            // The creator's first name and family name replace the values passed in, and the
            // family name gets " Family" appended, which also renames the family object.
            _name = ES2.Load<string>("CharacterCreator?tag=_Name");

            familyName = ES2.Load<string>("CharacterCreator?tag=_Family") + " Family";
            gameObject.name = familyName;

            // load base character resource
            toReturn = Instantiate(Resources.Load("Characters/New/" + resourceString), transform.position, Quaternion.identity) as GameObject;

            _baseChar = toReturn.name;

            // get custom character script
            CustomCharacter creatorScript = toReturn.GetComponent<CustomCharacter>();

            // assign parameters to new player character
            creatorScript.gender = loadedCreator.gender;
            // Every appearance field chosen in the creator is copied onto the new prefab's
            // CustomCharacter, so the spawned player looks as configured.
            creatorScript.bodyMaterial = loadedCreator.bodyMaterial;
            creatorScript.topMaterial = loadedCreator.topMaterial;
            creatorScript.bottomMaterial = loadedCreator.bottomMaterial;
            creatorScript.beltMaterial = loadedCreator.beltMaterial;
            creatorScript.shoesMaterial = loadedCreator.shoesMaterial;
            creatorScript.hairMaterial = loadedCreator.hairMaterial;
            creatorScript.selectedBeard = loadedCreator.selectedBeard;
            creatorScript.selectedHair = loadedCreator.selectedHair;
            creatorScript.armourMaterial = loadedCreator.armourMaterial;
            creatorScript.winterCoatMaterial = loadedCreator.winterCoatMaterial;
            creatorScript.hoodMaterial = loadedCreator.hoodMaterial;
            creatorScript.eyesMaterial = loadedCreator.eyesMaterial;

            Util.LoadedGameCleanup();

            ES2.Delete("CharacterCreator");     
        }
        else
        {
            // Without creator data, a player member is a random wealthy male prefab, while _gender
            // keeps whatever value was passed in.
            List<GameObject> maleAssetList = new List<GameObject>(Resources.LoadAll<GameObject>("Characters/New/Wealthy/Male"));
            toReturn = Instantiate(maleAssetList[UnityEngine.Random.Range(0, maleAssetList.Count)], transform.position, Quaternion.identity);
            _baseChar = toReturn.name;
        }

        // set player character game object tag to 'Player'

        if(playerFamily)
        {
            if(_playerMember)
            {
                Destroy(toReturn.GetComponent<AIManager>());
                toReturn.AddComponent<Player>();
                // add player character script
                toReturn.tag = "Player";
                // The player member always becomes family head, even if another member was created
                // first. The head is the new Player, not the AIManager destroyed at the frame's end.
                familyHead = toReturn.GetComponent<Player>();
            }
        }

        // set first character in family as family head
        if (!familyHead)
        {
            // Only filled while no head exists, so in a non-player family the first member created
            // becomes head.
            familyHead = toReturn.GetComponent<CharacterBase>();
        }

        if (familyName.Contains("Town Watch"))
        {
            // Every member of a family whose name contains Town Watch is tagged Guard, whatever
            // its template.
            toReturn.tag = "Guard";
        }

        // name new character with appropriate tags
        toReturn.transform.name = _name.Trim();

        // set new character parent to correct population
        toReturn.transform.parent = transform.parent.parent.Find("Population");

        // get new character's character script
        CharacterBase newScript;

        if(toReturn.GetComponents<CharacterBase>().Length > 1)
        {
            // With two CharacterBase components, index 1 is taken as the newer one. For the player
            // member that is the Player added above, because the destroyed component lingers until
            // the frame ends.
            newScript = toReturn.GetComponents<CharacterBase>()[1];
        }
        else
        {
            newScript = toReturn.GetComponent<CharacterBase>();
        }

        // set new character script properties
        newScript.player = _playerMember;
        // firstName keeps _name untrimmed; only the object name was trimmed.
        newScript.firstName = _name;
        newScript.family = this;
        newScript.age = _age;
        newScript.gender = _gender;
        newScript.SetMoney(_money);
        newScript.town = GetComponentInParent<Town>();
        // The prefab name is kept without (Clone) so a later load can rebuild the Resources path
        // from it.
        newScript.baseChar = _baseChar.Replace("(Clone)", string.Empty);

        // set house to families desired starting home if not null.
        // add starting house to property list
        if (_startHouse)
        {
            newScript.house = _startHouse;
            // With a start house, the town and parent Population come from that house's town,
            // replacing the ones set above.
            newScript.town = _startHouse.GetComponentInParent<Town>();
            // set new character parent to correct town population and add to list
            newScript.transform.SetParent(newScript.town.transform.Find("Population"));

            // assign starting house to persons of family
            if (_startHouse.CompareTag("House") && _startHouse.GetComponent<Building>().primaryOwner == null)
            {
                // Only a building tagged House with no primaryOwner is claimed, so the first
                // member placed there owns it. Later members get it as their house but not as
                // property.
                _startHouse.GetComponent<Building>().primaryOwner = toReturn;
                newScript.property.Add(_startHouse);
            }
        }

        // add member to list of family members
        familyMembers.Add(newScript);

        // send new character back to what called this function
        return toReturn;
    }

    void Update() {

        // The family home follows the head's current house each frame. A family with no members
        // (no head) keeps its home.
        if (familyHead && familyHead.house && familyHome != familyHead.house)
        {
            // This runs only when the head's house differs from familyHome, so it logs once per
            // move rather than every frame.
            Debug.Log("assigning new family home");
            familyHome = familyHead.house;
        }

    }

    public void Save(string _toSave)
    {
        // Keys are the caller's prefix followed by townName, familyName and a suffix. For a prefix
        // P, town A and family B, the home is stored under PA_B_StartHouse.
        _toSave += transform.GetComponentInParent<Town>().townName + "_" + familyName + "_";

        // The home is saved by buildingID rather than by reference, and Load matches it back
        // against the buildings in the scene.
        ES2.Save<string>(familyHome.GetComponent<Building>().buildingID, _toSave + "StartHouse");
        // The whole member list goes under FamilyMembers, and Load checks for that key before
        // rebuilding anything.
        ES2.Save<CharacterBase>(familyMembers, _toSave+"FamilyMembers");

        ES2.Save<string>(socialClass, _toSave + "Class");
        ES2.Save<int>(maxProperty, _toSave + "MaxProperty");
    }

    void Load(string _toLoad)
    {
        if(ES2.Exists(_toLoad+"FamilyMembers"))
        {
            // Members and home are restored only when FamilyMembers exists, but Class and
            // MaxProperty are read and LoadedGameCleanup runs either way.
            string startHouseID = ES2.Load<string>(_toLoad + "StartHouse");
            Building[] buildings = Object.FindObjectsOfType<Building>();

            foreach(Building building in buildings)
            {
                // The first scene Building with the saved ID becomes the home, skipping any whose
                // name contains Easy Save; if none matches, familyHome stays as it was.
                if(startHouseID == building.buildingID && !building.name.Contains("Easy Save"))
                {
                    familyHome = building;
                    break;
                }
            }

            ArrayList loadedArray = new ArrayList(ES2.LoadList<CharacterBase>(_toLoad + "FamilyMembers"));

            string previousMemberKey = string.Empty;

            foreach (CharacterBase loadedMember in loadedArray)
            {

                // An entry is skipped when its first name, gender and age equal those of the entry
                // just before it. Only adjacent repeats are dropped: A, A, B creates A and B, but
                // A, B, A creates all three.
                string memberKey = loadedMember.firstName + loadedMember.gender + loadedMember.age;
                if (previousMemberKey != memberKey)
                {
                    previousMemberKey = memberKey;
                    
                    // Members are recreated without a start house, using the saved money, base
                    // character and player flag; the name comes from RandomName called with Load
                    // and the saved first name.
                    GameObject member = CreateMember(util.RandomName("Load", loadedMember.firstName), loadedMember.gender, loadedMember.age, loadedMember.GetMoney(), null, loadedMember.baseChar, loadedMember.player);
                    // The saved birth year gives the member the ID it was saved under, also once
                    // the year is held at its end while ages still rise.
                    foreach (CharacterBase memberBase in member.GetComponents<CharacterBase>())
                    {
                        memberBase.dob = loadedMember.dob;
                    }

                }
                else
                {
                    Debug.Log(loadedMember.firstName + " already exists");
                }
                
            }
        }

        socialClass = ES2.Load<string>(_toLoad + "Class");
        maxProperty = ES2.Load<int>(_toLoad + "MaxProperty");
        Util.LoadedGameCleanup();
    }
}
