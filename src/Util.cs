using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Shared game state and helpers. Lives on the BASE/Util prefab (tagged Utility, with the title
/// music player) and is kept across scenes. Names and prices are read from Resources/textData.
/// </summary>
public class Util : MonoBehaviour
{
    public static bool loading;
    public static string gameToLoad = string.Empty;
    public static float grassDensity = 0.3f;
    public static float grassDistance = 80;

    public static List<string> untradable = new List<string> { "Sermon Materials", "Scripture", "Incense" };
    public static List<string> foodsToBuy = new List<string> { "Bread", "Vegetables", "Fruit", "Eggs", "Fish", "Meat", "Milk", "Honey" };
    public static List<string> luxuryItems = new List<string> { "Leather Hood", "Woollen Coat", "Leather Pack" };
    // Base prices, index-aligned: eachPrice[i] is the price of eachProduct[i].
    public static List<string> eachProduct = new List<string>();
    public static List<string> eachPrice = new List<string>();

    // The name types, and the names of each type nobody has yet.
    static string[] nameTypes = { "first_m", "first_f", "last" };
    static Dictionary<string, List<string>> names = new Dictionary<string, List<string>>();

    public Texture2D cursor;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        eachProduct.Clear();
        eachPrice.Clear();
        // One "Item-price" a line.
        foreach (string line in Resources.Load<TextAsset>("textData/prices").text.Split('\n'))
        {
            if (line.Trim() != string.Empty)
            {
                eachProduct.Add(line.Split('-')[0].Trim());
                eachPrice.Add(line.Split('-')[1].Trim());
            }
        }
    }

    /// <summary>
    /// A new game: nothing is being loaded, every name is free again and an earlier game's menu
    /// choices are gone.
    /// </summary>
    public void Reset()
    {
        loading = false;
        gameToLoad = string.Empty;
        names.Clear();
        ES2.Delete("CharacterCreator");
    }

    // The free names of a type, read again from textData/names_<type> once all are used.
    static List<string> Names(string _type)
    {
        if (!names.ContainsKey(_type) || names[_type].Count == 0)
        {
            names[_type] = new List<string>();
            foreach (string line in Resources.Load<TextAsset>("textData/names_" + _type).text.Split('\n'))
            {
                if (line.Trim() != string.Empty)
                {
                    names[_type].Add(line.Trim());
                }
            }
        }
        return names[_type];
    }

    /// <summary>
    /// "first_m", "first_f" and "last" give a random name nobody has yet (the list starts over once
    /// all are used). "Load" and "" keep the name given (a saved or a typed one). Either way the
    /// name, without a " Family" suffix, is taken until ReuseName gives it back.
    /// </summary>
    public string RandomName(string _type, string _name = "")
    {
        if (System.Array.IndexOf(nameTypes, _type) >= 0)
        {
            List<string> free = Names(_type);
            _name = free[Random.Range(0, free.Count)];
        }

        foreach (string type in nameTypes)
        {
            Names(type).Remove(_name.Replace(" Family", string.Empty));
        }
        return _name;
    }

    /// <summary>
    /// A dead person's first name can be given again.
    /// </summary>
    public static void ReuseName(string _gender, string _firstName)
    {
        List<string> free = Names(_gender == "Male" ? "first_m" : "first_f");
        if (!free.Contains(_firstName))
        {
            free.Add(_firstName);
        }
    }

    public string RandomMiscName()
    {
        string[] miscNames = Resources.Load<TextAsset>("textData/miscNames").text.Trim().Split('\n');
        return miscNames[Random.Range(0, miscNames.Length)].Trim();
    }

    public static Transform FindClosest(GameObject[] _objects, Transform _from)
    {
        Transform closest = null;
        float closestDistance = Mathf.Infinity;

        foreach (GameObject obj in _objects)
        {
            float distance = Vector3.Distance(obj.transform.position, _from.position);
            if (distance < closestDistance)
            {
                closest = obj.transform;
                closestDistance = distance;
            }
        }
        return closest;
    }

    public static void ShuffleArray<T>(List<T> _list)
    {
        for (int i = _list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = _list[i];
            _list[i] = _list[j];
            _list[j] = temp;
        }
    }

    /// <summary>
    /// Links the spouses and pools their money. The one who marries in (the wife, unless she is the
    /// player) joins the other's family and moves into their house.
    /// </summary>
    public static void Wed(GameObject _male, GameObject _female)
    {
        CharacterBase husband = Member(_male);
        CharacterBase wife = Member(_female);
        CharacterBase stays = wife.CompareTag("Player") ? wife : husband;
        CharacterBase joins = stays == wife ? husband : wife;

        if (joins.family != stays.family)
        {
            Family oldFamily = joins.family;
            oldFamily.familyMembers.Remove(joins);
            if (oldFamily.familyMembers.Count == 0)
            {
                oldFamily.GetComponentInParent<Town>().families.Remove(oldFamily);
                Destroy(oldFamily.gameObject);
            }
            else if (oldFamily.familyHead == joins)
            {
                oldFamily.familyHead = oldFamily.familyMembers[0];
            }
            joins.family = stays.family;
            stays.family.familyMembers.Add(joins);
            // The ID names the family, so the one who joins takes one in the new family (as it loads her),
            // and those who know her keep their relationship with her.
            string oldID = joins.GetID();
            joins.SetID();
            foreach (RelationshipManager manager in FindObjectsOfType<RelationshipManager>())
            {
                foreach (Relationship relation in manager.relationships)
                {
                    if (relation.personID == oldID)
                    {
                        relation.personID = joins.GetID();
                    }
                }
            }
            foreach (Building building in joins.property)
            {
                building.family = stays.family.gameObject;
            }
        }

        if (stays.house)
        {
            joins.house = stays.house;
            joins.town = stays.town;
        }

        int money = husband.GetMoney() + wife.GetMoney();
        husband.spouse = wife;
        wife.spouse = husband;
        husband.SetMoney(money);
    }

    // The configured CharacterBase of a character (the last one, as Family.CreateMember does).
    static CharacterBase Member(GameObject _character)
    {
        CharacterBase[] bases = _character.GetComponents<CharacterBase>();
        return bases[bases.Length - 1];
    }

    /// <summary>
    /// The player's family (the player and spouse) now lives in another of their houses; with
    /// _goThere the player walks in at once.
    /// </summary>
    public static void ChangeActiveHouse(Player _player, Building _house, bool _goThere)
    {
        foreach (CharacterBase person in new CharacterBase[] { _player, _player.spouse })
        {
            if (person)
            {
                person.house = _house;
                person.town = _house.GetComponentInParent<Town>();
            }
        }

        if (_goThere)
        {
            _player.SetTask(_house.transform, "Enter");
        }
    }

    // The save files' extension; only files with it are listed as saves.
    public static string SaveVersion()
    {
        return ".sav";
    }

    /// <summary>
    /// Writes the world to _saveName + SaveVersion() (a slot of that name is overwritten): the map,
    /// the clock and season, the camera, each town with its families, people and buildings, the
    /// owners of the buildings, trading posts, merchant camps, carts, inventories, fields, corrals'
    /// stock, animals and the logbook, each under the keys its Load reads back. The tutorial keeps no saves.
    /// </summary>
    public static void SaveGame(string _saveName)
    {
        if (SceneManager.GetActiveScene().name == "Tutorial")
        {
            return;
        }
        string file = _saveName + SaveVersion();
        Interface gui = FindObjectOfType<Interface>();
        gui.Saving(true);
        ES2.Delete(file);

        // People save their relatives by ID, so every ID is made before anyone is saved.
        foreach (CharacterBase person in FindObjectsOfType<CharacterBase>())
        {
            person.GetID();
        }
        ES2.Save(SceneManager.GetActiveScene().name, file + "?tag=_Scene");
        FindObjectOfType<GameTime>().Save(file + "?tag=_GameTime_");
        FindObjectOfType<DynamicWeather>().Save(file + "?tag=_Weather_");
        FindObjectOfType<GhostFreeRoamCamera>().Save(file + "?tag=_Camera_");
        foreach (Town town in FindObjectsOfType<Town>())
        {
            town.Save(file + "?tag=_");
        }
        foreach (Building building in FindObjectsOfType<Building>())
        {
            if (building.primaryOwner && building.primaryOwner.GetComponent<CharacterBase>())
            {
                ES2.Save(building.primaryOwner.GetComponent<CharacterBase>().GetID(), file + "?tag=_" + building.buildingID + "_Owner");
            }
        }
        foreach (TradingPost post in FindObjectsOfType<TradingPost>())
        {
            post.Save(file + "?tag=_" + post.GetComponent<Building>().buildingID + "_");
        }
        foreach (MerchantCamp camp in FindObjectsOfType<MerchantCamp>())
        {
            camp.Save(file + "?tag=_" + camp.name + "_");
        }
        foreach (Cart cart in FindObjectsOfType<Cart>())
        {
            cart.Save(file);
        }
        foreach (Inventory inventory in FindObjectsOfType<Inventory>())
        {
            inventory.Save(file + "?tag=_");
        }
        foreach (Field field in FindObjectsOfType<Field>())
        {
            field.Save(file + "?tag=_" + field.GetComponent<ObjectID>().objectID + "_");
        }
        foreach (Corral corral in FindObjectsOfType<Corral>())
        {
            ES2.Save((int)corral.resource, file + "?tag=_" + corral.GetComponent<ObjectID>().objectID + "_Resource");
        }
        foreach (AnimalManager animal in FindObjectsOfType<AnimalManager>())
        {
            if (animal.uniqueID != string.Empty)
            {
                animal.Save(file + "?tag=_" + animal.uniqueID + "_");
            }
        }
        ES2.Save(FindObjectOfType<Notifications>().logBook, file + "?tag=_Logbook");
        gui.Saving(false);
    }

    /// <summary>
    /// Opens the map a save was made on (_fileName with its extension); each part of the world then
    /// restores itself from gameToLoad while loading is set, and Interface clears it afterwards.
    /// </summary>
    public static void LoadGame(string _fileName)
    {
        gameToLoad = _fileName;
        loading = true;
        names.Clear();
        SceneManager.LoadScene(ES2.Load<string>(_fileName + "?tag=_Scene"));
    }

    // After a load step, the objects Easy Save made to read saved components into are not needed.
    // Once they are gone a repeat finds nothing to do.
    public static void LoadedGameCleanup()
    {
        foreach (GameObject obj in Resources.FindObjectsOfTypeAll<GameObject>())
        {
            if (obj.name.Contains("Easy Save"))
            {
                Destroy(obj);
            }
        }
    }
}
