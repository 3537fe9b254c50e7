/*
 * Keeps one event string on its object for SetEvent and GetEvent.
 */
using UnityEngine;

public class EventTrig : MonoBehaviour {

    private string eventType;

	public void SetEvent(string _event) {

        eventType = _event;
	}

    public string GetEvent()
    {
        return eventType;
    }
	
}
