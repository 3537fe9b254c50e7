/*
 * Plays the menu and the first minutes of play through Scene and Host commands: options that
 * survive a restart, the character creator, the whole tutorial, a start-town save, an achievement,
 * and the effects of fishing, the camera and snowballs. Long flows wait on game state with
 * RunUntil instead of fixed delays, and every wait has a ceiling, so a stuck flow ends in a failed
 * assertion rather than a hang. Clicks that must not reach their target are expected to raise
 * ArgumentException.
 */
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// True only when the object exists and its Image is enabled; an object found without an Image
    /// would throw, so the path must name one that carries it.
    /// </summary>
    static bool Shown(string path) { return GameObject.Find(path) != null && GameObject.Find(path).GetComponent<Image>().enabled; }

    static void RunUntil(System.Func<bool> done, int seconds)
    {
        // Issues at most seconds "run 1" commands, checking done before each one: if done is
        // already true nothing runs, and a timeout returns silently, leaving the next assertion to
        // fail. With seconds 20 and done true after the seventh run, seven runs happen.
        for (int i = 0; i < seconds && !done(); i++) Scene.Do("run 1");
    }

    // The stack of an item in a list of slots.
    static GameObject Slot(Transform slots, string item)
    {
        // Matches the exact text of each child's Detail/Text; First throws when no child carries
        // the item, and a child lacking that path throws as well.
        return slots.Cast<Transform>().First(s => s.Find("Detail/Text").GetComponent<Text>().text == item).gameObject;
    }

    [Fact]
    public void J3_OptionsAreKeptAndRestoredOnTheNextStart()
    {
        // The real mode list and current mode are kept so that finally can restore them whatever
        // the outcome.
        Resolution[] modes = Screen.resolutions;
        Resolution current = Screen.currentResolution;
        // The list is narrowed to two known modes, 1280 by 720 at 60 and the current one, so the
        // Resolution choice has a fixed target.
        Screen.resolutions = new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, current };
        try
        {
            Scene.Start();
            // Read before any change, so the restart below uses the same folder the options were
            // saved to.
            string data = Application.persistentDataPath;
            // The current mode is selected and shown, so Apply keeps it.
            Scene.Do("click Options", "click Apply");
            Assert.Equal(current.width, Screen.width);
            Scene.Do("choose Resolution 1", "click Apply", "choose Quality 5", "choose ShadowDistance 75",
                "choose MusicVolume 0.25", "choose OverallVolume 0.5", "click Back");
            Assert.Equal(1280, Screen.width);

            // A restart in the same data folder puts the custom level, its values and both volumes back.
            AudioListener.volume = 1;
            QualitySettings.SetQualityLevel(2);
            Host.Start(data, 1);
            Scene.Do("click Options");
            Assert.Contains("Label: Custom", Host.Show(GameObject.Find("GUI/DynamicUI/OptionsMenu/Layout/Quality")));
            Assert.Equal(75, QualitySettings.shadowDistance);
            Assert.Equal(0.5f, AudioListener.volume);
            Assert.Equal(0.25f, GameObject.FindWithTag("Utility").GetComponent<title>().volume);
        }
        finally
        {
            Screen.resolutions = modes;
            // Returns the screen to its starting mode, full screen, so later tests see the
            // original size.
            Screen.SetResolution(current.width, current.height, true, current.refreshRate);
            AudioListener.volume = 1;
        }
    }

    [Fact]
    public void J4_TheCreatorsLookNameAndFamilyMakeTheNewPlayer()
    {
        Scene.Start();
        Scene.Do("click New Game", "run 1", "click Character/Top", "click Character/Hair Colour", "type FirstNameField Edric",
            "type LastNameField Ashdown", "click Save Player");
        CustomCharacter creator = GameObject.Find("Creator").GetComponent<CustomCharacter>();
        // The chosen material indices and the name of the body's second material are read in the
        // creator, to compare against the player built on the map.
        int top = creator.topMaterial, hair = creator.hairMaterial;
        string topName = creator.transform.Find("Body LOD_0").GetComponent<Renderer>().sharedMaterials[1].name;
        Scene.Do("click Ashford", "click Valley");
        // Before the map's first frame has started it (its loading screen is not up yet), the world takes no click.
        Assert.Throws<System.ArgumentException>(() => Scene.Do("click Bakehouse"));
        Scene.Do("run 5");

        CharacterBase player = GameObject.FindWithTag("Player").GetComponent<CharacterBase>();
        // The typed first name becomes the player's first name, and the typed last name with "
        // Family" appended becomes the family name.
        Assert.Equal("Edric", player.firstName);
        Assert.Equal("Ashdown Family", player.family.name);
        Assert.Equal(top, player.GetComponent<CustomCharacter>().topMaterial);
        Assert.Equal(hair, player.GetComponent<CustomCharacter>().hairMaterial);
        Assert.Equal(topName, player.transform.Find("Body LOD_0").GetComponent<Renderer>().sharedMaterials[1].name);
    }

    [Fact]
    public void J31_TheTutorialStepsThroughItsPanelsAndTasksBackToTheMenu()
    {
        Scene.Start();
        Scene.Do("click Tutorial", "run 10", "click OK");
        // The walkthrough's mask takes the clicks meant for the buttons under it, such as Pause (whose menu's Save left
        // the walkthrough without the selection it keeps open).
        Assert.Throws<System.ArgumentException>(() => Scene.Do("click Pause"));
        // Panels 1 to 6 each step on with Next; panel 7 ends the first walkthrough with Done.
        for (int i = 1; i <= 6; i++) Scene.Do("click GUI Tutorial/" + i + "/Next");
        Scene.Do("click GUI Tutorial/7/Done", "run 2", "click OK", "click Other Tutorial/1/Next", "click Other Tutorial/2/Next", "run 2", "click OK");

        // Buying the bakehouse shows panel 3's Next; hiring shows panel 4's; its storage opens the second walkthrough.
        Building bakehouse = GameObject.Find("Bakehouse").GetComponent<Building>();
        // Panel 3's Next can't be clicked until the purchase has shown it.
        Assert.Throws<System.ArgumentException>(() => Scene.Do("click Other Tutorial/3/Next"));
        Scene.Do("click Bakehouse", "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        Assert.True(Shown("Other Tutorial/3/Next"));
        Scene.Do("click Other Tutorial/3/Next", "click HireEmployee(Clone)", "click GUI/Hire(Clone)/Workers/WorkerHire(Clone)/Hire", "run 1",
            "click Other Tutorial/4/Next", "click Bakehouse", "run 1", "click InventoryButton(Clone)", "run 1");
        // Panels 8 to 12 step on with Next and panel 13 closes with Done.
        for (int i = 8; i <= 12; i++) Scene.Do("click GUI Tutorial/" + i + "/Next");
        Scene.Do("click GUI Tutorial/13/Done");

        // The cart gets a driver and goes to the market; flour is bought into it and unloaded at home; bread is started.
        string workers = "GUI/Inventory(Clone)/Workers(Clone)/Viewport/Content/";
        Scene.Do("click " + workers + "CartSlot(Clone)/Slot", "click GUI/Selector(Clone)/SelectorButtonCart(Clone)", "run 1",
            "click " + workers + "CartSlot(Clone)/Cart", "run 1", "click QuickSend(Clone)", "click GUI/SendTo(Clone)/Viewport/Content/TravelOption(Clone)/GoTo");
        // Waits up to 20 runs for panel 8 to exist before the market is clicked.
        RunUntil(() => GameObject.Find("Other Tutorial/8"), 20);
        Scene.Do("click Tutshire Market", "run 1", "click InventoryButton(Clone)", "run 1");
        // The flour stack is found by its label text, not by its place in the list.
        Host.Click(Slot(GameObject.Find("GUI/Inventory(Clone)/Viewport/Content").transform, "Barley Flour"));
        Scene.Do("click GUI/Inventory(Clone)/Small Inventory(Clone)/Viewport/Content/Small Inventory Section(Clone)/View/InventoryIcon(Clone)#1",
            "click Bakehouse", "run 1", "click InventoryButton(Clone)", "run 1", "click " + workers + "CartSlot(Clone)/Cart", "run 1", "click QuickSend(Clone)",
            "click GUI/SendTo(Clone)/Viewport/Content/TravelOption(Clone)#3/Offload");
        // Up to 30 runs for panel 10 before the bakehouse is opened again.
        RunUntil(() => GameObject.Find("Other Tutorial/10"), 30);
        Scene.Do("click Bakehouse", "run 1", "click InventoryButton(Clone)", "run 1", "click " + workers + "CartSlot(Clone)/Slot",
            "click GUI/Selector(Clone)/SelectorButton(Clone)", "run 1", "click " + workers + "WorkerSlot(Clone)/Slot", "click GUI/Selector(Clone)/InventoryIcon(Clone)", "run 1",
            "click Other Tutorial/11/Next", "click Other Tutorial/12/Done", "run 2", "click OK");

        // The character walks, then through right-click menus supervises, chats, picks fruit; sells it and plays the lute.
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        Scene.Do("rclick -20 0 20");
        RunUntil(() => Shown("Other Tutorial/13/Next"), 10);
        Scene.Do("click Other Tutorial/13/Next", "rclick -40 3 5", "run 0.3", "click Action-Supervise(Clone)");
        RunUntil(() => Shown("Other Tutorial/14/Next"), 20);
        // A villager older than 15 with an empty job title is chosen as the chat partner.
        AIManager other = Object.FindObjectsOfType<AIManager>().First(c => c.age > 15 && c.jobTitle == "");
        Scene.Do("click Other Tutorial/14/Next", "click Other Tutorial/15/Next");
        // Not inside a building nor at the fruit tree, whose menu a click there would open.
        Transform tree = GameObject.Find("Fruit Tree").transform;
        // Holds once the villager is over 3 units from the tree and a point one unit above their
        // feet lies inside no building's collider bounds, checked for at most 30 runs.
        RunUntil(() => Vector3.Distance(other.transform.position, tree.position) > 3 && !Object.FindObjectsOfType<Building>().Any(b => b.GetComponent<Collider>().bounds.Contains(other.transform.position + Vector3.up)), 30);
        Scene.Do("rclick " + other.name, "run 0.3", "click Action-Chat(Clone)");
        RunUntil(() => Shown("Other Tutorial/16/Next"), 20);
        Scene.Do("click Other Tutorial/16/Next", "click Other Tutorial/17/Next", "rclick Fruit Tree", "run 0.3", "click Action-Forage(Clone)");
        // Waits up to 60 runs for at least one Fruit in the player's inventory.
        RunUntil(() => player.inventory.CheckItemCount("Fruit") > 0, 60);
        Scene.Do("rclick 0 0 9", "run 10", "click Tutshire Market", "run 1", "click InventoryButton(Clone)", "run 1",
            "click GUI/Inventory(Clone)/Small Inventory(Clone)/Viewport/Content/Small Inventory Section(Clone)/View/InventoryIcon(Clone)#1",
            "click GUI/Inventory(Clone)/Viewport/Content/InventoryIcon(Clone)#1", "run 1", "click Other Tutorial/18/Next", "click Other Tutorial/19/Next",
            "point 8 0 0", "hold Mouse1", "run 0.8", "release Mouse1", "run 0.3", "click Action-Entertain(Clone)");
        RunUntil(() => Shown("Other Tutorial/20/Next"), 15);
        Scene.Do("click Other Tutorial/20/Next", "click Other Tutorial/21/Done");
        // Done on panel 21 ends the tutorial in the Menu scene.
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AnEarlierGamesStartTownStillLeavesTheTutorialItsPlayer()
    {
        Scene.Start();
        // A start town from an earlier game is written under the creator's start-town key before
        // the tutorial starts; the tutorial player must still live in Tutshire.
        ES2.Save("Ashford", "CharacterCreator?tag=_StartTown");
        Scene.Do("click Tutorial", "run 9");
        Assert.Equal("Tutshire", GameObject.FindWithTag("Player").GetComponent<CharacterBase>().town.name);
        Assert.NotNull(GameObject.Find("GUI/Interface/PopupNotification(Clone)"));
    }

    [Fact]
    public void J32_ThreePropertiesGiveTheRealestateAchievement()
    {
        Scene.NewGame("choose StartMoney 3");
        // Cleared first, so an achievement left from an earlier test can't satisfy the checks.
        SteamUserStats.achievements.Clear();
        Scene.Do("run 5");
        // Two buildings on sale that the start money pays for, each the only one of its name.
        string[] onSale = Object.FindObjectsOfType<Building>().Where(b => b.forSale && b.price <= 4000 && GameObject.Find(b.name) == b.gameObject)
            .Select(b => b.name).Take(2).ToArray();
        Scene.Do("click " + onSale[0], "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        Assert.DoesNotContain("Realestate", SteamUserStats.achievements);
        Scene.Do("click " + onSale[1], "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        // The first purchase must not unlock it; only the second does.
        Assert.Contains("Realestate", SteamUserStats.achievements);
    }

    [Fact]
    public void J33_TheFishingRodSplashesInTheWaterAndTheCameraStartlesTheBirds()
    {
        Scene.NewGame();
        CharacterBase player = GameObject.FindWithTag("Player").GetComponent<CharacterBase>();
        Scene.Do("run 5", "rclick Fishing Spot", "run 0.3", "click Action-Fish(Clone)");
        // Waits up to 60 runs for a right-hand tool that is playing its sound; the tool's bool
        // check comes first, so GetComponent is never reached on a missing tool.
        RunUntil(() => player.currentToolRight && player.currentToolRight.GetComponent<AudioSource>().isPlaying, 60);
        Assert.True(GameObject.Find("Fishing Splash(Clone)").GetComponent<ParticleSystem>().isPlaying);

        ParticleSystem birds = GameObject.Find("Bird Flock").GetComponent<ParticleSystem>();
        Scene.Do("click Farm", "run 1");
        Assert.False(birds.isPlaying);
        // One second with A held must start the flock that clicking Farm left still.
        Scene.Do("hold A", "run 1", "release A", "run 0.1");
        Assert.True(birds.isPlaying);
    }

    [Fact]
    public void J33_OnASnowyWinterDayVillagersThrowSnowballsThatFlyAndBurst()
    {
        Scene.NewGame();
        DynamicWeather weather = Object.FindObjectOfType<DynamicWeather>();
        weather.season = DynamicWeather.seasons.Winter;
        weather.AccumulatedSnow = 1;
        // Up to 300 runs for any villager to take up the Snowballs action.
        RunUntil(() => Object.FindObjectsOfType<AIManager>().Any(v => v.action == "Snowballs"), 300);
        // A thrown ball leaves the hand and flies on; where it meets someone or the ground it bursts.
        Snowball ball = null;
        // Polls in 0.1 steps, up to 3000 times, for a snowball with no parent, one that has left
        // the hand.
        for (int i = 0; i < 3000 && !ball; i++)
        {
            Scene.Do("run 0.1");
            ball = Object.FindObjectsOfType<Snowball>().FirstOrDefault(b => b.transform.parent == null);
        }
        Vector3 thrownAt = ball.transform.position;
        Scene.Do("run 0.1");
        // More than 0.5 units in 0.1 means faster than 5 units per second.
        Assert.True(Vector3.Distance(thrownAt, ball.transform.position) > 0.5f);
        // Up to 50 more steps, 5 in all, for the ball to be destroyed; a destroyed Unity object
        // tests false.
        for (int i = 0; i < 50 && ball; i++) Scene.Do("run 0.1");
        Assert.False(ball);
        Assert.True(GameObject.Find("Snowball Burst(Clone)").GetComponent<ParticleSystem>().isPlaying);
    }
}
