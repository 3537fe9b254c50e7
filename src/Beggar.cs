/*
 * Lets a begging character collect coins from people who walk into it. Every 5 to 9 seconds Beg
 * turns the beggar's target look-at point toward the nearest character, guard or player, and
 * Update slerps toward it. Each frame Update also casts a 1.5-unit ray along the facing from
 * begRay. Each character the ray hits is tried once. Half the time, if the target meets every
 * listed condition, it stops, hands over 2 to 35 coins and pauses for 8 s. A non-player beggar
 * that reaches 800 money leaves its Beggars list, drops its job and removes this component.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class Beggar : MonoBehaviour
{
    private Vector3 begRay;

    CharacterBase cBase;
    /// <summary>
    /// Every hit transform is added whether or not it pays, so nobody is asked twice while this
    /// component exists.
    /// </summary>
    private ArrayList paid = new ArrayList();

    /// <summary>
    /// A look-at point kept at the beggar's own height, not a rotation. It starts at the origin
    /// until Beg sets it.
    /// </summary>
    private Vector3 newRotation = new Vector3();

    private void OnEnable()
    {
        cBase = GetComponent<CharacterBase>();
        // The ray origin is taken each time the beggar is sent out, where it stands.
        begRay = transform.position;

        StartCoroutine(Beg());
    }

    private void Update ()
    {
        if (Physics.Raycast (begRay, transform.forward, out RaycastHit hit, 1.5f) && hit.transform != transform && !paid.Contains (hit.transform) && hit.transform.GetComponent <CharacterBase>())
        {
            CharacterBase target        = hit.transform.GetComponent <CharacterNav>();
            paid.Add                    (hit.transform);
            
            if(UnityEngine.Random.value <= 0.5 && !hit.transform.GetComponent <CharacterNav>().running && !hit.transform.GetComponent <CharacterNav>().walkInPlace
                && target.GetMoney () > 200 && !target.currentToolLeft && !target.currentToolRight && target.action != "Pickpocket" 
                && target.action != "Entertain" && target.action != "Beg" && !target.los.enabled && !target.anim.GetBool ("Sitting") && !target.anim.GetBool ("Sleeping"))
            {
               	if(hit.transform.GetComponent <CharacterNav>().nav.enabled)
                	hit.transform.GetComponent <CharacterNav>().nav.isStopped   = true;
                target.PlayCharAnimation    ("Give");
                target.EquipTool            ("Coin Pouch", "Right");
                
                hit.transform.LookAt (new Vector3 (transform.position.x, hit.transform.position.y, transform.position.z));
                target.StartCoroutine (target.PauseTask (8));
                
                // The int overload excludes 36, so a gift is 2 to 35.
                int money                   = UnityEngine.Random.Range (2, 36);
                GetComponent <CharacterBase>().AddMoney (money);
                target.SubtractMoney(money);
                
                // Reaching 800 is checked only right after a gift.
                if(GetComponent <CharacterBase>().GetMoney() >= 800 && !CompareTag ("Player"))
                {
                    transform.parent.parent.GetComponent <Beggars>().beggars.Remove (transform);
                    GetComponent <AIManager>().jobLocation   = null;
                    GetComponent <AIManager>().jobTitle      = string.Empty;
                    GetComponent <CharacterBase>().ResetCharacter ("All");
                    Destroy (this);
                }
            }
        }

        if (newRotation != transform.position)
        {
            // Using Time.deltaTime as the slerp fraction eases the turn, covering a small share of
            // the remaining angle each frame.
            transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation(newRotation - transform.position), Time.deltaTime);
        }
    }
    
    private IEnumerator Beg ()
    {
        // Ends once the component is disabled or the action is no longer "Beg"; OnEnable starts it
        // again.
        while (enabled && cBase.action == "Beg")
        {
            yield return new WaitForSeconds (UnityEngine.Random.Range (5, 10));

            List <GameObject> targets   = new List <GameObject> ();
            targets.AddRange (GameObject.FindGameObjectsWithTag ("Character"));
            targets.AddRange (GameObject.FindGameObjectsWithTag ("Guard"));
            targets.AddRange (GameObject.FindGameObjectsWithTag ("Player"));
            // Removes the beggar itself so that it never picks itself as the closest person.
            targets.Remove (gameObject);
            
            Transform closestPerson     = Util.FindClosest (targets.ToArray (), transform);
            newRotation                 = new Vector3 (closestPerson.position.x, transform.position.y, closestPerson.position.z);
        }
    }
}
