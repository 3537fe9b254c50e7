/*
 * Stores the given year and hour in static fields and then, unless a save is loading, asks each
 * active Church found in the scene to check its sermon.
 */
using UnityEngine;

public class Events : MonoBehaviour {

    static int year;
    static int hour;

	public static void CheckEvents(int _year, int _hour) {

        year = _year;
        hour = _hour;

        if (!Util.loading)
        {

            // check church events
            CheckChurchEvents();

        }
        
	}

    static void CheckChurchEvents() {

        Church[] churches = Object.FindObjectsOfType<Church>();

        // iterate through all churches
        foreach(Church church in churches) {

            church.CheckSermon();

        }
    }
}
