/*
 * Connects the options screen's dropdowns and sliders to Unity's quality, resolution and audio
 * settings and stores each choice in PlayerPrefs. Start rebuilds the resolution list and restores
 * saved choices; ChangeQualityLevel then either applies a preset for levels 0 to 4 and copies the
 * engine's resulting values back into the controls, or, at level 5, shows the Advanced panel and
 * applies every individual control. The other Change methods are per-control handlers, each
 * writing one engine or scene setting and its PlayerPrefs key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CinematicEffects;

public class OptionsMenu : MonoBehaviour {

    public Dropdown resolution;
    public Dropdown qualitySettings;
    public Dropdown shadowQuality;
    public Slider shadowDistance;
    public Slider grassDistance;
    public Slider grassDensity;
    public Dropdown textureQuality;
    public Slider lodQuality;
    public Dropdown aaSetting;
    public Dropdown dofSetting;
    public Dropdown volumetricFog;
    public Dropdown wind;
    public Slider musicVolume;
    public Slider overallVolume;

    void Start()
    {
        // Setup resolution dropdown menu.
        int lastResIndex = -1;
        // Entries are added from the highest index down.
        for (int i = Screen.resolutions.Length - 1; i >= 0; i--)
		{
			string checkResolution = Screen.resolutions[i].ToString();
			// The resolution text is split on 'x' and kept only when the width is at least 1024;
			// "1280 x 720 @ 60Hz" gives "1280 ", which int.Parse accepts despite the trailing
			// space.
			if (int.Parse(checkResolution.Split('x')[0]) >= 1024)
			{
				// lastResIndex counts options actually added, so it stays the index of the newest
				// option even when resolutions are skipped.
				lastResIndex++;
				resolution.options.Add(new Dropdown.OptionData());
				resolution.options[lastResIndex].text = Screen.resolutions[i].ToString();

				string resToCompare = Screen.resolutions[i].width + " x " + Screen.resolutions[i].height;
				// Only width and height are compared, so when several refresh rates match, the
				// last matching entry added is the one selected.
				if (resToCompare == Screen.currentResolution.width + " x " + Screen.currentResolution.height)
				{
					resolution.value = lastResIndex;
				}
			}
		}

        // Set the quality settings and display them in the options menu.
		if (PlayerPrefs.GetString("QualityLevel") == string.Empty)
		{
			// PlayerPrefs.GetString returns an empty string for a missing key, so with nothing
			// saved the menu shows the engine's current level and applies nothing.
			qualitySettings.value = QualitySettings.GetQualityLevel();

		}
		else
		{
			// Level 5 is the custom level: the advanced values are restored into the controls
			// before ChangeQualityLevel applies them all.
			if (int.Parse(PlayerPrefs.GetString("QualityLevel")) == 5)
			{
				shadowQuality.value = PlayerPrefs.GetInt("ShadowResolution");
				shadowDistance.value = PlayerPrefs.GetFloat("ShadowDistance");
                grassDistance.value = PlayerPrefs.GetFloat("GrassDistance");
                grassDensity.value = PlayerPrefs.GetFloat("GrassDensity");
                textureQuality.value = PlayerPrefs.GetInt("TextureQuality");
                lodQuality.value = PlayerPrefs.GetFloat("LODQuality");
                volumetricFog.value = PlayerPrefs.GetInt("Fog");
				wind.value = PlayerPrefs.GetInt("Wind");
				aaSetting.value = PlayerPrefs.GetInt("AASetting");
				dofSetting.value = PlayerPrefs.GetInt("DOFSetting");
                ChangeGrassDensity();
                ChangeGrassDistance();
			}
			qualitySettings.value = int.Parse(PlayerPrefs.GetString("QualityLevel"));
			ChangeQualityLevel();
		}
		// Volumes are stored as strings, and an empty one means none was saved.
		if (PlayerPrefs.GetString("MusicVolume") != string.Empty)
		{
			musicVolume.value = float.Parse(PlayerPrefs.GetString("MusicVolume"));
		}
		if (PlayerPrefs.GetString("OverallVolume") != string.Empty)
		{
			overallVolume.value = float.Parse(PlayerPrefs.GetString("OverallVolume"));
		}
    }

	/// <summary>
	/// Copies engine state after a preset into the controls, mapping shadow resolution Low through
	/// VeryHigh onto dropdown indexes 0 to 3 and taking grass values from the Util statics that
	/// ChangeQualityLevel has just set.
	/// </summary>
	void PopulatePreset ()
	{
		qualitySettings.value = QualitySettings.GetQualityLevel();
		if (QualitySettings.shadowResolution == ShadowResolution.Low)
			shadowQuality.value = 0;
		if (QualitySettings.shadowResolution == ShadowResolution.Medium)
			shadowQuality.value = 1;
		if (QualitySettings.shadowResolution == ShadowResolution.High)
			shadowQuality.value = 2;
		if (QualitySettings.shadowResolution == ShadowResolution.VeryHigh)
			shadowQuality.value = 3;
		shadowDistance.value = QualitySettings.shadowDistance;
		grassDensity.value = Util.grassDensity;
		grassDistance.value = Util.grassDistance;
		textureQuality.value = QualitySettings.masterTextureLimit;
		lodQuality.value = QualitySettings.lodBias;
	}

	public void ChangeQualityLevel ()
	{
        QualitySettings.SetQualityLevel(qualitySettings.value);

		// Below 5 a preset is chosen; for example level 2 sets grass density 0.2 and distance 40
		// and turns anti-aliasing, depth of field, fog and wind off.
		if (qualitySettings.value < 5)
		{
			transform.Find("Layout/Advanced").gameObject.SetActive(false);

			if (qualitySettings.value == 0)
			{
				Util.grassDensity = 0;
				Util.grassDistance = 0;
				aaSetting.value = 0;
				dofSetting.value = 0;
				volumetricFog.value = 0;
				wind.value = 0;
			}
			if (qualitySettings.value == 1)
			{
				Util.grassDensity = 0.1f;
				aaSetting.value = 0;
				dofSetting.value = 0;
				volumetricFog.value = 0;
				wind.value = 0;
				Util.grassDistance = 20;
			}
			if (qualitySettings.value == 2)
			{
				Util.grassDensity = 0.2f;
				aaSetting.value = 0;
				dofSetting.value = 0;
				volumetricFog.value = 0;
				wind.value = 0;
				Util.grassDistance = 40;
			}
			if (qualitySettings.value == 3)
			{
				Util.grassDensity = 0.3f;
				aaSetting.value = 1;
				dofSetting.value = 1;
				volumetricFog.value = 1;
				wind.value = 1;
				Util.grassDistance = 80;
			}
			// Inside this branch the only level that reaches here is 4.
			if (qualitySettings.value >= 4)
			{
				Util.grassDensity = 0.5f;
				aaSetting.value = 1;
				dofSetting.value = 1;
				volumetricFog.value = 1;
				wind.value = 1;
				Util.grassDistance = 100;

			}
			PopulatePreset();
		}
		else
		{
			// Level 5 and above apply every advanced control, which also rewrites each of their
			// PlayerPrefs keys.
			transform.Find("Layout/Advanced").gameObject.SetActive(true);
			ChangeAA();
			ChangeDOF();
			ChangeFog();
			ChangeGrassDensity();
			ChangeGrassDistance();
			ChangeLOD();
			ChangeShadowDistance();
			ChangeShadowQuality();
			ChangeTextureQuality();
			ChangeWind();
		}
		// Saved as a string because Start tests for an empty string to tell that no level was
		// saved.
		PlayerPrefs.SetString("QualityLevel", qualitySettings.value.ToString());

	}

	public void ChangeShadowQuality ()
	{
		// Indexes 0 to 3 map to Low through VeryHigh; any other index leaves the engine setting
		// unchanged but is still saved.
		if (shadowQuality.value == 0)
		{
			QualitySettings.shadowResolution = ShadowResolution.Low;
		}
		if (shadowQuality.value == 1)
		{
			QualitySettings.shadowResolution = ShadowResolution.Medium;
		}
		if (shadowQuality.value == 2)
		{
			QualitySettings.shadowResolution = ShadowResolution.High;
		}
		if (shadowQuality.value == 3)
		{
			QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
		}
		PlayerPrefs.SetInt("ShadowResolution", shadowQuality.value);
	}

	public void ChangeShadowDistance()
    {
        QualitySettings.shadowDistance = shadowDistance.value;
        // The child text named Value shows the current number beside the slider.
        shadowDistance.transform.Find("Value").GetComponent<Text>().text = shadowDistance.value.ToString();
        PlayerPrefs.SetFloat("ShadowDistance", shadowDistance.value);
    }

    public void ChangeGrassDensity()
    {
        Util.grassDensity = grassDensity.value;
        grassDensity.transform.Find("Value").GetComponent<Text>().text = grassDensity.value.ToString();
        PlayerPrefs.SetFloat("GrassDensity", grassDensity.value);
    }

    public void ChangeGrassDistance()
    {
        Util.grassDistance = grassDistance.value;
        grassDistance.transform.Find("Value").GetComponent<Text>().text = grassDistance.value.ToString();
        PlayerPrefs.SetFloat("GrassDistance", grassDistance.value);
    }

    public void ChangeTextureQuality()
    {
        // A masterTextureLimit of 0 means full-size textures, and each higher step halves texture
        // resolution.
        QualitySettings.masterTextureLimit = textureQuality.value;
        PlayerPrefs.SetInt("TextureQuality", textureQuality.value);
    }

    public void ChangeLOD()
    {
        QualitySettings.lodBias = lodQuality.value;
        lodQuality.transform.Find("Value").GetComponent<Text>().text = QualitySettings.lodBias.ToString();
        PlayerPrefs.SetFloat("LODQuality", lodQuality.value);
    }

    public void ChangeAA()
    {
        PlayerPrefs.SetInt("AASetting", aaSetting.value);
        // Index 0 disables the AntiAliasing effect on the object named Main Camera; any other
        // index enables it.
        if (aaSetting.value == 0)
        {
            GameObject.Find("Main Camera").GetComponent<AntiAliasing>().enabled = false;
        }
        else
        {
            GameObject.Find("Main Camera").GetComponent<AntiAliasing>().enabled = true;
        }
    }

    public void ChangeDOF()
    {
        PlayerPrefs.SetInt("DOFSetting", dofSetting.value);
        if (dofSetting.value == 0)
        {
            GameObject.Find("Main Camera").GetComponent<UnityStandardAssets.CinematicEffects.DepthOfField>().enabled = false;
        }
        else
        {
            GameObject.Find("Main Camera").GetComponent<UnityStandardAssets.CinematicEffects.DepthOfField>().enabled = true;
        }
    }

    public void ChangeFog()
    {
        // Only stores the choice; no engine or camera setting changes here.
        PlayerPrefs.SetInt("Fog", volumetricFog.value);
    }

    public void ChangeWind()
    {
        PlayerPrefs.SetInt("Wind", wind.value);
    }

    public void ChangeMusic()
    {
        // Sets volume on the title component of the Util object and saves it as a string that
        // Start parses back with float.Parse.
        FindObjectOfType<Util>().GetComponent<title>().volume = musicVolume.value;
        PlayerPrefs.SetString("MusicVolume", musicVolume.value.ToString());
    }

    public void ChangeVolume()
    {
        // AudioListener.volume scales all game audio at once.
        AudioListener.volume = overallVolume.value;
        PlayerPrefs.SetString("OverallVolume", overallVolume.value.ToString());
    }

    public void SetResolution()
    {
        // Parses the label of the selected option, so "1920 x 1080 @ 60Hz" yields width 1920,
        // height 1080 and rate 60; the mode is always fullscreen.
        string resToParse = resolution.transform.Find("Label").GetComponent<Text>().text;
        string width = resToParse.Split('x')[0];
        string height = resToParse.Split('x')[1].Split('@')[0];
        string rate = resToParse.Split('@')[1].Split('H')[0];
        Screen.SetResolution(int.Parse(width), int.Parse(height), true, int.Parse(rate));
    }
}
