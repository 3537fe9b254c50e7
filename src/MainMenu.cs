/*
 * Button handlers for the menu. Starting the tutorial, a new game or a chosen map loads a scene
 * asynchronously behind the Interface loading screen. The Select methods store start options with
 * ES2 under CharacterCreator tags, and the rest route to save, load, resume and quit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour {

    void Awake()
    {
        // vSyncCount 0 turns vertical sync off, so the frame rate is not tied to the display
        // refresh.
        QualitySettings.vSyncCount = 0;
    }

    public void Tutorial()
    {
        // Util is reset and the menu's parent hidden before the loading screen shows and scene
        // index 1 starts loading.
        FindObjectOfType<Util>().Reset();
        transform.parent.gameObject.SetActive(false);
        GetComponent<Interface>().Loading(true, Camera.main);
        SceneManager.LoadSceneAsync(1);
    }

    public void NewGame()
    {
        FindObjectOfType<Util>().Reset();
        transform.parent.gameObject.SetActive(false);
        GetComponent<Interface>().Loading(true, Camera.main);
        SceneManager.LoadSceneAsync(2);
    }

    public void SelectMap(string _map)
    {
        GetComponent<Interface>().Loading(true, Camera.main);
        SceneManager.LoadSceneAsync(_map);
    }

    public void SelectStartTown(string _start)
    {
        ES2.Save(_start, "CharacterCreator?tag=_StartTown");
    }

    public void SelectStartingMoney()
    {
        // The value stored is the label's displayed text as a string, not a number.
        ES2.Save(GameObject.Find("StartMoney/Label").GetComponent<Text>().text, "CharacterCreator?tag=_StartMoney");
    }

    public void SelectDayLength()
    {
        ES2.Save(GameObject.Find("DayLength/Label").GetComponent<Text>().text, "CharacterCreator?tag=_DayLength");
    }

    public void SelectSeasonLength()
    {
        ES2.Save(GameObject.Find("SeasonLength/Label").GetComponent<Text>().text, "CharacterCreator?tag=_SeasonLength");
    }

    public void SelectYears()
    {
        ES2.Save(GameObject.Find("YearTurn/Label").GetComponent<Text>().text, "CharacterCreator?tag=_YearTurn");
    }

    public void LoadGame()
    {
        GetComponent<Interface>().ManualLoad();
    }

    public void Save()
    {
        GetComponent<Interface>().ManualSave();
    }

    public void Resume()
    {
        // Restores normal game speed after a pause that set timeScale below 1.
        Time.timeScale = 1;
    }

    public void Quit()
    {
        GetComponent<Interface>().Loading(true, Camera.main);
        // Unlike the other scene loads, Quit loads scene 0 synchronously.
        SceneManager.LoadScene(0);
    }

    public void Exit()
    {
        Application.Quit();
    }
}
