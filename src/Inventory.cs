/*
 * Keeps a list of named item stacks for a game object (a building, character, cart, pack or fire
 * pit) and moves goods between such inventories, with money changing hands when a market, tavern
 * or bakery is part of the trade. In a new game, Start gives the object starting stock chosen by
 * its components and name. In a loaded game, Start runs the Load coroutine instead, which reads
 * the saved list and replays upgrade levels. AddItem either merges into a stack below maxStack or
 * opens a slot below maxInventory, and when it is given a source it removes the same quantity
 * there, so every transfer goes through the receiver's AddItem. SellAllGoods and BuyGoods build
 * trades on top of that, and the shared gui reference is redrawn when the open inventory changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; AddItem and RemoveItem compare its openInventory with this object to decide
    /// whether to redraw, so both need Awake to have run first.
    /// </summary>
    private Interface gui;
    /// <summary>
    /// One item name can fill several stacks; every stack that AddItem writes holds at most
    /// maxStack.
    /// </summary>
    public List<InventoryItem> inventory = new List<InventoryItem>();

    /// <summary>
    /// Counts stacks, not units: with maxStack 20, five slots hold at most 100 units.
    /// </summary>
    public int maxInventory = 5; // Size of carriable inventory
    public int maxStack = 20;
    /// <summary>
    /// Runs from 1 to 5 through UpgradeInventory; inventoryUpgradeCost holds the price of the next
    /// step and drops to 0 at the top level.
    /// </summary>
    public int inventoryLevel = 1;
    public int inventoryUpgradeCost = 500;
    public int maxInvLevel = 2;

    void Awake()
    {
        // Awake runs before any Start, so gui is set before the stock seeding below calls AddItem.
        gui = FindObjectOfType<Interface>();
    }

    public void Start()
    {
        // Stock is seeded only outside a load; when loading, the Load coroutine restores the
        // contents instead.
        if (!Util.loading)
        {
            // Only parented buildings receive typed stock here: markets, the building named
            // "Bunkhouse" and the building named "Church".
            if (transform.parent != null && GetComponent<Building>())
            {
                if (GetComponent<Market>() != null)
                {
                    // A market outside a MerchantCamp gets wide, larger stocks; a camp market gets
                    // smaller amounts, plus gems, gold, silver and chance clothing.
                    if (GetComponentInParent<MerchantCamp>() == null)
                    {
                        // Integer Random.Range leaves out its upper bound, so Range(6, 30) gives 6
                        // to 29 and Range(1, 2) gives 1. Amounts above maxStack are split by
                        // AddItem, e.g. 25 Vegetables with maxStack 20 becomes stacks of 20 and 5.
                        // Stacks that find no free slot are not added, and the false result is not
                        // checked.
                        AddItem("Vegetables", UnityEngine.Random.Range(6, 30));
                        AddItem("Meat", UnityEngine.Random.Range(6, 20));
                        AddItem("Wheat", UnityEngine.Random.Range(6, 30));
                        AddItem("Eggs", UnityEngine.Random.Range(6, 30));
                        AddItem("Milk", UnityEngine.Random.Range(6, 25));
                        AddItem("Barley", UnityEngine.Random.Range(6, 35));
                        AddItem("Barley Flour", UnityEngine.Random.Range(5, 14));
                        AddItem("Wheat Flour", UnityEngine.Random.Range(5, 10));
                        AddItem("Wool", UnityEngine.Random.Range(6, 10));
                        AddItem("Oats", UnityEngine.Random.Range(6, 30));
                        AddItem("Wood", UnityEngine.Random.Range(6, 10));
                        AddItem("Fruit", UnityEngine.Random.Range(6, 10));
                        AddItem("Iron", UnityEngine.Random.Range(6, 10));
                        AddItem("Fruit", UnityEngine.Random.Range(6, 10));
                        AddItem("Honey", UnityEngine.Random.Range(2, 10));
                        AddItem("Fish", UnityEngine.Random.Range(6, 10));
                        AddItem("Carcass", UnityEngine.Random.Range(2, 5));
                        AddItem("Hide", UnityEngine.Random.Range(2, 5));
                        AddItem("Firewood", UnityEngine.Random.Range(10, 40));
                        AddItem("Leather", UnityEngine.Random.Range(1, 2));
                    }
                    else
                    {
                        AddItem("Vegetables", UnityEngine.Random.Range(6, 10));
                        AddItem("Meat", UnityEngine.Random.Range(2, 6));
                        AddItem("Wheat", UnityEngine.Random.Range(2, 8));
                        AddItem("Milk", UnityEngine.Random.Range(1, 4));
                        AddItem("Barley", UnityEngine.Random.Range(2, 8));
                        AddItem("Barley Flour", UnityEngine.Random.Range(1, 6));
                        AddItem("Wheat Flour", UnityEngine.Random.Range(1, 6));
                        AddItem("Oats", UnityEngine.Random.Range(3, 12));
                        AddItem("Fruit", UnityEngine.Random.Range(6, 10));
                        AddItem("Iron", UnityEngine.Random.Range(1, 4));
                        AddItem("Gems", UnityEngine.Random.Range(1, 4));
                        AddItem("Fruit", UnityEngine.Random.Range(6, 10));
                        AddItem("Honey", UnityEngine.Random.Range(1, 8));
                        AddItem("Firewood", UnityEngine.Random.Range(5, 40));
                        AddItem("Gold", UnityEngine.Random.Range(1, 4));
                        AddItem("Silver", UnityEngine.Random.Range(1, 4));
                        AddItem("Leather", UnityEngine.Random.Range(1, 4));
                        AddItem("Fish", UnityEngine.Random.Range(6, 10));

                        // Random.value lies in 0..1, so each of these four rolls passes about half
                        // the time, independently of the others.
                        if (UnityEngine.Random.value <= 0.5f)
                        {
                            AddItem("Leather Hood", UnityEngine.Random.Range(1, 3));
                        }

                        if (UnityEngine.Random.value <= 0.5f)
                        {
                            AddItem("Leather Pack", UnityEngine.Random.Range(1, 2));
                        }

                        if (UnityEngine.Random.value <= 0.5f)
                        {
                            AddItem("Leather Armour", UnityEngine.Random.Range(1, 2));
                        }

                        if (UnityEngine.Random.value <= 0.5f)
                        {
                            AddItem("Woollen Coat", UnityEngine.Random.Range(1, 2));
                        }
                    }

                    // A substring match on the object name, checked after either branch, so it
                    // adds coats and hoods on top of either stock list.
                    if (name.Contains("Camp Storehouse"))
                    {
                        AddItem("Woollen Coat", UnityEngine.Random.Range(3, 6));
                        AddItem("Leather Hood", UnityEngine.Random.Range(1, 4));
                    }
                }

                // An exact name match. The second call for a camp town merges into the first stack
                // when it fits: 5 + 5 = 10, which is within the default maxStack of 20.
                if (name == "Bunkhouse")
                {
                    AddItem("Woollen Coat", 5);
                    // This needs a Town above the bunkhouse, because the result is read without a
                    // null check.
                    if (GetComponentInParent<Town>().townTitle.Contains("Camp"))
                    {
                        AddItem("Woollen Coat", 5);
                    }
                }

                if (name == "Church")
                {
                    AddItem("Woollen Coat", 3);
                    AddItem("Sermon Materials", 1);
                    AddItem("Scripture", 1);
                    AddItem("Incense", 2);
                }
            }
            // This check sits outside the Building test, so any FirePit gets firewood whether it
            // is parented or not; Range(10, 40) gives 10 to 39, and anything above maxStack is
            // split.
            if (GetComponent<FirePit>())
            {
                AddItem("Firewood", UnityEngine.Random.Range(10, 40));
            }
        }
        if (Util.loading)
        {
            // The string becomes the key prefix; Load appends this object's ID and a suffix to it.
            StartCoroutine(Load(Util.gameToLoad + "?tag=_"));
        }
    }

    // Adds an item, and adds onto quantity of item if there's a stack already + checks for full stack in inv
    public bool AddItem(string _item, int _quantity = 0, Transform _from = null)
    {
        // Used only on the new-slot path below.
        InventoryItem newItem = new InventoryItem(); // Initiates a new entry item to go into inventory list

        // When this is a market, untradable names are not stored, yet the call returns true and
        // still removes the quantity from _from.
        if (GetComponent<Market>() && Util.untradable.Contains(_item))
        {
            Debug.Log(name + " trying to add " + _item + " now allowed");

            if (_from != null)
            {
                _from.GetComponent<Inventory>().RemoveItem(_item, _quantity);
            }

            return true;
        }

        // Quantities above maxStack skip merging and go straight to SplitStack.
        if (_quantity <= maxStack)
        {
            foreach (InventoryItem item in inventory)
            {
                string itemName = item.itemName;
                int itemQuantity = item.quantity;

                // The first matching stack with room is used. Because _quantity must be strictly
                // below maxStack, a quantity exactly equal to maxStack never merges and always
                // needs a new slot.
                if (itemName == _item && _quantity < maxStack && itemQuantity < maxStack) // If the item is already in the inventory
                {
                    // For example, a stack of 12 plus 6 with maxStack 20 becomes 18 in place.
                    if ((itemQuantity + _quantity) <= maxStack) // if the items can all fit into one stack
                    {
                        inventory[inventory.IndexOf(item)].quantity = itemQuantity + _quantity; // add the new quantity of the item to the existing stack
                        inventory[inventory.IndexOf(item)].itemName = _item; // as a precaution

                        // The source loses the goods only after they have landed here, which turns
                        // the add into a transfer.
                        if (_from != null)
                        {
                            _from.GetComponent<Inventory>().RemoveItem(_item, _quantity);
                        }
                        // The view is also redrawn when this is a pack whose parent character's
                        // inventory is open, so the pack shown beside that character updates.
                        if (gui.openInventory == this || (name.Contains(" Pack") && gui.openInventory && gui.openInventory.GetComponent<CharacterBase>() && GetComponentInParent<CharacterBase>().inventory == gui.openInventory))
                        {
                            gui.RefreshInvUI();
                        }

                        return true;
                    }
                    else // They can't all fit into one stack so need to put the rest of over in a new stack
                    {
                        // For example, a stack of 15 plus 10 gives amountOver 5. SplitStack then
                        // adds 5, which fills the stack to 20, and then another 5, which finds
                        // that stack full and needs a new slot. The source is charged for each
                        // part.
                        int amountOver = (itemQuantity + _quantity) - maxStack; // Calculates the amount that couldn't fit into a full stack

                        return SplitStack(_quantity, amountOver, _item, _from);
                    }
                }
            }

            // When every slot is taken, this returns false and the source keeps its goods.
            if (inventory.Count < maxInventory) // If there is room in inventory for a new stack
            {
                newItem.quantity = _quantity;
                newItem.itemName = _item;

                inventory.Add(newItem); // Adds new item to inventory

                if (_from != null)
                {
                    _from.GetComponent<Inventory>().RemoveItem(_item, _quantity);
                }
                // Unlike the merge path, this redraws only when this inventory itself is open.
                if (gui.openInventory == this)
                {
                    gui.RefreshInvUI();
                }

                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            // For example, 25 with maxStack 20 calls SplitStack(25, 20). It first adds 20, which
            // always needs a fresh slot, then 5.
            return SplitStack(_quantity, maxStack, _item, _from);
        }
    }
    // Removes item from the inventory , used on ResourceNode and Production buildings when collecting their items and on the collect inventory button and pickup item pop up
    public void RemoveItem(string _item, int _quantity = 1)
    {
        // Takes from matching stacks in list order, carrying the rest onward. With Wood stacks of
        // 20 and 7, removing 25 deletes the first stack and leaves 2 in the second. If fewer units
        // exist than requested, every matching stack is removed and the shortfall is ignored.
        int invIndex = -1;
        string itemName = string.Empty;
        int itemQuantity = 0;

        // The loop runs over a copy because RemoveAt changes the live list; IndexOf looks up the
        // live position after any earlier removals.
        foreach (InventoryItem item in new List<InventoryItem>(inventory))
        {
            itemName = item.itemName;
            itemQuantity = item.quantity;

            if (itemName == _item)
            {
                invIndex = inventory.IndexOf(item);

                if ((itemQuantity - _quantity) > 0)
                {
                    inventory[invIndex].quantity = itemQuantity - _quantity;
                    inventory[invIndex].itemName = _item;
                    break;
                }
                else
                {
                    inventory.RemoveAt(invIndex);
                    _quantity -= itemQuantity;

                    if (_quantity == 0)
                    {
                        break;
                    }
                }
            }
        }
        if (gui.openInventory == this)
        {
            gui.RefreshInvUI();
        }
        // An emptied "Disposable Pack" destroys its own object. Destroy takes effect at the end of
        // the frame, so clearing the tag first keeps tag lookups in the meantime from finding it.
        if (name == "Disposable Pack" && inventory.Count == 0)
        {
            tag = "Untagged";
            if (gui.openInventory == this)
            {
                gui.RefreshInvUI();
            }
            Destroy(gameObject);
        }
    }
    public bool SplitStack(int _stackSize, int _newStackSize, string _item, Transform _from)
    {
        int remainder = _stackSize - _newStackSize;

        // The && stops early: if the first part fails, the remainder is never tried. If the first
        // part succeeds and the second fails, the first part stays added and the result is false.
        if (AddItem(_item, _newStackSize, _from) && AddItem(_item, remainder, _from))
            return true;

        return false;
    }

    // Different methods of checking inventory
    public bool CheckForItem(string _item, int _quantity)
    {
        // On a Production building, its heldItems count too, so the total can be higher than what
        // CheckItemCount reports; a _quantity of 0 or less is true.
        int count = 0;
        List<InventoryItem> itemsToCount = new List<InventoryItem>();
        itemsToCount.AddRange(inventory);

        if (GetComponent<Production>())
        {
            itemsToCount.AddRange(GetComponent<Production>().heldItems);
        }

        foreach (InventoryItem item in itemsToCount)
        {
            if (item.itemName == _item)
            {
                count += item.quantity;
            }
        }
        if (count >= _quantity)
            return true;

        return false;
    }
    public int CheckItemCount(string _item)
    {
        int count = 0;

        // Only the inventory list is counted, not a production building's heldItems.
        foreach (InventoryItem item in inventory)
        {
            if (item.itemName == _item)
            {
                count += item.quantity;
            }
        }
        return count;
    }
    public bool CheckSpace(int _slotsRequired)
    {
        // Counts only empty slots; room left in partly filled stacks doesn't count.
        if (maxInventory - inventory.Count >= _slotsRequired)
            return true;

        return false;
    }

    public void UpgradeSize(int _increase)
    {
        // Raises the limit directly without changing inventoryLevel, so a later UpgradeInventory
        // adds its own increments on top.
        maxInventory += _increase;
    }
    public void UpgradeStack(int _increase)
    {
        maxStack += _increase;
    }

    public bool SellAllGoods(Transform _to, bool _sellForBase = false)
    {
        // Falls back to the nearest Inventory above _to when _to has none.
        Inventory toInv = _to.GetComponent<Inventory>();

        if (toInv == null)
        {
            toInv = _to.GetComponentInParent<Inventory>();
        }

        GameObject owner = null;
        // Later checks override earlier ones: a CharacterBase on this object beats a companion's
        // parent character, which beats a cart owner.
        if (GetComponent<Cart>() && GetComponent<Cart>().owner)
        {
            owner = GetComponent<Cart>().owner;
        }
        if (CompareTag("Companion"))
        {
            owner = GetComponentInParent<CharacterBase>().gameObject;
        }
        if (GetComponent<CharacterBase>())
        {
            owner = gameObject;
        }

        // A copy is used because the transfers below remove stacks from this list while the loop
        // runs.
        foreach (InventoryItem item in new List<InventoryItem>(inventory)) // For each item stack in inventory
        {
            if (owner != null && _to.GetComponent<Market>()) // If the owner has been found and the recipient is a market
            {
                // A cart or companion passes itself as proxy, so the owner is paid while the goods
                // leave this inventory rather than the owner's.
                if (GetComponent<Cart>() || CompareTag("Companion"))
                {
                    toInv.BuyGoods(item.itemName, item.quantity, owner.transform, transform, _sellForBase, _sellForBase);
                }
                else
                {
                    toInv.BuyGoods(item.itemName, item.quantity, owner.transform, null, _sellForBase, _sellForBase);
                }
            }
            else if (owner == null)
            {
                // An ownerless cart names its grandparent as seller. Unless that object has a
                // CharacterBase, BuyGoods credits the price to the buying market's town wealth. An
                // ownerless object that is not a cart sells nothing.
                if (GetComponent<Cart>()) // Sells goods for money of town base wealth
                {
                    toInv.BuyGoods(item.itemName, item.quantity, transform.parent.parent, transform, _sellForBase, _sellForBase);
                }
            }
            else if (!_to.GetComponent<Market>())
            {
                if (GetComponent<AIManager>())
                {
                    Debug.Log(toInv.name);
                }

                // A plain transfer with no money, using this object as the source.
                toInv.AddItem(item.itemName, item.quantity, transform);
            }
        }

        return true;
    }

    /// <summary>
    /// Called on the buying inventory, with _seller as the party to be paid and _proxySeller, if
    /// set, as the place the goods are taken from.
    /// </summary>
    public void BuyGoods(string _item, int _quantity, Transform _seller, Transform _proxySeller = null, bool _payBase = false, bool _addMarkupToBase = false)
    {
        // Trading with itself does nothing.
        if (transform == _seller)
        {
            return;
        }

        // Needs at least one empty slot; without one nothing happens, even if partly filled stacks
        // have room.
        if (CheckSpace(1))
        {
            Town townBase = null;
            int marketPrice = 0;

            // When this object is the market buying goods, the whole trade finishes inside this
            // branch.
            if (GetComponent<Market>())
            {
                townBase = transform.parent.GetComponent<Town>();
                marketPrice = GetComponent<Market>().GetMarketPrice(_item, false, _payBase, _addMarkupToBase);

                // As below, the sale is capped to what the free slots can hold at full stacks, so
                // the seller is paid only for the goods taken.
                if (_quantity > maxStack * (maxInventory - inventory.Count))
                {
                    // For example, with maxStack 20, 5 slots and 3 in use, the cap is 40, so
                    // offering 55 pays for and moves 40.
                    _quantity = maxStack * (maxInventory - inventory.Count);
                }

                // A character seller is paid directly; any other seller's proceeds go to this
                // market's town wealth.
                if (_seller.GetComponent<CharacterBase>())
                {
                    _seller.GetComponent<CharacterBase>().AddMoney(marketPrice * _quantity);
                }
                else
                {
                    townBase.wealth += marketPrice * _quantity;
                }

                // The achievement needs a single player sale worth at least 1000.
                if (_seller.CompareTag("Player") && marketPrice * _quantity >= 1000)
                {
                    Steamworks.SteamUserStats.SetAchievement("Trader");
                    Steamworks.SteamUserStats.StoreStats();
                }

                if (!_proxySeller)
                    AddItem(_item, _quantity, _seller);
                else
                    AddItem(_item, _quantity, _proxySeller);
            }
            else if (_seller.GetComponent<Market>())
            {
                townBase = _seller.transform.parent.GetComponent<Town>();
                // The true flag prices the sale from the market's side, unlike the false used
                // where this object is the market.
                marketPrice = _seller.GetComponent<Market>().GetMarketPrice(_item, true, _payBase, _addMarkupToBase);
            }
            else
            {
                townBase = _seller.transform.parent.GetComponent<Town>();

                if (townBase.GetComponentInChildren<Market>())
                {
                    marketPrice = townBase.GetComponentInChildren<Market>().GetMarketPrice(_item, false, _payBase, _addMarkupToBase); // Check for the town market
                }
                else
                {
                    // Looks for the nearest market tagged with the town's faction, measured from
                    // this buyer, and passes false for every pricing flag.
                    marketPrice = Util.FindClosest(GameObject.FindGameObjectsWithTag("Market - " + townBase.faction), transform).GetComponent<Market>().GetMarketPrice(_item, false, false, false); // Find the closest market
                }
            }

            // In this path goods and money move only when the seller is a market or is tagged
            // Tavern or Bakery.
            if (_seller.GetComponent<Market>() || _seller.CompareTag("Tavern") || _seller.CompareTag("Bakery"))
            {
                CharacterBase buyer;

                // The payer is the cart owner, the animal's owner, the pack's parent character, or
                // this object's own CharacterBase. A null payer means nobody is charged.
                if (GetComponent<Cart>() || GetComponent<AnimalManager>())
                {
                    if (GetComponent<Cart>())
                    {
                        if (GetComponent<Cart>().owner)
                        {
                            buyer = GetComponent<Cart>().owner.GetComponent<CharacterBase>();
                        }
                        else
                        {
                            buyer = null;
                        }
                    }
                    else if (GetComponent<AnimalManager>())
                    {
                        buyer = GetComponent<AnimalManager>().animalOwner.GetComponent<CharacterBase>();
                    }
                    else
                    {
                        buyer = null;
                    }
                }
                else if (name.Contains(" Pack"))
                {
                    buyer = GetComponentInParent<CharacterBase>();
                }
                else
                {
                    buyer = GetComponent<CharacterBase>();
                }

                // For example, at price 4 with 30 units, the buyer needs 120. When short, the
                // purchase is dropped, not reduced.
                if (buyer == null || buyer.GetMoney() >= marketPrice * _quantity)
                {
                    if (CheckSpace(1) && _quantity > maxStack * (maxInventory - inventory.Count))
                    {
                        _quantity = maxStack * (maxInventory - inventory.Count);
                    }

                    // Proceeds go to the town for a market seller, then to a building's primary
                    // owner if that owner is a character, then to the town if there are no
                    // employees, and otherwise they are split among the employees. Tavern and
                    // bakery sellers need Building and Work components for these checks.
                    if (_seller.GetComponent<Market>()) // Paying base
                    {
                        townBase.wealth += marketPrice * _quantity;
                    }
                    else if (_seller.GetComponent<Building>().primaryOwner && _seller.GetComponent<Building>().primaryOwner.GetComponent<CharacterBase>()) // Paying owner
                    {
                        _seller.GetComponent<Building>().primaryOwner.GetComponent<CharacterBase>().AddMoney(marketPrice * _quantity);
                    }
                    else if (_seller.GetComponent<Work>().employees.Count == 0) // Paying base, with no owner or employees
                    {
                        townBase.wealth += marketPrice * _quantity;
                    }
                    else
                    {
                        // Integer division: 100 split among 3 employees pays 33 each, and the
                        // remaining 1 is paid to no one.
                        int payEach = marketPrice * _quantity / _seller.GetComponent<Work>().employees.Count;

                        foreach (GameObject empObject in _seller.GetComponent<Work>().employees) // Paying employees
                        {
                            empObject.GetComponent<CharacterBase>().AddMoney(payEach);
                        }
                    }

                    if (buyer != null) // Deducts money from buyer
                    {
                        buyer.SubtractMoney(marketPrice * _quantity);
                    }
                }
                else
                {
                    return;
                }

                // The goods come out of the seller's inventory through AddItem.
                AddItem(_item, _quantity, _seller);
            }
        }
    }

    public int UpgradeInventory() // This money is returned, shouldn't be destroyed.
    {
        // The price returned is the one in force before this step; the method changes no money
        // itself.
        int upgradeCost = inventoryUpgradeCost;

        // Step table: going to level 2 adds 10 stack; level 3 adds 10 stack and 1 slot; level 4
        // adds 5 and 1; level 5 adds 15 and 2. From the defaults of 20 and 5, a full climb ends at
        // 60 per stack and 9 slots. Carts are resized at levels 2, 3 and 5.
        if (inventoryLevel < 5)
        {
            inventoryLevel++;

            if (inventoryLevel == 2)
            {
                maxStack += 10;
                inventoryUpgradeCost = 900;

                if (GetComponent<Cart>())
                {
                    GetComponent<Cart>().UpgradeCart("Small");
                }
            }
            else if (inventoryLevel == 3)
            {
                maxStack += 10;
                maxInventory += 1;
                inventoryUpgradeCost = 1400;

                if (GetComponent<Cart>())
                {
                    GetComponent<Cart>().UpgradeCart("Big");
                }
            }
            else if (inventoryLevel == 4)
            {
                maxStack += 5;
                maxInventory += 1;
                inventoryUpgradeCost = 2000;
            }
            else if (inventoryLevel == 5)
            {
                maxStack += 15;
                maxInventory += 2;
                inventoryUpgradeCost = 0;

                if (GetComponent<Cart>())
                {
                    GetComponent<Cart>().UpgradeCart("Large");
                }
            }
            if (inventoryLevel == 5)
            {
                inventoryUpgradeCost = 0;

                // The achievement needs a player-owned cart to reach level 5.
                if (GetComponent<Cart>() && GetComponent<Cart>().owner && GetComponent<Cart>().owner.CompareTag("Player"))
                {
                    Steamworks.SteamUserStats.SetAchievement("Best Cart");
                    Steamworks.SteamUserStats.StoreStats();
                }
            }

            return upgradeCost;
        }
        return 0;
    }

    public void Save(string _toSave)
    {
        string saveID = string.Empty;

        // The ID is taken from the first of these that exists. Pack-like children append their own
        // name so each of a character's inventories gets its own key, and Load must check in the
        // same order to find the keys again.
        if (GetComponent<Building>())
        {
            saveID = GetComponent<Building>().buildingID;
        }
        else if (GetComponent<CharacterBase>())
        {
            saveID = GetComponent<CharacterBase>().GetID();
        }
        else if (GetComponent<Cart>())
        {
            saveID = GetComponent<Cart>().cartID;
        }
        else if (GetComponentInParent<CharacterBase>())
        {
            saveID = GetComponentInParent<CharacterBase>().GetID() + "_" + name;
        }
        // An empty list is not written, so Load finds no key and keeps the list the object already
        // has.
        if (inventory.Count > 0)
        {
            ES2.Save(inventory, _toSave + saveID + "_Inventory");
        }

        ES2.Save(inventoryLevel, _toSave + saveID + "_InventoryLevel");
        ES2.Save(maxInvLevel, _toSave + saveID + "_MaxInventoryLevel");
    }

    IEnumerator Load(string _toLoad)
    {
        // The IDs below are read 0.4 seconds after Start, not at Start.
        yield return new WaitForSeconds(0.4f);

        string loadID = string.Empty;

        if (GetComponent<Building>())
        {
            loadID = GetComponent<Building>().buildingID;
        }
        else if (GetComponent<CharacterBase>())
        {
            loadID = GetComponent<CharacterBase>().GetID();
        }
        else if (GetComponent<Cart>())
        {
            loadID = GetComponent<Cart>().cartID;
        }
        else if (GetComponentInParent<CharacterBase>())
        {
            loadID = GetComponentInParent<CharacterBase>().GetID() + "_" + name;
        }
        if (ES2.Exists(_toLoad + loadID + "_Inventory"))
        {
            // This replaces the list as a whole rather than merging, so any earlier contents are
            // dropped.
            inventory = ES2.LoadList<InventoryItem>(_toLoad + loadID + "_Inventory");
        }
        if (ES2.Exists(_toLoad + loadID + "_MaxInventoryLevel"))
        {
            maxInvLevel = ES2.Load<int>(_toLoad + loadID + "_MaxInventoryLevel");
        }
        if (ES2.Exists(_toLoad + loadID + "_InventoryLevel"))
        {
            int loadedLevel = ES2.Load<int>(_toLoad + loadID + "_InventoryLevel");
            // Replays each upgrade step from the level already reached so maxStack, maxInventory,
            // upgrade cost and cart size match the saved level. E.g. a saved level of 3 runs
            // UpgradeInventory twice from level 1, and not at all on a cart the building's loaded
            // "Horse Cart" upgrade has already raised to 3.
            for (int i = inventoryLevel; i < loadedLevel; i++)
            {
                UpgradeInventory();
            }
        }
        Util.LoadedGameCleanup();
    }
}
