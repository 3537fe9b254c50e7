/*
 * Runs the in-game user interface: the selection panel, inventory and trade windows, worker and
 * cart slots, the owned-buildings bar, upgrade, sale, repair and hiring dialogs, family and
 * relationship views, loading and saving screens, and pause. Windows are prefabs loaded from
 * Resources and parented under the object named GUI; the current one is kept in openWindow, so
 * CloseWindow or NewWindow destroys it before the next opens. OpenSelection fills the selection
 * panel and adds action buttons whose listeners open those windows or call ShowInventory.
 * ShowInventory builds the panel and starts GenerateInvIcons, which refreshes the item grid every
 * two seconds. Goods move by picking up a copy of an icon as tradeItem, with its source in
 * tradeFrom; Update keeps it under the cursor until a second click drops it somewhere.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//MAIN CLASS FOR HANDLING THE GAME USER INTERFACE. Also contains functions for handling user selections and controlling the game camera
public class Interface : MonoBehaviour {
	//The currently viewed in-game Object or Object window
	public GameObject openWindow;
	/// <summary>
	/// Inventory whose panel is showing. RefreshInvUI rebuilds from it and CloseWindow sets it to
	/// null, so a non-null value means an inventory window is current; AddBuilding's slot buttons
	/// also use it to swap the shown inventory only while one is open.
	/// </summary>
	public Inventory openInventory;
	/// <summary>
	/// Found in Awake, and only outside the Menu and MapSelect scenes. CloseSelection and the room
	/// buttons in OpenSelection use it without a null check, so they rely on being in a game scene.
	/// </summary>
	GameObject interfaceGO;
	GameObject selectionPanel;
	GameObject entryExit;
	GameObject loadingScreen;
	/// <summary>
	/// viewing is the object of the current selection: OpenSelection sets it, CloseSelection clears
	/// it after unhighlighting a Mine on it, and Pause checks it. currentLoading holds the
	/// loading-screen instance that Loading(true) creates and Loading(false) destroys.
	/// </summary>
	public GameObject viewing, currentLoading;
	/// <summary>
	/// selectionIcon is the marker placed over the selected object; openSelector is the quick menu
	/// from OpenSelector. Both are destroyed before replacements are made, so at most one of each
	/// is kept here.
	/// </summary>
	GameObject selectionIcon, openSelector;
	GameObject savingScreen;
	Text clockText, yearText, seasonText;
	Text playerMoney;
	Player player;
	/// <summary>
	/// While true, OpenSelection returns without doing anything and Update does not close the
	/// selection on empty clicks. The cart Send button sets it.
	/// </summary>
	public bool noSelect;
	/// <summary>
	/// The held item: a copy of an inventory icon that follows the cursor. Its Detail/Text label is
	/// the item name and its Count label the quantity; the code reads those labels back instead of
	/// keeping the values in fields.
	/// </summary>
	GameObject inventoryGUI, workersGUI, sInvGUI, tradeItem;
	/// <summary>
	/// Upper limit Update clamps the held quantity to. It is set from the picked icon's count, and
	/// raised when stacks of the same item are merged.
	/// </summary>
	int maxTradeQuantity;
	/// <summary>
	/// Where the held item came from. Drop handlers use its tag to choose who pays or supplies the
	/// goods: a cart's owner, a companion's owner, or the object itself.
	/// </summary>
	Transform tradeFrom;
	/// <summary>
	/// Kept across ShowInventory rebuilds so the recipe list is shown or hidden as the user last
	/// left it.
	/// </summary>
	bool recipesOpen;
	/// <summary>
	/// Handle of the running GenerateInvIcons coroutine, so CloseWindow can stop it before a new
	/// panel starts its own.
	/// </summary>
	Coroutine invIconsCreation;
	/// <summary>
	/// Counts clicks on portrait and camera-warp buttons. ClearClicks resets it 0.5 seconds after a
	/// click, so a second click inside that time counts as a double click and warps the camera.
	/// </summary>
	int imageClicks;

	//Find important UI GameObjects
	void Awake () {
		// The BASE/Util prefab is instantiated only when no object tagged Utility is already in
		// the scene, so scene loads do not stack copies.
		if (!GameObject.FindGameObjectWithTag ("Utility"))
			Instantiate(Resources.Load("BASE/Util"));

		// The panel lookups below run only in scenes other than Menu and MapSelect. In those two
		// scenes the fields stay null, so UpdateClock, UpdateYear and CloseSelection must not be
		// called there.
		Scene scene = SceneManager.GetActiveScene();
		if(scene.name != "Menu") {
			if (SceneManager.GetActiveScene().name != "MapSelect") {
				interfaceGO = transform.Find("Interface").gameObject; //Main parent of the in-game interface
				selectionPanel = interfaceGO.transform.Find("Selection").gameObject; //Main parent of the selection window
				entryExit = interfaceGO.transform.Find("Exit-EntryMenu").gameObject; //Exit/Enter Window

				clockText = interfaceGO.transform.Find ("TopMenu/Clock").GetComponent<Text> (); //Clock UI
				yearText = interfaceGO.transform.Find("TopMenu/Clock/Year").GetComponent<Text>(); //Year box
				seasonText = interfaceGO.transform.Find("TopMenu/Clock/Season").GetComponent<Text>(); //Seanse UI
			}
		}
	}

	//Load loading screen object
	void Start() {
		// This is the prefab, not an instance; Loading instantiates a copy each time it is shown.
		loadingScreen = Resources.Load<GameObject>("GUI/Loading");

		// Saving and Money are optional children. If Money is missing, playerMoney stays null and
		// Update skips money polling altogether.
		if(transform.Find("Saving")) {
			savingScreen = transform.Find("Saving").gameObject;
		}

		if(transform.Find("Interface/StatsBar/Money")) {
			playerMoney = transform.Find("Interface/StatsBar/Money").GetComponent<Text>();
		}

		if(transform.Find("Interface/Player1")) {
			// Clicks on the player portrait open the player's selection. A second click before
			// ClearClicks runs warps the free-roam camera to the player. Example: a click at 0.0 s
			// sets the count to 1; a click at 0.3 s makes it 2, warps and resets it to 0. A click
			// at 0.6 s only sets it to 1 again, because the first Invoke already cleared it at 0.5
			// s.
			transform.Find("Interface/Player1").GetComponent<Button>().onClick.AddListener(delegate {
				imageClicks++;
				OpenSelection(GameObject.FindWithTag("Player").transform, false);
				if(imageClicks >= 2) {
					imageClicks = 0;
					GhostFreeRoamCamera.WarpToLocation(GameObject.FindGameObjectWithTag("Player").transform.position);
				}
				Invoke("ClearClicks", 0.5f);
			});
		}

		Scene scene = SceneManager.GetActiveScene();
		if(scene.name != "Menu") {
			if (SceneManager.GetActiveScene().name != "MapSelect") {
				// The loading sequence runs only in game scenes, matching the lookups made in
				// Awake.
				StartCoroutine(FinishLoading());
			}
		}
	}

	/// <summary>
	/// Shows the loading screen with the camera, its AudioListener and this canvas turned off,
	/// waits 4 seconds, then waits 6 more when Util.loading is set. In that case it runs
	/// Util.LoadedGameCleanup and clears the flag before revealing the scene. The camera is
	/// captured before it is disabled, because Camera.main returns only enabled cameras and could
	/// not find it again afterwards.
	/// </summary>
	IEnumerator FinishLoading() {
		Camera mainCamera = Camera.main;
		Loading(true, mainCamera);
		yield return new WaitForSeconds(4.0f);
		if(Util.loading) {
			yield return new WaitForSeconds(6.0f);
			Util.LoadedGameCleanup();
			Util.loading = false;
		}
		Loading(false, mainCamera);
		// UpdateBuildings needs the player, which Update fills in once an object tagged Player
		// exists. If there is none by now, the owned-buildings bar is not built here.
		if(player) {
			UpdateBuildings();
		}
	}

	//Update the in-game clock with minutes and hours
	public void UpdateClock(string _time) {
		// The text is shown as given; the caller formats hours and minutes.
		clockText.text = _time;
	}

	//Update year
	public void UpdateYear(string _year) {
		// The suffix is appended with no space, so "850" shows as "850AD".
		yearText.text = _year + "AD";
	}

	//Update the UI display for the current season
	public void UpdateSeason() {
		// The DynamicWeather season's enum name, upper-cased, is the label. The same name in its
		// declared case picks the sprite under GUI/Art/Seasons. A DynamicWeather and an object
		// named Season must exist, or these calls throw.
		seasonText.text = FindObjectOfType<DynamicWeather> ().season.ToString ().ToUpper ();
		GameObject.Find ("Season").GetComponent<Image> ().sprite = Resources.Load<Sprite> ("GUI/Art/Seasons/" + FindObjectOfType<DynamicWeather> ().season.ToString ());
	}

	//Handles user input to close opened menus when the player clicks elsewhere on screen
	void Update() {
		// The player is looked up each frame until an object tagged Player exists. Until then,
		// money polling below is skipped and FinishLoading does not build the buildings bar.
		if(!player && GameObject.FindGameObjectWithTag("Player")) {
			player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
		}

		if(tradeItem) {
			// The held icon sits 65 pixels right and 65 pixels below the cursor, in screen space.
			var mousePos = new Vector2 (Input.mousePosition.x + 65, Input.mousePosition.y - 65);
			int itemQuantity = 1;

			if(tradeItem.transform.Find("Count")) {
				// The quantity lives only in the Count label, so it is parsed each frame. An icon
				// without a Count child is treated as holding one.
				itemQuantity = int.Parse (tradeItem.transform.Find ("Count").GetComponent<Text> ().text);
			}

			// The clamp comes before this frame's scroll change, so a step past the range shows
			// for one frame and is pulled back on the next. Example: with a maximum of 10 and a
			// count of 10, scrolling up writes 11, and the next frame clamps it to 10.
			itemQuantity = Mathf.Clamp (itemQuantity, 1, maxTradeQuantity);

			tradeItem.transform.position = mousePos;
			int scrollMod = 1;
			// Above 40 the step is 5. Example: 45 scrolled down gives 40, and the next step down
			// gives 39, since 40 is not above 40.
			if(itemQuantity > 40) {
				scrollMod = 5;
			}

			if(tradeItem.transform.Find("Count")) {
				if (Input.GetAxis ("Mouse ScrollWheel") < 0 || Input.GetKeyDown (KeyCode.Q))
					itemQuantity -= scrollMod;
				if (Input.GetAxis ("Mouse ScrollWheel") > 0 || Input.GetKeyDown (KeyCode.E))
					itemQuantity += scrollMod;

				tradeItem.transform.Find ("Count").GetComponent<Text> ().text = itemQuantity.ToString ();
			}

			// A right click or Escape drops the held copy without moving any goods; the source
			// inventory was never changed by picking it up.
			if (Input.GetMouseButtonDown (1) || Input.GetKeyDown (KeyCode.Escape)) {
				Destroy (tradeItem.gameObject);
			}
		}

		// When the label differs from GetMoney, the gap is announced as a signed notification and
		// the label is resynced. The 2-second guard skips both the notification and the parse of
		// the label's first text during the opening sync after load, so that text need not be a
		// number.
		if(player && playerMoney) {
			if (playerMoney.text != player.GetMoney().ToString()) {
				if (Time.timeSinceLevelLoad >= 2) {
					// Example: the label shows 500 and GetMoney returns 420, giving difference = 80,
					// reported as "-80".
					int difference = Mathf.Abs(player.GetMoney () - int.Parse (playerMoney.text));
					if (int.Parse(playerMoney.text) > player.GetMoney())
						Notifications.MoneyNotification("-" + difference);
					else
						Notifications.MoneyNotification("+" + difference);
				}
				playerMoney.text = player.GetMoney().ToString();

				// The Wealthy achievement is set and stored on each money change that leaves the
				// balance at 20000 or more, not only the first time.
				if(player.GetMoney() >= 20000) {
					SteamUserStats.SetAchievement("Wealthy");
					SteamUserStats.StoreStats();
				}
			}
		}

		Scene scene = SceneManager.GetActiveScene();
		if(scene.name != "MapSelect") {
			if (SceneManager.GetActiveScene().name != "Menu") {
				// A left press counts as an empty click only when it is over no UI element,
				// selection is not locked by noSelect, and the active camera is named "Main
				// Camera". Clicks made while another camera is active leave the selection open.
				if (!EventSystem.current.IsPointerOverGameObject() && !noSelect && Input.GetMouseButtonDown(0) && Camera.main.name == "Main Camera") {
					CloseSelection();
				}
			}
		}

		// H hides or shows the whole canvas and flips cursor visibility together, but only while
		// time runs, so it does nothing while paused.
		if (Input.GetKeyDown (KeyCode.H) && Time.timeScale > 0) {
			GetComponent<Canvas>().enabled = !GetComponent<Canvas>().enabled;
			Cursor.visible = !Cursor.visible;
		}
	}

	//Create a quick menu when subselecting things like production recipes or stored food to buy
	public void OpenSelector(string _type, GameObject _activator, ArrayList _options, GameObject[] _interactions = null) {
		// Opening a selector destroys the previous one, so one quick menu exists at a time. It
		// opens at the activator slot's position. For "Production", _interactions holds the
		// building, then the worker, and _options holds item names. For "Cart", _interactions
		// holds the building, then the cart, and _options holds candidate GameObjects.
		Destroy (openSelector);
		openSelector = (GameObject)Instantiate (Resources.Load ("GUI/Selectors/Selector"));
		openSelector.transform.SetParent (transform, false);
		openSelector.transform.position = _activator.transform.position;
		openSelector.transform.Find ("None").GetComponent<Button> ().onClick.AddListener (delegate() {
			Destroy (openSelector);
		});
		if (_type == "Production") {
			Production produce = _interactions [0].GetComponent<Production> ();
			GameObject worker = _interactions [1];
			// The slot's Detail/Text is the worker's current item. When it is set, an extra option
			// unassigns the worker from that item.
			if (_activator.transform.Find ("Detail/Text").GetComponent<Text> ().text != string.Empty) {
				GameObject newOption = (GameObject)Instantiate (Resources.Load ("GUI/Selectors/SelectorButton"));
				newOption.transform.SetParent (openSelector.transform, false);
				newOption.GetComponent<Button> ().onClick.AddListener (delegate() {
					produce.RemoveWorker (_activator.transform.Find ("Detail/Text").GetComponent<Text> ().text, worker);
					RefreshInvUI ();
				});
			}
			// The item the slot already shows is left out. Prices come from the Market on the
			// object tagged "Market - Saxon" nearest the building; GetMarketPrice with true gives
			// the buy price, without it the sell price.
			foreach (string item in _options) {
				if (item != _activator.transform.Find ("Detail/Text").GetComponent<Text> ().text) {
					GameObject newButton = NewButton ("InventoryIcon", openSelector.transform);
					Inventory inventory = _interactions [0].GetComponent<Inventory> ();
					Market market = Util.FindClosest (GameObject.FindGameObjectsWithTag ("Market - Saxon"), inventory.transform).GetComponent<Market> ();
					int sellPrice = market.GetMarketPrice (item);
					int buyPrice = market.GetMarketPrice (item, true);
					newButton.transform.Find ("Detail/Text").GetComponent<Text> ().text = item;
					newButton.transform.Find ("Buy").GetComponent<Text> ().text = (buyPrice).ToString ();
					newButton.transform.Find ("Sell").GetComponent<Text> ().text = (sellPrice).ToString ();
					newButton.transform.Find ("Buy/Image").GetComponent<Image> ().enabled = true;
					newButton.transform.Find ("Sell/Image").GetComponent<Image> ().enabled = true;
					if (Resources.Load ("GUI/Icons/Items/" + item)) {
						newButton.transform.Find ("Item/Image").GetComponent<Image> ().enabled = true;
						newButton.transform.Find ("Item/Image").GetComponent<Image> ().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/" + item);
					} else {
						newButton.transform.Find ("Item/Image").GetComponent<Image> ().enabled = false;
					}
					// The current item is read from the slot when the button is clicked, not when
					// the menu was built. The worker is removed from the old item before being
					// added to the new one, so they are never counted on both.
					newButton.GetComponent<Button> ().onClick.AddListener (delegate() {
						if (_activator.transform.Find ("Detail/Text").GetComponent<Text> ().text != string.Empty) {
							produce.RemoveWorker (_activator.transform.Find ("Detail/Text").GetComponent<Text> ().text, worker);
						}
						produce.AddWorker (item, worker);
						RefreshInvUI ();
					});
				}
			}
		} else if(_type == "Cart") {
			Production produce = _interactions [0].GetComponent<Production> ();
			// When the cart has a driver, an extra option releases them through
			// ReleaseDriver(true).
			if (_interactions [1].GetComponent<Cart> ().driver) {
				GameObject newOption = (GameObject)Instantiate (Resources.Load ("GUI/Selectors/SelectorButton"));
				newOption.transform.SetParent (openSelector.transform, false);
				newOption.GetComponent<Button> ().onClick.AddListener (delegate() {
					_interactions [1].GetComponent<Cart> ().ReleaseDriver (true);
					RefreshInvUI ();
				});
			}
			foreach (GameObject candidate in _options) {
				// Unwell characters are not offered as drivers.
				if (!candidate.GetComponent<CharacterBase> ().health.unwell) {
					GameObject newButton = (GameObject)Instantiate (Resources.Load ("GUI/Selectors/SelectorButtonCart"));
					newButton.transform.SetParent (openSelector.transform, false);
					newButton.transform.Find ("Image").GetComponent<RawImage> ().enabled = true;
					newButton.transform.Find ("Image").GetComponent<RawImage> ().texture = candidate.GetComponent<CustomCharacter> ().GetPortrait ();
					newButton.GetComponent<Button> ().onClick.AddListener (delegate() {
						// A candidate working on a production item is taken off it first, unless
						// their action is Hauling or Work. Any current driver is released before
						// AssignDriver, so the cart ends up with the new driver alone.
						if (produce && candidate.GetComponent<AIManager> ().action != "Hauling" && candidate.GetComponent<AIManager> ().action != "Work") {
							produce.RemoveWorker (candidate.GetComponent<AIManager> ().action, candidate);
						}
						if (_interactions [1].GetComponent<Cart> ().driver) {
							_interactions [1].GetComponent<Cart> ().ReleaseDriver (true);
						}
						_interactions [1].GetComponent<Cart> ().AssignDriver (candidate);
						RefreshInvUI ();
					});
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the open inventory panel, passing refresh so a held item survives the rebuild. Does
	/// nothing when no inventory is open.
	/// </summary>
	public void RefreshInvUI() {
		if (openInventory) {
			ShowInventory (openInventory, true);
		}
	}

	//Create the inventory window and add buttons to open inventory UI on buildings with storage. Also instantiate worker slots
	public void ShowInventory(Inventory _inventory, bool refresh = false) {
		// On refresh, CloseWindow keeps the held item and moves it onto this object before the old
		// panel is destroyed; otherwise the held item is dropped. The panel is then built in
		// sections (requests, equipment, workers, nearby traders), and the item grid is filled
		// later by GenerateInvIcons.
		CloseWindow(refresh);
		openInventory = _inventory;

		// Parented under the object named GUI with worldPositionStays false, so the prefab keeps
		// its layout values.
		inventoryGUI = (GameObject)Instantiate (Resources.Load ("GUI/Panels/Inventory"));
		inventoryGUI.transform.SetParent (GameObject.Find ("GUI").transform, false);
		inventoryGUI.transform.Find ("Text").GetComponent<Text> ().text = _inventory.transform.name.ToUpper () + " STORAGE";
		// The panel moves to the last slot, so it draws on top.
		inventoryGUI.transform.SetAsLastSibling();
		inventoryGUI.transform.Find ("Close").GetComponent<Button> ().onClick.AddListener (delegate {
			CloseWindow();
		});
		openWindow = inventoryGUI;

		// For player, character, cart and companion inventories, and for buildings with
		// MonitorResources, the panel's own background, scrolling and children other than Close
		// are hidden. The sections added below become the visible content, while the grid that
		// GenerateInvIcons fills stays hidden.
		if(_inventory.CompareTag("Player") || _inventory.CompareTag("Character") || _inventory.CompareTag("Cart") || _inventory.CompareTag("CartPlayer") || _inventory.CompareTag("CompanionPlayer") || _inventory.GetComponent<MonitorResources>()) {
			inventoryGUI.GetComponent<Image> ().enabled = false;
			inventoryGUI.GetComponent<ScrollRect> ().enabled = false;
			foreach (Transform child in inventoryGUI.transform) {
				if (child.name != "Close") {
					child.gameObject.SetActive (false);
				}
			}
		}

		// CheckResources runs first so activeRequests is current. Prices come from a Market on the
		// same object, so these buildings need one.
		if(_inventory.GetComponent<MonitorResources>()) {
			GameObject orderGUI = (GameObject)Instantiate (Resources.Load ("GUI/Panels/Deliver Goods"));
			orderGUI.transform.SetParent (inventoryGUI.transform, false);
			orderGUI.transform.SetAsLastSibling();
			orderGUI.transform.Find ("Text").GetComponent<Text> ().text = _inventory.name.ToUpper () + " RESOURCE REQUESTS & DELIVERIES";

			_inventory.GetComponent<MonitorResources> ().CheckResources ();

			foreach (string request in _inventory.GetComponent<MonitorResources> ().activeRequests) {
				Market market = _inventory.GetComponent<Market> ();
				int buyPrice = market.GetMarketPrice (request, false, true, true);
				GameObject newOrder = NewButton ("InventoryIcon", orderGUI.transform.Find("Viewport/Content/Requests"));
				newOrder.transform.Find ("Detail/Text").GetComponent<Text> ().text = request;
				newOrder.transform.Find ("Sell").GetComponent<Text> ().text = (buyPrice).ToString ();
				newOrder.transform.Find ("Item/Image").GetComponent<Image> ().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/" + request);
				newOrder.transform.Find ("Buy").GetComponent<Text> ().enabled = false;
				newOrder.transform.Find ("Sell/Image").GetComponent<Image> ().enabled = true;
				newOrder.transform.Find ("Item/Image").GetComponent<Image> ().enabled = true;
			}

			// Offload accepts the held item only if it is one of the requests; otherwise it stays
			// held. The payer passed to BuyGoods is the cart's owner for a player cart, the animal
			// owner or parent character for a companion, and tradeFrom itself otherwise. The held
			// copy is destroyed after the call whatever BuyGoods did.
			orderGUI.transform.Find ("Viewport/Content/Offload").GetComponent<Button> ().onClick.AddListener (delegate {
				if (tradeItem) {
					string item = tradeItem.transform.Find ("Detail/Text").GetComponent<Text> ().text;
					// The held icon must have a Count label here, as int.Parse needs digits.
					int itemQuantity = int.Parse (tradeItem.transform.Find ("Count").GetComponent<Text> ().text);
					if (_inventory.GetComponent<MonitorResources> ().activeRequests.Contains (item)) {
						if (tradeFrom.CompareTag ("CartPlayer")) {
							_inventory.BuyGoods (item, itemQuantity, tradeFrom.GetComponent<Cart> ().owner.transform, tradeFrom, true, true);
						} else if (tradeFrom.CompareTag ("CompanionPlayer")) {
							if (tradeFrom.GetComponent<AnimalManager> ()) {
								_inventory.BuyGoods (item, itemQuantity, tradeFrom.GetComponent<AnimalManager> ().animalOwner, tradeFrom, true, true);
							} else {
								_inventory.BuyGoods (item, itemQuantity, tradeFrom.GetComponentInParent<CharacterBase> ().transform, tradeFrom, true, true);
							}
						} else {
							_inventory.BuyGoods (item, itemQuantity, tradeFrom, null, true, true);
						}
						_inventory.GetComponent<MonitorResources> ().CheckResources();
						Destroy (tradeItem);
					}
				}
			});
		}

		// The four equipment slots are filled from the character's fields. Pack and hood show
		// fixed Leather Pack and Leather Hood sprites; armour and coat use the equipped item's own
		// name as the sprite name.
		if(_inventory.GetComponent<CharacterBase>()) {
			CharacterBase chbase = _inventory.GetComponent<CharacterBase>();
			GameObject equipGUI = (GameObject)Instantiate (Resources.Load ("GUI/Panels/Equipment"));
			equipGUI.transform.SetParent (inventoryGUI.transform, false);
			equipGUI.transform.SetAsLastSibling();
			equipGUI.transform.Find ("Text").GetComponent<Text> ().text = chbase.firstName.ToUpper () + "'S EQUIPMENT";
			GameObject packSlot = equipGUI.transform.Find("Viewport/Content/Pack").gameObject;
			GameObject hoodSlot = equipGUI.transform.Find("Viewport/Content/Hood").gameObject;
			GameObject armourSlot = equipGUI.transform.Find("Viewport/Content/Armour").gameObject;
			GameObject coatSlot = equipGUI.transform.Find("Viewport/Content/Coat").gameObject;

			if(chbase.currentPack) {
				packSlot.transform.Find("Item/Image").GetComponent<Image>().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/Leather Pack");
				packSlot.transform.Find("Item/Image").GetComponent<Image>().enabled = true;
				packSlot.transform.Find("Detail/Text").GetComponent<Text>().text = chbase.currentPack.name;
			}
			if(chbase.currentHood != string.Empty) {
				hoodSlot.transform.Find("Item/Image").GetComponent<Image>().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/Leather Hood");
				hoodSlot.transform.Find("Item/Image").GetComponent<Image>().enabled = true;
				hoodSlot.transform.Find("Detail/Text").GetComponent<Text>().text = chbase.currentHood;
			}
			if(chbase.currentArmour != string.Empty) {
				armourSlot.transform.Find("Item/Image").GetComponent<Image>().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/" + chbase.currentArmour);
				armourSlot.transform.Find("Item/Image").GetComponent<Image>().enabled = true;
				armourSlot.transform.Find("Detail/Text").GetComponent<Text>().text = chbase.currentArmour;
			}
			if(chbase.currentCoat != string.Empty) {
				coatSlot.transform.Find("Item/Image").GetComponent<Image>().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/" + chbase.currentCoat);
				coatSlot.transform.Find("Item/Image").GetComponent<Image>().enabled = true;
				coatSlot.transform.Find("Detail/Text").GetComponent<Text>().text = chbase.currentCoat;
			}

			// With an item held, a matching item goes into an empty slot: one is removed from the
			// source inventory, the item is equipped and the panel rebuilt. Packs match on the
			// substring "Pack", armour on "Armour", coats on "Coat", and hoods only on exactly
			// "Leather Hood". With nothing held, clicking a filled slot unequips it.
			packSlot.GetComponent<Button>().onClick.AddListener(delegate {
				if(tradeItem) {
					if(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text.Contains("Pack") && packSlot.transform.Find("Detail/Text").GetComponent<Text>().text == string.Empty) {
						tradeFrom.GetComponent<Inventory>().RemoveItem(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text, 1);
						chbase.EquipTool(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text, "Pack");
						Destroy(tradeItem);
						// A plain rebuild without refresh is enough here, because the held copy
						// was just destroyed.
						ShowInventory(_inventory);
					}
				} else if (packSlot.transform.Find("Detail/Text").GetComponent<Text>().text != string.Empty) {
					// Removing a pack needs confirmation. Its listeners are cleared before being
					// added on each click, so Yes and No each run one handler.
					equipGUI.transform.Find("Pack Warning").gameObject.SetActive(true);
					equipGUI.transform.Find("Pack Warning/No").GetComponent<Button>().onClick.RemoveAllListeners();
					equipGUI.transform.Find("Pack Warning/Yes").GetComponent<Button>().onClick.RemoveAllListeners();
					equipGUI.transform.Find("Pack Warning/No").GetComponent<Button>().onClick.AddListener(delegate {
						equipGUI.transform.Find("Pack Warning").gameObject.SetActive(false);
					});
					equipGUI.transform.Find("Pack Warning/Yes").GetComponent<Button>().onClick.AddListener(delegate {
						// Unequipping the pack needs room for one item in this inventory. Destroy
						// takes effect at the end of the frame, so the pack is untagged first so
						// tag lookups later in this frame do not find it.
						if (_inventory.CheckSpace (1)) {
							chbase.currentPack.tag = "Untagged";
							Destroy (chbase.currentPack.gameObject);
							chbase.currentPack = null;
							equipGUI.transform.Find ("Pack Warning").gameObject.SetActive (false);
							_inventory.AddItem (packSlot.transform.Find ("Detail/Text").GetComponent<Text> ().text, 1);
							ShowInventory (_inventory);
						}
					});
				}
			});
			hoodSlot.GetComponent<Button>().onClick.AddListener(delegate {
				if(tradeItem) {
					if(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text == "Leather Hood" && hoodSlot.transform.Find("Detail/Text").GetComponent<Text>().text == string.Empty) {
						tradeFrom.GetComponent<Inventory>().RemoveItem(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text, 1);
						chbase.EquipTool(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text, "Hood");
						Destroy(tradeItem);
						ShowInventory(_inventory);
					}
				} else if (hoodSlot.transform.Find("Detail/Text").GetComponent<Text>().text != string.Empty && _inventory.CheckSpace(1)) {
					chbase.UnequipItem("Hood");
					_inventory.AddItem(hoodSlot.transform.Find("Detail/Text").GetComponent<Text>().text, 1);
					ShowInventory(_inventory);
				}
			});
			armourSlot.GetComponent<Button>().onClick.AddListener(delegate {
				if(tradeItem) {
					if(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text.Contains("Armour") && armourSlot.transform.Find("Detail/Text").GetComponent<Text>().text == string.Empty) {
						tradeFrom.GetComponent<Inventory>().RemoveItem(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text, 1);
						chbase.EquipTool(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text, "Armour");
						Destroy(tradeItem);
						ShowInventory(_inventory);
					}
				} else if (armourSlot.transform.Find("Detail/Text").GetComponent<Text>().text != string.Empty && _inventory.CheckSpace(1)) {
					chbase.UnequipItem("Armour");
					_inventory.AddItem(armourSlot.transform.Find("Detail/Text").GetComponent<Text>().text, 1);
					ShowInventory(_inventory);
				}
			});
			coatSlot.GetComponent<Button>().onClick.AddListener(delegate {
				if(tradeItem) {
					if(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text.Contains("Coat") && coatSlot.transform.Find("Detail/Text").GetComponent<Text>().text == string.Empty) {
						tradeFrom.GetComponent<Inventory>().RemoveItem(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text, 1);
						chbase.EquipTool(tradeItem.transform.Find("Detail/Text").GetComponent<Text>().text, "Coat");
						Destroy(tradeItem);
						ShowInventory(_inventory);
					}
				} else if (coatSlot.transform.Find("Detail/Text").GetComponent<Text>().text != string.Empty && _inventory.CheckSpace(1)) {
					chbase.UnequipItem("Coat");
					_inventory.AddItem(coatSlot.transform.Find("Detail/Text").GetComponent<Text>().text, 1);
					ShowInventory(_inventory);
				}
			});
		}

		// The workers section appears only for a building with Work and Building components, at
		// least one cart or employee, and a primaryOwner tagged Player.
		if(_inventory.GetComponent<Work>() && _inventory.GetComponent<Building>()) {
			if(_inventory.GetComponent<Work>().carts.Count > 0 || _inventory.GetComponent<Work>().employees.Count > 0) {
				if (_inventory.GetComponent<Building>().primaryOwner && _inventory.transform.GetComponent<Building>().primaryOwner.CompareTag("Player")) {
					Work work = _inventory.transform.GetComponent<Work>();
					workersGUI = (GameObject)Instantiate (Resources.Load ("GUI/Panels/Workers"));
					workersGUI.transform.SetParent (inventoryGUI.transform, false);
					// The minutes are fixed text. Example: startHour 8 and finishHour 17 show
					// "HOURS: 8:30 - 17:00".
					workersGUI.transform.Find ("Hours").GetComponent<Text> ().text = "HOURS: " + work.startHour + ":30 - " + work.finishHour + ":00";
					// Item names offered in the worker slots' selectors. It is seeded from
					// ItemProduction children, except the one named "Firewood production", whose
					// item passes CheckCanMake. Items from canProduce are added in the loop below,
					// and Contains keeps out duplicates.
					ArrayList ableToProduce = new ArrayList ();
					if (_inventory.transform.GetComponent<Production> ()) {
						Production produce = _inventory.transform.GetComponent<Production> ();
						int canMakeCount = produce.canProduce.Count;
						foreach (Transform item in _inventory.transform) {
							if (item.GetComponent<ItemProduction> () && item.name != "Firewood production" && !ableToProduce.Contains (item.GetComponent<ItemProduction> ().item) && produce.CheckCanMake (item.GetComponent<ItemProduction> ().item)) {
								ableToProduce.Add (item.GetComponent<ItemProduction> ().item);
							}
						}

						workersGUI.transform.Find ("View Recipes").GetComponent<Button> ().onClick.AddListener (delegate {
							recipesOpen = true;
						});
						workersGUI.transform.Find ("Hide Recipes").GetComponent<Button> ().onClick.AddListener (delegate {
							recipesOpen = false;
						});
						// Invoking View Recipes replays its click, including the recipesOpen
						// listener just added, so a rebuilt panel restores the open view. Then the
						// toggle button that matches the state is shown.
						if (recipesOpen)
							workersGUI.transform.Find ("View Recipes").GetComponent<Button> ().onClick.Invoke ();
						if (!recipesOpen)
							workersGUI.transform.Find ("View Recipes").gameObject.SetActive (true);
						else
							workersGUI.transform.Find ("Hide Recipes").gameObject.SetActive (true);

						for (int i = 0; i < canMakeCount; i++) {
							string make = _inventory.transform.GetComponent<Production> ().canProduce [i];
							if (produce.CheckCanMake (make) && !ableToProduce.Contains (make)) {
								ableToProduce.Add (make);
							}

							ArrayList recipe = FindObjectOfType<Recipes> ().CheckRecipe (make);
							// In the Flour Mill, once a production child for one flour exists, the
							// other flour is taken off the choices, so only the flour already in
							// production is offered.
							if (_inventory.transform.name == "Flour Mill") {
								if (_inventory.transform.Find ("Wheat Flour production")) {
									ableToProduce.Remove ("Barley Flour");
								}
								if (_inventory.transform.Find ("Barley Flour production")) {
									ableToProduce.Remove ("Wheat Flour");
								}
							}
							GameObject recipesGUI = workersGUI.transform.Find ("Recipes").gameObject;
							GameObject newButton = NewButton ("ProductionIcon", recipesGUI.transform.Find ("Viewport/Content"));
							newButton.transform.Find ("Title").GetComponent<Text> ().text = make.ToUpper ();
							// CheckRecipe returns "label:value" strings: index 3 the count, 0 the
							// ingredients, 2 research and 1 other needs, and the text after the
							// first colon is used. A count of 0 selects the per-worker wording.
							// Example ingredients "Ingredients:Wheat_Flour,Water" become "Wheat
							// Flour" and "Water" on separate lines.
							string number = recipe [3].ToString ().Split (':') [1];
							if (int.Parse (number) == 0) {
								number = "1 Item per worker\n\nThis recipe will make more items for each worker assigned to it.";
							} else {
								number = number + " Items\n\nThis recipe makes items at a faster rate for each worker assigned to it.";
							}
							string produces = "PRODUCES\n" + number + "\n";
							string requirements = "\nINGREDIENTS\n" + recipe [0].ToString ().Split (':') [1] + "\n";
							requirements = requirements.Replace (',', '\n');
							requirements = requirements.Replace ('_', ' ');
							string research = string.Empty;
							string other = string.Empty;

							// Research and other requirements whose value is "None" are left out
							// of the description.
							if (recipe [2].ToString ().Split (':') [1] != "None") {
								research = "\nRESEARCH REQUIREMENTS\n" + recipe [2].ToString ().Split (':') [1] + "\n";
							}
							if (recipe [1].ToString ().Split (':') [1] != "None") {
								other = "\nOTHER REQUIREMENTS\n" + recipe [1].ToString ().Split (':') [1];
							}
							string description = produces + requirements + research + other;
							newButton.GetComponent<Button> ().onClick.AddListener (delegate() {
								recipesGUI.transform.Find ("Description").gameObject.SetActive (true);
								recipesGUI.transform.Find ("Description/Viewport/Image").GetComponent<Image> ().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/" + make);
								recipesGUI.transform.Find ("Description/Viewport/Description").GetComponent<Text> ().text = description;
								recipesGUI.transform.Find ("Description/Text").GetComponent<Text> ().text = make.ToUpper ();
							});

							// The first recipe's button is clicked at once, so the description
							// pane starts filled in.
							if (i == 0) {
								newButton.GetComponent<Button> ().onClick.Invoke ();
							}
						}
					} else {
						workersGUI.transform.Find ("View Recipes").gameObject.SetActive (false);
						workersGUI.transform.Find ("Hide Recipes").gameObject.SetActive (false);
						workersGUI.transform.Find ("Recipes").gameObject.SetActive (false);
					}

					// Each employee gets one slot. A slot shows Closed when production hasn't
					// started or the worker is unwell, and Driver when the worker is hauling.
					// Otherwise it shows the item they work on with market prices, and a Producing
					// or Growing marker, or None when no item is set.
					for (int i = 0; i < work.employees.Count; i++) {
						GameObject newSlot = NewButton ("WorkerSlot", workersGUI.transform.Find ("Viewport/Content"));
						GameObject slot = newSlot.transform.Find ("Slot").gameObject;
						GameObject worker = work.employees [i];
						newSlot.transform.Find ("Worker").GetComponent<RawImage> ().texture = worker.GetComponent<CustomCharacter> ().GetPortrait ();
						newSlot.transform.Find ("Worker/WorkerName").GetComponent<Text> ().text = worker.name;
						newSlot.transform.Find ("Worker").GetComponent<Button> ().onClick.AddListener (delegate {
							OpenSelection (worker.transform, true);
						});
						if (!work.productionStarted || worker.GetComponent<Health> ().unwell) {
							newSlot.transform.Find ("Producing").gameObject.SetActive (false);
							newSlot.transform.Find ("Growing").gameObject.SetActive (false);
							newSlot.transform.Find ("None").gameObject.SetActive (false);
							newSlot.transform.Find ("Closed").gameObject.SetActive (true);
							newSlot.transform.Find ("Driver").gameObject.SetActive (false);
							slot.GetComponent<Button> ().interactable = false;
						} else if (worker.GetComponent<AIManager> ().action == "Hauling") {
							newSlot.transform.Find ("Producing").gameObject.SetActive (false);
							newSlot.transform.Find ("Growing").gameObject.SetActive (false);
							newSlot.transform.Find ("None").gameObject.SetActive (false);
							newSlot.transform.Find ("Closed").gameObject.SetActive (false);
							newSlot.transform.Find ("Driver").gameObject.SetActive (true);
							slot.GetComponent<Button> ().interactable = false;
						} else if (work.productionStarted) {
							// Item details are filled only when work has started and the worker's
							// action is one of the building's canProduce items.
							if (work.GetComponent<Production> () && work.GetComponent<Production> ().canProduce.Contains (worker.GetComponent<AIManager> ().action) && work.workStarted) {
								Market market = Util.FindClosest (GameObject.FindGameObjectsWithTag ("Market - Saxon"), _inventory.transform).GetComponent<Market> ();
								string action = worker.GetComponent<AIManager> ().action;
								int sellPrice = market.GetMarketPrice (action);
								int buyPrice = market.GetMarketPrice (action, true);
								slot.transform.Find ("Detail/Text").GetComponent<Text> ().text = action;
								slot.transform.Find ("Buy").GetComponent<Text> ().text = (buyPrice).ToString ();
								slot.transform.Find ("Sell").GetComponent<Text> ().text = (sellPrice).ToString ();
								slot.transform.Find ("Buy/Image").GetComponent<Image> ().enabled = true;
								slot.transform.Find ("Sell/Image").GetComponent<Image> ().enabled = true;
								// Time left comes from a child named "<worker> <action>
								// production" or "<action> production". When both exist, the
								// second overwrites the first. Negative times show as 0. Example:
								// -2.4 rounds to -2 and shows "0".
								if (work.transform.Find (worker.name + " " + action + " production")) {
									newSlot.transform.Find ("Producing").GetComponentInChildren<Text> ().text = Mathf.RoundToInt (work.transform.Find (worker.name + " " + action + " production").GetComponent<ItemProduction> ().timeLeft).ToString ();

									if (int.Parse (newSlot.transform.Find ("Producing").GetComponentInChildren<Text> ().text) < 0) {
										newSlot.transform.Find ("Producing").GetComponentInChildren<Text> ().text = "0";
									}
								}
								if (work.transform.Find (action + " production")) {
									newSlot.transform.Find ("Producing").GetComponentInChildren<Text> ().text = Mathf.RoundToInt (work.transform.Find (action + " production").GetComponent<ItemProduction> ().timeLeft).ToString ();

									if (int.Parse (newSlot.transform.Find ("Producing").GetComponentInChildren<Text> ().text) < 0) {
										newSlot.transform.Find ("Producing").GetComponentInChildren<Text> ().text = "0";
									}
								}
								if (Resources.Load ("GUI/Icons/Items/" + action)) {
									slot.transform.Find ("Item/Image").GetComponent<Image> ().enabled = true;
									slot.transform.Find ("Item/Image").GetComponent<Image> ().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/" + action);
								} else {
									slot.transform.Find ("Item/Image").GetComponent<Image> ().enabled = false;
								}
							}
							slot.GetComponent<Button> ().interactable = true;
							// An empty item label means nothing is assigned, so None shows.
							// Otherwise each ItemProduction child whose item matches turns
							// Producing on when its state is "Being Produced" and Growing on
							// otherwise; nothing in the loop turns a marker off again.
							if (slot.transform.Find ("Detail/Text").GetComponent<Text> ().text == string.Empty) {
								newSlot.transform.Find ("Producing").gameObject.SetActive (false);
								newSlot.transform.Find ("Growing").gameObject.SetActive (false);
								newSlot.transform.Find ("None").gameObject.SetActive (true);
								newSlot.transform.Find ("Closed").gameObject.SetActive (false);
								newSlot.transform.Find ("Driver").gameObject.SetActive (false);
							} else {
								newSlot.transform.Find ("Producing").gameObject.SetActive (false);
								newSlot.transform.Find ("Growing").gameObject.SetActive (false);
								newSlot.transform.Find ("None").gameObject.SetActive (false);
								newSlot.transform.Find ("Closed").gameObject.SetActive (false);
								newSlot.transform.Find ("Driver").gameObject.SetActive (false);
								foreach (Transform production in _inventory.transform) {
									if (production.GetComponent<ItemProduction> ()) {
										ItemProduction prod = production.GetComponent<ItemProduction> ();
										if (prod.item == slot.transform.Find ("Detail/Text").GetComponent<Text> ().text) {
											if (prod.productionState == "Being Produced") {
												newSlot.transform.Find ("Producing").gameObject.SetActive (true);
											} else {
												newSlot.transform.Find ("Growing").gameObject.SetActive (true);
											}
										}
									}
								}
							}
						}
						// When the worker's job location has no Production, the item slot is
						// hidden and a note shows instead: Note2 for a TradingPost, Note for
						// anything else.
						if (!worker.GetComponent<CharacterBase> ().jobLocation.GetComponent<Production> ()) {
							slot.SetActive (false);
							if (!_inventory.GetComponent<TradingPost> ()) {
								newSlot.transform.Find ("Note").gameObject.SetActive (true);
							} else {
								newSlot.transform.Find ("Note2").gameObject.SetActive (true);
							}
						}
						// The selector gets the shared ableToProduce list, with the building and
						// this worker as its interactions.
						slot.GetComponent<Button> ().onClick.AddListener (delegate() {
							OpenSelector ("Production", slot, ableToProduce, new GameObject[] { _inventory.gameObject, worker });
						});
					}

					// Each cart gets a slot with its own picture from GUI/ProfilePics. A driver
					// with CustomCharacter shows their portrait; any other driver shows the Horse
					// picture.
					for (int i = 0; i < work.carts.Count; i++) {
						GameObject cart = work.carts [i];
						if (!cart.GetComponent<Cart> ().driver || cart.GetComponent<Cart> ().driver) {
							GameObject newSlot = NewButton ("CartSlot", workersGUI.transform.Find ("Viewport/Content"));
							GameObject slot = newSlot.transform.Find ("Slot").gameObject;

							newSlot.transform.Find ("Cart").GetComponent<Image> ().sprite = Resources.Load<Sprite> ("GUI/ProfilePics/" + cart.name);
							newSlot.transform.Find ("Cart").GetComponent<Button> ().onClick.AddListener (delegate() {
								OpenSelection(cart.transform, true);
							});

							if (cart.GetComponent<Cart> ().driver) {
								slot.transform.Find ("Item/Image").GetComponent<RawImage> ().enabled = true;

								if(cart.GetComponent<Cart>().driver.GetComponent<CustomCharacter>()) {
									slot.transform.Find ("Item/Image").GetComponent<RawImage> ().texture = cart.GetComponent<Cart>().driver.GetComponent<CustomCharacter> ().GetPortrait ();
								} else {
									slot.transform.Find ("Item/Image").GetComponent<RawImage> ().texture = Resources.Load<Texture2D> ("GUI/ProfilePics/Horse");
								}
							}
							// The slot is closed and unclickable only when production hasn't
							// started and the cart has no driver.
							if (!work.productionStarted && !cart.GetComponent<Cart> ().driver) {
								newSlot.transform.Find ("Navigate").gameObject.SetActive (false);
								newSlot.transform.Find ("Closed").gameObject.SetActive (true);
								slot.GetComponent<Button> ().interactable = false;
							} else if (work.productionStarted || cart.GetComponent<Cart> ().driver) {
								newSlot.transform.Find ("Navigate").gameObject.SetActive (true);
								newSlot.transform.Find ("Closed").gameObject.SetActive (false);
								slot.GetComponent<Button> ().interactable = true;
							}
							// No driver selector is wired when the driver is named "Horse".
							// Otherwise the option list is built at click time from the employees,
							// minus the current driver.
							if ((cart.GetComponent<Cart> ().driver && cart.GetComponent<Cart> ().driver.name != "Horse") || !cart.GetComponent<Cart> ().driver) {
								slot.GetComponent<Button> ().onClick.AddListener (delegate() {
									ArrayList options = new ArrayList ();
									options.AddRange (work.employees);
									if (cart.GetComponent<Cart> ().driver) {
										options.Remove (cart.GetComponent<Cart> ().driver);
									}
									OpenSelector ("Cart", slot, options, new GameObject[] { _inventory.gameObject, cart });
								});
							}
						}
					}
				}
			}
		}

		// The small inventory lists nearby inventories to trade with: player carts, companions,
		// living family members of the player with an Inventory, and the shown inventory itself if
		// it is tagged Character. Only those within 12 units of the shown inventory get a section.
		// The list reads the Player-tagged object's family, so that object must exist.
		bool nearbyEntities = false;
		sInvGUI = (GameObject)Instantiate (Resources.Load ("GUI/Panels/Small Inventory"));
		sInvGUI.transform.SetParent (inventoryGUI.transform, false);
		ArrayList tradeWith = new ArrayList ();
		tradeWith.AddRange (GameObject.FindGameObjectsWithTag ("CartPlayer"));
		tradeWith.AddRange (GameObject.FindGameObjectsWithTag ("CompanionPlayer"));
		foreach (CharacterBase character in GameObject.FindGameObjectWithTag ("Player").GetComponent<CharacterBase> ().family.familyMembers) {
			if (!character.dead && character.GetComponent<Inventory> ()) {
				tradeWith.Add (character.gameObject);
			}
		}
		if (!tradeWith.Contains (_inventory.gameObject) && _inventory.CompareTag ("Character")) {
			tradeWith.Add (_inventory.gameObject);
		}
		foreach (GameObject trader in tradeWith) {
			if (Vector3.Distance (_inventory.transform.position, trader.transform.position) <= 12) {
				nearbyEntities = true;
				GameObject newSection = (GameObject)Instantiate (Resources.Load ("GUI/Panels/Small Inventory Section"));
				newSection.transform.SetParent (sInvGUI.transform.Find ("Viewport/Content"), false);
				if (trader.GetComponent<AnimalManager> ()) {
					newSection.transform.Find ("Text").GetComponent<Text> ().text = trader.GetComponent<AnimalManager> ().animalName;
				} else {
					newSection.transform.Find ("Text").GetComponent<Text> ().text = trader.name;
				}
				Inventory inv = trader.GetComponent<Inventory> ();
				int iSize = inv.maxInventory;
				// A section has maxInventory slots; the first inventory.Count of them show items
				// and the rest stay blank but clickable.
				for (int x = 0; x < iSize; x++) {
					GameObject invIcon = NewButton ("InventoryIcon", newSection.transform.Find("View"));
					if (inv.inventory.Count > x) {
						string newItem = inv.inventory [x].itemName;
						string quantity = inv.inventory [x].quantity.ToString ();
						Market market = Util.FindClosest (GameObject.FindGameObjectsWithTag ("Market - Saxon"), _inventory.transform).GetComponent<Market> ();
						int sellPrice = market.GetMarketPrice (newItem);
						int buyPrice = market.GetMarketPrice (newItem, true);
						invIcon.transform.Find ("Detail/Text").GetComponent<Text> ().text = newItem;
						invIcon.transform.Find ("Buy").GetComponent<Text> ().text = (buyPrice).ToString ();
						invIcon.transform.Find ("Sell").GetComponent<Text> ().text = (sellPrice).ToString ();
						invIcon.transform.Find ("Count").GetComponent<Text> ().text = quantity.ToString ();
						invIcon.transform.Find ("Buy/Image").GetComponent<Image> ().enabled = true;
						invIcon.transform.Find ("Sell/Image").GetComponent<Image> ().enabled = true;
						if (Resources.Load<Sprite> ("GUI/Icons/Items/" + newItem)) {
							invIcon.transform.Find ("Item/Image").GetComponent<Image> ().enabled = true;
							invIcon.transform.Find ("Item/Image").GetComponent<Image> ().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/" + newItem);
						} else {
							invIcon.transform.Find ("Item/Image").GetComponent<Image> ().enabled = false;
						}
					}
					// With nothing held, clicking a filled slot picks up a copy, except for items
					// whose name contains "Disposable". With an item held, a click on a different
					// item, or on a slot in another inventory, moves the goods in. The goods are
					// bought when the source has a Market and added with the source otherwise.
					// Clicking the same item in the source inventory merges stacks instead.
					invIcon.GetComponent<Button> ().onClick.AddListener (delegate() {
						if (tradeItem == null && invIcon.transform.Find ("Detail/Text").GetComponent<Text> ().text != string.Empty) {
							if (invIcon.transform.Find ("Detail/Text").GetComponent<Text> ().text.Contains ("Disposable")) {
								return;
							}
							maxTradeQuantity = int.Parse (invIcon.transform.Find ("Count").GetComponent<Text> ().text);
							tradeItem = Instantiate (invIcon, Input.mousePosition, Quaternion.identity);
							tradeItem.transform.SetParent (inventoryGUI.transform, false);
							tradeFrom = trader.transform;
						} else if (tradeItem) {
							string from = string.Empty;
							int taken = 0;
							// from is set only when the held item came from this same inventory.
							// Example: if CheckItemCount returns 10, the held count is 5 and the
							// clicked slot shows 5, the held count and its cap both become 10; if
							// the slot showed 6, the held count would stay 5.
							if (tradeFrom == inv.transform && invIcon.transform.Find ("Detail/Text").GetComponent<Text> ().text != string.Empty) {
								from = invIcon.transform.Find ("Detail/Text").GetComponent<Text> ().text;
								taken = int.Parse (invIcon.transform.Find ("Count").GetComponent<Text> ().text);
							}
							string id = tradeItem.transform.Find ("Detail/Text").GetComponent<Text> ().text;
							int addition = 1;
							if (tradeItem.transform.Find ("Count")) {
								addition = int.Parse (tradeItem.transform.Find ("Count").GetComponent<Text> ().text);
							}
							if (from != id) {
								if (tradeFrom.GetComponent<Market> ()) {
									inv.BuyGoods (id, addition, tradeFrom);
								} else {
									inv.AddItem (id, addition, tradeFrom);
								}
								Destroy (tradeItem);
								RefreshInvUI ();
							} else if (from != string.Empty) {
								if (tradeItem.transform.Find ("Count") && addition + taken <= inv.CheckItemCount (from)) {
									tradeItem.transform.Find ("Count").GetComponent<Text> ().text = (addition + taken).ToString ();
									maxTradeQuantity = int.Parse (tradeItem.transform.Find ("Count").GetComponent<Text> ().text);
								}
							}
						}
					});
				}
			}
		}
		// With no trader in range, the section is hidden and any held item is dropped, since
		// nothing here could take it.
		if (!nearbyEntities) {
			if (tradeItem) {
				Destroy (tradeItem);
			}
			sInvGUI.SetActive (false);
		}
		// Close and the held item are moved to the last sibling slots so they draw above the
		// sections added after them.
		inventoryGUI.transform.Find ("Close").SetAsLastSibling ();
		if (tradeItem) {
			tradeItem.transform.SetParent (inventoryGUI.transform);
			tradeItem.transform.SetAsLastSibling();
		}
		// The item grid is filled by the coroutine, not here, so it keeps updating while the panel
		// stays open.
		invIconsCreation = StartCoroutine (GenerateInvIcons (_inventory));
	}

	/// <summary>
	/// Loops while a window and this panel exist, refreshing every 2 seconds. The first pass
	/// creates icons until the grid holds maxInventory children and records them in openIcons. Each
	/// pass writes entry x into icon x and blanks icons past the item count. The market used for
	/// prices is the one nearest the inventory when the coroutine started.
	/// </summary>
	IEnumerator GenerateInvIcons(Inventory _inventory) {
		ArrayList openIcons = new ArrayList ();
		Market market = Util.FindClosest (GameObject.FindGameObjectsWithTag ("Market - Saxon"), _inventory.transform).GetComponent<Market> ();
		while (openWindow && inventoryGUI) {
			List<InventoryItem> inventory = _inventory.inventory;
			int iSize = _inventory.maxInventory;
			for (int x = 0; x < iSize; x++) {
				if (inventoryGUI.transform.Find ("Viewport/Content").childCount < iSize) {
					GameObject invIcon = NewButton ("InventoryIcon", inventoryGUI.transform.Find ("Viewport/Content"));
					openIcons.Add (invIcon);
				}
				// Icons match inventory entries by index, so a removed entry shifts the later
				// items into earlier icons on the next pass.
				if (inventory.Count > 0 && openIcons.Count > 0 && x < inventory.Count) {
					int sellPrice = market.GetMarketPrice (inventory [x].itemName);
					int buyPrice = market.GetMarketPrice (inventory [x].itemName, true);
					GameObject icon = openIcons [x] as GameObject;
					icon.transform.Find ("Detail/Text").GetComponent<Text> ().text = inventory [x].itemName;
					icon.transform.Find ("Buy").GetComponent<Text> ().text = (buyPrice).ToString ();
					icon.transform.Find ("Sell").GetComponent<Text> ().text = (sellPrice).ToString ();
					icon.transform.Find ("Buy/Image").GetComponent<Image> ().enabled = true;
					icon.transform.Find ("Sell/Image").GetComponent<Image> ().enabled = true;
					icon.transform.Find ("Count").GetComponent<Text> ().text = inventory [x].quantity.ToString ();
					if (Resources.Load<Sprite> ("GUI/Icons/Items/" + inventory [x].itemName)) {
						icon.transform.Find ("Item/Image").GetComponent<Image> ().enabled = true;
						icon.transform.Find ("Item/Image").GetComponent<Image> ().sprite = Resources.Load<Sprite> ("GUI/Icons/Items/" + inventory [x].itemName);
					} else {
						icon.transform.Find ("Item/Image").GetComponent<Image> ().enabled = false;
					}
				} else if (x < openIcons.Count) {
					// A slot past the stored items is emptied, as the items it showed are gone.
					GameObject icon = openIcons [x] as GameObject;
					icon.transform.Find ("Detail/Text").GetComponent<Text> ().text = string.Empty;
					icon.transform.Find ("Buy").GetComponent<Text> ().text = string.Empty;
					icon.transform.Find ("Sell").GetComponent<Text> ().text = string.Empty;
					icon.transform.Find ("Buy/Image").GetComponent<Image> ().enabled = false;
					icon.transform.Find ("Sell/Image").GetComponent<Image> ().enabled = false;
					icon.transform.Find ("Count").GetComponent<Text> ().text = string.Empty;
					icon.transform.Find ("Item/Image").GetComponent<Image> ().enabled = false;
				}
				// Listeners are removed before being added, so an icon runs one handler per click
				// however many passes have rewired it.
				foreach (GameObject icon in openIcons) {
					icon.GetComponent<Button> ().onClick.RemoveAllListeners ();
					icon.GetComponent<Button> ().onClick.AddListener (delegate() {
						if (tradeItem == null) {
							if (icon.transform.Find ("Detail/Text").GetComponent<Text> ().text != string.Empty) {
								tradeItem = Instantiate (icon, Input.mousePosition, Quaternion.identity);
								tradeItem.transform.SetParent (inventoryGUI.transform, false);
								tradeFrom = _inventory.transform;
								// The cap is the picked stack's count; a stack of 0 or less is put
								// back at once.
								maxTradeQuantity = int.Parse (tradeItem.transform.Find ("Count").GetComponent<Text> ().text);
								if (maxTradeQuantity <= 0)
									Destroy (tradeItem);
							}
						} else if (tradeItem) {
							string id = tradeItem.transform.Find ("Detail/Text").GetComponent<Text> ().text;
							// Only the first line of the Count text is parsed.
							int addition = int.Parse (tradeItem.transform.Find ("Count").GetComponent<Text> ().text.Split ('\n') [0]);
							// Without a Market, goods are added from their source. Clicking the
							// same item in its own inventory removes and re-adds its whole count.
							// With a Market, BuyGoods is called with the payer chosen as in the
							// Offload button.
							if(!_inventory.GetComponent<Market>()) {
								if(tradeFrom == _inventory.transform) {
									if(id == icon.transform.Find ("Detail/Text").GetComponent<Text> ().text) {
										int quantity = _inventory.CheckItemCount (id);
										_inventory.RemoveItem (id, quantity);
										_inventory.AddItem (id, quantity);
									}
								} else {
									_inventory.AddItem (id, addition, tradeFrom);
								}
								Destroy (tradeItem);
								RefreshInvUI ();
							} else {
								if (tradeFrom.CompareTag ("CartPlayer")) {
									_inventory.BuyGoods (id, addition, tradeFrom.GetComponent<Cart> ().owner.transform, tradeFrom);
								} else if (tradeFrom.CompareTag ("CompanionPlayer")) {
									if (tradeFrom.GetComponent<AnimalManager> ()) {
										_inventory.BuyGoods (id, addition, tradeFrom.GetComponent<AnimalManager> ().animalOwner, tradeFrom);
									} else {
										_inventory.BuyGoods (id, addition, tradeFrom.GetComponentInParent<CharacterBase> ().transform, tradeFrom);
									}
								} else {
									_inventory.BuyGoods (id, addition, tradeFrom);
								}
								Destroy (tradeItem);
								RefreshInvUI ();
							}
						}
					});
				}
			}

			yield return new WaitForSeconds (2.0f);
		}
	}

	//Remove UI icons for player owned buildings. This is run before the full list is recreated, eg. after adding all buildings after moving someone in
	public void ClearBuildings() {
		// Destroy takes effect at the end of the frame, so the old icons remain children until
		// then.
		foreach(Transform child in transform.Find("Interface/MyBuildings")) {
			Destroy(child.gameObject);
		}
	}

	//Adds a UI icon with onclick listener function for each player building. With camera warping and map marker positions also handled and added to the map
	public void AddBuilding(GameObject _building) {
		// Adds one slot to the owned-buildings bar, labelled with the building name plus two
		// spaces and wired for select and camera warp. Its click shows the building's inventory
		// only while some inventory window is already open, which swaps the panel instead of
		// opening a new one.
		Sprite icon = Resources.Load<Sprite>("GUI/ProfilePics/" + _building.name);
		GameObject newBuilding = NewButton("BuildingSlot", transform.Find ("Interface/MyBuildings"));
		player = GameObject.FindGameObjectWithTag ("Player").GetComponent<Player> ();

		newBuilding.transform.Find ("Related/Text").GetComponent<Text> ().text = _building.name + "  ";
		newBuilding.transform.Find ("Portrait").GetComponent<Image> ().sprite = icon;
		AddCameraWarp (newBuilding, _building.transform);
		newBuilding.GetComponent<Button> ().onClick.AddListener (delegate() {
			if (openInventory) {
				ShowInventory (_building.GetComponent<Inventory> (), false);
			}
		});

		// Buildings owned by the player also list related icons: employees and carts; Field and
		// Corral children of the Farm; and for houses, a House Dog child, the spouse if this is
		// the spouse's house, and the owner if it is the player's house.
		if (_building.GetComponent<Building>().primaryOwner && _building.GetComponent<Building>().primaryOwner.CompareTag ("Player")) {
			List<GameObject> related = new List<GameObject> ();

			if(_building.GetComponent<Work>()) {
				related.AddRange (_building.GetComponent<Work> ().employees);
				related.AddRange (_building.GetComponent<Work> ().carts);
				if(_building.name == "Farm") {
					foreach (Transform t in _building.transform) {
						if (t.name == "Field" || t.name == "Corral") {
							related.Add (t.gameObject);
						}
					}
				}
			}
			if(_building.CompareTag("House")) {
				if(_building.transform.Find("House Dog")) {
					related.Add(_building.transform.Find("House Dog").gameObject);
				}
				if(player && player.spouse && player.spouse.house.gameObject == _building) {
					related.Add(player.spouse.gameObject);
				}
				if(player && player.house.gameObject == _building) {
					related.Add(_building.GetComponent<Building>().primaryOwner);
				}
			}

			// A related entry that is null still gets an empty icon, but no picture and no warp.
			foreach (GameObject relatedObject in new List<GameObject>(related)) {
				GameObject newCharIcon = NewButton ("BuildingSlotRelated", newBuilding.transform.Find ("Related"));
				if (relatedObject) {
					if (relatedObject.CompareTag ("Character") || relatedObject.CompareTag ("Player")) {
						newCharIcon.transform.Find ("Image").GetComponent<RawImage> ().texture = relatedObject.GetComponent<CustomCharacter> ().GetPortrait ();
						Texture2D taskIcon = null;
						CharacterBase cbase = relatedObject.GetComponent<CharacterBase> ();
						// A task icon is shown only while the character's workplace has started
						// work and a small item icon exists under their action's name.
						if (cbase.jobLocWork && cbase.jobLocWork.workStarted) {
							if (Resources.Load ("GUI/Icons/Items/Small/" + cbase.action)) {
								taskIcon = Resources.Load<Texture2D> ("GUI/Icons/Items/Small/" + cbase.action);
							}
							if (taskIcon != null) {
								newCharIcon.transform.Find ("ImgTask").GetComponent<RawImage> ().enabled = true;
								newCharIcon.transform.Find ("ImgTask").GetComponent<RawImage> ().texture = taskIcon;
							}
						}
					} else {
						newCharIcon.transform.Find ("Image").GetComponent<RawImage> ().texture = Resources.Load<Texture2D> ("GUI/ProfilePics/" + relatedObject.name);
					}
					AddCameraWarp (newCharIcon, relatedObject.transform);
				}
			}
		}

		// The Realestate achievement is set once the player holds 3 or more properties; it is
		// checked each time a building is added.
		if (player && player.property.Count >= 3) {
			SteamUserStats.SetAchievement("Realestate");
			SteamUserStats.StoreStats();
		}
	}

	//Update the player's properties
	public void UpdateBuildings() {
		// Slots whose label contains "Market" are kept and every other slot is rebuilt from
		// player.property. This relies on AddBuilding's label being the building name. An object
		// tagged Player must exist.
		player = GameObject.FindWithTag("Player").GetComponent<Player>();
		List<Building> properties = new List<Building>(player.property);
		foreach (Transform child in transform.Find("Interface/MyBuildings")) {
			if(!child.transform.Find ("Related/Text").GetComponent<Text> ().text.Contains("Market")) {
				Destroy (child.gameObject);
			}
		}
		foreach(Building building in properties) {
			AddBuilding(building.gameObject);
		}
	}

	//Close any open UI windows
	public void CloseWindow(bool keepTradeItem = false) {
		// Destroys the current window and any quick menu and stops the item-grid coroutine. With
		// keepTradeItem, the held item is reparented to this object first, so it is not destroyed
		// along with the panel it sits in. Any time scale below 1 is reset to 1, so closing a
		// window also ends the pause set by HireEmployees or GameOver.
		Destroy (openWindow);
		Destroy (openSelector);

		if (!keepTradeItem) {
			Destroy (tradeItem);
			tradeFrom = null;
		} else if (tradeItem) {
			tradeItem.transform.SetParent (transform);
		}

		if (invIconsCreation != null) {
			StopCoroutine (invIconsCreation);
		}
		openInventory = null;
		if (Time.timeScale < 1)
			Time.timeScale = 1.0f;
	}

	//Called when closing or opening a selection. Handles the general functionality which is shared between opening selections
	public void CloseSelection(bool _keepPanelOpen = false) {
		// Ignored while a save is loading. The window is closed unless the panel is to be kept,
		// but a window whose name contains "Upgrades" is always closed, as && binds tighter than
		// ||.
		if (Util.loading) {
			return;
		}
		if(!_keepPanelOpen || openWindow && openWindow.name.Contains("Upgrades")) {
			CloseWindow();
		}

		if (selectionIcon)
			Destroy (selectionIcon);
		if (viewing) {
			if (viewing.GetComponent<Mine> ())
				viewing.GetComponent<Mine> ().UnHighlightResources ();
			viewing = null;
		}

		for (int x = 1; x < interfaceGO.transform.Find("Rooms").GetComponentsInChildren<Transform>().Length + 1; x++) {
			interfaceGO.transform.Find("Rooms/Room" + x).gameObject.SetActive(false);
		}
		// Buff icons and action buttons of the previous selection are destroyed, and the portrait
		// Refresh button, the panel and the entry/exit menu are hidden.
		foreach(Transform att in selectionPanel.transform.Find("SelectPortrait/Buffs/")) {
			Destroy(att.gameObject);
		}
		foreach(Transform child in selectionPanel.transform.Find("SelectMenu")) {
			Destroy(child.gameObject);
		}
		selectionPanel.transform.Find("SelectPortrait/Refresh").gameObject.SetActive(false);

		selectionPanel.SetActive(false);
		entryExit.SetActive(false);
	}

	//Main function for selecting an object and updating the interface with all the info and buttons that are needed
	public void OpenSelection(Transform _toDisplay, bool _keepPanelOpen = false) {
		// Returns without changes while loading, for anything under a Town whose faction is
		// "Viking", and while noSelect is set. Otherwise the previous selection is cleared and the
		// panel is filled in stages by component type. Later stages overwrite earlier name, family
		// and employment texts, and the last profile picture assigned is the one shown.
		if (Util.loading) {
			return;
		}
		if (_toDisplay.GetComponentInParent<Town> () && _toDisplay.GetComponentInParent<Town>().faction == "Viking") {
			return;
		}
		if (!noSelect) {
			CloseSelection(_keepPanelOpen);

			viewing = _toDisplay.gameObject;
			selectionPanel.SetActive(true);
			GameObject newButton;
			Texture profilePic = null;

			// Texts and relationship badges from the previous selection are reset, so stages that
			// don't set them leave them blank.
			GameObject.Find("InfoEmployment").GetComponent<Text>().text = string.Empty;
			GameObject.Find("InfoClass").GetComponent<Text>().text = string.Empty;
			selectionPanel.transform.Find("SelectPortrait/Relationship/Indifferent").gameObject.SetActive(false);
			selectionPanel.transform.Find("SelectPortrait/Relationship/Love").gameObject.SetActive(false);
			selectionPanel.transform.Find("SelectPortrait/Relationship/Friends").gameObject.SetActive(false);
			selectionPanel.transform.Find("SelectPortrait/Relationship/Hated").gameObject.SetActive(false);

			if (_toDisplay.GetComponent<Building>()) {
				profilePic = Resources.Load<Texture2D>("GUI/ProfilePics/" + _toDisplay.name);
				if(_toDisplay.GetComponent<Building>().family) {
					GameObject.Find("InfoFamily").GetComponent<Text>().text = _toDisplay.GetComponent<Building>().family.name;
				} else {
					GameObject.Find("InfoFamily").GetComponent<Text>().text = "Unowned";
				}

				// A damagedState of 0 or less counts as undamaged, matching the "Damaged" label
				// set below for values above 0.
				if(_toDisplay.GetComponent<Building>().damagedState <= 0) {
					if (_toDisplay.GetComponent<Building>().canGoInside) {
						entryExit.SetActive(true);
						// Enter and Exit buttons from the last selection are found by their clone
						// names and destroyed before one is made again.
						Destroy(GameObject.Find("Enter(Clone)"));
						Destroy(GameObject.Find("Exit(Clone)"));
						if(!_toDisplay.GetComponent<Building>().insideCameraActive && Camera.main.name == "Main Camera") {
							newButton = NewButton("Enter", entryExit.transform);
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								// The coroutine runs up to its first yield and the selection is
								// redrawn right after, so the redraw may still see the outside
								// camera.
								StartCoroutine(_toDisplay.GetComponent<Building>().ViewInside());
								OpenSelection(_toDisplay);
							});
						} else {
							newButton = NewButton("Exit", entryExit.transform);
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								// Exit finds the building whose interior camera is active,
								// switches back outside and reselects; the break stops after the
								// first one found.
								foreach(Building building in FindObjectsOfType<Building>()) {
									if(building.insideCameraActive) {
										building.ViewOutside();
										OpenSelection(_toDisplay);
										break;
									}
								}
							});
							// A building with more than one camera gets a Room button for each,
							// numbered from 1, and ChangeRoom receives that number as a string.
							if (_toDisplay.GetComponentsInChildren<Camera>().Length > 1) {
								for (int x = 0; x < _toDisplay.GetComponentsInChildren<Camera>().Length; x++) {
									string room = (x + 1).ToString();
									GameObject button = interfaceGO.transform.Find("Rooms/Room" + (room)).gameObject;
									button.SetActive(true);
									// room is a fresh string on each pass, so each button switches
									// to its own room; the buttons stay, so an earlier selection's
									// listener is removed first.
									button.GetComponent<Button>().onClick.RemoveAllListeners();
									button.GetComponent<Button>().onClick.AddListener(delegate () {
										_toDisplay.GetComponent<Building>().ChangeRoom(room);
									});
								}
							}
						}
					} else if (Camera.main.name != "Main Camera") {
						entryExit.SetActive(true);
					}

					// Player-owned buildings get inventory, upgrade, sale, hiring, wage and
					// active-house buttons. SetSiblingIndex(0) puts the inventory button first in
					// the menu.
					if(_toDisplay.GetComponent<Building>().primaryOwner && _toDisplay.GetComponent<Building>().primaryOwner.CompareTag("Player")) {
						newButton = NewButton("InventoryButton", selectionPanel.transform.Find("SelectMenu"));
						newButton.transform.SetSiblingIndex (0);
						newButton.transform.Find ("Text").GetComponent<Text> ().text = "Production & Storage";
						newButton.GetComponent<Button>().onClick.AddListener(delegate () {
							ShowInventory(_toDisplay.GetComponent<Inventory>());
						});

						newButton = NewButton("Upgrades", selectionPanel.transform.Find("SelectMenu"));
						newButton.GetComponent<Button>().onClick.AddListener(delegate () {
							Upgrades(_toDisplay);
						});

						if(_toDisplay.GetComponent<Work>()) {
							// Hire is offered only while employees number fewer than
							// employeeLimit.
							if (_toDisplay.GetComponent<Work> ().employees.Count < _toDisplay.GetComponent<Work> ().employeeLimit) {
								newButton = NewButton ("HireEmployee", selectionPanel.transform.Find ("SelectMenu"));
								newButton.GetComponent<Button> ().onClick.AddListener (delegate () {
									HireEmployees (_toDisplay.GetComponent<Work> ());
								});
							}

							if(_toDisplay.GetComponentInChildren<ItemProduction>()) {
								// Only the first ItemProduction child's buff is shown. "None"
								// means no icon; otherwise a prefab named after the buff is added.
								string buff = _toDisplay.GetComponentInChildren<ItemProduction>().currentBuff.ToString();
								if(buff != "None") {
									Instantiate(Resources.Load<GameObject>("GUI/Icons/Buffs & Effects/" + buff), selectionPanel.transform.Find("SelectPortrait/Buffs"));
								}
							}
						}

						newButton = NewButton("Sell", selectionPanel.transform.Find("SelectMenu"));
						// A building already for sale shows a grey Sell button; the same button
						// withdraws it, as ToggleSellBuilding flips the flag.
						if(_toDisplay.GetComponent<Building>().forSale) {
							newButton.GetComponent<Image>().color = Color.grey;
						}
						newButton.GetComponent<Button>().onClick.AddListener(delegate () {
							ToggleSellBuilding(_toDisplay);
						});

						if(_toDisplay.GetComponent<Mine>()) {
							_toDisplay.GetComponent<Mine>().HighlightResources();
						}
						// Active House is offered for the player's houses other than the current
						// one. It reads the player field, so that must be set.
						if(_toDisplay.CompareTag("House") && player.house.transform != _toDisplay) {
							newButton = NewButton("Active House", selectionPanel.transform.Find("SelectMenu"));
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								Util.ChangeActiveHouse(player, _toDisplay.GetComponent<Building>(), false);
							});
						}

						if(_toDisplay.GetComponent<Production>()) {
							newButton = NewButton("Wages", selectionPanel.transform.Find("SelectMenu"));
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								AdjustWages(_toDisplay.GetComponent<Work>());
							});
						}
					}

					// Markets get their own inventory button, labelled "Deliver Resources" when
					// they have MonitorResources and "Buy & Sell" otherwise.
					if(_toDisplay.GetComponent<Market>()) {
						newButton = NewButton("InventoryButton", selectionPanel.transform.Find("SelectMenu"));
						newButton.transform.SetSiblingIndex (0);
						if(!_toDisplay.GetComponent<MonitorResources>()) {
							newButton.transform.Find ("Text").GetComponent<Text> ().text = "Buy & Sell";
						} else {
							newButton.transform.Find("Text").GetComponent<Text>().text = "Deliver Resources";
						}
						newButton.GetComponent<Button>().onClick.AddListener(delegate () {
							ShowInventory(_toDisplay.GetComponent<Inventory>());
						});
					}
				}
				// Buildings on fire, or with a "Building Site" child, get no repair, rebuild or
				// buy buttons. Damaged player buildings get Repair, or Rebuild once destroyed. A
				// building for sale gets Buy when it has no owner or one not tagged Player.
				if (!_toDisplay.GetComponent<Fire>() && !_toDisplay.Find("Building Site")) {
					if (_toDisplay.GetComponent<Building>().primaryOwner && _toDisplay.GetComponent<Building>().primaryOwner.CompareTag("Player") && _toDisplay.GetComponent<Building>().damagedState > 0) {
						if (!_toDisplay.GetComponent<Building>().destroyed) {
							newButton = NewButton("Repair", selectionPanel.transform.Find("SelectMenu"));
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								RepairBuilding(_toDisplay);
							});
						} else {
							newButton = NewButton("Rebuild", selectionPanel.transform.Find("SelectMenu"));
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								RebuildBuilding(_toDisplay);
							});
						}
					}

					if (_toDisplay.GetComponent<Building>().forSale) {
						if(!_toDisplay.GetComponent<Building>().primaryOwner || (_toDisplay.GetComponent<Building>().primaryOwner && !_toDisplay.GetComponent<Building>().primaryOwner.CompareTag("Player"))) {
							newButton = NewButton("Buy", selectionPanel.transform.Find("SelectMenu"));
							newButton.GetComponent<Button>().onClick.AddListener(delegate() {
								BuyBuilding(_toDisplay);
							});
						}
					}
				}

				// "Rubble" is set after "Damaged", so a destroyed building shows Rubble.
				if(_toDisplay.GetComponent<Building>().damagedState > 0) {
					GameObject.Find("InfoEmployment").GetComponent<Text>().text = "Damaged";
				}
				if(_toDisplay.GetComponent<Building>().destroyed) {
					GameObject.Find("InfoEmployment").GetComponent<Text>().text = "Rubble";
				}
			}

			// For anything other than a building, the entry/exit menu is cleared under the main
			// camera, and shown while another camera is active.
			if(!_toDisplay.GetComponent<Building>() && Camera.main.name == "Main Camera") {
				Destroy(GameObject.Find("Enter(Clone)"));
				Destroy(GameObject.Find("Exit(Clone)"));
				entryExit.SetActive(false);
			}
			if(!_toDisplay.GetComponent<Building>() && Camera.main.name != "Main Camera") {
				entryExit.SetActive(true);
			}

			if(_toDisplay.GetComponent<Cart>()) {
				profilePic = Resources.Load<Texture2D>("GUI/ProfilePics/" + _toDisplay.name);

				// An owned cart takes the family name from an owner with CharacterBase, or the
				// name of the cart's parent otherwise. An ownerless cart shows its parent
				// Building's name.
				if(_toDisplay.GetComponent<Cart>().owner) {
					if(_toDisplay.GetComponent<Cart>().owner.GetComponent<CharacterBase>()) {
						GameObject.Find("InfoFamily").GetComponent<Text>().text = _toDisplay.GetComponent<Cart>().owner.GetComponent<CharacterBase>().family.name;
					} else {
						GameObject.Find("InfoFamily").GetComponent<Text>().text = _toDisplay.transform.parent.name;
					}

					if(_toDisplay.GetComponent<Cart>().owner.CompareTag("Player")) {
						newButton = NewButton("InventoryButton", selectionPanel.transform.Find("SelectMenu"));
						newButton.transform.SetSiblingIndex (0);
						newButton.GetComponent<Button>().onClick.AddListener(delegate () {
							ShowInventory(_toDisplay.GetComponent<Inventory>());
						});
						// Send Home, Send and QuickSend appear only when the cart has a driver.
						if(_toDisplay.GetComponent<Cart>().driver) {
							newButton = NewButton("SendHome", selectionPanel.transform.Find("SelectMenu"));
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								_toDisplay.GetComponent<Cart>().GoHome();
							});
							newButton = NewButton("Send", selectionPanel.transform.Find("SelectMenu"));
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								Camera camera = Camera.main;
								if(camera.GetComponentInParent<Building>()) {
									camera.GetComponentInParent<Building>().ViewOutside();
								}
								// CloseWindow only schedules the destroy, so the field is cleared
								// by hand.
								if(openWindow) {
									CloseWindow();
									// Destroyed only at the frame's end: the cart's LateUpdate must not see it open.
									openWindow = null;
								}
								_toDisplay.GetComponent<Cart>().PlotRoute();
								// noSelect stays true after this click, blocking OpenSelection and
								// click-to-deselect until something sets it false.
								noSelect = true;
							});
							newButton = NewButton("QuickSend", selectionPanel.transform.Find("SelectMenu"));
							newButton.GetComponent<Button>().onClick.AddListener(delegate () {
								QuickNav(_toDisplay);
							});
						}

						newButton = NewButton("Upgrades", selectionPanel.transform.Find("SelectMenu"));
						newButton.GetComponent<Button>().onClick.AddListener(delegate () {
							Upgrades(_toDisplay);
						});
					}
				} else {
					GameObject.Find("InfoFamily").GetComponent<Text>().text = _toDisplay.parent.GetComponent<Building>().name;
				}
			}

			if(_toDisplay.GetComponent<CharacterBase>()) {
				CharacterBase charBase = _toDisplay.GetComponent<CharacterBase>();
				GameObject.Find("InfoFamily").GetComponent<Text>().text = charBase.family.name;

				// Later rules override earlier ones: an empty title shows Unemployed, dead shows
				// Dead, and age 15 or less shows Child over both. Example: a dead 12-year-old
				// shows Child.
				string job = charBase.jobTitle;
				if(job == string.Empty)
					job = "Unemployed";
				if(charBase.dead)
					job = "Dead";
				if(charBase.age <= 15)
					job = "Child";

				GameObject.Find("InfoEmployment").GetComponent<Text>().text = job;
				GameObject.Find("InfoClass").GetComponent<Text>().text = charBase.family.socialClass;

				selectionPanel.transform.Find("SelectPortrait/Age").GetComponentInChildren<Text>().text = charBase.age.ToString();
				selectionPanel.transform.Find("SelectPortrait/Age").gameObject.SetActive(true);

				// The player has no family-tree button here; PlayerFamilyTree opens theirs.
				if (!_toDisplay.CompareTag ("Player")) {
					newButton = NewButton ("FamilyTree", selectionPanel.transform.Find ("SelectMenu"));
					newButton.GetComponent<Button> ().onClick.AddListener (delegate () {
						ShowFamilyTree (_toDisplay.GetComponent<CharacterBase> ());
					});
				}

				// Buff, debuff and affliction icons are prefabs named after each effect's enum
				// value.
				if (charBase.GetComponent<Health>()) {
					foreach (HealthBuff buff in charBase.GetComponent<Health>().appliedBuffs) {
						Instantiate (Resources.Load<GameObject> ("GUI/Icons/Buffs & Effects/" + buff.buff.ToString ()), selectionPanel.transform.Find ("SelectPortrait/Buffs"));
					}
					foreach (HealthDebuff debuff in charBase.GetComponent<Health>().appliedDebuffs) {
						Instantiate (Resources.Load<GameObject> ("GUI/Icons/Buffs & Effects/" + debuff.debuff.ToString ()), selectionPanel.transform.Find ("SelectPortrait/Buffs"));
					}
					foreach (Affliction debuff in charBase.GetComponent<Health>().appliedAfflictions) {
						Instantiate (Resources.Load<GameObject> ("GUI/Icons/Buffs & Effects/" + debuff.affliction.ToString ()), selectionPanel.transform.Find ("SelectPortrait/Buffs"));
					}
				}

				// Characters aged 5 or under show the Crib picture instead of a portrait.
				if (charBase.age <= 5) {
					profilePic = Resources.Load<Texture2D>("GUI/ProfilePics/Crib");
				} else {
					profilePic = _toDisplay.GetComponent<CustomCharacter>().GetPortrait();
				}

				// These buttons appear only for employees of a workplace whose primaryOwner is
				// tagged Player and that lists this character among its employees.
				if (charBase.jobLocWork && charBase.jobLocWork.GetComponent<Building>() && charBase.jobLocWork.GetComponent<Building>().primaryOwner && charBase.jobLocWork.GetComponent<Building>().primaryOwner.CompareTag("Player") && charBase.jobLocWork.employees.Contains(_toDisplay.gameObject)) {
					newButton = NewButton("FireEmployee", selectionPanel.transform.Find("SelectMenu"));
					newButton.GetComponent<Button>().onClick.AddListener(delegate () {
						charBase.jobLocWork.Fire(_toDisplay.gameObject);
						OpenSelection(_toDisplay);
					});

					if(charBase.interaction && charBase.interaction.GetComponent<Cart>()) {
						newButton = NewButton("SelectCart", selectionPanel.transform.Find("SelectMenu"));
						newButton.GetComponent<Button>().onClick.AddListener(delegate () {
							OpenSelection(charBase.interaction.GetComponentInParent<Cart>().transform);
						});
					}

					newButton = NewButton("InventoryButton", selectionPanel.transform.Find("SelectMenu"));
					newButton.transform.Find ("Text").GetComponent<Text>().text = "Character & Inventory";
					newButton.transform.SetSiblingIndex (0);
					newButton.GetComponent<Button>().onClick.AddListener(delegate () {
						ShowInventory(_toDisplay.GetComponent<Inventory>());
					});

					// Career Thief orders appear only when the character is not busy with a cart,
					// work has started and they are not unwell. Pickpocket and Waylay first switch
					// the view outside any building.
					if(job == "Career Thief") {
						if(!charBase.interaction || (charBase.interaction && !charBase.interaction.GetComponent<Cart>())) {
							if(charBase.jobLocWork.workStarted && !charBase.health.unwell) {
								newButton = NewButton("SendPickpocket", selectionPanel.transform.Find("SelectMenu"));
								newButton.GetComponent<Button>().onClick.AddListener(delegate () {
									Camera camera = Camera.main;
									if(camera.GetComponentInParent<Building>()) {
										camera.GetComponentInParent<Building>().ViewOutside();
									}
									_toDisplay.GetComponent<AIPlayerControl>().SetAction("Pickpocket");
								});

								newButton = NewButton("SendWaylay", selectionPanel.transform.Find("SelectMenu"));
								newButton.GetComponent<Button>().onClick.AddListener(delegate () {
									Camera camera = Camera.main;
									if(camera.GetComponentInParent<Building>()) {
										camera.GetComponentInParent<Building>().ViewOutside();
									}
									_toDisplay.GetComponent<AIPlayerControl>().SetAction("Waylay");
								});

								newButton = NewButton("SendDen", selectionPanel.transform.Find("SelectMenu"));
								newButton.GetComponent<Button>().onClick.AddListener(delegate () {
									charBase.GetComponent<AIManager>().GoToWork();
								});
							}
						}
					}
				}

				if(_toDisplay.GetComponent<CustomCharacter>()) {
					selectionPanel.transform.Find("SelectPortrait/Refresh").gameObject.SetActive(true);
					// The Refresh button persists across selections, so its old listener is
					// removed first and only the current character is refreshed.
					selectionPanel.transform.Find ("SelectPortrait/Refresh").GetComponent<Button> ().onClick.RemoveAllListeners ();
					selectionPanel.transform.Find ("SelectPortrait/Refresh").GetComponent<Button> ().onClick.AddListener (delegate {
						_toDisplay.GetComponent<CustomCharacter>().UpdatePortrait();
					});
				}

				// Bands: below 35 Hated, 35 to 59 Indifferent, 60 to 84 Friends, and 85 or more
				// Love, but only if the genders differ. Example: 72 shows Friends, while 90 with
				// the same gender shows no badge. The player field must be set here.
				if (_toDisplay != player.transform && !charBase.dead) {
					int relationship = player.GetComponent<RelationshipManager> ().GetRelationship (_toDisplay.gameObject);
					if(relationship >= 35 && relationship < 60) {
						selectionPanel.transform.Find("SelectPortrait/Relationship/Indifferent").gameObject.SetActive(true);
						selectionPanel.transform.Find("SelectPortrait/Relationship/Indifferent/Text").GetComponent<Text>().text = relationship.ToString();
					} else if(relationship < 35) {
						selectionPanel.transform.Find("SelectPortrait/Relationship/Hated").gameObject.SetActive(true);
						selectionPanel.transform.Find("SelectPortrait/Relationship/Hated/Text").GetComponent<Text>().text = relationship.ToString();
					} else if(relationship >= 60 && relationship < 85) {
						selectionPanel.transform.Find("SelectPortrait/Relationship/Friends").gameObject.SetActive(true);
						selectionPanel.transform.Find("SelectPortrait/Relationship/Friends/Text").GetComponent<Text>().text = relationship.ToString();
					} else if(relationship >= 85 && player.gender != charBase.gender) {
						selectionPanel.transform.Find("SelectPortrait/Relationship/Love").gameObject.SetActive(true);
						selectionPanel.transform.Find("SelectPortrait/Relationship/Love/Text").GetComponent<Text>().text = relationship.ToString();
					}
				}

				// The player and living family members over 5 get a Character & Inventory button
				// placed first in the menu.
				if(!charBase.dead && charBase.age > 5) {
					if(_toDisplay.GetComponent<Player>() || GameObject.FindGameObjectWithTag("Player").GetComponent<Player>().family.familyMembers.Contains(charBase)) {
						GameObject.Find("InfoFamily").GetComponent<Text>().text = charBase.family.name;
						newButton = NewButton("InventoryButton", selectionPanel.transform.Find("SelectMenu"));
						newButton.transform.Find ("Text").GetComponent<Text>().text = "Character & Inventory";
						newButton.transform.SetSiblingIndex (0);
						newButton.GetComponent<Button>().onClick.AddListener(delegate () {
							ShowInventory(_toDisplay.GetComponent<Inventory>());
						});
					}
				}
			} else {
				selectionPanel.transform.Find("SelectPortrait/Age").gameObject.SetActive(false);
			}

			// Fields and corrals take their family from the parent Building. When that building is
			// player-owned, a button opens a window whose dropdown chooses what to sow or raise.
			if (_toDisplay.GetComponent<Field>() || _toDisplay.GetComponent<Corral>()) {
				if(_toDisplay.parent.GetComponent<Building>().family) {
					GameObject.Find("InfoFamily").GetComponent<Text>().text = _toDisplay.parent.GetComponent<Building>().family.name;
				} else {
					GameObject.Find("InfoFamily").GetComponent<Text>().text = "Unowned";
				}
				if(_toDisplay.GetComponent<Corral>()) {
					profilePic = Resources.Load<Texture2D>("GUI/ProfilePics/Corral");
				} else {
					profilePic = Resources.Load<Texture2D>("GUI/ProfilePics/Field");
				}
				if(_toDisplay.parent.GetComponent<Building>().primaryOwner && _toDisplay.parent.GetComponent<Building>().primaryOwner.CompareTag("Player")) {
					newButton = NewButton("ProduceSelect", selectionPanel.transform.Find("SelectMenu"));
					newButton.GetComponent<Button>().onClick.AddListener(delegate () {
						if(_toDisplay.GetComponent<Field>()) {
							GameObject newWindow = NewWindow("Field");
							newWindow.transform.Find("Dropdown").Find("Label").GetComponent<Text>().text = _toDisplay.GetComponent<Field>().resource.ToString();
							// The dropdown index is the enum value, so the dropdown's options must
							// be in the enum's order. The button passes the Label text, that is
							// the option name, to Resow or RePopulate.
							newWindow.transform.Find ("Dropdown").GetComponent<Dropdown> ().value = (int)_toDisplay.GetComponent<Field>().resource;
							newWindow.transform.Find("Button").GetComponent<Button>().onClick.AddListener(delegate () {
								string value = newWindow.transform.Find ("Dropdown").Find ("Label").GetComponent<Text> ().text;
								_toDisplay.GetComponent<Field>().Resow(value);
								Destroy(newWindow);
							});
						} else {
							//Open Production List
							GameObject newWindow = NewWindow("Corral");
							newWindow.transform.Find("Dropdown").Find("Label").GetComponent<Text>().text = _toDisplay.GetComponent<Corral>().resource.ToString();
							newWindow.transform.Find ("Dropdown").GetComponent<Dropdown> ().value = (int)_toDisplay.GetComponent<Corral>().resource;
							newWindow.transform.Find("Button").GetComponent<Button>().onClick.AddListener(delegate () {
								string value = newWindow.transform.Find ("Dropdown").Find ("Label").GetComponent<Text> ().text;
								_toDisplay.GetComponent<Corral>().RePopulate(value);
								Destroy(newWindow);
							});
						}
					});
				}
			}

			GameObject.Find("InfoName").GetComponent<Text>().text = _toDisplay.name;
			// Animals show the Dog picture and their own name. Without an owner their family shows
			// "Nature".
			if(_toDisplay.GetComponent<AnimalManager>()) {
				profilePic = Resources.Load<Texture2D>("GUI/ProfilePics/Dog");
				GameObject.Find("InfoName").GetComponent<Text>().text = _toDisplay.GetComponent<AnimalManager>().animalName;
				if(_toDisplay.GetComponent<AnimalManager>().animalOwner) {
					GameObject.Find("InfoFamily").GetComponent<Text>().text = _toDisplay.GetComponent<AnimalManager>().animalOwner.GetComponent<CharacterBase>().family.name;
				} else {
					GameObject.Find("InfoFamily").GetComponent<Text>().text = "Nature";
				}
			}

			if(_toDisplay.CompareTag("Forage") || _toDisplay.CompareTag("Fish")) {
				profilePic = Resources.Load<Texture2D>("GUI/ProfilePics/" + _toDisplay.name);
				GameObject.Find("InfoFamily").GetComponent<Text>().text = "Nature";
			}

			if(_toDisplay.CompareTag("CompanionPlayer") && _toDisplay.GetComponent<Inventory>()) {
				newButton = NewButton("InventoryButton", selectionPanel.transform.Find("SelectMenu"));
				newButton.transform.SetSiblingIndex (0);
				newButton.GetComponent<Button>().onClick.AddListener(delegate () {
					ShowInventory(_toDisplay.GetComponent<Inventory>());
				});
			}

			// The texture is cleared before it is set. Characters and animals keep full scale;
			// other pictures are squashed to 0.85 height.
			if(profilePic) {
				transform.Find("Interface/Selection/SelectPortrait/Portrait").GetComponent<RawImage>().texture = null;
				transform.Find("Interface/Selection/SelectPortrait/Portrait").GetComponent<RawImage>().texture = profilePic;
				if(_toDisplay.GetComponent<CharacterBase>() || _toDisplay.GetComponent<AnimalManager>()) {
					transform.Find("Interface/Selection/SelectPortrait/Portrait").localScale = new Vector3(1, 1, 1);
				} else {
					transform.Find("Interface/Selection/SelectPortrait/Portrait").localScale = new Vector3(1, 0.85f, 1);
				}
			}

			// The marker is made only for box or capsule colliders, parented to the object, and
			// placed 1 unit above the top of the collider bounds; buildings get it 3 times larger
			// and 2 units higher. Example: bounds centre y 4 and extent y 3 give y 8, or 10 for a
			// building.
			if(_toDisplay.GetComponent<BoxCollider>() || _toDisplay.GetComponent<CapsuleCollider>()) {
				selectionIcon = Instantiate(Resources.Load<GameObject>("Player/Selection Icon"));
				selectionIcon.transform.parent = _toDisplay;
				selectionIcon.transform.localEulerAngles = new Vector3(90, 0, 0);
				selectionIcon.transform.localScale = new Vector3(1, 1, 1);

				Vector3 pos = Vector3.zero;
				if(_toDisplay.GetComponent<BoxCollider>()) {
					pos = _toDisplay.GetComponent<BoxCollider>().bounds.center;
					pos.y += _toDisplay.GetComponent<BoxCollider>().bounds.extents.y + 1;
				} else {
					pos = _toDisplay.GetComponent<CapsuleCollider>().bounds.center;
					pos.y += _toDisplay.GetComponent<CapsuleCollider>().bounds.extents.y + 1;
				}

				if(_toDisplay.GetComponent<Building>()) {
					selectionIcon.transform.localScale = new Vector3(3, 3, 3);
					pos.y += 2;
				}

				selectionIcon.transform.position = pos;
			}

			// The action menu is hidden when no buttons were added to it.
			if (selectionPanel.transform.Find ("SelectMenu").childCount == 0) {
				selectionPanel.transform.Find ("SelectMenu").gameObject.SetActive (false);
			} else {
				selectionPanel.transform.Find ("SelectMenu").gameObject.SetActive (true);
			}
		}
	}

	/// <summary>
	/// Loads GUI/Buttons/&lt;name&gt; and parents it with worldPositionStays false, so layout
	/// groups place it by the prefab's local values.
	/// </summary>
	GameObject NewButton(string _name, Transform _parent) {
		var newButton = (GameObject)Instantiate(Resources.Load("GUI/Buttons/" + _name));
		newButton.transform.SetParent(_parent, false);
		return newButton;
	}

	/// <summary>
	/// Closes the current window, dropping any held item, then registers the new panel as
	/// openWindow so the next close removes it.
	/// </summary>
	GameObject NewWindow(string _name) {
		CloseWindow();
		GameObject newWindow = (GameObject)Instantiate(Resources.Load("GUI/Panels/" + _name));
		newWindow.transform.SetParent(GameObject.Find("GUI").transform, false);
		openWindow = newWindow;
		return newWindow;
	}

	//Loading screen when a scene is loading. Show/Hide loading screen function
	public void Loading(bool _loading, Camera _camera) {
		// Turning on disables the camera, its AudioListener and this canvas, then shows a
		// loading-screen instance; turning off reverses this. The off path needs a Canvas on this
		// object, as it is not checked there.
		if(_loading) {
			_camera.enabled = false;
			if(_camera.GetComponent<AudioListener>()) {
				_camera.GetComponent<AudioListener>().enabled = false;
			}
			if(GetComponent<Canvas>()) {
				GetComponent<Canvas>().enabled = false;
			}
			currentLoading = Instantiate(loadingScreen);
		} else {
			_camera.enabled = true;
			if(_camera.GetComponent<AudioListener>()) {
				_camera.GetComponent<AudioListener>().enabled = true;
			}
			GetComponent<Canvas>().enabled = true;
			Destroy(currentLoading);
		}
	}

	/// <summary>
	/// Needs the Saving child found in Start; without it savingScreen is null.
	/// </summary>
	public void Saving(bool _saving) {
		savingScreen.gameObject.SetActive(_saving);
	}

	/// <summary>
	/// Scheduled 0.5 s after each portrait click to end the double-click window.
	/// </summary>
	void ClearClicks() {
		imageClicks = 0;
	}

	/// <summary>
	/// Destinations are every object tagged "Market - Saxon" plus the player's properties. A cart
	/// goes to the destination's CartPos child when there is one, otherwise to the object itself.
	/// Go To, Offload and Offload-and-Return each give the order and close the panel; TradeWith
	/// receives false or true for the last two.
	/// </summary>
	void QuickNav(Transform _navigator) {
		CloseWindow();
		GameObject navGUI = (GameObject)Instantiate(Resources.Load("GUI/Panels/SendTo"));
		navGUI.transform.SetParent(GameObject.Find("GUI").transform, false);
		openWindow = navGUI;

		player = GameObject.FindWithTag("Player").GetComponent<Player>();
		Cart cart = _navigator.GetComponent<Cart>();
		List<GameObject> options = new List<GameObject>();
		options.AddRange(GameObject.FindGameObjectsWithTag("Market - Saxon"));
		foreach(Building building in player.property) {
			options.Add(building.gameObject);
		}

		foreach(GameObject destination in options) {
			GameObject newButton = NewButton("TravelOption", navGUI.transform.Find("Viewport/Content"));
			newButton.GetComponent<Text>().text = destination.name;
			newButton.transform.Find("Image/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("GUI/ProfilePics/" + destination.name);
			Button goTo = newButton.transform.Find("GoTo").GetComponent<Button>();
			Button offload = newButton.transform.Find("Offload").GetComponent<Button>();
			Button offloadReturn = newButton.transform.Find("OffloadReturn").GetComponent<Button>();
			Transform moveToPos;
			if (destination.transform.Find ("CartPos")) {
				moveToPos = destination.transform.Find ("CartPos");
			} else {
				moveToPos = destination.transform;
			}

			goTo.onClick.AddListener(delegate () {
				cart.SendTo(moveToPos);
				Destroy(navGUI.gameObject);
			});
			offload.onClick.AddListener(delegate () {
				cart.TradeWith(moveToPos, false);
				Destroy(navGUI.gameObject);
			});
			offloadReturn.onClick.AddListener(delegate () {
				cart.TradeWith(moveToPos, true);
				Destroy(navGUI.gameObject);
			});
		}
		navGUI.transform.Find("Close").GetComponent<Button>().onClick.AddListener(delegate() {
			Destroy(navGUI.gameObject);
		});
	}

	/// <summary>
	/// Shows up to three sections: inventory level, workspace level and building upgrades. In the
	/// level rows, levels at or below the current one are green, and higher levels, or the next one
	/// when it is unaffordable, are red. Only the next level is clickable, and only when
	/// affordable. Example: level 2 of 4 costing 300 with 250 gold shows 1–2 green, 3–4 red, none
	/// clickable.
	/// </summary>
	void Upgrades(Transform _toUpgrade) {
		GameObject upgradeGUI = NewWindow("Upgrades");
		int invLevel = _toUpgrade.GetComponent<Inventory>().inventoryLevel;
		int invCost = _toUpgrade.GetComponent<Inventory>().inventoryUpgradeCost;
		int maxInvLevel = _toUpgrade.GetComponent<Inventory>().maxInvLevel;
		player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();

		// The Level and Cost labels are rewritten on each pass with the same values.
		for(int i = 1; i < maxInvLevel + 1; i++) {
			GameObject upgrade = NewButton("UpgradeButton", upgradeGUI.transform.Find("Sections/Inventory/Panel"));
			upgrade.transform.Find("Text").GetComponent<Text>().text = i.ToString();
			upgradeGUI.transform.Find("Sections/Inventory/Level").GetComponent<Text>().text = "Current Level: " + invLevel.ToString();
			upgradeGUI.transform.Find("Sections/Inventory/Cost").GetComponent<Text>().text = "Next Level Cost: " + invCost.ToString();

			if(i <= invLevel) {
				upgrade.GetComponent<Image>().color = Color.green;
			} else if(invLevel < maxInvLevel) {
				if (i > invLevel + 1 || player.GetMoney () < invCost) {
					upgrade.GetComponent<Image> ().color = Color.red;
				}
			}
			if(i == invLevel + 1 && player.GetMoney() >= invCost) {
				upgrade.GetComponent<Button>().interactable = true;
				upgrade.GetComponent<Button>().onClick.AddListener(delegate () {
					GameObject confirm = upgradeGUI.transform.Find("UpgradeConfirm").gameObject;
					confirm.SetActive(true);
					confirm.transform.Find("Panel/No").GetComponent<Button>().onClick.RemoveAllListeners();
					confirm.transform.Find("Panel/No").GetComponent<Button>().onClick.AddListener(delegate {
						confirm.SetActive(false);
					});
					confirm.transform.Find("Panel/Yes").GetComponent<Button>().onClick.RemoveAllListeners();
					// Confirming pays the cost the upgrade returns, then redraws. The reselect
					// closes this window, as CloseSelection closes Upgrades windows, and Upgrades
					// opens a fresh one.
					confirm.transform.Find("Panel/Yes").GetComponent<Button>().onClick.AddListener(delegate {
						confirm.SetActive(false);
						player.SubtractMoney(_toUpgrade.GetComponent<Inventory>().UpgradeInventory());
						CloseSelection();
						OpenSelection(_toUpgrade);
						Upgrades(_toUpgrade);
					});
				});
			}
		}

		if(_toUpgrade.GetComponent<Work>()) {
			Work work = _toUpgrade.GetComponent<Work>();
			invLevel = work.workSpaceLevel;
			invCost = work.workSpaceUpgradeCost;
			maxInvLevel = work.maxWSLevel;

			// Same rules as the inventory rows, using the workspace level, cost and maximum.
			for (int i = 1; i < maxInvLevel + 1; i++) {
				GameObject upgrade = NewButton("UpgradeButton", upgradeGUI.transform.Find("Sections/Workspace/Panel"));
				upgrade.transform.Find("Text").GetComponent<Text>().text = i.ToString();
				upgradeGUI.transform.Find ("Sections/Workspace/Level").GetComponent<Text> ().text = "Current Level: " + invLevel.ToString();
				upgradeGUI.transform.Find("Sections/Workspace/Cost").GetComponent<Text>().text = "Next Level Cost: " + invCost.ToString();
				if (i <= invLevel) {
					upgrade.GetComponent<Image> ().color = Color.green;
				} else if (invLevel < maxInvLevel) {
					if (i > invLevel + 1 || player.GetMoney () < invCost) {
						upgrade.GetComponent<Image> ().color = Color.red;
					}
				}
				if (i == invLevel + 1 && player.GetMoney () >= invCost) {
					upgrade.GetComponent<Button> ().interactable = true;
					upgrade.GetComponent<Button> ().onClick.AddListener (delegate() {
						GameObject confirm = upgradeGUI.transform.Find("UpgradeConfirm").gameObject;
						confirm.SetActive(true);
						confirm.transform.Find("Panel/No").GetComponent<Button>().onClick.RemoveAllListeners();
						confirm.transform.Find("Panel/No").GetComponent<Button>().onClick.AddListener(delegate {
							confirm.SetActive(false);
						});
						confirm.transform.Find("Panel/Yes").GetComponent<Button>().onClick.RemoveAllListeners();
						confirm.transform.Find("Panel/Yes").GetComponent<Button>().onClick.AddListener(delegate {
							confirm.SetActive(false);
							player.SubtractMoney (work.UpgradeWorkSpace ());
							CloseSelection ();
							OpenSelection (_toUpgrade);
							Upgrades (_toUpgrade);
						});
					});
				}
			}
		}

		if(_toUpgrade.GetComponent<Building>()) {
			Building building = _toUpgrade.GetComponent<Building>();
			// upgradeCost and upgradeDescription are read at the upgrade's index in
			// availableUpgrades, so the three lists must keep the same order.
			foreach(string upgrade in building.availableUpgrades) {
				int upCost = building.upgradeCost[building.availableUpgrades.IndexOf(upgrade)];
				string upDesc = building.upgradeDescription[building.availableUpgrades.IndexOf(upgrade)];
				GameObject newButton = NewButton("UpgradeBuilding", upgradeGUI.transform.Find("Sections/Building/Scroll View/Viewport/Content"));
				newButton.transform.Find("Title").GetComponent<Text>().text = upgrade + "\nCost: " + upCost;
				newButton.transform.Find("Description").GetComponent<Text>().text = upDesc;

				// Bought upgrades show a tick and a disabled button. Upgrades not yet bought can
				// be bought when the player has at least their cost.
				if(building.activeUpgrades.Contains(upgrade)) {
					newButton.transform.Find("Upgrade/Up").GetComponent<Image>().enabled = false;
					newButton.transform.Find("Upgrade/Tick").GetComponent<Image>().enabled = true;
					newButton.transform.Find("Upgrade").GetComponent<Button>().interactable = false;
				}
				if(player.GetMoney() < upCost) {
					newButton.transform.Find("Upgrade").GetComponent<Button>().interactable = false;
				} else if(player.GetMoney() >= upCost && !building.activeUpgrades.Contains(upgrade)) {
					newButton.transform.Find("Upgrade").GetComponent<Button>().GetComponent<Button>().interactable = true;
					newButton.transform.Find("Upgrade").GetComponent<Button>().GetComponent<Button>().onClick.AddListener(delegate () {
						GameObject confirm = upgradeGUI.transform.Find("UpgradeConfirm").gameObject;
						confirm.SetActive(true);
						confirm.transform.Find("Panel/No").GetComponent<Button>().onClick.RemoveAllListeners();
						confirm.transform.Find("Panel/No").GetComponent<Button>().onClick.AddListener(delegate {
							confirm.SetActive(false);
						});
						confirm.transform.Find("Panel/Yes").GetComponent<Button>().onClick.RemoveAllListeners();
						confirm.transform.Find("Panel/Yes").GetComponent<Button>().onClick.AddListener(delegate {
							confirm.SetActive(false);
							player.SubtractMoney(building.ApplyUpgrade(upgrade));
							CloseSelection();
							OpenSelection(_toUpgrade);
							Upgrades(_toUpgrade);
						});
					});
				}
			}
		}

		// Sections for missing components are hidden so only what applies is shown.
		if(!_toUpgrade.GetComponent<Work>()) {
			upgradeGUI.transform.Find("Sections/Workspace").gameObject.SetActive(false);
		}
		if(!_toUpgrade.GetComponent<Building>()) {
			upgradeGUI.transform.Find("Sections/Building").gameObject.SetActive(false);
		}
		upgradeGUI.transform.Find("Cancel").GetComponent<Button>().onClick.AddListener(delegate () {
			Destroy(upgradeGUI.gameObject);
		});
	}

	void BuyBuilding(Transform _building) {
		GameObject buyingGUI = NewWindow("BuyBuilding");
		player = GameObject.FindWithTag("Player").GetComponent<Player>();
		Building building = _building.GetComponent<Building>();

		// Yes is hidden when the player lacks the price or already holds family.maxProperty
		// properties. A lack of money is the message shown when both hold.
		if(player.GetMoney() < building.price || player.property.Count >= (player.family.maxProperty)) {
			buyingGUI.transform.Find("Yes").gameObject.SetActive(false);
			if (player.GetMoney() < building.price) {
				buyingGUI.transform.Find ("Text").GetComponent<Text> ().text = "You need " + building.price + " gold to buy " + _building.name;
			} else {
				buyingGUI.transform.Find ("Text").GetComponent<Text> ().text = "Your current social class does not allow you to own any more property.";
			}
			buyingGUI.transform.Find("No/Text").GetComponent<Text>().text = "Close";
		} else {
			buyingGUI.transform.Find("Text").GetComponent<Text>().text = "Would you like to buy " + _building.name + " for " + building.price + " gold?";
		}
		// Buying adds the building to the buildings bar and reselects it, so its owner buttons
		// appear.
		buyingGUI.transform.Find("Yes").GetComponent<Button>().onClick.AddListener(delegate () {
			building.BuyBuilding(player.transform);
			AddBuilding(_building.gameObject);
			Destroy(buyingGUI.gameObject);
			OpenSelection(_building);
		});
		buyingGUI.transform.Find("No").GetComponent<Button>().onClick.AddListener(delegate () {
			Destroy(buyingGUI.gameObject);
		});
	}

	/// <summary>
	/// Uses the offer prefab when the building is not for sale and the retract prefab when it is.
	/// Yes flips forSale and reselects, so the Sell button's colour updates.
	/// </summary>
	void ToggleSellBuilding(Transform _building) {
		GameObject sellingGUI;
		CloseWindow();
		Building building = _building.GetComponent<Building>();

		if(!building.forSale) {
			sellingGUI = (GameObject)Instantiate(Resources.Load("GUI/Panels/SellBuilding"));
			sellingGUI.transform.Find("Text").GetComponent<Text>().text = "Would you like to offer " + _building.name + " for " + building.price + " gold?";
		} else {
			sellingGUI = (GameObject)Instantiate(Resources.Load("GUI/Panels/SellBuildingRetract"));
		}
		sellingGUI.transform.SetParent(GameObject.Find("GUI").transform, false);
		openWindow = sellingGUI;
		sellingGUI.transform.Find("Yes").GetComponent<Button>().onClick.AddListener(delegate () {
			building.forSale = !building.forSale;
			Destroy(sellingGUI.gameObject);
			OpenSelection(_building);
		});
		sellingGUI.transform.Find("No").GetComponent<Button>().onClick.AddListener(delegate () {
			Destroy(sellingGUI.gameObject);
		});
	}

	/// <summary>
	/// Time stops while hiring. Close sets it back to 1, and so does CloseWindow when hiring closes
	/// the window through the reselect.
	/// </summary>
	void HireEmployees(Work _work) {
		GameObject hireGUI = NewWindow("Hire");
		Time.timeScale = 0;
		hireGUI.transform.Find("Close").GetComponent<Button>().onClick.AddListener(delegate () {
			Destroy(hireGUI.gameObject);
			Time.timeScale = 1;
		});

		ArrayList candidates = new ArrayList();
		// Candidates are the characters under the "Population" child of the workplace's parent. Up
		// to 5 are listed who are alive, 16 or older and hold no more than 2000 gold. Their job
		// must be empty, Beggar or Minstrel, or Thief for a Career Thief job. If the player holds
		// 300 gold or less, the list is empty.
		candidates.AddRange(_work.transform.parent.Find("Population").GetComponentsInChildren<CharacterBase>());
		int amountListed = 0;
		foreach(CharacterBase character in candidates) {
			if(!character.dead && character.age >= 16 && player.GetMoney() > 300 && character.GetMoney() <= 2000) {
				if(character.jobTitle == string.Empty || character.jobTitle == "Beggar" || character.jobTitle == "Minstrel" || (character.jobTitle == "Thief" && _work.jobTitle == "Career Thief")) {
					GameObject newButton = NewButton("WorkerHire", hireGUI.transform.Find("Workers"));
					newButton.transform.Find("Slot/Pic").GetComponent<RawImage>().texture = character.GetComponent<CustomCharacter>().GetPortrait();
					string job = character.jobTitle;
					if(job == string.Empty)
						job = "Unemployed";
					newButton.transform.Find("Name").GetComponent<Text>().text = character.name + "\n" + character.family.name + "\n" + character.age + "\n" + job;
					newButton.transform.Find("Hire").GetComponent<Button>().onClick.AddListener(delegate () {
						_work.Hire(character.gameObject);
						OpenSelection(character.transform);
					});
					amountListed++;
					if(amountListed == 5)
						break;
				}
			}
		}
	}

	/// <summary>
	/// Relationships are sorted by value from highest to lowest. Each is matched to a character by
	/// ID with a scan of all CharacterBase objects; children aged 5 or under and the dead are
	/// skipped. Icons mark the same bands as the selection badges, numbered 1 to 4.
	/// </summary>
	public void ShowRelationships() {
		GameObject peopleGUI = NewWindow("People");
		peopleGUI.transform.Find("Close").GetComponent<Button>().onClick.AddListener(delegate () {
			Destroy(peopleGUI.gameObject);
		});

		RelationshipManager relationships = GameObject.FindGameObjectWithTag("Player").GetComponent<RelationshipManager>();
		List<Relationship> sortedRelationships = new List<Relationship>();
		sortedRelationships.AddRange(relationships.relationships);
		sortedRelationships.Sort(delegate (Relationship x, Relationship y) {
			return x.relation.CompareTo(y.relation);
		});
		sortedRelationships.Reverse();

		foreach(Relationship relation in sortedRelationships) {
			foreach(CharacterBase person in FindObjectsOfType<CharacterBase>()) {
				if(person.GetID() == relation.personID && person.age > 5 && !person.dead) {
					GameObject newCharIcon = NewButton("RelationshipPerson", peopleGUI.transform.Find("Viewport/Content"));
					newCharIcon.transform.Find("Image").GetComponent<RawImage>().texture = person.GetComponent<CustomCharacter>().GetPortrait();
					newCharIcon.transform.Find("Detail/Text").GetComponent<Text>().text = person.firstName + "\n\n" + person.family.name;
					if(relation.relation < 35) {
						newCharIcon.transform.Find("1").gameObject.SetActive(true);
					} else if(relation.relation >= 35 && relation.relation < 60) {
						newCharIcon.transform.Find("2").gameObject.SetActive(true);
					} else if(relation.relation >= 60 && relation.relation < 85) {
						newCharIcon.transform.Find("3").gameObject.SetActive(true);
					} else if(relation.relation >= 85 && player.gender != person.gender) {
						newCharIcon.transform.Find("4").gameObject.SetActive(true);
					}
					AddCameraWarp(newCharIcon, person.transform);
				}
			}
		}
	}

	/// <summary>
	/// The cost is damagedState × 10, for example 7 costs 70. Yes is disabled when the owner has
	/// less. On Yes, the building is repaired, reselected, which closes this window, and the cost
	/// is taken from the owner.
	/// </summary>
	void RepairBuilding(Transform _toRepair) {
		Building building = _toRepair.GetComponent<Building>();
		int cost = building.damagedState * 10;
		GameObject repairGUI = NewWindow("RepairBuilding");
		repairGUI.transform.Find("Text").GetComponent<Text>().text = "Would you like to repair " + building.buildingName + " for " + cost + " gold?";
		if(building.primaryOwner.GetComponent<CharacterBase>().GetMoney() < cost)
			repairGUI.transform.Find("Yes").GetComponent<Button>().interactable = false;
		repairGUI.transform.Find("Yes").GetComponent<Button>().onClick.AddListener(delegate () {
			building.RepairDamage();
			OpenSelection(_toRepair);
			building.primaryOwner.GetComponent<CharacterBase>().SubtractMoney(cost);
		});
		repairGUI.transform.Find("No").GetComponent<Button>().onClick.AddListener(delegate () {
			Destroy(repairGUI.gameObject);
		});
	}

	/// <summary>
	/// The cost is half the price in integer division, for example 475 costs 237. Yes is disabled
	/// when the owner has less.
	/// </summary>
	void RebuildBuilding(Transform _toBuild) {
		Building building = _toBuild.GetComponent<Building>();
		int cost = building.price/2;
		GameObject rebuildGUI = NewWindow("RebuildBuilding");
		rebuildGUI.transform.Find("Text").GetComponent<Text>().text = "Would you like to rebuild " + building.buildingName + " for " + cost + " gold? This will take a few moments to complete.";
		if (building.primaryOwner.GetComponent<CharacterBase> ().GetMoney () < cost) {
			rebuildGUI.transform.Find ("Yes").GetComponent<Button> ().interactable = false;
		}
		rebuildGUI.transform.Find("Yes").GetComponent<Button>().onClick.AddListener(delegate () {
			building.Rebuild();
			OpenSelection(_toBuild);
			building.primaryOwner.GetComponent<CharacterBase>().SubtractMoney(cost);
		});
		rebuildGUI.transform.Find ("No").GetComponent<Button> ().onClick.AddListener(delegate () {
			Destroy(rebuildGUI.gameObject);
		});
	}

	/// <summary>
	/// Opens the family tree for the Player-tagged character, which OpenSelection does not offer a
	/// button for.
	/// </summary>
	public void PlayerFamilyTree() {
		//Open family tree of player
		ShowFamilyTree (GameObject.FindGameObjectWithTag ("Player").GetComponent<CharacterBase> ());
	}

	/// <summary>
	/// Parents show only when both mother and father are set, and the siblings row is the mother's
	/// children. Without both parents, the row holds just the character. The parent row then shows
	/// two empty placeholders.
	/// </summary>
	void ShowFamilyTree(CharacterBase _toShow) {
		GameObject familyGUI = NewWindow("Family");
		familyGUI.transform.Find("Close").GetComponent<Button>().onClick.AddListener(delegate () {
			Destroy(familyGUI.gameObject);
		});
		Transform parents = familyGUI.transform.Find ("Viewport/Content/Parents/Members");
		Transform you = familyGUI.transform.Find ("Viewport/Content/You/Members");
		Transform children = familyGUI.transform.Find ("Viewport/Content/Children/Members");
		List<CharacterBase> parentList = new List<CharacterBase> ();
		List<CharacterBase> youList = new List<CharacterBase> ();
		List<CharacterBase> childrenList = new List<CharacterBase> ();

		if (_toShow.mother && _toShow.father) {
			parentList.Add (_toShow.mother);
			parentList.Add (_toShow.father);
			youList.AddRange (_toShow.mother.children);
		}
		if (youList.Count == 0) {
			youList.Add (_toShow);
		}
		childrenList.AddRange (_toShow.children);

		GameObject newSectMarried = NewButton ("FamilyMemberMarried", parents);
		GameObject mum = NewButton ("RelationshipPerson", newSectMarried.transform);
		GameObject dad = NewButton ("RelationshipPerson", newSectMarried.transform);
		if (parentList.Count > 0) {
			mum.transform.Find ("Image").GetComponent<RawImage> ().texture = parentList [0].GetComponent<CustomCharacter> ().GetPortrait ();
			mum.transform.Find ("Detail/Text").GetComponent<Text> ().text = parentList [0].firstName + "\n\n" + parentList [0].GetComponent<CharacterBase> ().family.name;
			dad.transform.Find ("Image").GetComponent<RawImage> ().texture = parentList [1].GetComponent<CustomCharacter> ().GetPortrait ();
			dad.transform.Find ("Detail/Text").GetComponent<Text> ().text = parentList [1].firstName + "\n\n" + parentList [1].GetComponent<CharacterBase> ().family.name;
			AddCameraWarp (mum, parentList [0].transform);
			AddCameraWarp (dad, parentList [1].transform);
		} else {
			mum.transform.Find ("Image").GetComponent<RawImage> ().texture = Resources.Load<Texture2D> ("GUI/ProfilePics/EmptyChar");
			mum.transform.Find ("Detail/Text").GetComponent<Text> ().text = string.Empty;
			dad.transform.Find ("Image").GetComponent<RawImage> ().texture = Resources.Load<Texture2D> ("GUI/ProfilePics/EmptyChar");
			dad.transform.Find ("Detail/Text").GetComponent<Text> ().text = string.Empty;
		}
		foreach (CharacterBase other in youList) {
			// The shown character appears as a married pair with their spouse, and anyone else in
			// the row appears alone.
			if (other != _toShow || (other == _toShow && _toShow.spouse == null)) {
				GameObject newSectSingle = NewButton ("FamilyMemberSingle", you);
				GameObject member = NewButton ("RelationshipPerson", newSectSingle.transform);
				member.transform.Find ("Image").GetComponent<RawImage> ().texture = other.GetComponent<CustomCharacter> ().GetPortrait ();
				member.transform.Find ("Detail/Text").GetComponent<Text> ().text = other.firstName + "\n\n" + other.family.name;
				AddCameraWarp (member, other.transform);
			} else {
				GameObject newSectCouple = NewButton ("FamilyMemberMarried", you);
				GameObject youIcon = NewButton ("RelationshipPerson", newSectCouple.transform);
				GameObject spouseIcon = NewButton ("RelationshipPerson", newSectCouple.transform);
				youIcon.transform.Find ("Image").GetComponent<RawImage> ().texture = _toShow.GetComponent<CustomCharacter> ().GetPortrait ();
				youIcon.transform.Find ("Detail/Text").GetComponent<Text> ().text = _toShow.firstName + "\n\n" + _toShow.family.name;
				spouseIcon.transform.Find ("Image").GetComponent<RawImage> ().texture = _toShow.spouse.GetComponent<CustomCharacter> ().GetPortrait ();
				// The spouse's label uses the shown character's family name, not the spouse's own.
				spouseIcon.transform.Find ("Detail/Text").GetComponent<Text> ().text = _toShow.spouse.firstName + "\n\n" + _toShow.family.name;
				AddCameraWarp (youIcon, _toShow.transform);
				AddCameraWarp (spouseIcon, _toShow.spouse.transform);
			}
		}
		foreach (CharacterBase child in childrenList) {
			GameObject newSectSingle = NewButton ("FamilyMemberSingle", children);
			GameObject childObj = NewButton ("RelationshipPerson", newSectSingle.transform);
			// Children aged 5 or under show the Crib picture.
			if (child.age <= 5) {
				childObj.transform.Find ("Image").GetComponent<RawImage> ().texture = Resources.Load<Texture2D> ("GUI/ProfilePics/Crib");
			} else {
				childObj.transform.Find ("Image").GetComponent<RawImage> ().texture = child.GetComponent<CustomCharacter> ().GetPortrait ();
			}
			childObj.transform.Find ("Detail/Text").GetComponent<Text> ().text = child.firstName + "\n\n" + child.family.name;
			AddCameraWarp (childObj, child.transform);
		}
	}

	/// <summary>
	/// The first click selects the target and keeps any open window. A second click before
	/// ClearClicks runs warps the camera there, reselects, which closes the window, and leaves any
	/// interior view. The count is shared with the player portrait, so quick clicks on two
	/// different icons also count as a double click.
	/// </summary>
	void AddCameraWarp(GameObject _icon, Transform _warpTo) {
		_icon.GetComponent<Button> ().onClick.AddListener (delegate() {
			imageClicks++;
			if (imageClicks <= 1) {
				OpenSelection (_warpTo, true);
			} else {
				imageClicks = 0;
				GhostFreeRoamCamera.WarpToLocation (_warpTo.position);
				OpenSelection (_warpTo);
				foreach (Building building in FindObjectsOfType<Building> ()) {
					if (building.insideCameraActive) {
						building.ViewOutside ();
						break;
					}
				}
			}
			Invoke ("ClearClicks", 0.5f);
		});
	}

	/// <summary>
	/// Opens the window named "1066"; OK closes it.
	/// </summary>
	public void EndGame() {
		GameObject endGUI = NewWindow("1066");
		endGUI.transform.Find("OK").GetComponent<Button>().onClick.AddListener(delegate () {
			Destroy(endGUI.gameObject);
		});
	}

	/// <summary>
	/// Stops time; OK restores it and loads scene index 0.
	/// </summary>
	public void GameOver() {
		GameObject gameoverGUI = NewWindow("Dead");
		Time.timeScale = 0;
		gameoverGUI.transform.Find("OK").GetComponent<Button>().onClick.AddListener(delegate () {
			Time.timeScale = 1;
			SceneManager.LoadScene(0);
		});
	}

	/// <summary>
	/// Save and Load windows are left open, because ManualSave and ManualLoad open them first and
	/// then call Pause. Hides the in-game interface, shows the pause menu and stops time.
	/// </summary>
	public void Pause() {
		if(viewing)
			CloseSelection();
		if(openWindow && !openWindow.name.Contains("Save") && !openWindow.name.Contains("Load"))
			CloseWindow();
		if(transform.Find("Interface"))
			transform.Find("Interface").gameObject.SetActive(false);
		if(transform.Find("PauseMenu"))
			transform.Find("PauseMenu").gameObject.SetActive(true);

		Time.timeScale = 0;
	}

	/// <summary>
	/// Sets time back to 1 and restores the interface and menu; each part is touched only if it
	/// exists under this object.
	/// </summary>
	public void Resume() {
		Time.timeScale = 1;
		if(transform.Find("PauseMenu"))
			transform.Find("PauseMenu").gameObject.SetActive(false);
		if(transform.Find("DynamicUI/OptionsMenu/Layout"))
			transform.Find("DynamicUI/OptionsMenu/Layout").gameObject.SetActive(false);
		if(transform.Find("Interface"))
			transform.Find("Interface").gameObject.SetActive(true);
		if(transform.Find("Menu"))
			transform.Find("Menu").gameObject.SetActive(true);
	}

	/// <summary>
	/// The slider spans 30 below to 30 above the base wage and starts at wage plus wageMod.
	/// Confirming stores the rounded difference, for example wage 50 and slider 62.4 give a wageMod
	/// of 12.
	/// </summary>
	void AdjustWages(Work work) {
		GameObject wagesGUI = NewWindow("Wages");
		wagesGUI.transform.Find ("Slider").GetComponent<Slider> ().minValue = work.wage - 30;
		wagesGUI.transform.Find ("Slider").GetComponent<Slider> ().maxValue = work.wage + 30;
		wagesGUI.transform.Find ("Slider").GetComponent<Slider> ().value = work.wage + work.wageMod;
		wagesGUI.transform.Find ("Slider/Text").GetComponent<Text> ().text = wagesGUI.transform.Find ("Slider").GetComponent<Slider> ().value.ToString ();
		wagesGUI.transform.Find ("Text").GetComponent<Text> ().text = "The base wage for this building is " + work.wage + ". Adjusting this will affect production efficiency.";

		wagesGUI.transform.Find ("Button").GetComponent<Button> ().onClick.AddListener (delegate() {
			work.wageMod = Mathf.RoundToInt (wagesGUI.transform.Find ("Slider").GetComponent<Slider> ().value - work.wage);
			Destroy(wagesGUI);
		});

		// Keeps the label in step with the slider while dragging.
		wagesGUI.transform.Find ("Slider").GetComponent<Slider> ().onValueChanged.AddListener (delegate(float value) {
			wagesGUI.transform.Find ("Slider/Text").GetComponent<Text> ().text = wagesGUI.transform.Find ("Slider").GetComponent<Slider> ().value.ToString ();
		});
	}

	public void ManualSave() {
		GameTime time = FindObjectOfType<GameTime>();
		// The default name is "0", then the hour and the zero-padded minute, then the player's
		// name, with "&" replaced by "and". For example, 9:05 gives "0905 Name".
		string id = "0" + time.GetHour() + time.GetMinute() + " " + player.name;
		id = id.Replace("&", "and");

		GameObject saveGUI = NewWindow("Save");
		GameObject saveHeader = saveGUI.transform.Find("Save Header").gameObject;
		saveHeader.GetComponentInChildren<InputField>().text = id;
		// The name saved is the InputField's Text child, the displayed text. Resume and
		// CloseWindow run before SaveGame.
		saveHeader.transform.Find("Save").GetComponent<Button>().onClick.AddListener(delegate () {
			Resume();
			CloseWindow();
			Util.SaveGame(saveHeader.GetComponentInChildren<InputField>().transform.Find("Text").GetComponent<Text>().text);
		});
		saveGUI.transform.Find("Close").GetComponent<Button>().onClick.AddListener(delegate () {
			CloseWindow();
			Resume();
		});

		// Save files are listed newest first by last write time. Only files whose extension equals
		// Util.SaveVersion() are shown, by the name before the first dot. Clicking one copies that
		// name into the field.
		DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
		List<FileInfo> files = new List<FileInfo>(dir.GetFiles());

		files.Sort(delegate(FileInfo x, FileInfo y) {
			return x.LastWriteTime.CompareTo(y.LastWriteTime);
		});
		files.Reverse();
		foreach(FileInfo file in files) {
			if(file.Extension == Util.SaveVersion()) {
				GameObject saveSlot = NewButton("Save Slot", saveGUI.transform.Find("Viewport/Content"));
				saveSlot.GetComponentInChildren<Text>().text = file.Name.Split('.')[0];
				saveSlot.GetComponent<Button>().onClick.AddListener(delegate () {
					saveHeader.GetComponentInChildren<InputField>().text = file.Name.Split('.')[0];
				});
			}
		}

		// Pause runs after the window exists and keeps it open because its name contains "Save".
		Pause();
	}

	/// <summary>
	/// Lists save files as ManualSave does, adding the last write time in "HH:mm dd-MM-yy" format.
	/// Loading restores time, closes the window and passes the full file name, extension included.
	/// Delete removes the file and calls ManualLoad again to rebuild the list.
	/// </summary>
	public void ManualLoad() {
		GameObject loadGUI = NewWindow("Load");
		loadGUI.transform.Find("Close").GetComponent<Button>().onClick.AddListener(delegate () {
			CloseWindow();
			Resume();
		});

		DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
		List<FileInfo> files = new List<FileInfo>(dir.GetFiles());
		files.Sort(delegate(FileInfo x, FileInfo y) {
			return x.LastWriteTime.CompareTo(y.LastWriteTime);
		});
		files.Reverse();
		foreach(FileInfo file in files) {
			if(file.Extension == Util.SaveVersion()) {
				GameObject loadSlot = NewButton("Load Slot", loadGUI.transform.Find("Viewport/Content"));
				loadSlot.GetComponentInChildren<Text>().text = file.Name.Split('.')[0] + " (" + File.GetLastWriteTime(file.FullName).ToString("HH:mm dd-MM-yy") + ")";
				loadSlot.GetComponent<Button>().onClick.AddListener(delegate () {
					Time.timeScale = 1;
					CloseWindow();
					Util.LoadGame(file.Name);
				});
				loadSlot.transform.Find("Delete").GetComponent<Button>().onClick.AddListener(delegate () {
					file.Delete();
					ManualLoad();
				});
			}
		}

		Pause();
	}
}
