using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProductionTests : IDisposable
{
    public void Dispose() { Engine.frameStep = 0.1f; }

    // A staffed workshop (the Bakehouse or the Tavern) put up for sale and bought by the player, with the short day and
    // 10000 start money, and flour and barley in its storage for bread or ale; then longer frames to keep it fast.
    static Production BuyStaffedWorkshop()
    {
        Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 15");
        Work work = UnityEngine.Object.FindObjectsOfType<Work>().First(w => w.employees.Count > 0 && (w.name == "Bakehouse" || w.name == "Tavern"));
        // Its owner puts it up for sale.
        work.GetComponent<Building>().forSale = true;
        Scene.Do("click " + work.name, "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        work.GetComponent<Inventory>().AddItem("Barley Flour", 10);
        work.GetComponent<Inventory>().AddItem("Barley", 10);
        Engine.frameStep = 0.5f;
        return work.GetComponent<Production>();
    }

    [Fact]
    public void J10_AWorkshopTurnsItsInputsIntoGoodsOverAShift()
    {
        Production workshop = BuyStaffedWorkshop();
        string item = workshop.canProduce[0], input = item == "Bread" ? "Barley Flour" : "Barley";
        // Into the shift (8:30 is 123 s after the 4:48 start); the worker is set to the item and walks there.
        Scene.Do("run 110");
        workshop.AddWorker(item, workshop.work.employees[0]);
        Assert.Equal(item, workshop.work.employees[0].GetComponent<AIManager>().action);
        Scene.Do("run 250");

        // Each batch takes 2 of the input (held while it is made) and gives 4 of the item (less what villagers
        // bought); at 17:00 the player's job is paused, not cancelled, and keeps what it holds.
        int made = 10 - workshop.inventory.CheckItemCount(input) - workshop.heldItems.Sum(h => h.quantity);
        Assert.InRange(made, 4, 8);
        Assert.InRange(workshop.inventory.CheckItemCount(item), made, 2 * made);
        Scene.Do("run 60");
        Assert.False(workshop.work.productionStarted);
        Assert.True(workshop.currentProduction.Single().paused);
        Assert.Equal(2, workshop.heldItems.Single().quantity);
    }

    [Fact]
    public void APausedJobResumesWithTheTimeItHadLeft()
    {
        Production workshop = BuyStaffedWorkshop();
        Scene.Do("run 110");
        workshop.AddWorker(workshop.canProduce[0], workshop.work.employees[0]);
        Scene.Do("run 30");
        ItemProduction job = workshop.currentProduction.Single();
        job.PauseItem();
        Scene.Do("run 5");
        float left = job.timeLeft;
        Assert.True(left < job.baseTime * 800 / 1300 - 5);
        job.ResumeItem();
        Scene.Do("run 2");
        Assert.False(job.paused);
        Assert.InRange(job.timeLeft, left - 5, left);
    }

    [Fact]
    public void AWorkerWhoFindsNoFreeWorkPointStaysUntilOneIsFree()
    {
        Production workshop = BuyStaffedWorkshop();
        Scene.Do("run 110");
        // Every work point taken (as one is left taken when a talk partner's reset clears a worker's hold on it).
        Transform[] points = workshop.transform.Find("WorkPoints").Cast<Transform>().ToArray();
        foreach (Transform p in points) p.tag = "InUse";
        AIManager worker = workshop.work.employees[0].GetComponent<AIManager>();
        workshop.AddWorker(workshop.canProduce[0], worker.gameObject);
        Scene.Do("run 5");
        points[2].tag = "Free";
        for (int i = 0; i < 40 && worker.interaction != points[2]; i++) Scene.Do("run 1");
        Assert.Same(points[2], worker.interaction);
    }

    [Fact]
    public void AnEventModifierEndsAfterItsTimeThoughABatchIsDoneMeanwhile()
    {
        Production workshop = BuyStaffedWorkshop();
        Scene.Do("run 110");
        workshop.AddWorker(workshop.canProduce[0], workshop.work.employees[0]);
        Scene.Do("run 30");
        ItemProduction job = workshop.currentProduction.Single();
        // As a production event does: faster for 60 s, in which the batch is finished and the next one begun.
        job.ApplyEventMod(1.5f, 60);
        Scene.Do("run 70");
        Assert.True(workshop.inventory.CheckItemCount(workshop.canProduce[0]) > 0);
        Assert.Equal(1f, job.eventMod);
    }

    [Fact]
    public void J11_AVillagerBuysAndSellsAtTheMarketWithMoneyMovingBothWays()
    {
        Town town = Scene.NewGame();
        Scene.Do("run 5");
        Market market = town.GetComponentInChildren<Market>();
        Inventory stock = market.GetComponent<Inventory>();
        CharacterBase villager = UnityEngine.Object.FindObjectsOfType<AIManager>().First(a => a.GetMoney() >= 200 && a.GetComponent<Inventory>().inventory.Count == 0);
        Inventory bag = villager.GetComponent<Inventory>();
        int money = villager.GetMoney(), wealth = town.wealth, fish = stock.CheckItemCount("Fish");

        // Bought at the market's price with its markup: the villager pays the town, the fish change hands.
        int buy = market.GetMarketPrice("Fish", true);
        bag.BuyGoods("Fish", 3, market.transform);
        Assert.Equal(3, bag.CheckItemCount("Fish"));
        Assert.Equal(fish - 3, stock.CheckItemCount("Fish"));
        Assert.Equal(money - 3 * buy, villager.GetMoney());
        Assert.Equal(wealth + 3 * buy, town.wealth);

        // Sold back at the price without markup, which the market pays the villager.
        int sell = market.GetMarketPrice("Fish");
        Assert.True(sell < buy);
        bag.SellAllGoods(market.transform);
        Assert.Equal(0, bag.CheckItemCount("Fish"));
        Assert.Equal(fish, stock.CheckItemCount("Fish"));
        Assert.Equal(money - 3 * buy + 3 * sell, villager.GetMoney());
    }

    [Fact]
    public void AnOpenMarketWindowDropsAStackThatAVillagerBuysOut()
    {
        Town town = Scene.NewGame();
        Scene.Do("run 5");
        Market market = town.GetComponentInChildren<Market>();
        Inventory stock = market.GetComponent<Inventory>();
        Scene.Do("click " + market.name, "run 1", "click InventoryButton(Clone)", "run 1");
        string item = stock.inventory[0].itemName;
        Assert.Contains("Text: " + item, Host.Show(GameObject.Find("GUI/Inventory(Clone)/Viewport/Content")));
        AIManager villager = UnityEngine.Object.FindObjectsOfType<AIManager>().OrderBy(a => a.GetMoney()).Last();
        villager.GetComponent<Inventory>().BuyGoods(item, stock.CheckItemCount(item), market.transform);
        Scene.Do("run 0.1");
        Assert.DoesNotContain("Text: " + item, Host.Show(GameObject.Find("GUI/Inventory(Clone)/Viewport/Content")));
    }

    [Fact]
    public void AnOpenMarketWindowEmptiesItsSlotsWhenTheMerchantCampMovesOn()
    {
        Scene.NewGame();
        Scene.Do("run 5");
        MerchantCamp camp = UnityEngine.Object.FindObjectsOfType<TradingPost>().First(t => t.travelingMerchant).allCamps[0];
        camp.gameObject.SetActive(true);
        Scene.Do("run 1");
        Market market = camp.GetComponentInChildren<Market>();
        Host.Click(market.gameObject);
        Scene.Do("run 1", "click InventoryButton(Clone)", "run 1");
        string item = market.GetComponent<Inventory>().inventory[0].itemName;
        Assert.Contains("Text: " + item, Host.Show(GameObject.Find("GUI/Inventory(Clone)/Viewport/Content")));
        // Its stock goes with it; the window's next pass shows no item left to pick up.
        camp.CloseCamp();
        Scene.Do("run 2.5");
        Assert.DoesNotContain("Text: " + item, Host.Show(GameObject.Find("GUI/Inventory(Clone)/Viewport/Content")));
    }

    [Fact]
    public void AStorehouseWithOneFreeSlotPaysOnlyForTheStackItTakes()
    {
        Town town = Scene.NewGame();
        Scene.Do("run 5");
        Inventory store = town.GetComponentsInChildren<Market>().First(m => m.CompareTag("Storehouse")).GetComponent<Inventory>();
        while (store.inventory.Count < store.maxInventory - 1) store.AddItem("Wheat", store.maxStack);
        CharacterBase villager = UnityEngine.Object.FindObjectsOfType<AIManager>().First(a => a.GetComponent<Inventory>().inventory.Count == 0);
        Inventory bag = villager.GetComponent<Inventory>();
        bag.AddItem("Wood", 20);
        bag.AddItem("Wood", 20);
        int money = villager.GetMoney(), price = store.GetComponent<Market>().GetMarketPrice("Wood"), wood = store.CheckItemCount("Wood");

        // Delivered at once, 40 wood need two slots: the one free slot takes 20, and 20 are paid for.
        store.BuyGoods("Wood", 40, villager.transform);
        Assert.Equal(wood + 20, store.CheckItemCount("Wood"));
        Assert.Equal(20, bag.CheckItemCount("Wood"));
        Assert.Equal(money + 20 * price, villager.GetMoney());
    }

    [Fact]
    public void ATavernWithNoOwnerOrStaffSellsAleAndTheTownIsPaid()
    {
        Town town = Scene.NewGame();
        Scene.Do("run 5");
        Work tavern = town.GetComponentsInChildren<Work>().First(w => w.CompareTag("Tavern"));
        tavern.GetComponent<Building>().primaryOwner = null;
        // Each let go (none hired in their place, as he looks for work).
        foreach (GameObject e in tavern.employees.ToList()) { tavern.hiring = false; tavern.Fire(e); }
        tavern.GetComponent<Inventory>().AddItem("Ale", 4);
        CharacterBase villager = UnityEngine.Object.FindObjectsOfType<AIManager>().First(a => a.GetMoney() >= 100 && a.GetComponent<Inventory>().inventory.Count == 0);
        int money = villager.GetMoney(), wealth = town.wealth;

        // Bought to eat there, at Ale's base price (12).
        villager.GetComponent<Inventory>().BuyGoods("Ale", 1, tavern.transform, null, true, false);
        Assert.Equal(1, villager.GetComponent<Inventory>().CheckItemCount("Ale"));
        Assert.Equal(money - 12, villager.GetMoney());
        Assert.Equal(wealth + 12, town.wealth);
    }

    [Fact]
    public void AWorkshopBuysSuppliesCostingOverTenThousandAtAMarket()
    {
        Town town = Scene.NewGame();
        Scene.Do("run 5");
        Production workshop = town.GetComponentsInChildren<Production>().First(p => p.name == "Bakehouse");
        Market market = town.GetComponentInChildren<Market>();
        List<InventoryItem> supplies = new List<InventoryItem> { new InventoryItem("Wheat", 2000), new InventoryItem("Barley", 2000) };
        Assert.True(market.GetMarketPrice("Wheat", true) * 2000 + market.GetMarketPrice("Barley", true) * 2000 >= 10000);
        Assert.NotNull(workshop.FindBestPrice(supplies, true));
    }

    [Fact]
    public void MarketPricesFollowStockAndASoldOutItemCostsItsScarcityPrice()
    {
        Market market = Scene.NewGame().GetComponentInChildren<Market>();
        Inventory stock = market.GetComponent<Inventory>();
        // Ale's base price is 12 (textData/prices); the market holds none: 1.5 times base, and 1.15 times that to buy.
        Assert.Equal(0, stock.CheckItemCount("Ale"));
        Assert.Equal(18, market.GetMarketPrice("Ale"));
        Assert.Equal(21, market.GetMarketPrice("Ale", true));
        // 20 in stock is the base price, 40 halves it, 10 would double it but stays at 1.5 times base.
        stock.AddItem("Ale", 20);
        Assert.Equal(12, market.GetMarketPrice("Ale"));
        stock.AddItem("Ale", 20);
        Assert.Equal(6, market.GetMarketPrice("Ale"));
        stock.RemoveItem("Ale", 30);
        Assert.Equal(18, market.GetMarketPrice("Ale"));
    }
}
