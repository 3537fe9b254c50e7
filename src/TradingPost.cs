/*
 * Runs a trading building that periodically scans markets for surplus stock to buy and shortages
 * to sell into, then sends out carts. Start caches Work, upgrades each cart's inventory twice for
 * a traveling merchant on a fresh game, starts Trade if work has begun, and restores the saved
 * merchant camp when loading. Trade loops while work.workStarted, waiting 30 to 119 whole seconds
 * per round. Each round it rebuilds markets, lists deals as "marketIndex_quantity_itemName"
 * strings, and dispatches at most one selling cart and one buying cart. Save and Load persist only
 * the active camp's name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TradingPost : MonoBehaviour {

	public bool tradingStarted, travelingMerchant;
	public GameObject currentMerchantCamp;
	Work work;

	public List<GameObject> markets = new List<GameObject> ();

	/// <summary>
	/// Each deal indexes into markets as rebuilt in the same round. For example, a market at index
	/// 2 holding 40 Wheat gives the buying deal "2_20_Wheat", which is half its stock.
	/// </summary>
	public List<string> goodBuyingDeals = new List<string> ();
	public List<string> goodSellingDeals = new List<string> ();

	/// <summary>
	/// A market item at 30 or more becomes a buying deal, and a market holding fewer than 5 of an
	/// item invites a selling deal.
	/// </summary>
	public int buyTrigger = 30;
	public int sellTrigger = 5;

	public List<MerchantCamp> allCamps = new List<MerchantCamp> ();

	void Start () 
	{
		work = GetComponent<Work> ();

		// These upgrades are skipped when loading a save.
		if (travelingMerchant && !Util.loading) {
			foreach (GameObject cart in work.carts)
			{
				cart.GetComponent<Inventory> ().UpgradeInventory ();
				cart.GetComponent<Inventory> ().UpgradeInventory ();
			}
		}

		if (work.workStarted)
			StartCoroutine (Trade ());

		// The load tag combines the save name with this building's buildingID.
		if (Util.loading)
			Load (Util.gameToLoad + "?tag=_" + GetComponent<Building> ().buildingID + "_");
	}

	public void Save (string _toSave)
	{
		// With no camp, nothing is written, so Load later leaves currentMerchantCamp null.
		if (currentMerchantCamp)
		ES2.Save (currentMerchantCamp.name, _toSave + "CurrentCamp");
	}

	void Load (string _toLoad)
	{
		if (ES2.Exists (_toLoad + "CurrentCamp"))
		{
			// The saved name is matched against every camp; each match is activated, and the last
			// one becomes current.
			foreach (MerchantCamp camp in allCamps)
			{
				if (camp.name == ES2.Load<string> (_toLoad + "CurrentCamp"))
				{
					camp.gameObject.SetActive (true);
					currentMerchantCamp = camp.gameObject;
				}
			}
		}
	}

	public IEnumerator Trade ()
	{
		tradingStarted = true;

		// This is gathered once, before the loop, from each cart's toBuy list, so later changes to
		// toBuy are not seen here.
		List<InventoryItem> dealsInProgress = new List<InventoryItem> ();

		foreach (GameObject cart in work.carts)
		{
			dealsInProgress.AddRange (cart.GetComponent<Cart> ().toBuy);
		}

		while (work.workStarted)
		{
			yield return new WaitForSeconds (Random.Range (30, 120));

			markets.Clear ();

			if (!travelingMerchant)
			{
				// A resident post uses its own faction's tagged markets plus any MonitorResources
				// object whose town shares that faction.
				markets.AddRange (GameObject.FindGameObjectsWithTag ("Market - " + GetComponentInParent<Town> ().faction));
				foreach (MonitorResources m in FindObjectsOfType<MonitorResources> ())
				{
					if (m.GetComponentInParent<Town> ().faction == GetComponentInParent<Town> ().faction)
						markets.Add (m.gameObject);
				}
			}
			else
			{
				markets.AddRange (GameObject.FindGameObjectsWithTag ("Market - Saxon"));
				markets.AddRange (GameObject.FindGameObjectsWithTag ("Market - Viking"));
				markets.AddRange (GameObject.FindGameObjectsWithTag ("Storehouse"));
				
				// A camp deactivated elsewhere is dropped, and each round with no camp then has a
				// 30% chance to activate a random one.
				if (currentMerchantCamp && !currentMerchantCamp.activeSelf)
					currentMerchantCamp = null;
				
				if (!currentMerchantCamp && allCamps.Count > 0 && Random.value <= 0.3f)
				{
					currentMerchantCamp = allCamps [Random.Range (0, allCamps.Count)].gameObject;
					currentMerchantCamp.SetActive (true);
				}

			}

			goodBuyingDeals.Clear ();
			goodSellingDeals.Clear ();

			foreach (GameObject mkt in markets)
			{
				Inventory thisMarket = mkt.GetComponent<Inventory> ();

				// Iterates over a copy of the market inventory.
				foreach (InventoryItem i in new List<InventoryItem> (thisMarket.inventory))
				{
					if (i.quantity >= buyTrigger)
					{
						// Integer halving, so 31 in stock offers 15.
						string toAdd = markets.IndexOf (mkt) + "_" + i.quantity / 2 + "_" + i.itemName;
						if (!goodBuyingDeals.Contains (toAdd) && !dealsInProgress.Exists (d => d.itemName == i.itemName))
							goodBuyingDeals.Add (toAdd);
					}
				}
			}

			Inventory inv = GetComponent<Inventory> ();
			
			// Every own item is offered in full to each market that holds fewer than sellTrigger
			// of it. For example, 12 Bread here and 3 at market 0 gives "0_12_Bread".
			foreach (InventoryItem i in new List<InventoryItem> (inv.inventory))
			{
				foreach (GameObject mkt in markets)
				{
					Inventory thisMarket = mkt.GetComponent<Inventory> ();
					if (thisMarket.CheckItemCount (i.itemName) < sellTrigger)
					{
						string toAdd = markets.IndexOf (mkt) + "_" + i.quantity + "_" + i.itemName;
						if (!goodSellingDeals.Contains (toAdd) && !dealsInProgress.Exists (d => d.itemName == i.itemName))
							goodSellingDeals.Add (toAdd);
					}
				}
			}

			if (goodSellingDeals.Count > 0)
			{
				// If no cart is fetched, or no driver can be found, this half of the round does
				// nothing.
				GameObject fetched = work.FetchCart ();
				
				if (fetched)
				{
					Cart cart = fetched.GetComponent<Cart> ();
					
					if (!cart.driver)
					{
						if (work.GetIdleWorkerCount () > 0)
						   cart.AssignDriver (work.GetIdleWorker ());
					}
					
					if (cart.driver)
					{
						// A random deal chooses the market, and every selling deal for that market
						// is loaded into the cart until the first AddItem that returns false.
						int whichDeal = Random.Range (0, goodSellingDeals.Count);
						GameObject whichMarket = markets [int.Parse (goodSellingDeals [whichDeal].Split ('_')[0])];

						foreach (string s in goodSellingDeals)
						{
							if (markets [int.Parse (s.Split ('_')[0])] == whichMarket)
							{
								if (!fetched.GetComponent<Inventory> ().AddItem (s.Split ('_')[2], int.Parse (s.Split ('_')[1]), transform))
									break;
							}
						}

						// A null list sends the cart to sell what it carries.
						cart.TradeWith (whichMarket.transform, true, null);
					}
				}
			}

			if (goodBuyingDeals.Count > 0)
			{
				GameObject fetched = work.FetchCart ();
				
				if (fetched)
				{
					Cart cart = fetched.GetComponent<Cart> ();
					
					if (!cart.driver)
					{
						if (work.GetIdleWorkerCount () > 0)
						   cart.AssignDriver (work.GetIdleWorker ());
					}
					
					if (cart.driver)
					{
						int whichDeal = Random.Range (0, goodBuyingDeals.Count);
						GameObject whichMarket = markets [int.Parse (goodBuyingDeals [whichDeal].Split ('_')[0])];

						// Every buying deal for the chosen market goes into one purchase list for
						// the cart.
						List<InventoryItem> itemsToBuy = new List<InventoryItem> ();

						foreach (string s in goodBuyingDeals)
						{
							if (markets [int.Parse (s.Split ('_')[0])] == whichMarket)
							{
								itemsToBuy.Add (new InventoryItem (s.Split ('_')[2], int.Parse (s.Split ('_')[1])));
							}
						}

						cart.TradeWith (whichMarket.transform, true, itemsToBuy);
					}
				}
			}
			

		}

		tradingStarted = false;
	}

}
