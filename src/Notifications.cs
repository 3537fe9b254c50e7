/*
 * Builds on-screen messages from prefabs under Resources GUI/Notifications: floating coloured text
 * above a character, money entries, collapsed notices that expand into a popup, modal popups and a
 * dialog that names a newborn. The static methods reach the Notifications instance, Interface,
 * GameTime and DynamicWeather through FindObjectOfType, so those must exist in the loaded scene.
 * The static currentPopup lets only one modal be open at once, and shown popups and births append
 * a timestamped line to the instance's logBook, which Start reloads from a save when a game is
 * being loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.CinematicEffects;
using UnityEngine.SceneManagement;
using TMPro;

public class Notifications : MonoBehaviour
{
    /// <summary>
    /// Each entry reads as the season, year and hour:minute, then " - " and the message text.
    /// </summary>
    public List<string> logBook = new List<string>();
    /// <summary>
    /// Holds the last popup or birth dialog; Unity's overloaded null check reports a destroyed
    /// object as null, so the slot frees itself once OK or Show Me destroys the popup.
    /// </summary>
    static GameObject currentPopup;

    void Start()
    {
        if (Util.loading == true)
        {
            Load(Util.gameToLoad);
        }
    }

    public static void CharacterNotification(string _text, Transform _anchor)
    {
        GameObject go = Instantiate(Resources.Load<GameObject>("GUI/Notifications/WorldSpace"));
        // Placed 2.5 units above the anchor and turned to the main camera's rotation so the text
        // faces the view.
        go.transform.position = _anchor.position + new Vector3(0, 2.5f, 0);
        if (go)
            go.transform.rotation = GameObject.Find("Main Camera").transform.rotation;
        // A plus sign anywhere in the text makes it green, so "+5" is green while "-5" or plain
        // text is red.
        if (_text.Contains("+"))
        {
            go.GetComponent<TextMeshPro>().color = Color.green;
        }
        else
        {
            go.GetComponent<TextMeshPro>().color = Color.red;
        }

        go.GetComponent<TextMeshPro>().text = _text;
    }

    public static void MoneyNotification(string _text)
    {
        GameObject newNoti = Instantiate(Resources.Load<GameObject>("GUI/Notifications/MoneyNotification"));
        newNoti.transform.SetParent(GameObject.Find("MoneyNoti").transform);
        newNoti.GetComponent<Text>().text = _text;
        // Moving it to first sibling puts the newest entry ahead of older ones among the MoneyNoti
        // children.
        newNoti.transform.SetAsFirstSibling();
    }

    public static void HiddenNotification(string _title, string _text, Vector3 _showMe = new Vector3(), Inventory _open = null, bool _log = true)
    {
        GameObject newNoti = Instantiate(Resources.Load<GameObject>("GUI/Notifications/HiddenNotification"));
        newNoti.transform.SetParent(GameObject.Find("GUI/Interface/Notifications/Notifications").transform);
        newNoti.transform.Find("Text").GetComponent<Text>().text = _title;

        // Clicking the notice opens the full popup unpaused with the same location, inventory and
        // log flag; only that popup writes to the logbook, so a notice dismissed here is never
        // logged.
        newNoti.GetComponent<Button>().onClick.AddListener(delegate
        {
            PopupNotification(_title, _text, _showMe, _open, false, _log);
            Destroy(newNoti);
        });

        newNoti.transform.Find("Dismiss").GetComponent<Button>().onClick.AddListener(delegate
        {
            Destroy(newNoti);
        });
    }

    public static void PopupNotification(string _title, string _text, Vector3 _showMe = new Vector3(), Inventory _open = null, bool _pause = false, bool _log = true)
    {
        // Only one popup shows at a time; a second call while one is open retries after one
        // second with the same arguments.
        if (currentPopup != null)
        {
            FindObjectOfType<Notifications>().DelayPopup(_title, _text, _showMe, _open, _pause, _log);
            return;
        }

        if (GhostFreeRoamCamera.firstPerson)
            FindObjectOfType<GhostFreeRoamCamera>().CancelFirstPerson();

        FindObjectOfType<Interface>().CloseWindow(false);

        GameObject newNoti = Instantiate(Resources.Load<GameObject>("GUI/Notifications/PopupNotification"));
        newNoti.transform.SetParent(GameObject.Find("GUI/Interface").transform);
        newNoti.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        newNoti.transform.Find("Text").GetComponent<Text>().text = _text;
        newNoti.transform.Find("Title").GetComponent<Text>().text = _title.ToUpper();

        currentPopup = newNoti;

        // The default zero vector means no location, so the Show Me button stays hidden.
        if (_showMe != Vector3.zero)
        {
            newNoti.transform.Find("Show Me").gameObject.SetActive(true);

            newNoti.transform.Find("Show Me").GetComponent<Button>().onClick.AddListener(delegate
            {
                GhostFreeRoamCamera.WarpToLocation(_showMe);
                Camera cam = Camera.main;
                if (cam.GetComponentInParent<Building>())
                    cam.GetComponentInParent<Building>().ViewOutside();
                if (_open)
                {
                    FindObjectOfType<Interface>().OpenSelection(_open.transform, false);
                    FindObjectOfType<Interface>().ShowInventory(_open, false);
                }

                // Time scale is restored here and on OK because the popup may have been opened
                // with _pause set.
                Time.timeScale = 1f;
                Destroy(newNoti);
            });
        }

        newNoti.transform.Find("OK").GetComponent<Button>().onClick.AddListener(delegate
        {
            Time.timeScale = 1f;
            Destroy(newNoti);
        });

        GameTime gameTimeClass = FindObjectOfType<GameTime>();
        string dateStamp = FindObjectOfType<DynamicWeather>().season + " " + gameTimeClass.year + " " + gameTimeClass.GetHour() + ":" + gameTimeClass.GetMinute();
        if (_log == true)
            FindObjectOfType<Notifications>().logBook.Add(dateStamp + " - " + _text);
        FindObjectOfType<Interface>().noSelect = false;

        // Only the first object found with the LocationMarkerSub tag is destroyed.
        if (GameObject.FindGameObjectWithTag("LocationMarkerSub"))
            Destroy(GameObject.FindGameObjectWithTag("LocationMarkerSub"));

        // While timeScale is 0, retries queued in DelayPopupT wait until OK or Show Me restores
        // it, since WaitForSeconds runs on scaled time.
        if (_pause == true)
            Time.timeScale = 0;
    }

    /// <summary>
    /// A coroutine, so callers must run it through StartCoroutine; its one-second wait uses scaled
    /// time and stalls while the game is paused. It sets currentPopup without checking it, then
    /// pauses the game, so ordinary popups are held back until this dialog closes.
    /// </summary>
    public static IEnumerator BirthNotification(Transform _child, string _initialName)
    {
        //Takes first person view away from the player if player is first person.
        if (GhostFreeRoamCamera.firstPerson)
            FindObjectOfType<GhostFreeRoamCamera>().CancelFirstPerson();
        yield return new WaitForSeconds(1);

        FindObjectOfType<Interface>().CloseWindow(false);

        string gender = _child.GetComponent<CharacterBase>().gender;
        string motherName = _child.GetComponent<CharacterBase>().mother.name;

        // Only "Male" and "Female" are mapped; any other gender string is shown as it is.
        if (gender == "Male")
            gender = "boy";

        if (gender == "Female")
            gender = "girl";

        GameObject newNoti = Instantiate(Resources.Load<GameObject>("GUI/Notifications/BirthNotification"));
        newNoti.transform.SetParent(GameObject.Find("GUI/Interface").transform);
        newNoti.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        newNoti.transform.Find("Text").GetComponent<Text>().text = "Congratulations!\n\n" + motherName + " has just given birth to a baby " + gender + ".\nWhat is the name of this new child?";
        newNoti.transform.Find("InputField").GetComponent<InputField>().text = _initialName;
        currentPopup = newNoti;
        Time.timeScale = 0;

        newNoti.transform.Find("OK").GetComponent<Button>().onClick.AddListener(delegate
        {
            Time.timeScale = 1f;
            // The typed name goes to the object name and firstName before SetID runs, so the ID is
            // built from the new name; the field's text is taken as it is.
            _child.name = newNoti.transform.Find("InputField").GetComponent<InputField>().text;
            _child.GetComponent<CharacterBase>().firstName = _child.name;
            _child.GetComponent<CharacterBase>().SetID();
            Destroy(newNoti);
        });


        GameTime gameTimeClass = FindObjectOfType<GameTime>();
        string dateStamp = FindObjectOfType<DynamicWeather>().season + " " + gameTimeClass.year + " " + gameTimeClass.GetHour() + ":" + gameTimeClass.GetMinute();
        FindObjectOfType<Notifications>().logBook.Add(dateStamp + " - " + newNoti.transform.Find("Text").GetComponent<Text>().text);
        FindObjectOfType<Interface>().noSelect = false;

        if (GameObject.FindGameObjectWithTag("LocationMarkerSub"))
            Destroy(GameObject.FindGameObjectWithTag("LocationMarkerSub"));
    }

    /// <summary>
    /// Coroutines need a MonoBehaviour instance, so the static PopupNotification reaches this
    /// through FindObjectOfType.
    /// </summary>
    void DelayPopup(string _title, string _text, Vector3 _showMe = new Vector3(), Inventory _open = null, bool _pause = false, bool _log = true)
    {
        StartCoroutine(DelayPopupT(_title, _text, _showMe, _open, _pause, _log));
    }

    IEnumerator DelayPopupT(string _title, string _text, Vector3 _showMe = new Vector3(), Inventory _open = null, bool _pause = false, bool _log = true)
    {
        yield return new WaitForSeconds(1);
        // If a popup is still open the retry is deferred again, so a queued message keeps retrying
        // each second until the slot is free.
        PopupNotification(_title, _text, _showMe, _open, _pause, _log);
    }

    #region Load & Save
    public void Load(string _toLoad)
    {
        // Clearing first makes the loaded list replace the current entries instead of adding to
        // them; entries come from the _Logbook tag of the save named by _toLoad.
        logBook.Clear();
        logBook.AddRange(ES2.LoadList<string>(_toLoad + "?tag=_Logbook"));
    }
    #endregion
}
