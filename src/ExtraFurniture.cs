/*
 * Tracks the beds and seats among an object's transforms and hands them out to users. Handing one
 * out changes its tag from Free to InUse. UpdateInteractions must run first to fill the lists.
 * FindBed falls back to FindSeat, which falls back to the InternalSpawn child.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExtraFurniture : MonoBehaviour {

    public List<Transform> beds = new List<Transform>();
    public List<Transform> seats = new List<Transform>();

	public void UpdateInteractions()
    {
        // Clearing first lets the method be rerun after furniture changes without listing anything
        // twice.
        beds.Clear();
        seats.Clear();

        List<Transform> furniture = new List<Transform>();
        // GetComponentsInChildren also returns this object's own transform and searches every
        // depth, so a Bed nested under other children still counts.
        furniture.AddRange(transform.GetComponentsInChildren<Transform>());

        foreach (Transform item in furniture)
        {
            // Both tags are accepted, so furniture already in use stays listed and is checked
            // again on each later search.
            if(item.CompareTag("Free") || item.CompareTag("InUse"))
            {
                if(item.name == "Bed")
                {
                    beds.Add(item); 
                }
                else if(item.name == "Seat")
                {
                    seats.Add(item);
                }
            }
        }
    }

    public Transform FindBed()
    {
        List<Transform> foundBeds = new List<Transform>();

        Transform bedToUse = null;

        foreach(Transform bed in beds)
        {
            if (bed.CompareTag("Free"))
            {
                foundBeds.Add(bed);
            }
        }

        if (foundBeds.Count > 0)
        {
            bedToUse = foundBeds[Random.Range(0, foundBeds.Count)];
            // Retagging claims the bed, so the next FindBed call skips it.
            bedToUse.tag = "InUse";
            return bedToUse; 
        }
        else
        {
            return FindSeat();
        }

    }

    public Transform FindSeat()
    {
        List<Transform> foundSeats = new List<Transform>();

        Transform seatToUse = null;

        foreach (Transform seat in seats )
        {
            if (seat.CompareTag("Free"))
            {
                foundSeats.Add(seat);
            }
        }

        if (foundSeats.Count > 0)
        {
            seatToUse = foundSeats[Random.Range(0, foundSeats.Count)];
            seatToUse.tag = "InUse";
            return seatToUse;
        }
        else
        {
            // With no free bed or seat, the InternalSpawn child is returned without being
            // retagged; Find gives null if there is no such child.
            return transform.Find("InternalSpawn");
        }
    }
}
