using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerControlTests
{
    static Player NewGame()
    {
        Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 15");
        return GameObject.FindWithTag("Player").GetComponent<Player>();
    }

    static string RclickOn(Vector3 at, float height)
    {
        return string.Format(CultureInfo.InvariantCulture, "rclick {0} {1} {2}", at.x, height, at.z);
    }

    // A grown villager of the other sex, not a guard, standing in the open beside the player's house.
    static AIManager Villager(Player player)
    {
        AIManager villager = Object.FindObjectsOfType<AIManager>().First(a => a.age >= 16 && !a.dead && a.gender != player.gender && !a.CompareTag("Guard") && !a.spouse);
        villager.ResetCharacter("Actions Only");
        villager.nav.Warp(player.house.transform.position + new Vector3(player.house.transform.position.x < 0 ? -8 : 8, 0, -8));
        return villager;
    }

    [Fact]
    public void J28_RightClicksWalkRunAndOpenActionMenusWhoseActionsThePlayerDoes()
    {
        Player player = NewGame();

        // A right click on the ground walks there under the marker; a double click runs, and R toggles running.
        Scene.Do("rclick 0 0 5", "run 1");
        Assert.NotNull(GameObject.Find("LocationMarker(Clone)"));
        Assert.True(Vector3.Distance(new Vector3(0, 0, 5), player.destinationVector) < 0.1f);
        Assert.False(player.running);
        Scene.Do("rclick 20 0 30", "rclick 20 0 30", "run 0.5");
        Assert.True(player.running);
        Scene.Do("key R");
        Assert.False(player.running);

        // Held on the ground, the button opens the anywhere menu; begging there adds the beggar's part.
        Scene.Do("point 20 0 30", "hold Mouse1", "run 0.8", "release Mouse1", "run 0.3");
        Assert.Equal(new[] { "Title: WORLD", "[Action-Beg(Clone)]", "Text: Beg", "[Action-Entertain(Clone)]", "Text: Entertain",
            "[Action-Pickpocket(Clone)]", "Text: Pickpocket", "[Action-Waylay(Clone)]", "Text: Waylay" }, Host.Show(GameObject.Find("GUI/DynamicUI/RadialMenu")));
        Scene.Do("click Action-Beg(Clone)", "run 15");
        Assert.Equal("Beg", player.action);
        Assert.NotNull(player.GetComponent<Beggar>());

        // A villager's menu; a chat raises the relationship by 2.
        AIManager villager = Villager(player);
        int relation = player.GetComponent<RelationshipManager>().GetRelationship(villager.gameObject);
        Scene.Do("rclick " + villager.name, "run 0.3");
        Assert.Contains("Title: " + villager.name.ToUpper(), Host.Show(GameObject.Find("GUI/DynamicUI/RadialMenu")));
        Assert.Contains("[Action-Flirt(Clone)]", Host.Show(GameObject.Find("GUI/DynamicUI/RadialMenu")));
        Scene.Do("click Action-Chat(Clone)", "run 10");
        Assert.Equal(relation + 2, player.GetComponent<RelationshipManager>().GetRelationship(villager.gameObject));

        // The player's own house offers a seat and a bed; asleep in the bed, time runs three times as fast.
        Scene.Do(RclickOn(player.house.transform.position, 3), "run 0.3");
        Assert.Equal(new[] { "Title: LARGE HOUSE", "[Action-Sit(Clone)]", "Text: Sit", "[Action-Sleep(Clone)]", "Text: Sleep" }, Host.Show(GameObject.Find("GUI/DynamicUI/RadialMenu")));
        Scene.Do("click Action-Sleep(Clone)", "run 10");
        Assert.Equal("Bed", player.interaction.name);
        Assert.Equal(3, Time.timeScale);
        Scene.Do(RclickOn(player.house.transform.position + new Vector3(player.house.transform.position.x < 0 ? -8 : 8, 0, 12), 0), "run 1");
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void ThePlayerBuysFoodAtTheTavernAndEatsIt()
    {
        Player player = NewGame();
        Inventory tavern = GameObject.Find("Tavern").GetComponent<Inventory>();
        tavern.AddItem("Ale", 5);
        int money = player.GetMoney();
        Scene.Do(RclickOn(tavern.transform.position, 3), "run 0.3", "click Action-Buy Food(Clone)");
        for (int i = 0; i < 60 && player.GetMoney() == money; i++) Scene.Do("run 1");
        Assert.True(player.GetMoney() < money);
        Assert.Equal(4, tavern.CheckItemCount("Ale"));
        Assert.Equal(0, player.inventory.CheckItemCount("Ale"));
    }

    [Fact]
    public void J29_CareerThiefIsSentToPickpocketWhereTheMarkerIsClickedAndEscCancels()
    {
        Player player = NewGame();
        Building house = player.house;
        Host.Click(house.gameObject);
        Scene.Do("run 1", "click Upgrades(Clone)", "click GUI/Upgrades(Clone)/Sections/Building/Scroll View/Viewport/Content/UpgradeBuilding(Clone)/Upgrade",
            "click GUI/Upgrades(Clone)/UpgradeConfirm/Panel/Yes", "run 1", "click GUI/Upgrades(Clone)/Cancel");
        Host.Click(house.gameObject);
        Scene.Do("run 1");
        // The first listed for hire, a street worker of the town (with more grown-ups than jobs), becomes a career thief.
        Scene.Do("click HireEmployee(Clone)");
        string listed = GameObject.Find("GUI/Hire(Clone)/Workers/WorkerHire(Clone)/Name").GetComponent<UnityEngine.UI.Text>().text.Split('\n')[0];
        Scene.Do("click GUI/Hire(Clone)/Workers/WorkerHire(Clone)/Hire", "run 1");
        AIManager jobless = Object.FindObjectsOfType<AIManager>().Single(a => a.jobTitle == "Career Thief");
        Assert.Equal(listed, jobless.name);
        Work den = house.GetComponent<Work>();
        for (int i = 0; i < 40 && !den.workStarted; i++) Scene.Do("run 5");

        // Selected through the workers panel, the thief's orders show; Esc takes the marker away without an order.
        Host.Click(house.gameObject);
        Scene.Do("run 1", "click InventoryButton(Clone)", "run 1", "click GUI/Inventory(Clone)/Workers(Clone)/Viewport/Content/WorkerSlot(Clone)/Worker", "run 1",
            "click GUI/Inventory(Clone)/Close", "click SendWaylay(Clone)", "point 0 0 -5");
        Assert.NotNull(GameObject.FindWithTag("AreaMarker"));
        Scene.Do("key Escape", "run 0.2");
        Assert.Null(GameObject.FindWithTag("AreaMarker"));
        Assert.Equal("Work Sit", jobless.action);

        // The marker follows the pointer on the ground; a left click sends the thief there to pickpocket.
        Scene.Do("click SendPickpocket(Clone)", "point 0 0 -5");
        Assert.True(Vector3.Distance(new Vector3(0, 0.1f, -5), GameObject.FindWithTag("AreaMarker").transform.position) < 0.1f);
        Scene.Do("point 10 0 -8");
        Assert.True(Vector3.Distance(new Vector3(10, 0.1f, -8), GameObject.FindWithTag("AreaMarker").transform.position) < 0.1f);
        Scene.Do("lclick 10 0 -8", "run 30");
        Assert.Null(GameObject.FindWithTag("AreaMarker"));
        Assert.Equal("Pickpocket", jobless.action);
        Assert.NotNull(jobless.GetComponent<Thief>());
    }

    [Fact]
    public void J30_CameraKeysZoomFollowFirstPersonAndTheOverviewMap()
    {
        Player player = NewGame();
        Transform cam = GameObject.Find("Main Camera").transform;
        GhostFreeRoamCamera ghost = cam.GetComponent<GhostFreeRoamCamera>();

        // W moves ahead; with Shift it goes faster. E zooms out, the scroll wheel in; Alt with the mouse turns.
        Vector3 start = cam.position;
        Scene.Do("hold W", "run 1", "release W", "run 0.1");
        float walked = Vector3.Distance(start, cam.position);
        Assert.True(walked > 5);
        start = cam.position;
        Scene.Do("hold LeftShift", "hold W", "run 1", "release W", "release LeftShift", "run 0.1");
        Assert.True(Vector3.Distance(start, cam.position) > walked);
        float height = ghost.currHeight;
        Scene.Do("hold E", "run 1", "release E");
        Assert.InRange(ghost.currHeight, height + 3.7f, height + 3.8f);
        Scene.Do("axis Mouse ScrollWheel 1");
        Assert.InRange(ghost.currHeight, height + 2.2f, height + 2.3f);
        float yaw = cam.eulerAngles.y;
        Scene.Do("hold LeftAlt", "axis Mouse X 2", "release LeftAlt");
        Assert.InRange(cam.eulerAngles.y - yaw, 2 * 359 * ghost.cursorSensitivity - 0.1f, 2 * 359 * ghost.cursorSensitivity + 0.1f);
        Assert.Equal(cam.position.x, GameObject.Find("Minimap").transform.position.x);

        // Space follows the selected player; F looks through the player's eyes, and F again comes back.
        Scene.Do("click Player1", "run 0.5", "key Space", "run 2");
        Assert.Same(player.transform, ghost.following);
        Scene.Do("key F", "run 0.5");
        Assert.True(GhostFreeRoamCamera.firstPerson);
        Assert.NotNull(cam.GetComponent<MouseLook>());
        Assert.False(player.transform.Find("Body LOD_0").gameObject.activeSelf);
        Scene.Do("key F", "run 0.5");
        Assert.False(GhostFreeRoamCamera.firstPerson);
        Assert.True(player.transform.Find("Body LOD_0").gameObject.activeSelf);
        // Back out, the camera stands off to the player's side, not straight above him.
        Assert.True(Vector2.Distance(new Vector2(cam.position.x, cam.position.z), new Vector2(player.transform.position.x, player.transform.position.z)) > 10);

        // Tab rises to the overview map with an icon group per building; Tab closes it and its icons go.
        Scene.Do("key Tab", "run 2");
        Transform map = GameObject.Find("Info").transform.Find("Map");
        Assert.True(map.gameObject.activeSelf);
        Assert.True(cam.position.y > MapOverviewPanel.ActiveHeight);
        Assert.Contains(map.Cast<Transform>(), icons => icons.Cast<Transform>().Any(icon => icon.name == "House - Player"));
        // The map's icons are UI: Pause is clicked over them.
        Scene.Do("click Pause");
        Assert.Equal(0, Time.timeScale);
        Scene.Do("click Resume", "key Tab", "run 1");
        Assert.Equal(0, map.childCount);
        // Closed before its icons are made, the map makes none.
        Scene.Do("key Tab", "run 0.5", "key Tab", "run 2");
        Assert.Equal(0, map.childCount);
    }

    [Fact]
    public void ARightClickReleasedOverTheActionMenuClosesItAndTheNextMenuStillOpens()
    {
        Player player = NewGame();
        Scene.Do(RclickOn(player.house.transform.position, 3), "run 0.3", "hover GUI/DynamicUI/RadialMenu", "key Mouse1", "run 0.3");
        Assert.False(RadialMenu.IsOpen);
        Scene.Do("point 0 0 5", RclickOn(player.house.transform.position, 3), "run 0.3");
        Assert.True(RadialMenu.IsOpen);
    }

    [Fact]
    public void ExtinguishFireSendsThePlayerForWaterAtTheWellThenToTheFire()
    {
        Player player = NewGame();
        DynamicWeather weather = Object.FindObjectOfType<DynamicWeather>();
        weather.Rainfall = 0;
        weather.rainChance = 2;
        Scene.Do("run 0.1");
        Building burning = Object.FindObjectsOfType<Building>().Where(b => b.CompareTag("House") && b != player.house).OrderBy(b => Vector3.Distance(b.transform.position, player.transform.position)).First();
        burning.LightOnFire();
        GhostFreeRoamCamera.WarpToLocation(burning.transform.position);
        Scene.Do("run 0.2", RclickOn(burning.transform.position, 3), "run 0.3", "click Action-Extinguish Fire(Clone)");
        Assert.Equal("Collect Water", player.action);
        Assert.Equal("Well", player.interaction.name);
        for (int i = 0; i < 40 && player.action != "Extinguish Fire"; i++) Scene.Do("run 1");
        Assert.Equal("Extinguish Fire", player.action);
        Assert.Equal("Bucket", player.currentToolRight.name);
    }

    [Fact]
    public void APlayerHeldInPlaceOnHisWayRetriesAndGivesUpAfterTheEighthTry()
    {
        Player player = NewGame();
        Scene.Do("rclick 40 0 40", "run 1");
        Assert.True(player.nav.hasPath);
        // Something in his way holds him where he stands; each stuck check retries the walk, the eighth gives it up.
        Vector3 held = player.transform.position;
        for (int i = 0; i < 600 && player.nav.enabled; i++)
        {
            player.transform.position = held;
            Scene.Do("run 0.1");
        }
        Assert.False(player.nav.enabled);
    }
}
