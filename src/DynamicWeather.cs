using System.Collections;
using UnityEngine;

/// <summary>
/// The season and the weather, on the "Game" object. GameTime raises and lowers Rainfall each
/// frame; what falls (rain, or snow in winter) is RainIntensity, which fires, buildings and
/// villagers read. Snow falling in winter builds up AccumulatedSnow, which melts in the other
/// seasons.
/// </summary>
public class DynamicWeather : MonoBehaviour
{
    public enum seasons { Spring, Summer, Autumn, Winter }

    public seasons season = seasons.Spring;
    public bool storm;
    public float Rainfall;
    public float RainIntensity;
    // GameTime brings rain when the hour's roll is above rainChance, so a higher value is drier.
    public float rainChance = 0.6f;
    public float[] seasonRainChance = { 0.6f, 0.8f, 0.5f, 0.6f };
    public float AccumulatedSnow;
    public float snowBuildTime = 300;
    public float snowMeltTime = 600;

    public Color32 cloudColour = new Color32(250, 250, 250, 160);
    public Color32 fogColour = new Color32(70, 70, 70, 255);
    Color32 newCloudColour = new Color32(250, 250, 250, 160);
    Color32 newFogColour = new Color32(70, 70, 70, 255);

    public Light lightning;
    public AudioSource thunder;
    bool thundering;

    // A loaded game goes on in the season it was saved in.
    void Awake()
    {
        if (Util.loading)
        {
            Load(Util.gameToLoad + "?tag=_Weather_");
        }
    }

    void Start()
    {
        rainChance = seasonRainChance[(int)season];
    }

    void Update()
    {
        if ((RainIntensity > 0) != (Rainfall > 0))
        {
            Debug.Log(Rainfall > 0 ? (season == seasons.Winter ? "Snow" : "Rain") + " begins" : "The weather clears");
        }
        RainIntensity = Mathf.Clamp01(Rainfall);

        if (season == seasons.Winter)
        {
            AccumulatedSnow = Mathf.Min(1, AccumulatedSnow + RainIntensity * Time.deltaTime / snowBuildTime);
        }
        else
        {
            AccumulatedSnow = Mathf.Max(0, AccumulatedSnow - Time.deltaTime / snowMeltTime);
        }

        cloudColour = Color32.Lerp(cloudColour, newCloudColour, Time.deltaTime);
        fogColour = Color32.Lerp(fogColour, newFogColour, Time.deltaTime);
    }

    public void ChangeSeason()
    {
        season = (seasons)(((int)season + 1) % 4);
        rainChance = seasonRainChance[(int)season];

        // Fruit trees bear fruit in spring and summer, when villagers forage them.
        foreach (FruitTree tree in FindObjectsOfType<FruitTree>())
        {
            if (season == seasons.Spring)
            {
                tree.StartCoroutine(tree.EnableFruit());
            }
            else if (season == seasons.Autumn)
            {
                tree.StartCoroutine(tree.DisableFruit());
            }
        }
    }

    public void Save(string _toSave)
    {
        ES2.Save(season, _toSave + "Season");
        ES2.Save(AccumulatedSnow, _toSave + "AccumulatedSnow");
    }

    void Load(string _toLoad)
    {
        season = ES2.Load<seasons>(_toLoad + "Season");
        AccumulatedSnow = ES2.Load<float>(_toLoad + "AccumulatedSnow");
    }

    public void ChangeCloudColour(Color32 _colour)
    {
        newCloudColour = _colour;
    }

    public void ChangeFogColour(Color32 _colour)
    {
        newFogColour = _colour;
    }

    public void ThunderStorm()
    {
        if (!thundering)
        {
            StartCoroutine(Thunder());
        }
    }

    // Lightning flashes and thunder rolls every 10 to 40 seconds while the storm lasts.
    IEnumerator Thunder()
    {
        thundering = true;
        while (storm)
        {
            yield return new WaitForSeconds(Random.Range(10f, 40f));

            if (storm && lightning)
            {
                lightning.enabled = true;
                yield return new WaitForSeconds(0.2f);
                lightning.enabled = false;
            }
            if (storm && thunder)
            {
                Debug.Log("Thunder");
                thunder.Play();
            }
        }
        thundering = false;
    }
}
