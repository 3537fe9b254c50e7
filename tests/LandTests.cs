using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LandTests : IDisposable
{
    public void Dispose() { Engine.frameStep = 0.1f; }

    static GameTime Clock() { return GameObject.Find("Game").GetComponent<GameTime>(); }

    static void Buy(string building)
    {
        Scene.Do("click " + building, "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
    }

    // A short day and a season a day long; the player buys the farm, lets its staff go and hires a worker let go from
    // another workshop (no other workplace hiring meanwhile, so that none takes him first).
    static Work StaffedFarm()
    {
        Town town = Scene.NewGame("choose DayLength 1", "choose StartMoney 3", "choose SeasonLength 2");
        Scene.Do("run 15");
        Buy("Farm");
        Work farm = GameObject.Find("Farm").GetComponent<Work>();
        Work other = town.GetComponentsInChildren<Work>().First(w => w != farm && w.GetComponent<Production>() && w.employees.Count > 0);
        GameObject worker = other.employees[0];
        foreach (Work w in town.GetComponentsInChildren<Work>()) w.hiring = false;
        foreach (GameObject e in farm.employees.ToList()) farm.Fire(e);
        other.Fire(worker);
        farm.Hire(worker);
        return farm;
    }

    [Fact]
    public void J13_AFieldSownInSpringGrowsOvernightAndIsHarvestedInSummer()
    {
        Work farm = StaffedFarm();
        GameObject farmer = farm.employees.Single();
        Field field = farm.transform.Find("Field").GetComponent<Field>();
        DynamicWeather weather = UnityEngine.Object.FindObjectOfType<DynamicWeather>();

        // The field is sown with wheat through its selection panel; the farmer is set to wheat in the working hours.
        Scene.Do("click Farm/Field", "run 1", "click ProduceSelect(Clone)", "choose GUI/Field(Clone)/Dropdown 1", "click GUI/Field(Clone)/Button", "run 1");
        Assert.Equal(Field.resources.Wheat, field.resource);
        while (Clock().GetHour() < 9) Scene.Do("run 5");
        farm.GetComponent<Production>().AddWorker("Wheat", farmer);
        Scene.Do("run 60");
        Assert.Equal("Growing Crop", farm.GetComponentInChildren<ItemProduction>().productionState);
        Assert.InRange(field.growth, 0.01f, 0.5f);

        // The crop grows on through the night into summer, then the farmer's work harvests ten wheat.
        while (field.growingCrop) Scene.Do("run 10");
        Assert.Equal(DynamicWeather.seasons.Summer, weather.season);
        Inventory store = farm.GetComponent<Inventory>();
        for (int i = 0; i < 120 && store.CheckItemCount("Wheat") == 0; i++)
        {
            Scene.Do("run 10");
            if (!farm.GetComponentInChildren<ItemProduction>() && Clock().GetHour() >= 9 && Clock().GetHour() < 16) farm.GetComponent<Production>().AddWorker("Wheat", farmer);
        }
        Assert.InRange(store.CheckItemCount("Wheat"), 1, 10);
        Assert.Equal(1, field.transform.Find("Crops/Wheat Crop").localScale.y, 2);
    }

    [Fact]
    public void AFieldJobResumedWhileItsCropGrowsIsWorkedAtItsOwnPaceOnceGrown()
    {
        Work farm = StaffedFarm();
        Field field = farm.transform.Find("Field").GetComponent<Field>();
        Scene.Do("click Farm/Field", "run 1", "click ProduceSelect(Clone)", "choose GUI/Field(Clone)/Dropdown 1", "click GUI/Field(Clone)/Button", "run 1");
        while (Clock().GetHour() < 9) Scene.Do("run 5");
        farm.GetComponent<Production>().AddWorker("Wheat", farm.employees.Single());
        Scene.Do("run 30");
        ItemProduction job = farm.GetComponentInChildren<ItemProduction>();

        // Paused and resumed while the crop grows (as over a night), then the crop is grown: one second a tick.
        job.PauseItem();
        job.ResumeItem();
        field.growth = 1;
        Scene.Do("run 1");
        Assert.Equal("Being Produced", job.productionState);
        float left = job.timeLeft;
        Scene.Do("run 10");
        Assert.InRange(left - job.timeLeft, 5, 13);
    }

    [Fact]
    public void J13_ACorralIsRestockedWithTheAnimalsChosenWhichRoamAndFleeFromPeople()
    {
        StaffedFarm();
        Corral corral = GameObject.Find("Farm/Corral").GetComponent<Corral>();
        Scene.Do("click Farm/Corral", "run 1", "click ProduceSelect(Clone)", "choose GUI/Corral(Clone)/Dropdown 2", "click GUI/Corral(Clone)/Button", "run 1");
        AnimalManager[] sheep = corral.GetComponentsInChildren<AnimalManager>();
        Assert.Equal(Corral.resources.Sheep, corral.resource);
        Assert.Equal(3, sheep.Length);
        Assert.All(sheep, s => Assert.True(s.enabled && s.animalName != "" && s.uniqueID.Contains("_Sheep_Sheep")));

        // Restocked with cows, the sheep are gone; the cows roam about the corral.
        Scene.Do("click Farm/Corral", "run 1", "click ProduceSelect(Clone)", "choose GUI/Corral(Clone)/Dropdown 1", "click GUI/Corral(Clone)/Button", "run 1");
        Assert.All(sheep, s => Assert.True(s == null));
        AnimalManager cow = corral.GetComponentsInChildren<AnimalManager>().First();
        Vector3 start = cow.transform.position;
        Scene.Do("run 30");
        Assert.NotEqual(start, cow.transform.position);
        Assert.True(Vector3.Distance(corral.transform.position, cow.transform.position) < 10);

        // A person walking up makes it run off.
        GameObject.FindWithTag("Player").GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(cow.transform.position + Vector3.right);
        Scene.Do("run 0.5");
        Assert.False(cow.GetComponent<SphereCollider>().enabled);
        Assert.Equal(cow.runSpeed, cow.GetComponent<UnityEngine.AI.NavMeshAgent>().speed);
    }

    [Fact]
    public void APigJobWhoseCarcassesDoNotFitEndsWithoutAddingHides()
    {
        Work farm = StaffedFarm();
        GameObject farmer = farm.employees.Single();
        Inventory store = farm.GetComponent<Inventory>();
        Scene.Do("click Farm/Corral", "run 1", "click ProduceSelect(Clone)", "choose GUI/Corral(Clone)/Dropdown 3", "click GUI/Corral(Clone)/Button", "run 1");
        while (Clock().GetHour() < 9) Scene.Do("run 5");
        farm.GetComponent<Production>().AddWorker("Pig Hide & Carcass", farmer);
        Scene.Do("run 10");
        Assert.NotNull(farm.GetComponentInChildren<ItemProduction>());

        // 19 carcasses not yet collected and every other slot full: the batch's 2 carcasses do not fit, and the
        // job ends there.
        store.AddItem("Carcass", 19);
        while (store.inventory.Count < store.maxInventory) store.AddItem("Wheat", store.maxStack);
        Engine.frameStep = 0.5f;
        for (int i = 0; i < 40 && farm.GetComponentInChildren<ItemProduction>(); i++) Scene.Do("run 10");
        Assert.Null(farm.GetComponentInChildren<ItemProduction>());
        Assert.Equal(0, store.CheckItemCount("Hide"));
    }

    [Fact]
    public void J14_ThePlayerBuysAFarmUpgradesItAndRepairsItWithMoneyMoving()
    {
        Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 15");
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        Building farm = GameObject.Find("Farm").GetComponent<Building>();
        Buy("Farm");
        Assert.Equal(7500, player.GetMoney());
        Assert.Same(player.gameObject, farm.primaryOwner);
        Assert.Contains(farm, player.property);
        Assert.False(farm.forSale);

        // The upgrades window: another field (1000) is switched on and handed out, shepherd dogs (400) come to the corral.
        string upgrade = "GUI/Upgrades(Clone)/Sections/Building/Scroll View/Viewport/Content/UpgradeBuilding(Clone)#";
        Scene.Do("click Upgrades(Clone)", "click " + upgrade + "1/Upgrade", "click GUI/Upgrades(Clone)/UpgradeConfirm/Panel/Yes", "run 1",
            "click " + upgrade + "3/Upgrade", "click GUI/Upgrades(Clone)/UpgradeConfirm/Panel/Yes", "run 1", "click GUI/Upgrades(Clone)/Cancel");
        Assert.Equal(6100, player.GetMoney());
        Assert.Equal(2, farm.GetComponent<Farm>().fields.Count);
        Assert.True(((Transform)farm.GetComponent<Farm>().fields[1]).gameObject.activeInHierarchy);
        AnimalManager dog = farm.transform.Find("Corral/Shepherd Dog").GetComponent<AnimalManager>();
        Assert.Equal("CompanionPlayer", dog.tag);

        // Fire damage leaves it useless and shut; Repair on the selection panel costs 10 a point and opens it again.
        farm.damagedState = 30;
        Scene.Do("run 1");
        Assert.True(farm.useless);
        Assert.False(farm.GetComponent<Work>().enabled);
        Assert.True(dog.dead);
        Scene.Do("click Farm", "run 1", "click Repair(Clone)", "click GUI/RepairBuilding(Clone)/Yes", "run 1");
        Assert.Equal(5800, player.GetMoney());
        Assert.False(farm.useless);
        Assert.True(farm.GetComponent<Work>().enabled);
        Assert.Equal("Business", farm.tag);
        Assert.False(dog.dead);
    }

    [Fact]
    public void TheMillHorseTheMinesSurveyingRangeAndTheStorageCellarAreOfferedAndDoTheirWork()
    {
        Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 15");
        GameObject.FindWithTag("Player").GetComponent<Player>().SetMoney(50000);
        // (No stable within 80 units of the mill.)
        GameObject.FindWithTag("Stable").transform.position = new Vector3(0, 0, -300);
        string upgrade = "GUI/Upgrades(Clone)/Sections/Building/Scroll View/Viewport/Content/UpgradeBuilding(Clone)#";
        string[] buy = { "Flour Mill 1", "Mine 1", "House 3" };
        foreach (string b in buy)
        {
            string name = b.Substring(0, b.LastIndexOf(' '));
            // (A house whose family puts it up for sale.)
            GameObject.Find(name).GetComponent<Building>().forSale = true;
            Buy(name);
            Scene.Do("click Upgrades(Clone)", "click " + upgrade + b.Substring(b.LastIndexOf(' ') + 1) + "/Upgrade", "click GUI/Upgrades(Clone)/UpgradeConfirm/Panel/Yes", "run 1",
                "click GUI/Upgrades(Clone)/Cancel");
        }
        // The horse turns the mill with one miller; the mine finds ore four times as far; the cellar stores more.
        Building mill = GameObject.Find("Flour Mill").GetComponent<Building>();
        Assert.NotNull(mill.transform.Find("Horse"));
        Assert.Equal(1, mill.GetComponent<Work>().employeeLimit);
        Assert.Equal(80, GameObject.Find("Mine").GetComponent<Mine>().miningRange);
        Building house = GameObject.Find("House").GetComponent<Building>();
        Assert.Contains("Storage Cellar", house.activeUpgrades);
        Assert.Equal(5, house.GetComponent<Inventory>().maxInvLevel);
        // With no stable near, the horse roams by the mill's CartPos.
        Scene.Do("run 5");
        Vector3 cartPos = mill.transform.Find("CartPos").position, horse = mill.transform.Find("Horse").position;
        Assert.NotEqual(cartPos, horse);
        Assert.InRange(Vector3.Distance(cartPos, horse), 0, 4);
    }

    [Fact]
    public void AHouseThePlayerPutsUpForSaleIsBoughtByAVillagerAndThePlayerMovesToTheBunkhouse()
    {
        Scene.NewGame();
        Scene.Do("run 15");
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        Building house = player.house;
        Host.Click(house.gameObject);
        Scene.Do("run 1", "click Sell(Clone)", "click GUI/SellBuilding(Clone)/Yes", "run 1");
        Assert.True(house.forSale);

        // A villager buys it as AIManager's house hunt does: the price changes hands, and the player, with no other house,
        // is rehoused in the bunkhouse.
        AIManager buyer = UnityEngine.Object.FindObjectsOfType<AIManager>().OrderByDescending(a => a.GetMoney()).First();
        int money = player.GetMoney(), buyerMoney = buyer.GetMoney();
        house.BuyBuilding(buyer.transform);
        Assert.Equal(money + house.price, player.GetMoney());
        Assert.Equal(buyerMoney - house.price, buyer.GetMoney());
        Assert.DoesNotContain(house, player.property);
        Assert.Contains(house, buyer.property);
        Assert.Same(buyer.family.gameObject, house.family);
        Assert.Equal("Bunkhouse", player.house.name);
    }

    [Fact]
    public void ABurntDownHouseIsRebuiltThroughABuildingSiteForHalfItsPrice()
    {
        Scene.NewGame();
        Scene.Do("run 15");
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        Building house = player.house;
        int sibling = house.transform.GetSiblingIndex();

        // Burnt to rubble, as a fire that is not put out leaves it.
        house.damagedState = 100;
        house.gameObject.AddComponent<Fire>().TurnToRubble();
        Scene.Do("run 1");
        Assert.True(house.destroyed);
        int money = player.GetMoney();
        Host.Click(house.gameObject);
        Scene.Do("run 1", "click Rebuild(Clone)", "click GUI/RebuildBuilding(Clone)/Yes", "run 1");
        Assert.Equal(money - house.price / 2, player.GetMoney());
        Assert.NotNull(house.transform.Find("Building Site"));

        // The site counts the damage down; then a new house of the same kind stands in its place, still the player's.
        Scene.Do("run 75");
        Building rebuilt = house.transform.parent.GetChild(sibling).GetComponent<Building>();
        Assert.NotSame(house, rebuilt);
        Assert.Equal(house.buildingName, rebuilt.name);
        Assert.Same(player.gameObject, rebuilt.primaryOwner);
        Assert.Contains(rebuilt, player.property);
        Assert.DoesNotContain(house, player.property);
        Assert.False(house.gameObject.activeSelf);
        Assert.Equal(rebuilt.GetBuildingID(), rebuilt.buildingID);
    }

    [Fact]
    public void ADamagedCityBuildingShutsUntilItsDamageIsGone()
    {
        Town town = Scene.NewGame();
        Scene.Do("run 15");
        Building well = GameObject.Find("Well").GetComponent<Building>();
        string tag = well.tag;
        well.damagedState = 10;
        Scene.Do("run 1");
        Assert.True(well.useless);
        Assert.False(well.GetComponent<Work>().enabled);
        Assert.Equal("Untagged", well.tag);
        well.damagedState = 0;
        Scene.Do("run 1");
        Assert.False(well.useless);
        Assert.True(well.GetComponent<Work>().enabled);
        Assert.Equal(tag, well.tag);
    }

    [Fact]
    public void J13_TheMineFindsOreTheLumberCampTreesFruitTreesFollowTheSeasonsAndTheMillTurnsWhileWorked()
    {
        Scene.NewGame();
        // The mine knows the iron deposit within its range; the woodcutters' hut marks a terrain tree within 20.
        Mine mine = GameObject.Find("Mine").GetComponent<Mine>();
        Assert.Equal("Iron Deposit", mine.CheckResource("Iron Deposits").name);
        Assert.Null(mine.CheckResource("Gold Deposits"));
        LumberCamp camp = GameObject.Find("Woodcutting Hut").GetComponent<LumberCamp>();
        Transform tree = camp.GetTreePos();
        Assert.Equal("Tree Marker", tree.name);
        Assert.InRange(Vector3.Distance(camp.transform.position, tree.position), 5, 20);
        // A woodcutter sent to the hut's chopping block takes up the axe left in it and chops firewood there.
        AIManager cutter = camp.GetComponent<Work>().employees[0].GetComponent<AIManager>();
        Transform block = camp.transform.Find("Workspots/Chopping Block");
        cutter.ResetCharacter("ActionsOnly");
        cutter.interaction = block;
        cutter.NavigateTo(block.Find("Point").position, 1, "Firewood");
        for (int i = 0; i < 60 && cutter.anim.state != "Swing Axe"; i++) Scene.Do("run 1");
        Assert.False(block.Find("ToolDynamic").gameObject.activeSelf);
        Assert.Equal(block.Find("Point").position, cutter.transform.position);

        // Fruit trees lose their fruit in autumn (no longer picked) and bear again in spring.
        DynamicWeather weather = UnityEngine.Object.FindObjectOfType<DynamicWeather>();
        FruitTree fruitTree = UnityEngine.Object.FindObjectOfType<FruitTree>();
        weather.ChangeSeason();
        weather.ChangeSeason();
        Scene.Do("run 15");
        Assert.False(fruitTree.GetComponent<BoxCollider>().enabled);
        Assert.Null(fruitTree.GetComponent<MapOverviewObject>());
        weather.ChangeSeason();
        weather.ChangeSeason();
        Scene.Do("run 15");
        Assert.True(fruitTree.GetComponent<BoxCollider>().enabled);
        Assert.NotNull(fruitTree.GetComponent<MapOverviewObject>());

        // The mill's arms turn while a miller works it and stand still once stopped.
        Mill mill = GameObject.Find("Flour Mill").GetComponent<Mill>();
        Transform arms = mill.transform.Find("Arms");
        mill.StartAnimate();
        Scene.Do("run 1");
        Quaternion turned = arms.rotation;
        Assert.NotEqual(Quaternion.identity, turned);
        mill.StopAnimate();
        Scene.Do("run 1");
        Assert.Equal(turned, arms.rotation);
    }

    [Fact]
    public void AHouseDogBoughtAsAnUpgradeRaisesTheAlarmAtABurglar()
    {
        Scene.NewGame();
        Scene.Do("run 15");
        Building house = UnityEngine.Object.FindObjectsOfType<Building>().First(b => b.name == "House" && b.primaryOwner && b.primaryOwner.GetComponent<AIManager>());
        CharacterBase owner = house.primaryOwner.GetComponent<CharacterBase>();
        owner.SetMoney(1000);
        Assert.Equal(200, house.ApplyUpgrade("Pet Dog"));
        AnimalManager dog = house.transform.Find("House Dog").GetComponent<AnimalManager>();
        Scene.Do("run 1");
        Assert.Equal("Companion", dog.tag);
        Assert.Same(owner.transform, dog.animalOwner);

        // A burglar at work in sight of it: the dog runs at him, barks, and his deed goes on his record.
        AIManager burglar = UnityEngine.Object.FindObjectsOfType<AIManager>().First(a => a.gameObject != house.primaryOwner && !a.CompareTag("Guard") && a.age >= 16);
        burglar.ResetCharacter("ActionsOnly");
        burglar.nav.Warp(house.transform.position + new Vector3(4, 0, -4));
        burglar.action = "Break In";
        burglar.GetComponentInChildren<LineOfSight>().enabled = true;
        house.StartCoroutine(house.Alert(burglar.transform));
        Assert.Equal("Alert", dog.onArrival);
        for (int i = 0; i < 30 && !dog.GetComponent<AudioSource>().isPlaying; i++) Scene.Do("run 0.5");
        Assert.Contains("Break In", burglar.criminalRecord);
        Assert.True(dog.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void EachHousePicksItsWallsRoofAndTimberWithTheInsideWallsMatchingTheOutside()
    {
        Scene.NewGame();
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<CustomBuilding>());
        foreach (CustomBuilding house in UnityEngine.Object.FindObjectsOfType<CustomBuilding>())
        {
            Material[] mats = house.transform.Find("LOD0").GetComponent<MeshRenderer>().sharedMaterials;
            Assert.Contains(mats[0].name, new[] { "Plaster", "Wattle" });
            Assert.Equal(mats[0].name, house.transform.Find("Interior").GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.Contains(mats[1].name, new[] { "Straw", "Thatch" });
            Assert.Equal(mats[1].name, mats[2].name);
            Assert.Contains(mats[3].name, new[] { "Ash", "Oak" });
        }
    }
}
