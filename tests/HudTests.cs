/*
 * Drives a running game through Scene commands and reads the interface back as text lines from
 * Host.Show, checking the HUD, the selection panel, the people windows and the employer buttons.
 * Each test starts its own game and issues its commands in order, so a later step relies on the
 * window an earlier click opened. Where a window or the pause menu stops the game, Time.timeScale
 * is read directly to prove the stop and its end.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HudTests
{
    /// <summary>
    /// Returns the first line reported for the object at path that begins with the name and a
    /// colon, such as "Money: 10000", or null when no line does.
    /// </summary>
    static string Shown(string path, string name)
    {
        return Host.Show(GameObject.Find(path)).FirstOrDefault(l => l.StartsWith(name + ": "));
    }

    [Fact]
    public void J23_HudShowsMoneyAndItsNoticesHidesWithHAndPauses()
    {
        // With start money 3 the stats bar reads 10000, which the label checks and the purchase
        // arithmetic below rely on.
        Town town = Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 15");
        Assert.Equal("Money: 10000", Shown("GUI/Interface/StatsBar", "Money"));
        Assert.Equal("Season: SPRING", Shown("GUI/Interface/TopMenu", "Season"));
        string clock = Shown("GUI/Interface/TopMenu", "Clock");
        Scene.Do("run 30");
        // After the further run the clock line must differ, so the clock is updated rather than
        // drawn once.
        Assert.NotEqual(clock, Shown("GUI/Interface/TopMenu", "Clock"));

        // Buying a business for sale through its selection pays its price: the label follows and a notice pops up.
        Building shop = town.businesses.First(b => b.forSale && b.price <= 10000);
        Scene.Do("click " + shop.name, "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        // The label drops by exactly the price: for a price of 2500 it must read "Money: 7500".
        Assert.Equal("Money: " + (10000 - shop.price), Shown("GUI/Interface/StatsBar", "Money"));
        // The notice carries the price with a minus sign, e.g. "MoneyNotification(Clone): -2500".
        Assert.Contains("MoneyNotification(Clone): -" + shop.price, Host.Show(GameObject.Find("GUI/Interface/StatsBar")));
        Assert.Contains(Host.Show(GameObject.Find("GUI/Interface/MyBuildings")), l => l.StartsWith("Text: " + shop.name));

        // A first H leaves TopMenu reporting no lines at all; the second H below brings it back
        // before Pause is clicked.
        Scene.Do("key H");
        Assert.Empty(Host.Show(GameObject.Find("GUI/Interface/TopMenu")));
        Scene.Do("key H", "click Pause");
        // Pausing sets the time scale to zero and removes GUI/Interface altogether; Resume must
        // restore both.
        Assert.Equal(0, Time.timeScale);
        Assert.Null(GameObject.Find("GUI/Interface"));
        Scene.Do("click Resume");
        Assert.Equal(1, Time.timeScale);
        Assert.NotNull(GameObject.Find("GUI/Interface/TopMenu"));
    }

    [Fact]
    public void ThePlayersDeathWithNoHeirEndsTheGameBackToTheMenu()
    {
        Scene.NewGame();
        Scene.Do("run 15");
        // Health is zeroed directly, so the death follows on the next frame with no cause in the
        // world.
        GameObject.FindWithTag("Player").GetComponent<Health>().health = 0;
        Scene.Do("run 1");
        Assert.NotNull(GameObject.Find("GUI/Dead(Clone)"));
        Assert.Equal(0, Time.timeScale);
        Scene.Do("click GUI/Dead(Clone)/OK", "run 1");
        Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Time.timeScale is global and would carry the game-over pause into the menu scene, so it
        // must be back at 1 there.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void J24_SelectionPanelShowsDetailsAndItsButtonsAct()
    {
        Scene.NewGame("choose StartMoney 3");
        Scene.Do("run 15", "click Player1");
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        Assert.Equal("InfoName: " + player.name, Shown("GUI/Interface/Selection", "InfoName"));
        Assert.Equal("InfoEmployment: Player", Shown("GUI/Interface/Selection", "InfoEmployment"));
        Assert.Equal("Age: " + player.age, Shown("GUI/Interface/Selection/SelectPortrait", "Age"));

        // Inside the Tavern and out again, through its two rooms.
        Scene.Do("click Tavern", "run 1", "click Enter(Clone)", "run 2", "click Room2");
        // Room2 hands the main camera to InternalCamera2; Exit must give it back to Main Camera.
        Assert.Equal("InternalCamera2", Camera.main.name);
        Scene.Do("click Exit(Clone)", "run 1");
        Assert.Equal("Main Camera", Camera.main.name);

        // Put up for sale and taken off again from the player's own house.
        Host.Click(player.house.gameObject);
        Scene.Do("run 1", "click Sell(Clone)", "click GUI/SellBuilding(Clone)/Yes");
        Assert.True(player.house.forSale);
        // Clicking Sell on a house already for sale opens the retract dialog instead, and its Yes
        // clears forSale.
        Scene.Do("click Sell(Clone)", "click GUI/SellBuildingRetract(Clone)/Yes");
        Assert.False(player.house.forSale);
    }

    [Fact]
    public void J27_PeopleWindowsListRelationsAndFamilyTree()
    {
        Scene.NewGame();
        Scene.Do("run 15");
        CharacterBase villager = Object.FindObjectsOfType<AIManager>().First(c => c.age > 5 && !c.dead);
        // The relationship is raised by 40 before People is opened; the list must then hold the
        // villager's line.
        GameObject.FindWithTag("Player").GetComponent<RelationshipManager>().ChangeRelationship(villager.gameObject, 40);
        // The expected line joins the first name and the family name with a blank line between
        // them.
        string shown = "Text: " + villager.firstName + "\n\n" + villager.family.name;
        Scene.Do("click People");
        Assert.Contains(shown, Host.Show(GameObject.Find("GUI/People(Clone)")));

        // A click on the listed person selects them; their family tree shows them among their siblings.
        Scene.Do("click RelationshipPerson(Clone)", "run 1", "click FamilyTree(Clone)");
        Assert.Contains(shown, Host.Show(GameObject.Find("GUI/Family(Clone)/Viewport/Content/You")));
    }
}

public class EmployerTests
{
    [Fact]
    public void FireFromTheBuildingsBarThenTheHireWindowPausesUntilClosed()
    {
        Scene.NewGame("choose StartMoney 3");
        Scene.Do("run 15");
        // Only a business that already has staff qualifies, so there is a worker to fire.
        Work bakehouse = Object.FindObjectsOfType<Work>().First(w => w.employees.Count > 0 && w.GetComponent<Building>().buildingType == Building.types.Business);
        // Its owner puts it up for sale.
        bakehouse.GetComponent<Building>().forSale = true;
        Scene.Do("click " + bakehouse.name, "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        // The first employee is taken after the purchase; the assertions below check this same
        // object.
        GameObject worker = bakehouse.employees[0];

        // The workplace's slot in the buildings bar holds an icon per worker: a click selects the worker.
        Transform slot = GameObject.Find("GUI/Interface/MyBuildings").transform.Cast<Transform>().Last();
        Host.Click(slot.Find("Related/BuildingSlotRelated(Clone)").gameObject);
        Scene.Do("run 1", "click FireEmployee(Clone)");
        Assert.DoesNotContain(worker, bakehouse.employees);
        // Firing must clear both sides: the workplace's list and the worker's jobLocWork.
        Assert.NotSame(bakehouse, worker.GetComponent<CharacterBase>().jobLocWork);

        Scene.Do("click " + bakehouse.name, "run 1", "click HireEmployee(Clone)");
        // The hire window stops time with scale 0, and only its Close brings it back to 1.
        Assert.Equal(0, Time.timeScale);
        Scene.Do("click GUI/Hire(Clone)/Close");
        Assert.Equal(1, Time.timeScale);
    }
}
