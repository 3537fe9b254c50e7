/*
 * Runs a scripted tutorial over two UI panel trees, "GUI Tutorial" and "Other Tutorial", whose
 * children are named by step number. Start caches the interface, the bakehouse and its cart, and
 * then StartTutorial waits, finds the player and opens GUI step 1. Button listeners move between
 * steps through NextGUITut and NextOtherTut. Steps that need a player action set an awaiting flag
 * instead, and Update polls every flag each frame, clearing it once its condition holds and then
 * either revealing that panel's Next button or opening the next step. Time is frozen during the
 * GUI stages, and the final Done button loads the Menu scene. Step order runs GUI 1–7, other 1–5,
 * GUI 8–13, then other 6–21.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {
	
	Interface gui;
	/// <summary>
	/// This stays null until StartTutorial's 8-second wait ends. Every Update branch that reads it
	/// sits behind a flag that is set only after that point.
	/// </summary>
	CharacterBase player;
	Transform guiTut, otherTut;
	Building bakehouse;
	Cart cart;
	
	/// <summary>
	/// Each flag marks one pending condition. A flag is set when its step opens and is cleared by
	/// Update once the condition is met, so each check fires once.
	/// </summary>
	bool guiTutorial, guiTutorial2, awaitingBakehouseClick, awaitingBakehouseHire, awaitingProductionOpen;
	bool awaitingCartClick, awaitingCartArrival, awaitingFlourPurchase, awaitingOffload, awaitingProduction, awaitingWalk, awaitingSupervise;
	bool awaitingTalk, awaitingFruitPick, awaitingFruitSell, awaitingEntertain;

	void Start () 
	{
		gui = FindObjectOfType<Interface> ();
		guiTut = GameObject.Find ("Info").transform.Find ("GUI Tutorial");
		otherTut = GameObject.Find ("Info").transform.Find ("Other Tutorial");
		bakehouse = GameObject.Find ("Bakehouse").GetComponent<Building> ();
		cart = bakehouse.GetComponentInChildren<Cart> ();

		StartCoroutine (StartTutorial ());
	}

	void Update ()
	{
		// First GUI stage: each frame it holds time at zero, disables the exit menu button and
		// forces the player's house to stay selected.
		if (guiTutorial)
		{
			if (Time.timeScale != 0)
				Time.timeScale = 0;

			if (GameObject.Find ("Exit-EntryMenu") && GameObject.Find ("Exit-EntryMenu").GetComponentInChildren<Button> ())
				GameObject.Find ("Exit-EntryMenu").GetComponentInChildren<Button> ().interactable = false;
			
			if (!gui.viewing || gui.viewing != player.house.gameObject)
				gui.OpenSelection (player.house.transform, false);
		}

		// Second GUI stage keeps the bakehouse selected with its inventory open, reopening both
		// whenever another inventory is shown.
		if (guiTutorial2)
		{
			if (Time.timeScale != 0)
				Time.timeScale = 0;
			
			if (!gui.openInventory || (gui.openInventory && gui.openInventory.name != "Bakehouse"))
			{
				gui.OpenSelection (bakehouse.transform, false);
				gui.ShowInventory (bakehouse.GetComponent<Inventory> (), false);
			}
		}

		if (awaitingBakehouseClick)
		{
			// Passes only when the bakehouse is being viewed and the player is its primary owner.
			// The step's Next button is then made visible by enabling its Image and label, and the
			// employee limit is set to 1 before the selection is reopened.
			if (gui.viewing && gui.viewing == bakehouse.gameObject && bakehouse.primaryOwner == player.gameObject)
			{
				awaitingBakehouseClick = false;

				otherTut.Find ("3/Text").GetComponent<Text> ().text = "Great Work!\n\nRemember, most buildings can be owned, but the AI characters will also try to buy them, so it pays to get in quick.";
				otherTut.Find ("3/Next").GetComponent<Image> ().enabled = true;
				otherTut.Find ("3/Next").GetComponentInChildren<Text> ().enabled = true;

				bakehouse.GetComponent<Work> ().employeeLimit = 1;

				gui.OpenSelection (bakehouse.transform, false);
			}
		}

		if (awaitingBakehouseHire)
		{
			if (bakehouse.GetComponent<Work> ().employees.Count > 0)
			{
				awaitingBakehouseHire = false;
				
				otherTut.Find ("4/Text").GetComponent<Text> ().text = "Great Work!\n\nYour new worker will now rush over and get ready for work.\n\nRemember, at the end of each day you will automatically pay wages to each of your workers. These wages can be adjusted with the 'Adjust Wages' option in the management menu of each building. Each business also has specific hours in which it operates, outside of those hours your workers cannot be bossed around by you.";
				otherTut.Find ("4/Next").GetComponent<Image> ().enabled = true;
				otherTut.Find ("4/Next").GetComponentInChildren<Text> ().enabled = true;
			}
		}

		if (awaitingProductionOpen)
		{
			// Opening the bakehouse inventory hands control back to the GUI panels at step 8, with
			// the mask and guiTutorial2 on, and hides other step 5.
			if (gui.openInventory == bakehouse.GetComponent<Inventory> ())
			{
				guiTut.gameObject.SetActive (true);
				NextGUITut ("8");
				
				awaitingProductionOpen = false;
				gui.transform.Find ("GUI Tutorial Mask").gameObject.SetActive (true);
				guiTutorial2 = true;
				otherTut.Find ("5").gameObject.SetActive (false);
			}
		}

		if (awaitingCartClick)
		{
			// The player must be viewing the bakehouse cart, own it, and have a driver assigned.
			if (gui.viewing && gui.viewing == cart.gameObject && cart.owner == player.gameObject && cart.driver)
			{
				awaitingCartClick = false;

				otherTut.Find ("6").gameObject.SetActive (false);
				NextOtherTut ("7");
			}
		}

		if (awaitingCartArrival)
		{
			// The cart counts as arrived within 12 units of the object named "Tutshire Market".
			if (Vector3.Distance (cart.transform.position, GameObject.Find ("Tutshire Market").transform.position) <= 12)
			{
				awaitingCartArrival = false;

				otherTut.Find ("7").gameObject.SetActive (false);
				NextOtherTut ("8");
			}
		}

		if (awaitingFlourPurchase)
		{
			// The flour step passes at 4 or more Barley Flour in the cart, and the offload step
			// passes at 4 or more in the bakehouse.
			if (cart.GetComponent<Inventory> ().CheckItemCount ("Barley Flour") >= 4)
			{
				awaitingFlourPurchase = false;

				otherTut.Find ("8").gameObject.SetActive (false);
				NextOtherTut ("9");
			}
		}

		if (awaitingOffload)
		{
			if (bakehouse.GetComponent<Inventory> ().CheckItemCount ("Barley Flour") >= 4)
			{
				awaitingOffload = false;

				otherTut.Find ("9").gameObject.SetActive (false);
				NextOtherTut ("10");
			}
		}

		if (awaitingProduction)
		{
			if (bakehouse.GetComponent<Production> ().currentProduction.Count > 0)
			{
				awaitingProduction = false;

				otherTut.Find ("10").gameObject.SetActive (false);
				NextOtherTut ("11");
			}
		}

		if (awaitingWalk)
		{
			// The player must come within 2.5 units of a LocationMarker-tagged object.
			if (GameObject.FindGameObjectWithTag ("LocationMarker") && 
				Vector3.Distance (player.transform.position, GameObject.FindGameObjectWithTag ("LocationMarker").transform.position) <= 2.5f)
			{
				awaitingWalk = false;
				
				otherTut.Find ("13/Text").GetComponent<Text> ().text = "Great Work!\n\nRight clicking the ground at any time will move your character to the spot. We can also use the right click to tell your player to do a task, or do an interaction.";
				otherTut.Find ("13/Next").GetComponent<Image> ().enabled = true;
				otherTut.Find ("13/Next").GetComponentInChildren<Text> ().enabled = true;
				
				// WaitThenShow only activated panel 13, so this call also attaches its button
				// listener.
				NextOtherTut ("13");
			}
		}

		if (awaitingSupervise)
		{
			// The player must be performing Supervise and stand within 2.5 units of the
			// interaction target.
			if (player.action == "Supervise" && player.interaction && 
				Vector3.Distance (player.transform.position, player.interaction.position) <= 2.5f)
			{
				awaitingSupervise = false;
				
				otherTut.Find ("14/Text").GetComponent<Text> ().text = "Great Work!\n\nSome interactions can only be used every once in a while, or under certain circumstances, and others can be unavailable for various reasons. In these cases the interaction will appear with an x icon, or not appear at all.";
				otherTut.Find ("14/Next").GetComponent<Image> ().enabled = true;
				otherTut.Find ("14/Next").GetComponentInChildren<Text> ().enabled = true;
			}
		}

		if (awaitingTalk)
		{
			// Any of the three social actions counts, as long as the player is within 2.5 units of
			// the target.
			if (player.action == "Chat" || player.action == "Talk" || player.action == "Flirt")
			{
				if (player.interaction && 
				    Vector3.Distance (player.transform.position, player.interaction.position) <= 2.5f)
				{
					awaitingTalk = false;
					
					otherTut.Find ("16/Text").GetComponent<Text> ().text = "Great Work!\n\nMost interactions have a cooldown before they can be used again. You can keep track of all the people you have interacted with by opening the 'People' window. This will show all the people you have met and sort them by relation so you can always find them. Your relationship with each person is displayed as a gem - red for unfriendly, blue for neutral, green for friendly, and purple for love.";
					otherTut.Find ("PeoplePoint").gameObject.SetActive (true);
					otherTut.Find ("16/Next").GetComponent<Image> ().enabled = true;
					otherTut.Find ("16/Next").GetComponentInChildren<Text> ().enabled = true;
				}
			}
		}

		// This is a two-stage check: first the Fruit count rises above zero, then
		// awaitingFruitSell waits for it to return to zero, which any removal of the fruit
		// satisfies.
		if (awaitingFruitPick)
		{
			if (player.inventory.CheckItemCount ("Fruit") > 0)
			{
				awaitingFruitPick = false;
				awaitingFruitSell = true;
			}
		}

		if (awaitingFruitSell)
		{
			if (player.inventory.CheckItemCount ("Fruit") == 0)
			{
				awaitingFruitSell = false;
				
				otherTut.Find ("18/Text").GetComponent<Text> ().text = "Great Work!\n\nYour character can also forage in bushes, and go fishing. Any resource you collect can either be sold, or used in a production.";
				otherTut.Find ("18/Next").GetComponent<Image> ().enabled = true;
				otherTut.Find ("18/Next").GetComponentInChildren<Text> ().enabled = true;
			}
		}

		if (awaitingEntertain)
		{
			// Passes as soon as the right-hand tool's name contains "Lute".
			if (player.currentToolRight && player.currentToolRight.name.Contains ("Lute"))
			{
				awaitingEntertain = false;

				otherTut.Find ("20/Text").GetComponent<Text> ().text = "Great Work!\n\nPeople walking by may stop to listen and pay you a few coins. When you want to finish any interaction you can simply move your character away from the spot.";
				otherTut.Find ("20/Next").GetComponent<Image> ().enabled = true;
				otherTut.Find ("20/Next").GetComponentInChildren<Text> ().enabled = true;
			}
		}
	}

	IEnumerator StartTutorial ()
	{
		yield return new WaitForSeconds (8);
		// The player is looked up only after the 8-second wait.
		player = GameObject.FindGameObjectWithTag ("Player").GetComponent<CharacterBase> ();

		Notifications.PopupNotification ("Tutorial", "Welcome to SÆLIG. In this tutorial we will teach you about the interface, camera controls, show you how to manage buildings, control your character, and interact with the world. Saving is disabled during this tutorial.");
		
		yield return new WaitForSeconds (1);
		gui.transform.Find ("GUI Tutorial Mask").gameObject.SetActive (true);
		guiTutorial = true;
		guiTut.gameObject.SetActive (true);

		// Step 1 gets its listener here because NextGUITut is first called for step 2.
		guiTut.Find ("1").GetComponentInChildren<Button> ().onClick.AddListener (delegate 
		{
			guiTut.Find ("1").gameObject.SetActive (false);
			NextGUITut ("2");
		});
	}

	/// <summary>
	/// Shows GUI step i and hooks its first child Button. A button named "Next" opens step i+1, so
	/// step names must parse as integers. Any other name ends the GUI stage: it hides the panels,
	/// clears both GUI flags, removes the mask and restores time scale 1. Ending at step 7 starts
	/// ContinueTutorial, and ending at step 13 opens other step 6.
	/// </summary>
	void NextGUITut (string i)
	{
		guiTut.Find (i).gameObject.SetActive (true);
		guiTut.Find (i).GetComponentInChildren<Button> ().onClick.AddListener (delegate 
		{
			// The button name is read at click time, not when the listener is added.
			if (guiTut.Find (i).GetComponentInChildren<Button> ().name == "Next")
			{
				guiTut.Find (i).gameObject.SetActive (false);
				NextGUITut ((int.Parse (i) + 1).ToString ());
			}
			else
			{
				guiTut.Find (i).gameObject.SetActive (false);
				guiTut.gameObject.SetActive (false);
				guiTutorial = false;
				guiTutorial2 = false;
				gui.transform.Find ("GUI Tutorial Mask").gameObject.SetActive (false);

				Time.timeScale = 1;

				if (i == "7")
				{
					Notifications.PopupNotification ("Tutorial", "Now we'll take you through the camera controls.");
					StartCoroutine (ContinueTutorial ());
				}

				if (i == "13")
				{
					NextOtherTut ("6");
				}
			}
		});

	}

	/// <summary>
	/// After a one-second delay, shows the other-tutorial panel and hooks its step 1.
	/// </summary>
	IEnumerator ContinueTutorial ()
	{
		yield return new WaitForSeconds (1);
		otherTut.gameObject.SetActive (true);
		
		otherTut.Find ("1").GetComponentInChildren<Button> ().onClick.AddListener (delegate 
		{
			otherTut.Find ("1").gameObject.SetActive (false);
			NextOtherTut ("2");
		});
	}

	/// <summary>
	/// Opens step i of the other tutorial. Step 3 appears after a one-second delay and starts
	/// waiting for the bakehouse; every other step is shown at once. Matching step numbers then set
	/// their awaiting flag. Steps with no flag, such as 2, 11 and 12, advance only by button.
	/// </summary>
	void NextOtherTut (string i)
	{
		if (i == "3")
		{
			Notifications.PopupNotification ("Tutorial", "Now you will use what you've learned to find and buy a bakehouse and then we'll go through how to manage it.");
			awaitingBakehouseClick = true;
			StartCoroutine (WaitThenShow (otherTut.Find (i).gameObject));
		}
		else
			otherTut.Find (i).gameObject.SetActive (true);

		if (i == "4")
		{
			awaitingBakehouseHire = true;
		}

		if (i == "5")
		{
			awaitingProductionOpen = true;
		}

		if (i == "6")
		{
			awaitingCartClick = true;
		}

		if (i == "7")
		{
			awaitingCartArrival = true;
		}

		if (i == "8")
		{
			awaitingFlourPurchase = true;
		}

		if (i == "9")
		{
			awaitingOffload = true;
		}

		if (i == "10")
		{
			awaitingProduction = true;
		}

		if (i == "14")
		{
			awaitingSupervise = true;
		}

		if (i == "16")
		{
			awaitingTalk = true;
		}

		if (i == "17")
		{
			otherTut.Find ("PeoplePoint").gameObject.SetActive (false);
			awaitingFruitPick = true;
		}

		if (i == "19")
		{
			awaitingEntertain = true;
		}

		// Passing true also finds a Button on an inactive object, so steps whose Next starts
		// hidden still get their listener. A click on a Next button opens i+1, a Done button runs
		// the end-of-stage cases below, and any other name does nothing.
		if (otherTut.Find (i).GetComponentInChildren<Button> (true))
		{
			otherTut.Find (i).GetComponentInChildren<Button> (true).onClick.AddListener (delegate 
			{
				if (otherTut.Find (i).GetComponentInChildren<Button> ().name == "Next")
				{
					otherTut.Find (i).gameObject.SetActive (false);
					NextOtherTut ((int.Parse (i) + 1).ToString ());
				}
				else if (otherTut.Find (i).GetComponentInChildren<Button> ().name == "Done")
				{
					otherTut.Find (i).gameObject.SetActive (false);

					// Done on step 12 starts the walking exercise and shows step 13 one second
					// later.
					if (i == "12")
					{
						Notifications.PopupNotification ("Tutorial", "Now we will go through the basics of using your player character to move around and interact with things.");
						awaitingWalk = true;
						StartCoroutine (WaitThenShow (otherTut.Find ("13").gameObject));
					}

					// Done on step 21 closes the tutorial and returns to the Menu scene.
					if (i == "21")
					{
						otherTut.gameObject.SetActive (false);
						UnityEngine.SceneManagement.SceneManager.LoadScene ("Menu");
					}
				}
			});
		}
	}

	IEnumerator WaitThenShow (GameObject _toShow)
	{
		yield return new WaitForSeconds (1);
		_toShow.SetActive (true);
	}
}
