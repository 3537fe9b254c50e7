/*
 * Runs one character's pickpocketing. When the component is enabled it caches the CharacterBase
 * and starts a coroutine. While the action stays "Pickpocket", the coroutine waits 5 to 9 seconds
 * and stores a point beside the nearest tagged person. Update eases the facing toward that point
 * and casts forward for a victim. A theft moves 2 to 35 money from the victim to the thief, or for
 * a "Career Thief" to its job building's owner. It may alert the victim and log a crime, and an
 * ordinary non-player thief holding 800 or more retires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Thief : MonoBehaviour {
    /// <summary>
    /// A point rather than a Ray. It is only set in OnEnable, so casts keep starting from that spot
    /// even after the thief moves.
    /// </summary>
    Vector3 pickRay;
    CharacterBase cBase;
    /// <summary>
    /// Holds the transforms already tried. Nothing in this class removes entries, so a victim stays
    /// excluded while this component exists.
    /// </summary>
    ArrayList paid = new ArrayList();
    Vector3 newRotation = new Vector3();
    void OnEnable(){
        cBase = GetComponent<CharacterBase>();
        // The ray origin is taken each time the thief is sent out, half a unit above where it
        // stands.
        pickRay = transform.position;
        pickRay.y += 0.5f;
        StartCoroutine(Steal());
        // Starting equal to the current position keeps the check in Update from turning toward a
        // zero direction until Steal has picked someone.
        newRotation = transform.position;
    }
    void Update(){
        RaycastHit targetInfo;
        // Looks 2 units ahead for another character; anyone already in paid is skipped, so each
        // person is tried at most once.
        // Targets we like at 65 or more are left alone and not added to paid, so they are checked
        // again on later frames; the turn below still runs.
        if(Physics.Raycast(pickRay, transform.forward, out targetInfo, 2f) && targetInfo.transform != transform && !paid.Contains(targetInfo.transform) && targetInfo.transform.GetComponent<CharacterBase>()
            && GetComponent<RelationshipManager>().GetRelationship(targetInfo.transform.gameObject) < 65){
            CharacterBase target = targetInfo.transform.GetComponent<CharacterBase>();
            paid.Add(targetInfo.transform);
            // The victim is in paid before this roll, so losing the 50% chance means that person
            // is not tried again. The victim must be standing still, hold more than 200 money,
            // have both hands empty, not be a guard and not be pickpocketing, entertaining,
            // begging, sitting or sleeping.
            if(Random.value <= 0.5f && !target.running && !target.GetComponent<CharacterNav>().walkInPlace && target.GetMoney() > 200 && !target.currentToolLeft && !target.currentToolRight && target.action != "Pickpocket" && target.action != "Entertain" && target.action != "Beg" && !target.los.enabled && !target.anim.GetBool("Sitting") && !target.anim.GetBool("Sleeping") && !targetInfo.transform.CompareTag("Guard")){
                // Integer Random.Range excludes its maximum, so the take is 2 to 35.
                int money = Random.Range(2, 36);
                CharacterBase primaryBase;
                if(cBase.jobTitle == "Career Thief"){
                    primaryBase = cBase.jobLocation.GetComponent<Building>().primaryOwner.GetComponent<CharacterBase>();
                } else {
                    primaryBase = cBase;
                }
                primaryBase.AddMoney(money);
                target.SubtractMoney(money);
                transform.LookAt(targetInfo.transform);
                GetComponent<Animator>().Play("PickPocket");
                cBase.EquipTool("Coin Pouch", "Right");
                // A 20% chance of being noticed, and only for victims with an AIManager. The
                // victim turns level toward the thief, follows it while stopped, checks its
                // pockets and turns "Alert" after 4.
                if(Random.value <= 0.2f && targetInfo.transform.GetComponent<AIManager>()){
                    targetInfo.transform.LookAt(new Vector3(transform.position.x, targetInfo.transform.position.y, transform.position.z));
                    target.GetComponent<CharacterNav>().Follow(transform);
                    targetInfo.transform.GetComponent<CharacterNav>().nav.enabled = true;
                    targetInfo.transform.GetComponent<CharacterNav>().nav.isStopped = true;
                    target.PlayCharAnimation("Check Pockets");
                    target.StartCoroutine(target.WaitThenSetAction(4, "Alert"));
                    if(cBase.jobTitle == "Career Thief"){
                        cBase.criminalRecord.Add("Career Pickpocket");
                    } else
                    {
                        cBase.criminalRecord.Add("Pickpocket");
                    }
                }
                if(CompareTag("Player")){
                    Steamworks.SteamUserStats.SetAchievement("Pickpocket");
                    Steamworks.SteamUserStats.StoreStats();
                }
                // Removes itself from the Thieves list found two parents up, clears the job and
                // resets the character. Destroy(this) removes only this component, not the
                // character.
                if(cBase.GetMoney() >= 800 && !CompareTag("Player") && cBase.jobTitle != "Career Thief"){
                    transform.parent.parent.GetComponent<Thieves>().thieves.Remove(transform);
                    GetComponent<AIManager>().jobLocation = null;
                    GetComponent<AIManager>().jobTitle = string.Empty;
                    cBase.ResetCharacter("All");
                    Destroy(this);
                }
            }
        }
        // Slerp with Time.deltaTime covers only a fraction of the angle each frame, so the turn
        // eases in over several frames.
        if(newRotation != transform.position){
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(newRotation - transform.position), Time.deltaTime);
        }
    }
    IEnumerator Steal(){
        // The condition is tested before each wait, so one more target can be picked after the
        // action changes.
        while(enabled && cBase.action == "Pickpocket"){
            yield return new WaitForSeconds(Random.Range(5, 10));
            List<GameObject> targets = new List<GameObject>();
            targets.AddRange(GameObject.FindGameObjectsWithTag("Character"));
            targets.AddRange(GameObject.FindGameObjectsWithTag("Guard"));
            targets.AddRange(GameObject.FindGameObjectsWithTag("Player"));
            // Without this the thief's own object would always count as the closest person.
            targets.Remove(gameObject);
            Transform closestPerson = Util.FindClosest(targets.ToArray(), transform);
            newRotation = new Vector3(closestPerson.position.x, transform.position.y, closestPerson.position.z);
        }
    }
}
