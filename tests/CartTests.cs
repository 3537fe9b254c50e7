using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class CartTests : IDisposable
{
    public void Dispose() { Engine.frameStep = 0.1f; }

    const string Workers = "GUI/Inventory(Clone)/Workers(Clone)/Viewport/Content/";

    static Cart CartOf(string building) { return Object.FindObjectsOfType<Cart>().First(c => c.building.name == building); }

    static Inventory Market() { return GameObject.Find("Ashford Market").GetComponent<Inventory>(); }

    // A driver under 45, whom no old-age roll takes when the cart lets them go.
    static GameObject Driver() { return Object.FindObjectsOfType<AIManager>().First(a => a.age >= 16 && a.age < 45 && !a.dead).gameObject; }

    [Fact]
    public void J12_AWorkshopsCartTakesItsGoodsToTheMarketSellsThemAndComesHome()
    {
        Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 15");
        Work work = Object.FindObjectsOfType<Work>().First(w => w.carts.Count > 0 && w.GetComponent<Building>().forSale && w.GetComponent<Production>());
        Scene.Do("click " + work.name, "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        string item = work.GetComponent<Production>().canProduce[0];
        Inventory storage = work.GetComponent<Inventory>();
        storage.AddItem(item, 8);
        Cart cart = work.carts[0].GetComponent<Cart>();
        CharacterBase player = GameObject.FindWithTag("Player").GetComponent<CharacterBase>();

        // The cart gets a driver (as its slot in the workers panel gives one), and in the storage window the
        // goods go from the storage into the cart.
        GameObject driver = Driver();
        cart.AssignDriver(driver);
        Scene.Do("click " + work.name, "run 1", "click InventoryButton(Clone)", "run 3");
        Scene.Do("click GUI/Inventory(Clone)/Viewport/Content/InventoryIcon(Clone)#" + (storage.inventory.FindIndex(i => i.itemName == item) + 1),
            "click GUI/Inventory(Clone)/Small Inventory(Clone)/Viewport/Content/Small Inventory Section(Clone)/View/InventoryIcon(Clone)#1", "run 1");
        Assert.Equal(8, cart.GetComponent<Inventory>().CheckItemCount(item));

        // Send from the cart's panel closes the storage window and shows the route marker; Escape drops it.
        Scene.Do("click " + Workers + "CartSlot(Clone)/Cart", "run 1", "click Send(Clone)", "run 1");
        Assert.NotNull(GameObject.Find("LocationMarkerSub(Clone)"));
        Scene.Do("key Escape", "run 1", "click " + work.name, "run 1", "click InventoryButton(Clone)", "run 3");

        // The cart's selection panel: Quick Send, Offload & Return at the market.
        int money = player.GetMoney(), stock = Market().CheckItemCount(item);
        Scene.Do("click " + Workers + "CartSlot(Clone)/Cart", "run 1", "click QuickSend(Clone)", "run 1", "click TravelOption(Clone)/OffloadReturn");
        for (int i = 0; i < 30 && cart.GetComponent<Inventory>().inventory.Count > 0; i++) Scene.Do("run 1");
        Assert.Equal(stock + 8, Market().CheckItemCount(item));
        Assert.True(player.GetMoney() > money);

        // Home again the driver is let go.
        Scene.Do("run 30");
        Assert.True(Vector3.Distance(cart.transform.position, cart.homePos) <= 10);
        Assert.Null(cart.driver);
        Assert.NotEqual("Hauling", driver.GetComponent<AIManager>().action);
    }

    [Fact]
    public void ACartSentToBuyBringsTheGoodsHomeAndUnloadsThem()
    {
        Scene.NewGame();
        Scene.Do("run 5");
        Cart cart = CartOf("Tavern");
        Inventory home = cart.building.GetComponent<Inventory>();
        int stock = Market().CheckItemCount("Barley"), held = home.CheckItemCount("Barley");

        cart.AssignDriver(Driver());
        cart.TradeWith(Market().transform, true, new List<InventoryItem> { new InventoryItem("Barley", 4) });
        Scene.Do("run 40");
        Assert.Equal(stock - 4, Market().CheckItemCount("Barley"));
        Assert.Equal(held + 4, home.CheckItemCount("Barley"));
        Assert.Empty(cart.GetComponent<Inventory>().inventory);
        Assert.Null(cart.driver);
    }

    [Fact]
    public void AWoodcutterMadeTheCartsDriverBeforeHeSetsOffForATreeStaysOnTheCart()
    {
        Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 5", "click Woodcutting Hut", "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 120");
        Production hut = GameObject.Find("Woodcutting Hut").GetComponent<Production>();
        GameObject cutter = hut.work.employees[0];
        Cart cart = CartOf("Woodcutting Hut");

        // Set to Wood, he waits a moment before he walks to a tree; taken off it for the cart (as its slot in the
        // workers panel does) in that moment, he keeps the cart and is not sent to a tree.
        hut.AddWorker("Wood", cutter);
        hut.RemoveWorker("Wood", cutter);
        cart.AssignDriver(cutter);
        Scene.Do("run 5");
        Assert.Equal("Hauling", cutter.GetComponent<AIManager>().action);
        Assert.Same(cart.transform, cutter.GetComponent<AIManager>().interaction);
    }

    [Fact]
    public void CartTiersBringInThePonyThenTheHorseThatDrivesTheCart()
    {
        Scene.NewGame();
        Scene.Do("run 5");
        Cart cart = CartOf("Bakehouse");
        Inventory load = cart.GetComponent<Inventory>();

        // Levels 2 and 3: the small cart, then the big one with its pony as driver.
        load.UpgradeInventory();
        load.UpgradeInventory();
        Assert.Equal("Big Cart", cart.name);
        Assert.Same(cart.pony, cart.driver);
        Assert.Equal(cart.building.buildingID + "_" + cart.cartID + "_Horse", cart.pony.GetComponent<AnimalManager>().uniqueID);
        cart.ReleaseDriver();
        Scene.Do("run 2");
        Assert.Same(cart.pony, cart.driver);

        // Level 5: the large cart and its horse; the horse drives it to market and home.
        load.UpgradeInventory();
        load.UpgradeInventory();
        Assert.Equal("Large Cart", cart.name);
        Assert.Same(cart.horse, cart.driver);
        Assert.Equal(3.2f, cart.GetComponent<UnityEngine.AI.NavMeshAgent>().speed);
        load.AddItem("Bread", 6);
        int stock = Market().CheckItemCount("Bread");
        cart.TradeWith(Market().transform);
        Scene.Do("run 40");
        Assert.Equal(stock + 6, Market().CheckItemCount("Bread"));
        Assert.True(Vector3.Distance(cart.transform.position, cart.homePos) <= 10);
        Assert.Same(cart.horse, cart.driver);
    }

    [Fact]
    public void AStuckCartGivesUpAfterEightTriesAndIsWarpedHome()
    {
        Scene.NewGame();
        Scene.Do("run 5");
        Cart cart = CartOf("Tavern");
        cart.AssignDriver(Driver());
        cart.GetComponent<UnityEngine.AI.NavMeshAgent>().speed = 0;
        cart.TradeWith(Market().transform);
        Scene.Do("run 15");
        Assert.NotNull(cart.driver);
        Scene.Do("run 45");
        Assert.Null(cart.driver);
        Assert.Equal(cart.homePos, cart.transform.position);
    }

    [Fact]
    public void ATradingPostLeavesOutTheBuyingDealItsCartIsAlreadyMaking()
    {
        Scene.NewGame("choose DayLength 1");
        Engine.frameStep = 0.5f;
        TradingPost post = Object.FindObjectOfType<TradingPost>();
        Market().AddItem("Wheat", 40);
        Market().AddItem("Iron", 40);
        post.GetComponent<Work>().carts[0].GetComponent<Cart>().toBuy.Add(new InventoryItem("Wheat", 20));

        // Trading starts with the shift; the first pass lists the market's surplus of iron but not the wheat on order.
        Scene.Do("run 120");
        for (int i = 0; i < 30 && post.goodBuyingDeals.Count == 0; i++) Scene.Do("run 5");
        Assert.Contains(post.goodBuyingDeals, d => d.EndsWith("_Iron"));
        Assert.DoesNotContain(post.goodBuyingDeals, d => d.EndsWith("_Wheat"));
    }

    [Fact]
    public void AMerchantCampStaysUntilTheOppositeSeasonAndOpensAgainStocked()
    {
        Scene.NewGame("choose DayLength 1", "choose SeasonLength 2");
        Engine.frameStep = 1f;
        MerchantCamp camp = Object.FindObjectsOfType<TradingPost>().First(t => t.travelingMerchant).allCamps[0];
        DynamicWeather weather = Object.FindObjectOfType<DynamicWeather>();
        Inventory stock = camp.GetComponentInChildren<Market>(true).GetComponent<Inventory>();

        // Opened in spring (as the travelling merchant opens it), it stocks its market and closes when autumn comes.
        camp.gameObject.SetActive(true);
        Scene.Do("run 1");
        Assert.Equal("Autumn", camp.closingSeason);
        Assert.NotEmpty(stock.inventory);
        Assert.NotEmpty(camp.GetComponent<Town>().families);
        for (int i = 0; i < 60 && camp.gameObject.activeSelf; i++) Scene.Do("run 50");
        Assert.False(camp.gameObject.activeSelf);
        Assert.Equal("Autumn", weather.season.ToString());
        Assert.Empty(stock.inventory);
        Assert.DoesNotContain(stock.GetComponent<Work>().employees, e => e == null);

        // Opened again it picks its new closing season, restocks and brings its people back.
        camp.gameObject.SetActive(true);
        Scene.Do("run 2");
        Assert.Equal("Spring", camp.closingSeason);
        Assert.NotEmpty(stock.inventory);
        Assert.NotEmpty(camp.GetComponent<Town>().families);
    }

    [Fact]
    public void AVillagerWaylayingByTheRoadStopsWatchingWhenHeGoesForACartWhichIsLetGoIfItLostItsDriverMeanwhile()
    {
        Scene.NewGame();
        Scene.Do("run 5");
        Cart cart = CartOf("Tavern");
        Vector3 road = Vector3.Lerp(cart.homePos, Market().transform.position, 0.5f);
        foreach (GameObject guard in GameObject.FindGameObjectsWithTag("Guard")) guard.GetComponent<CharacterNav>().nav.Warp(new Vector3(100, 0, -90));
        // A villager under orders (as a career thief's) lies in wait by the road; a loaded cart passes.
        GameObject driver = Driver();
        AIManager thief = Object.FindObjectsOfType<AIManager>().First(a => a.age >= 16 && !a.CompareTag("Guard") && !a.jobLocWork && a.gameObject != driver
            && a.property.Count == 0);
        thief.ResetCharacter("All");
        thief.gameObject.AddComponent<AIPlayerControl>().actionLocation = road;
        thief.NavigateTo(road, 0, "Waylay");
        Scene.Do("run 10");
        cart.AssignDriver(driver);
        cart.GetComponent<Inventory>().AddItem("Bread", 6);
        cart.TradeWith(Market().transform);
        for (int i = 0; i < 20 && thief.action != "Waylay Target"; i++) Scene.Do("run 0.5");
        // He runs for it, and the cart lets its driver go (as it does home) before he is there.
        cart.ReleaseDriver();
        for (int i = 0; i < 20 && !cart.beingWaylayed; i++) Scene.Do("run 0.5");
        // He is on the cart, and his watch is over (a new one starts when he is back at the spot): watches do not pile up.
        Assert.Equal("Waylay Target", thief.action);
        Assert.Empty(thief.GetComponents<Waylay>());

        // The cart is let go after its 20 s: given a driver and sent again, it moves.
        Scene.Do("run 21");
        Assert.False(cart.beingWaylayed);
        Vector3 from = cart.transform.position;
        cart.AssignDriver(Driver());
        cart.TradeWith(Market().transform);
        Scene.Do("run 5");
        Assert.True(Vector3.Distance(cart.transform.position, from) > 5);
    }

    [Fact]
    public void AThiefSentToAshfordsWaylayBendRobsALoadedCartOnTheRoadToTheMarket()
    {
        Scene.NewGame("choose DayLength 1");
        Engine.frameStep = 1;
        Thieves thieves = GameObject.Find("Ashford").GetComponent<Thieves>();
        Transform bend = thieves.waylayLocations.Single();
        CharacterBase thief = null;
        for (int i = 0; i < 120 && !thief; i++)
        {
            Scene.Do("run 5");
            thief = thieves.thieves.Cast<Transform>().Select(t => t.GetComponent<CharacterBase>())
                .FirstOrDefault(c => c.action == "Waylay" && c.jobLocation == bend && Vector3.Distance(c.transform.position, bend.position) < 1);
        }
        Assert.NotNull(thief);

        // A loaded cart from the Flour Mill to the market passes the bend: he goes for it and takes its goods.
        foreach (GameObject guard in GameObject.FindGameObjectsWithTag("Guard")) guard.GetComponent<CharacterNav>().nav.Warp(new Vector3(100, 0, -90));
        Cart cart = CartOf("Flour Mill");
        cart.AssignDriver(Driver());
        cart.GetComponent<Inventory>().AddItem("Flour", 6);
        cart.TradeWith(Market().transform);
        for (int i = 0; i < 60 && cart.GetComponent<Inventory>().inventory.Count > 0; i++) Scene.Do("run 0.5");
        Assert.True(cart.beingWaylayed);
        Assert.Equal(6, thief.currentPack.GetComponent<Inventory>().CheckItemCount("Flour"));
    }

    [Fact]
    public void AWaylayerByTheRoadRobsALoadedCartThatPasses()
    {
        Scene.NewGame();
        Scene.Do("run 5");
        Cart cart = CartOf("Tavern");
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        Vector3 road = Vector3.Lerp(cart.homePos, Market().transform.position, 0.5f);

        // The player lies in wait half way along the tavern cart's road to the market (Waylay in the anywhere menu).
        Scene.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "point {0} 0 {1}", road.x, road.z),
            "hold Mouse1", "run 0.8", "release Mouse1", "run 0.3", "click Action-Waylay(Clone)", "run 20");
        Assert.Equal("Waylay", player.action);

        // The cart sets off loaded with bread (no guard on the rounds in sight to stop it): it is stopped, its driver cowers and the bread goes into the player's pack.
        int stock = Market().CheckItemCount("Bread");
        foreach (GameObject guard in GameObject.FindGameObjectsWithTag("Guard")) guard.GetComponent<CharacterNav>().nav.Warp(new Vector3(100, 0, -90));
        cart.AssignDriver(Driver());
        cart.GetComponent<Inventory>().AddItem("Bread", 6);
        cart.TradeWith(Market().transform);
        for (int i = 0; i < 30 && cart.GetComponent<Inventory>().inventory.Count > 0; i++) Scene.Do("run 0.5");
        Assert.True(cart.beingWaylayed);
        Assert.Equal("Scared", cart.driver.GetComponent<CharacterBase>().anim.state);
        Assert.Empty(cart.GetComponent<Inventory>().inventory);
        Assert.Equal(6, player.currentPack.GetComponent<Inventory>().CheckItemCount("Bread"));
        Assert.Null(player.GetComponent<Waylay>());

        // Let go after 20 s, the empty cart turns home without reaching the market.
        Scene.Do("run 30");
        Assert.False(cart.beingWaylayed);
        Assert.True(Vector3.Distance(cart.transform.position, cart.homePos) <= 10);
        Assert.Null(cart.driver);
        Assert.Equal(stock, Market().CheckItemCount("Bread"));
    }
}
