/*
 * Drives one entertaining character. A coroutine picks the nearest person every few seconds to
 * turn toward, and each frame a short forward ray may catch someone who, if able, stops to listen
 * and pays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Minstrel : MonoBehaviour
{
    Vector3 minstrelRay;
    private CharacterBase cBase;
    /// <summary>
    /// Every character the ray hits is added here whether or not it pays, and nothing removes
    /// entries, so each is asked at most once.
    /// </summary>
    ArrayList paid = new ArrayList();
    Vector3 newRotation = new Vector3();

    void OnEnable()
    {
        cBase = GetComponent<CharacterBase>();
        // The ray starts half a unit above where the minstrel stands each time it is sent out.
        minstrelRay = transform.position;
        minstrelRay.y += 0.5f;
        StartCoroutine(Entertain());
        // Setting the target to the current position means no turning happens until Entertain
        // picks someone.
        newRotation = transform.position;
    }

    void Update()
    {
        RaycastHit hit;
        if (Physics.Raycast(minstrelRay, transform.forward, out hit, 3) && hit.transform != transform && !paid.Contains(hit.transform) && hit.transform.GetComponent<CharacterBase>())
        {

            CharacterBase targetBase = hit.transform.GetComponent<CharacterNav>();
            paid.Add(hit.transform);
            // A listener pays with a 60% chance, and only if it is not running, holds no tools,
            // carries more than 200, is not pickpocketing, entertaining, begging, sitting or
            // sleeping, and is not already interacting with this minstrel.
            if (Random.value <= 0.6f && !hit.transform.GetComponent<CharacterNav>().running && !hit.transform.GetComponent<CharacterNav>().walkInPlace && targetBase.GetMoney() > 200 && !targetBase.currentToolLeft && !targetBase.currentToolRight && targetBase.action != "Pickpocket" && targetBase.action != "Entertain" && targetBase.action != "Beg" && !targetBase.los.enabled && !targetBase.anim.GetBool("Sitting") && !targetBase.anim.GetBool("Sleeping") && targetBase.interaction != transform)
            {
                if (hit.transform.GetComponent<CharacterNav>().nav.enabled)
                {
                    hit.transform.GetComponent<CharacterNav>().nav.isStopped = true;
                }
                targetBase.PlayCharAnimation("Music Listen");
                hit.transform.LookAt(new Vector3(transform.position.x, hit.transform.position.y, transform.position.z));
                targetBase.StartCoroutine(targetBase.PauseTask(8));
                // Integer Random.Range excludes its upper bound, so the payment is 2 to 35.
                int payment = Random.Range(2, 36);
                GetComponent<CharacterBase>().AddMoney(payment);
                targetBase.SubtractMoney(payment);
            }
        }
        if (newRotation != transform.position)
        {

            // Each frame turns a Time.deltaTime fraction of the way toward the chosen person, on
            // the horizontal plane.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(newRotation - transform.position), Time.deltaTime);
        }
    }

    IEnumerator Entertain()
    {
        // The loop ends once the character's action is no longer Entertain, and only a new
        // OnEnable starts it again.
        while (enabled && cBase.action == "Entertain")
        {
            // Integer bounds give a wait of 5 to 9 seconds.
            yield return new WaitForSeconds(Random.Range(5, 10));
            List<GameObject> targets = new List<GameObject>();
            targets.AddRange(GameObject.FindGameObjectsWithTag("Character"));
            targets.AddRange(GameObject.FindGameObjectsWithTag("Guard"));
            targets.AddRange(GameObject.FindGameObjectsWithTag("Player"));
            targets.Remove(gameObject);
            Transform closestPerson = Util.FindClosest(targets.ToArray(), transform);
            newRotation = new Vector3(closestPerson.position.x, transform.position.y, closestPerson.position.z);
        }
    }
}
