/*
 * When a trigger with a listed tag enters, plays the attached sound and spawns a particle burst at
 * the BoxCollider's center. It then ignores further hits until ResetHit clears toolHit 1.5 seconds
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ToolHit : MonoBehaviour {
    bool toolHit;
    public GameObject particleBurst;
    GameObject newParticle;
    public List<string> tagToHit = new List<string>();
    void OnTriggerEnter (Collider hit){
        if(tagToHit.Contains(hit.transform.tag) && !toolHit){
            GetComponent<AudioSource>().Play();
			StartCoroutine(ResetHit());
            newParticle = Instantiate(particleBurst, GetComponent<BoxCollider>().bounds.center, Quaternion.identity);
            toolHit = true;
		}
    }
	IEnumerator ResetHit(){
		yield return new WaitForSeconds(1.5f);
		toolHit = false;
	}
}
