/*
 * Runs a camp that opens when its object is enabled and closes through CloseCamp, which empties it
 * and disables the object so the next enable opens it again. On opening, closingSeason is set to
 * the season opposite the current one, or restored from the save while loading. Save and Load
 * handle only that value.
 */
using UnityEngine;

public class MerchantCamp : MonoBehaviour
{
    private DynamicWeather weather;
    public string closingSeason;

    private void OnEnable()
    {
        weather = FindObjectOfType<DynamicWeather>();
        // Each opening picks its closing season; a loaded camp restores the saved one instead.
        if (!Util.loading)
        {
            // Reopened after CloseCamp: Start of the market's stock and of the town's people ran
            // only at the first opening, so they run again.
            if (!string.IsNullOrEmpty(closingSeason))
            {
                GetComponentInChildren<Market>().GetComponent<Inventory>().Start();
                GetComponent<Town>().Invoke("Start", 0);
            }
            // The tests read weather.season, not closingSeason, so only one branch matches; for
            // example, Summer gives Winter and Autumn gives Spring.
            if (weather.season.ToString() == "Summer")
            {
                closingSeason = "Winter";
            }
            if (weather.season.ToString() == "Winter")
            {
                closingSeason = "Summer";
            }
            if (weather.season.ToString() == "Autumn")
            {
                closingSeason = "Spring";
            }
            if (weather.season.ToString() == "Spring")
            {
                closingSeason = "Autumn";
            }
            // Only Saxon camps announce their opening.
            if (GetComponent<Town>().faction == "Saxon")
            {
                Notifications.HiddenNotification("Merchant Camp", "A traveling merchant has recently been seen setting up a camp in the area. They will remain there until the start of " + closingSeason, transform.position, null, true);
            }
        }
        else
        {
            // The key is the save name, then "?tag=_", the object name and "_", then CloseSeason;
            // if the key is absent, the value is left unchanged.
            Load(Util.gameToLoad + "?tag=_" + name + "_");
        }
    }

    public void CloseCamp()
    {
        // The market's stock is emptied here and refilled by its Start on the next opening.
        GetComponentInChildren<Market>().GetComponent<Inventory>().inventory.Clear();
        foreach (CharacterBase person in GetComponentsInChildren<CharacterBase>())
        {
            Destroy(person.gameObject);
        }
        foreach (Family fam in GetComponentsInChildren<Family>())
        {
            Destroy(fam.gameObject);
        }
        GetComponent<Town>().families.Clear();
        // The camp's workplaces let go of the removed people, so the next opening can hire again.
        foreach (Work work in GetComponentsInChildren<Work>())
        {
            work.employees.Clear();
        }
        // Trading posts that point at this camp are detached before it disappears.
        foreach (TradingPost trader in FindObjectsOfType<TradingPost>())
        {
            if (trader.currentMerchantCamp == gameObject)
            {
                trader.currentMerchantCamp = null;
            }
        }
        Notifications.HiddenNotification("Merchant Camp", "The merchant camp has now moved on.", new Vector3(), null, true);
        // Disabling the object is what lets OnEnable run again when the camp is next activated.
        gameObject.SetActive(false);
    }

    public void Save(string _toSave)
    {
        ES2.Save(closingSeason, _toSave + "CloseSeason");
    }

    private void Load(string _toLoad)
    {
        if (ES2.Exists(_toLoad + "CloseSeason"))
        {
            closingSeason = ES2.Load<string>(_toLoad + "CloseSeason");
        }
    }
}
