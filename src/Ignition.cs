/*
 * Gives the parent building a small random chance of catching fire at intervals for as long as
 * this object exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ignition : MonoBehaviour {

    // Start is called before the first frame update
    void Start() {
        StartCoroutine(TryIgnition());
    }

    IEnumerator TryIgnition() {
        while (true) {
            yield return new WaitForSeconds(Random.Range(30,300));
            // Rolls 1 to 149 every 30 to 299 seconds, so about 1 check in 149 lights the parent
            // Building unless it already has a Fire.
            if (Random.Range(1,150) == 15) {
                if (GetComponentInParent<Fire>() == null) {
                    GetComponentInParent<Building>().LightOnFire();
                }
            }
        }
    }
}
