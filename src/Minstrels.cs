/*
 * Schedules a town's minstrels by game hour. During playing hours in calm weather, it sends idle
 * minstrels to a random playing location and sometimes resets those already playing; outside those
 * hours, or in a storm, it calls them all back. AddMinstrel registers a character, and
 * UpdatePlayingLocations lists the undamaged markets and Social or Tavern buildings under this
 * object, refreshed at start and whenever playing stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Minstrels : MonoBehaviour
{
    public List<Transform> playingLocations = new List<Transform>();
    private GameTime time;
    public ArrayList minstrels = new ArrayList();

    private int currentTime;
    bool started;

    DynamicWeather weather;


    void Start()
    {
        time = GameObject.Find("Game").GetComponent<GameTime>();
        currentTime = time.GetHour();
        weather = FindObjectOfType<DynamicWeather>();
        UpdatePlayingLocations();
    }

    void Update()
    {
        // Checks run once per game hour, past midnight too: currentTime keeps the hour last checked.
        if (time.GetHour() != currentTime)
        {
            // Hours 10 to 19 are playing hours. The change from 19 to 20 triggers StopPlaying, but
            // only if SendMinstrels has run since the last stop.
            if (time.GetHour() > 9 && time.GetHour() < 20  && !weather.storm)
            {
                SendMinstrels();
            }
            else if (started)
            {
                StopPlaying();
            }
            currentTime = time.GetHour();
        }
    }

    void SendMinstrels()
    {
        started = true;
        // A copy is iterated so that minstrels can be removed from the original list inside the
        // loop.
        foreach (Transform person in new ArrayList(minstrels))
        {
            CharacterBase cBase = person.GetComponent<CharacterBase>();
            if (cBase.jobTitle == "Minstrel" && !cBase.health.unwell)
            {
                if (!cBase.busy && cBase.action != "Entertain")
                {
                    // Each idle minstrel has a 50% chance per hour to head to a random playing
                    // spot; skipped entirely when no location qualifies.
                    if (UnityEngine.Random.value <= 0.5 && playingLocations.Count > 0)
                    {
                        cBase.jobLocation = playingLocations[UnityEngine.Random.Range(0, playingLocations.Count)];
                        cBase.ResetCharacter("ActionsOnly");
                        cBase.busy = true;
                        cBase.GetComponent<CharacterNav>().NavigateTo(cBase.jobLocation.position, 5, "Entertain");
                    }
                }
                else if (cBase.action == "Entertain")
                {
                    // A minstrel already entertaining has a 30% chance each hour to be reset.
                    if (UnityEngine.Random.value <= 0.3)
                    {
                        cBase.ResetCharacter();
                    }
                }
            }
            else if (cBase.jobTitle != "Minstrel")
            {
                // Characters no longer minstrels are dropped from the list; unwell ones sit the hour out.
                minstrels.Remove(cBase.transform);
            }
        }
    }

    void StopPlaying()
    {
        started = false;
        // Unlike SendMinstrels, this loop walks the live list, so nothing may be removed from
        // minstrels inside it.
        foreach (Transform person in minstrels)
        {
            CharacterBase cBase = person.GetComponent<CharacterBase>();
            if (cBase.action == "Entertain")
            {
                cBase.jobLocation = null;
                cBase.ResetCharacter();
            }
        }
        UpdatePlayingLocations();
    }

    public void AddMinstrel(Transform _minstrel)
    {
        minstrels.Add(_minstrel);
        AIManager aiManager = _minstrel.GetComponent<AIManager>();
        aiManager.jobTitle = "Minstrel";
        // The Minstrel behaviour is added disabled; nothing in this class enables it.
        _minstrel.gameObject.AddComponent<Minstrel>().enabled = false;
    }

    void UpdatePlayingLocations()
    {
        playingLocations.Clear();
        foreach (Building building in transform.GetComponentsInChildren<Building>())
        {
            // Buildings with any damage are skipped.
            if (building.GetComponent<Building>().damagedState <= 0)
            {
                if (building.GetComponent<Market>() || building.CompareTag("Social") || building.CompareTag("Tavern"))
                {
                    if (!playingLocations.Contains(building.transform))
                    {
                        playingLocations.Add(building.transform);
                    }
                }
            }
        }
    }
}
