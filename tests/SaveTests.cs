using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests
{
    static string Shown(string path, string name)
    {
        return Host.Show(GameObject.Find(path)).FirstOrDefault(l => l.StartsWith(name + ": "));
    }

    // What a save must bring back: families and their members' money, homes, spouses and work,
    // buildings and their owners, every inventory, the time and the season. (A load rolls the old-age
    // death of those 45 and older again, so whether one is dead is not compared; a street worker's spot for the
    // day is dropped.)
    static List<string> World(List<string> selling)
    {
        string[] street = { "Minstrel", "Beggar", "Thief" };
        List<string> world = new List<string>();
        foreach (Family f in Object.FindObjectsOfType<Family>())
            world.Add(f.name + " " + f.socialClass + " " + f.maxProperty + ": " + string.Join(", ", f.familyMembers.Where(m => m).Select(m =>
                m.name + " " + m.age + " " + (selling.Contains(m.GetID()) ? "" : "" + m.GetMoney()) + " " + (m.house ? m.house.buildingID : "-") + " " + (m.spouse ? m.spouse.name : "-") + " " + (m.jobLocation && !m.dead && !street.Contains(m.jobTitle) ? m.jobLocation.name : "-"))));
        foreach (Building b in Object.FindObjectsOfType<Building>())
            world.Add(b.buildingID + " owner " + (b.primaryOwner ? b.primaryOwner.name : "-") + " " + b.forSale + " " + string.Join(",", b.activeUpgrades));
        // (A market's stock and a cart's load are left out: they trade in the frames the load takes, as do those on their way
        // to sell or looking over their property to upgrade it, whose goods and money (shared with a spouse) are left out too.)
        foreach (Inventory i in Object.FindObjectsOfType<Inventory>().Where(i => !i.GetComponent<Market>() && !i.GetComponent<Cart>() && !(i.GetComponent<CharacterBase>() && selling.Contains(i.GetComponent<CharacterBase>().GetID()))))
            world.Add((i.GetComponent<CharacterBase>() ? i.GetComponent<CharacterBase>().GetID() : i.transform.parent.name + "/" + i.name) + ": "
                + string.Join(",", i.inventory.Select(x => x.itemName + " " + x.quantity)) + " level " + i.inventoryLevel);
        foreach (Corral corral in Object.FindObjectsOfType<Corral>())
            world.Add(corral.transform.parent.name + "/" + corral.name + " " + corral.resource + ": " + string.Join(",", corral.GetComponentsInChildren<AnimalManager>().Select(a => a.animalName).OrderBy(n => n)));
        GameTime time = Object.FindObjectOfType<GameTime>();
        world.Add(time.year + " " + time.GetHour() + " " + Object.FindObjectOfType<DynamicWeather>().season);
        return world.OrderBy(l => l).ToList();
    }

    static void RunToMidnight()
    {
        // The short day (800 s) starts at 4.8 h: midnight comes after 640 s, run in larger frames.
        Engine.frameStep = 0.5f;
        try { Scene.Do("run 650"); }
        finally { Engine.frameStep = 0.1f; }
    }

    [Fact]
    public void J22_APlayedGameSavedFromThePauseMenuLoadsBackFromTheMenuTheSame()
    {
        Scene.NewGame("choose DayLength 1", "choose SeasonLength 2", "choose StartMoney 3");
        Scene.Do("run 15");
        // The farm is bought through its selection panel.
        string bought = "Farm";
        Scene.Do("click Ashford/" + bought, "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        player.GetComponent<Inventory>().AddItem("Bread", 3);
        RunToMidnight();
        Assert.Equal("Season: SUMMER", Shown("GUI/Interface/TopMenu", "Season"));
        // Into the next day's shift, with the town's workshops at work; the player weds a villager of another
        // family, and the farm's corral is stocked with sheep (as from its panel) and a worker set to wool; a second
        // corral holds cows, milked by a worker with no interaction, and a third worker gathers eggs in the coop.
        Engine.frameStep = 0.5f;
        Scene.Do("run 320");
        Engine.frameStep = 0.1f;
        AIManager wife = Object.FindObjectsOfType<AIManager>().First(v => v.gender == "Female" && v.age >= 16 && !v.spouse && v.family.familyMembers.Count == 1);
        Util.Wed(player.gameObject, wife.gameObject);
        // Grown rich, the player's family rises to Geneat, which may own more property.
        player.AddMoney(15001);
        Production farm = GameObject.Find("Farm").GetComponent<Production>();
        GameObject.Find("Farm/Corral").GetComponent<Corral>().RePopulate("Sheep");
        farm.AddWorker("Wool", farm.work.employees[0]);
        farm.GetComponent<Building>().ApplyUpgrade("Additional Corral");
        farm.GetComponentsInChildren<Corral>()[1].RePopulate("Cows");
        farm.AddWorker("Milk", farm.work.employees[1]);
        farm.AddWorker("Eggs", farm.work.employees[2]);
        Scene.Do("run 15");
        // Saved when no job is about to end (one would end in the frames the load takes).
        for (int i = 0; i < 40 && Object.FindObjectsOfType<ItemProduction>().Any(j => j.workerCount > 0 && j.timeLeft < 5); i++) Scene.Do("run 0.5");
        List<ItemProduction> jobs = Object.FindObjectsOfType<ItemProduction>().Where(j => j.workerCount > 0).ToList();
        Assert.NotEmpty(jobs);
        Dictionary<string, float> timeLeft = jobs.ToDictionary(j => j.transform.parent.name + "/" + j.name, j => j.timeLeft);

        Scene.Do("click Pause", "click Save");
        string name = GameObject.Find("GUI/Save(Clone)/Save Header/InputField").GetComponent<UnityEngine.UI.InputField>().text;
        Assert.Equal("Text: AUTO " + player.name, Shown("GUI/Save(Clone)/Viewport/Content", "Text"));
        Scene.Do("click GUI/Save(Clone)/Save Header/Save");
        List<string> selling = Object.FindObjectsOfType<CharacterBase>().Where(c => c.action == "Sell" || c.action == "InspectProperty")
            .SelectMany(c => new[] { c, c.spouse }).Where(c => c).Select(c => c.GetID()).ToList();
        List<string> saved = World(selling);
        Scene.Do("click Pause", "click Quit", "run 2", "click Load Game");
        // Newest first: the save just made, then the midnight autosave.
        Assert.StartsWith("Text: " + name + " (", Shown("GUI/Load(Clone)/Viewport/Content", "Text"));
        Scene.Do("click GUI/Load(Clone)/Viewport/Content/Load Slot(Clone)#1", "run 2");

        Assert.Equal(saved, World(selling));
        Assert.Contains(wife.name, player.family.familyMembers.Select(m => m.name));
        // The loaded jobs run on from the time they had left.
        jobs = Object.FindObjectsOfType<ItemProduction>().Where(j => timeLeft.ContainsKey(j.transform.parent.name + "/" + j.name)).ToList();
        Assert.Equal(timeLeft.Count, jobs.Count);
        Assert.All(jobs, j => Assert.InRange(j.timeLeft, timeLeft[j.transform.parent.name + "/" + j.name] - 10, timeLeft[j.transform.parent.name + "/" + j.name] + 0.01f));
        Dictionary<ItemProduction, float> loadedLeft = jobs.ToDictionary(j => j, j => j.timeLeft);
        Assert.True(Util.loading);
        // The loading screen has the camera off: the host cannot point into the world yet, and says so.
        Assert.Throws<System.ArgumentException>(() => Scene.Do("click Farm"));
        Scene.Do("run 10");
        Assert.Contains(jobs, j => j.timeLeft < loadedLeft[j] - 5);
        // The farm's wool, milk and eggs keep their worker (the milker too, loaded with no interaction).
        Assert.All(jobs.Where(j => j.transform.parent.name == "Farm"), j => Assert.Equal(1, j.workerCount));
        Assert.False(Util.loading);
        Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<GameObject>(), g => g.name.Contains("Easy Save"));
        Assert.Equal("Season: SUMMER", Shown("GUI/Interface/TopMenu", "Season"));
        Assert.Contains(Host.Show(GameObject.Find("GUI/Interface/MyBuildings")), l => l.StartsWith("Text: " + bought));
    }

    [Fact]
    public void AMonkSavedOnHisWayToTheSermonLoadsGoingThereAndPreaches()
    {
        Scene.NewGame("choose DayLength 1");
        // Saved as the sermon starts at 11:00, while its monk walks to the Sermon Spot.
        Scene.Do("run 200");
        for (int i = 0; i < 40 && !Object.FindObjectsOfType<AIManager>().Any(v => v.action == "Do Sermon"); i++) Scene.Do("run 0.5");
        AIManager monk = Object.FindObjectsOfType<AIManager>().Single(v => v.action == "Do Sermon");
        Vector3 spot = GameObject.Find("Church/Sermon Spot").transform.position;
        Assert.True(Vector3.Distance(monk.transform.position, spot) > 1);
        Util.SaveGame("Sermon");
        Util.LoadGame("Sermon" + Util.SaveVersion());
        Scene.Do("run 40");
        monk = Object.FindObjectsOfType<AIManager>().Single(v => v.name == monk.name);
        Assert.Equal("Do Sermon", monk.action);
        Assert.Equal(spot, monk.transform.position);
        Assert.Equal("Talking", monk.GetComponent<Animator>().pose);
    }

    [Fact]
    public void SheepSavedFollowingACharacterLoadFollowingHim()
    {
        Scene.NewGame();
        Scene.Do("run 15");
        GameObject.Find("Farm/Corral").GetComponent<Corral>().RePopulate("Sheep");
        Scene.Do("run 1");
        // As a herder's corral work has them follow him, from a few steps off.
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        player.nav.Warp(GameObject.Find("Farm/Corral").transform.position + new Vector3(10, 0, 0));
        foreach (AnimalManager sheep in GameObject.Find("Farm/Corral").GetComponentsInChildren<AnimalManager>()) sheep.DoAction("Follow", player.transform);
        Util.SaveGame("Herd");
        Util.LoadGame("Herd" + Util.SaveVersion());
        Scene.Do("run 3");
        AnimalManager[] herd = GameObject.Find("Farm/Corral").GetComponentsInChildren<AnimalManager>();
        Assert.NotEmpty(herd);
        Assert.All(herd, sheep => Assert.Same(GameObject.FindWithTag("Player").transform, sheep.followTarget));
    }

    [Fact]
    public void J21_PopupsShowOneAtATimeWorldTextsShowANewbornIsNamedAndTheLogbookIsKeptAcrossSaveAndLoad()
    {
        Scene.NewGame();
        Scene.Do("run 15");
        Notifications.PopupNotification("First", "The first notice.");
        Notifications.PopupNotification("Second", "The second notice.", Vector3.zero, null, true);
        Assert.Single(GameObject.Find("GUI/Interface").transform.Cast<Transform>(), t => t.name == "PopupNotification(Clone)");
        Assert.Equal("Text: The first notice.", Shown("GUI/Interface/PopupNotification(Clone)", "Text"));
        Scene.Do("click GUI/Interface/PopupNotification(Clone)/OK", "run 1.5");
        // The delayed popup keeps its arguments: it pauses the game as asked.
        Assert.Equal("Text: The second notice.", Shown("GUI/Interface/PopupNotification(Clone)", "Text"));
        Assert.Equal(0, Time.timeScale);
        Scene.Do("click GUI/Interface/PopupNotification(Clone)/OK");

        CharacterBase player = GameObject.FindWithTag("Player").GetComponent<CharacterBase>();
        Notifications.CharacterNotification("+5", player.transform);
        TMPro.TextMeshPro worldText = GameObject.Find("WorldSpace(Clone)").GetComponent<TMPro.TextMeshPro>();
        Assert.Equal("+5", worldText.text);
        Assert.Equal(Color.green, worldText.color);

        player.CreateChild(0);
        Scene.Do("run 1.5", "type GUI/Interface/BirthNotification(Clone)/InputField Aelfgifu", "click GUI/Interface/BirthNotification(Clone)/OK", "run 1");
        Assert.Equal("Aelfgifu", player.children[0].name);

        List<string> log = new List<string>(Object.FindObjectOfType<Notifications>().logBook);
        Assert.Equal(3, log.Count);
        Util.SaveGame("Log");
        Util.LoadGame("Log" + Util.SaveVersion());
        Scene.Do("run 2");
        Assert.Equal(log, Object.FindObjectOfType<Notifications>().logBook);
    }

    [Fact]
    public void TheMidnightAutosaveIsListedOverwrittenFromItsSlotAndDeletedFromTheLoadWindow()
    {
        Scene.NewGame("choose DayLength 1");
        RunToMidnight();
        string auto = "AUTO " + GameObject.FindWithTag("Player").name;
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, auto + Util.SaveVersion())));

        // Picking the autosave's slot in the save window and saving overwrites it.
        Scene.Do("click Pause", "click Save", "click GUI/Save(Clone)/Viewport/Content/Save Slot(Clone)");
        Assert.Equal(auto, GameObject.Find("GUI/Save(Clone)/Save Header/InputField").GetComponent<UnityEngine.UI.InputField>().text);
        Scene.Do("click GUI/Save(Clone)/Save Header/Save", "run 0.1");
        Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*" + Util.SaveVersion()));

        Scene.Do("click Pause", "click Load");
        Assert.StartsWith("Text: " + auto + " (", Shown("GUI/Load(Clone)/Viewport/Content", "Text"));
        Scene.Do("click GUI/Load(Clone)/Viewport/Content/Load Slot(Clone)/Delete", "run 0.1");
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, auto + Util.SaveVersion())));
        Assert.Empty(GameObject.Find("GUI/Load(Clone)/Viewport/Content").transform.Cast<Transform>());
    }

    static Inventory BakehouseCart()
    {
        return Object.FindObjectsOfType<Cart>().First(c => c.transform.parent.name == "Bakehouse").GetComponent<Inventory>();
    }

    [Fact]
    public void ALoadedGameKeepsItsDayLengthItsPeopleOnceTheYearIsHeldAt1066AndItsCartLevels()
    {
        Scene.NewGame("choose DayLength 1");
        Scene.Do("run 15");
        BakehouseCart().UpgradeInventory();
        BakehouseCart().UpgradeInventory();
        // Birth year and age no longer add up to the year, as once the year is held at 1066 while ages rise.
        GameTime time = Object.FindObjectOfType<GameTime>();
        time.year = 1066;
        int people = Object.FindObjectsOfType<CharacterBase>().Length;
        Util.SaveGame("Late");

        // A later new game with the long day leaves its choice behind when the save is loaded.
        Scene.Do("scene Menu", "run 1", "click New Game", "run 1", "choose DayLength 2", "click Ashford", "click Valley", "run 2", "scene Menu", "run 1");
        Util.LoadGame("Late" + Util.SaveVersion());
        Scene.Do("run 0.1");
        // As a loaded "Horse Cart" upgrade raises its building's cart before the cart's own inventory loads.
        BakehouseCart().UpgradeInventory();
        BakehouseCart().UpgradeInventory();
        Scene.Do("run 12");
        Assert.Equal(3, BakehouseCart().inventoryLevel);
        time = Object.FindObjectOfType<GameTime>();
        Assert.Equal(800, time.dayLength);
        Assert.Equal(people, Object.FindObjectsOfType<CharacterBase>().Length);
        // The sun turns with the saved day: its angle gives the clock's hour.
        float sunHour = (360 - time.transform.eulerAngles.z) % 360 / 15;
        Assert.Equal(time.GetHour(), (int)sunHour);
    }
}
