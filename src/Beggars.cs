using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Beggars : MonoBehaviour {

	GameTime time;
	int currentTime;
	bool started;

    public List<Transform> beggingLocations = new List<Transform>(); // locations beggars go to during daytime

    public ArrayList beggars = new ArrayList(); // list of characters who are in the beggar job category

    // Use this for initialization
    void Start() {
        time = GameObject.Find("Game").GetComponent<GameTime>();
        currentTime = time.GetHour();
        UpdateBeggingLocations();
	}

    // Update is called once per frame
    void Update() {
		// currentTime keeps the hour last checked, so each game hour triggers one decision round,
		// past midnight too.
		if (time.GetHour () != currentTime) {
			if(time.GetHour() > 8 && time.GetHour() < 17) { // only begging during daytime
				SendBeggars();
			} else {
				// Only resets once after daytime ends, not every night hour.
				if(started == true) {
					StopBegging();
				}
			}
			currentTime = time.GetHour ();
		}
	}

    void SendBeggars () { // decides whether beggars decide to beg or not, and if so picks a random begging location from list to go to
		started = true;
        // Iterates over a copy because non-beggars are removed from the live list inside the loop.
        foreach (Transform beggar in new ArrayList(beggars)) {
			CharacterBase characterBase = beggar.GetComponent<CharacterBase> ();

            if (characterBase.jobTitle == "Beggar") {
                // if they aren't busy and aren't already doing this action
                if (characterBase.busy == false && characterBase.action != "Beg") {
                    // Each idle beggar has a 50% chance per hour to start begging; skipped
                    // entirely when no location qualifies.
                    if (Random.value <= 0.5 && beggingLocations.Count > 0) {
                        characterBase.jobLocation = beggingLocations[Random.Range(0, beggingLocations.Count)];
                        characterBase.ResetCharacter("ActionsOnly");
                        characterBase.GetComponent<CharacterNav>().NavigateTo(characterBase.jobLocation.position, 5f, "Beg");
                    }
                } else if (characterBase.action == "Beg") {
                    // A begging character has a 30% chance per hour to quit and go back to normal
                    // behaviour.
                    if (Random.value <= 0.3) {
                        characterBase.ResetCharacter("All");
                    }
                }
            } else {
                beggars.Remove(characterBase.transform);
            }
		}
	}
		
	void StopBegging () { // stops beggars who are begging and refreshes the begging locations
		started = false;
		foreach (Transform worker in beggars) {
			CharacterBase characterBase = worker.GetComponent<CharacterBase> ();
			if (characterBase.action == "Beg") {
				characterBase.jobLocation = null;
				characterBase.ResetCharacter ("All");
			}
		}
	    // Locations are rebuilt nightly so buildings damaged or added during the day are picked up
	    // next morning.
	    UpdateBeggingLocations();

    }

    public void AddBeggar(Transform _beggar) {
        beggars.Add(_beggar);
        AIManager aiManager = _beggar.GetComponent<AIManager>();
        aiManager.jobTitle = "Beggar";
        // Added disabled; this manager drives begging, not the component.
        _beggar.gameObject.AddComponent<Beggar>().enabled = false;
    }

    void UpdateBeggingLocations() {
        beggingLocations.Clear();
        foreach (Building building in transform.GetComponentsInChildren<Building>()) { // setting possible beggingLocations
            // Only undamaged buildings qualify; any positive damagedState excludes it.
            if (building.GetComponent<Building>().damagedState <= 0) {
                if (building.GetComponent<Market>() || building.CompareTag("Social") || building.CompareTag("Tavern")) {
                    if (!beggingLocations.Contains(building.transform)) {
                        beggingLocations.Add(building.transform);
                    }
                }
            }
        }
    }
}
