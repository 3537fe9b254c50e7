/*
 * Plays this object's particle effect and sound when an object named Main Camera enters its
 * trigger.
 */
using UnityEngine;

public class BirdFlockMini : MonoBehaviour {

	void OnTriggerEnter(Collider _hit) { // if collides with anything
		// The match is by exact object name, not tag or component.
		if (_hit.name == "Main Camera") {
			GetComponent<ParticleSystem> ().Play ();
			GetComponent<AudioSource> ().Play ();
		}
	}
}
