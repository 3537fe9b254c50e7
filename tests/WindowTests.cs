using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WindowTests
{
    static string TextOf(Transform t, string path) { return t.Find(path).GetComponent<Text>().text; }

    // The held stack is dropped on the first slot of the named person's section in the Small Inventory panel.
    static GameObject SectionSlot(string person)
    {
        return GameObject.Find("GUI/Inventory(Clone)/Small Inventory(Clone)/Viewport/Content").transform.Cast<Transform>()
            .First(s => TextOf(s, "Text") == person).Find("View").GetChild(0).gameObject;
    }

    [Fact]
    public void J25_BuyingFromTheMarketWindowMovesGoodsAndMoneyBothWays()
    {
        Town town = Scene.NewGame("choose StartMoney 3");
        Scene.Do("run 15");
        Player player = GameObject.FindWithTag("Player").GetComponent<Player>();
        Inventory market = town.GetComponentInChildren<Market>().GetComponent<Inventory>();
        player.transform.position = market.transform.position + new Vector3(3, 0, 0);
        Scene.Do("click " + market.name, "run 1", "click InventoryButton(Clone)", "run 1");

        // The first stack, with its count and prices, is picked up, two fewer, and dropped on the player.
        Transform stack = GameObject.Find("GUI/Inventory(Clone)/Viewport/Content").transform.GetChild(0);
        string item = TextOf(stack, "Detail/Text");
        int count = int.Parse(TextOf(stack, "Count")), price = int.Parse(TextOf(stack, "Buy"));
        int stock = market.CheckItemCount(item), money = player.GetMoney(), wealth = town.wealth;
        Host.Click(stack.gameObject);
        Scene.Do("key Q", "key Q");
        Host.Click(SectionSlot(player.name));

        Assert.Equal(count - 2, player.GetComponent<Inventory>().CheckItemCount(item));
        Assert.Equal(stock - (count - 2), market.CheckItemCount(item));
        Assert.Equal(money - (count - 2) * price, player.GetMoney());
        Assert.Equal(wealth + (count - 2) * price, town.wealth);
    }

    [Fact]
    public void J26_AWorkerIsSetToAnItemThroughTheSelectorAndTakenOffAgain()
    {
        Scene.NewGame("choose DayLength 1", "choose StartMoney 3");
        Scene.Do("run 15");
        Work work = Object.FindObjectsOfType<Work>().First(w => w.employees.Count > 0 && w.GetComponent<Building>().buildingType == Building.types.Business && w.GetComponent<Production>());
        // Its owner puts it up for sale.
        work.GetComponent<Building>().forSale = true;
        Scene.Do("click " + work.name, "run 1", "click Buy(Clone)", "click GUI/BuyBuilding(Clone)/Yes", "run 1");
        // Flour and barley so that a bakehouse or tavern has something to make; opened in working hours.
        work.GetComponent<Inventory>().AddItem("Barley Flour", 10);
        work.GetComponent<Inventory>().AddItem("Barley", 10);
        Scene.Do("run 150", "click " + work.name, "run 1", "click InventoryButton(Clone)", "run 1");
        GameObject worker = work.employees[0];

        // The selector offers what the workplace can make; the first is chosen for the first worker.
        Scene.Do("click GUI/Inventory(Clone)/Workers(Clone)/Viewport/Content/WorkerSlot(Clone)/Slot");
        string item = TextOf(GameObject.Find("GUI/Selector(Clone)/InventoryIcon(Clone)").transform, "Detail/Text");
        Scene.Do("click GUI/Selector(Clone)/InventoryIcon(Clone)", "run 1");
        Assert.Equal(item, worker.GetComponent<AIManager>().action);
        Assert.Equal(item, TextOf(GameObject.Find("GUI/Inventory(Clone)/Workers(Clone)/Viewport/Content/WorkerSlot(Clone)").transform, "Slot/Detail/Text"));

        // The blank option takes the worker off the item.
        Scene.Do("click GUI/Inventory(Clone)/Workers(Clone)/Viewport/Content/WorkerSlot(Clone)/Slot", "click GUI/Selector(Clone)/SelectorButton(Clone)", "run 1");
        Assert.NotEqual(item, worker.GetComponent<AIManager>().action);
    }

    [Fact]
    public void APackTakenOffAfterTwoClicksOnItsSlotComesBackOnce()
    {
        Scene.NewGame();
        Scene.Do("run 15");
        CharacterBase player = GameObject.FindWithTag("Player").GetComponent<CharacterBase>();
        Inventory inventory = player.GetComponent<Inventory>();
        inventory.AddItem("Leather Pack", 1);
        Scene.Do("click Player1", "run 1", "click InventoryButton(Clone)", "run 1");
        string slot = "GUI/Inventory(Clone)/Equipment(Clone)/Viewport/Content/Pack";
        Host.Click(SectionSlot(player.name));
        Scene.Do("click " + slot);
        Assert.Equal("Leather Pack", player.currentPack.name);
        Assert.Equal(0, inventory.CheckItemCount("Leather Pack"));

        // Each click on the worn pack asks again; Yes then takes it off once.
        Scene.Do("click " + slot, "click " + slot, "click GUI/Inventory(Clone)/Equipment(Clone)/Pack Warning/Yes");
        Assert.Null(player.currentPack);
        Assert.Equal(1, inventory.CheckItemCount("Leather Pack"));
    }
}
