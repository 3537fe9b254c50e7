/*
 * Schedules a town's thieves hour by hour. Start caches the game clock and builds the pickpocket,
 * break-in and waylay spot lists. On each hour change from 11 to 20, SendThieves may give each
 * idle, healthy thief one of these jobs and send it there. The first other hour after sending,
 * StopThief ends pickpocketing and rebuilds the lists. AddThief registers a character, and Thief
 * removes itself from the shared thieves list when it retires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Thieves : MonoBehaviour {
	GameTime time;
	int currentTime;
	bool started;
	public List<Transform> thievingLocations = new List<Transform>();
	public List<Building> breakInLocations = new List<Building>();
	public List<Transform> waylayLocations = new List<Transform>();
	/// <summary>
	/// Shared with Thief, which removes its own transform when it retires.
	/// </summary>
	public ArrayList thieves = new ArrayList();
	void Start(){
		time = GameObject.Find("Game").GetComponent<GameTime>();
		currentTime = time.GetHour();
		UpdateThievingLocations();
	}
	void Update(){
		// currentTime keeps the hour last checked, so this body runs once per hour rather than
		// every frame, and on past midnight.
		if(time.GetHour() != currentTime){
			// Hours 11 through 20. Because of started, StopThief runs only once after a day of
			// sending, not every night hour.
			if(time.GetHour() > 10 && time.GetHour() < 21){
				SendThieves();
			} else if (started){
				StopThief();
			}
			currentTime = time.GetHour();
		}
	}
	void SendThieves(){
		started = true;
		// Loops over a copy because thieves that stop being "Thief" are removed from the list
		// inside the loop.
		foreach(Transform thief in new ArrayList(thieves)){
			CharacterBase cBase = thief.GetComponent<CharacterBase>();
			if(cBase.jobTitle == "Thief" && !cBase.health.unwell){
				string _action = string.Empty;
				// Only idle thieves roll, with a 50% chance per hour. For example, a draw of 0.85
				// with no waylay spots still leads to a break-in.
				if(!cBase.busy && cBase.action != "Pickpocket" && cBase.action != "Break In"){
					if(Random.value <= 0.5f){
						float randomAction = Random.value;
						// Pickpocket at 0.4 or below, break-in up to 0.8, waylay above that;
						// break-in is used instead when no waylay spots exist, and nothing is
						// done when no pickpocketing spot exists.
						if(randomAction <= 0.4f && thievingLocations.Count > 0){
							_action = "Pickpocket";
							cBase.jobLocation = thievingLocations[Random.Range(0, thievingLocations.Count)];
						}
						else if((randomAction > 0.4f && randomAction < 0.8f) || (randomAction >= 0.8f && waylayLocations.Count == 0)){
							Building targetBuilding = null;
							RelationshipManager relationshipManager = thief.GetComponent<RelationshipManager>();
							// Tries up to 10 random buildings. A building qualifies if it has no
							// owner, or if its owner is over 30 units from it, liked below 65 and
							// is not the thief itself. Destroyed buildings are passed over.
							for(int i = 0; i < 10; i++){
								targetBuilding = breakInLocations[Random.Range(0, breakInLocations.Count)];
								if (!targetBuilding.primaryOwner || (targetBuilding.primaryOwner &&
                                    Vector3.Distance(targetBuilding.primaryOwner.transform.position, targetBuilding.transform.position) > 30f &&
                                    relationshipManager.GetRelationship(targetBuilding.primaryOwner) < 65 && 
                                    targetBuilding.primaryOwner != thief.gameObject))
                                {
									if(!targetBuilding.destroyed){
										_action = "Break In";
										cBase.jobLocation = targetBuilding.transform;
										break;
									}
								}
							}
						}
						else if (randomAction >= 0.8f && waylayLocations.Count > 0){
							Transform waylaySpot = null;
							for(int i = 0; i < 10; i++){
								// Up to 10 random draws for a spot tagged "Free". The chosen spot
								// is claimed by retagging it "InUse", which hides it from later
								// thieves.
								waylaySpot = waylayLocations[Random.Range(0, waylayLocations.Count)];
								if(waylaySpot.CompareTag("Free")){
									_action = "Waylay";
									cBase.jobLocation = waylaySpot;
									waylaySpot.tag = "InUse";
									break;
								}
							}
						}
						// If every pick failed, _action stays empty and the thief stays free for
						// the next hour.
						cBase.ResetCharacter("ActionsOnly");
						// Only a thief that got an action is marked busy.
						cBase.busy = _action != string.Empty;
						if (_action == "Pickpocket"){
							thief.GetComponent<CharacterNav>().NavigateTo(cBase.jobLocation.position, 5f, _action);
						} else if (_action == "Break In"){
							// navigate to window
							if (cBase.jobLocation.Find("WindowSpot")){
								thief.GetComponent<CharacterNav>().NavigateTo(cBase.jobLocation.Find("WindowSpot").position, 0f, _action);
							} else { // navigate to door
								thief.GetComponent<CharacterNav>().NavigateTo(cBase.jobLocation.position, 0f, _action);
							}
							// Break-in and waylay record their target as the interaction;
							// pickpocketing does not.
							cBase.interaction = cBase.jobLocation;
						} else if (_action == "Waylay"){
							thief.GetComponent<CharacterNav>().NavigateTo(cBase.jobLocation.position, 0f, _action);
							cBase.interaction = cBase.jobLocation;
						}
					}
				} else if (cBase.action == "Pickpocket" || cBase.action == "Break In" || cBase.action == "Waylay"){
					if(Random.value <= 0.5f){
						thief.GetComponent<CharacterBase>().ResetCharacter("All");
					}
				}
			}
			else if(cBase.jobTitle != "Thief"){
				// Unwell thieves sit the hour out; only those no longer thieves leave the list.
				thieves.Remove(thief.transform);
			}
		}
	}
	void StopThief(){
		started = false;
		// Only pickpocketers are stopped at night; break-ins and waylays carry on.
		foreach(Transform thief in thieves){
			CharacterBase cBase = thief.GetComponent<CharacterBase>();
			if(cBase.action == "Pickpocket"){
				cBase.jobLocation = null;
				cBase.ResetCharacter("All");
			} 
		}
		// Rebuilding here means that damage or repairs made during the day show up in the next
		// day's choices.
		UpdateThievingLocations();
	}
	public void AddThief(Transform _thief){
		thieves.Add(_thief);
		AIManager aiManager = _thief.GetComponent<AIManager>();
		aiManager.jobTitle = "Thief";
		// Added disabled; enabling it starts a run through its OnEnable.
		_thief.gameObject.AddComponent<Thief>().enabled = false;
	}
    void UpdateThievingLocations() {
        thievingLocations.Clear();
        breakInLocations.Clear();
        waylayLocations.Clear();
        foreach (Building building in transform.GetComponentsInChildren<Building>()) {
            // Only buildings with damagedState 0 or below count. A Business or House can also be a
            // pickpocket spot if it has a Market or a matching tag.
            if(building.GetComponent<Building>().damagedState <= 0){
                if ((building.GetComponent<Market>() || building.CompareTag("Social") || building.CompareTag("Tavern")) && !thievingLocations.Contains(building.transform)) {
					thievingLocations.Add(building.transform);
                }
                if (building.CompareTag("Business") || building.CompareTag("House")){
                    if(!breakInLocations.Contains(building)){
                        breakInLocations.Add(building);
                    }
                }
            }
        }
        // Waylay spots are direct children of "Interaction Spots" whose name contains "Waylay".
        // The list was cleared above, so no spot is listed twice.
        foreach(Transform point in transform.Find("Interaction Spots")){
            if(point.name.Contains("Waylay")){
                waylayLocations.Add(point);
            }
        }
    }
}
