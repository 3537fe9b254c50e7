/*
 * Runs the day-night cycle. FixedUpdate advances a float clock and rotates this object and the
 * sundial from it. Update eases the lights, stars, fog and rainfall toward day or night targets
 * each frame. ChangeHour runs once per in-game hour: it rolls the weather and, at hour 0, counts
 * days into seasons and years, resets villagers, moves the year on and autosaves. Start reads
 * saved settings and then either starts fresh or restores state through Load, which reads the same
 * key suffixes that Save writes. The clock and Update work run only when a GUI object was found.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameTime : MonoBehaviour
{
	/// <summary>
	/// Degrees of turn per second of game time, set to 360 / dayLength so the sun turns once per
	/// day; for example, dayLength 1300 gives about 0.277.
	/// </summary>
	private float rotationSpeed;

	[Header("Settings")]
	public bool useVolumetricFog;

	public float dayLength;

	public int daysPerSeason;

	public int yearsPerRound;

	public float startTime;

	private ParticleSystem.MainModule stars;

	/// <summary>
	/// Hour at which ChangeHour next fires; it wraps from 23 back to 0.
	/// </summary>
	private int nextHour;

	/// <summary>
	/// Rolled once per hour in ChangeHour. While it exceeds the weather system's rainChance, Update
	/// raises Rainfall toward 1 and storms are possible; otherwise Rainfall falls back toward 0.
	/// </summary>
	private float weatherChance;

	private DynamicWeather weatherSystem;

	/// <summary>
	/// Midnights counted in the current season; it returns to 0 when it reaches daysPerSeason.
	/// </summary>
	public int seasonCount;

	private Light moonLight;

	private Light dayLight;

	private int yearCount;

	private int daysPerYear;

	/// <summary>
	/// Seconds of game time since day 0; hour, minute and day are all derived from it.
	/// </summary>
	private float gameTime;

	private Interface gameClock;

	private Transform sunDial;

	private VolumetricLightRenderer fogRenderer;

	private SSMS.SSMSGlobalFog globalFog;

	public Color32 currColourSun;

	public Color32 newColourSun;

	/// <summary>
	/// Progress from 0 to 1 of the sun's colour blend from currColourSun to newColourSun.
	/// </summary>
	private float colourLerpSun;

	public int year = 880;

	/// <summary>
	/// True while a Fog coroutine runs, so ChangeHour starts at most one at a time.
	/// </summary>
	private bool fogStarted;

	private void Start()
	{
		QualitySettings.vSyncCount = 1;
		stars = GameObject.Find("Sky").transform.Find("Stars/Particle").gameObject.GetComponent<ParticleSystem>().main;
		moonLight = GameObject.Find("Moon").GetComponent<Light>();
		dayLight = GameObject.Find("Sun").GetComponent<Light>();
		weatherSystem = GetComponent<DynamicWeather>();
		// Without a GUI object, gameClock and sunDial stay null, FixedUpdate and Update skip their
		// work, and time does not advance.
		if (GameObject.Find("GUI"))
		{
			gameClock = GameObject.Find("GUI").GetComponent<Interface>();
			sunDial = GameObject.Find("Sundial").transform;
		}
		fogRenderer = Object.FindObjectOfType<VolumetricLightRenderer>();
		globalFog = GameObject.Find("Main Camera").GetComponent<SSMS.SSMSGlobalFog>();
		// Settings come from the character-creator keys only when the year-turn key exists;
		// otherwise the inspector values stand. A day-length string other than Normal, Short or
		// Long leaves dayLength unchanged, and int.Parse throws on non-numeric strings.
		if (ES2.Exists("CharacterCreator?tag=_YearTurn"))
		{
			string dayLengthSetting = ES2.Load<string>("CharacterCreator?tag=_DayLength");
			if (dayLengthSetting == "Normal")
			{
				dayLength = 1300f;
			}
			if (dayLengthSetting == "Short")
			{
				dayLength = 800f;
			}
			if (dayLengthSetting == "Long")
			{
				dayLength = 3000f;
			}
			daysPerSeason = int.Parse(ES2.Load<string>("CharacterCreator?tag=_SeasonLength"));
			yearsPerRound = int.Parse(ES2.Load<string>("CharacterCreator?tag=_YearTurn"));
		}
		// Seasons are counted as four per year, so a year is daysPerSeason * 4 midnights. The game
		// starts on the first day of spring and the year turns as winter begins, so the count starts
		// one season in (Load restores a saved count).
		daysPerYear = daysPerSeason * 4;
		yearCount = daysPerSeason;
		if (SceneManager.GetActiveScene().name != "Tutorial")
		{
			// Outside the tutorial the clock starts a fifth into the day: dayLength 1300 gives 260
			// seconds, which GetHour maps to hour 4.
			startTime = dayLength / 5f;
		}
		gameTime = startTime;
		rotationSpeed = 1f / dayLength * 360f;
		nextHour = GetHour() + 1;
		// A fresh game runs ChangeHour at once to set up the weather, fog and ambience for the
		// starting hour; a loaded game restores them in Load instead.
		if (!Util.loading)
		{
			ChangeHour();
		}
		else
		{
			Load(Util.gameToLoad + "?tag=_GameTime_");
		}
		if (gameClock)
		{
			gameClock.UpdateYear(year.ToString());
			gameClock.UpdateSeason();
		}
	}

	private void FixedUpdate()
	{
		if (gameClock)
		{
			// The negated angle turns the object and the sundial clockwise one full turn per
			// dayLength; in FixedUpdate, Time.deltaTime is the fixed timestep.
			transform.eulerAngles = new Vector3(0f, 0f, (0f - gameTime) * rotationSpeed);
			sunDial.eulerAngles = new Vector3(0f, 0f, (0f - gameTime) * rotationSpeed);
			gameTime += Time.deltaTime;
			gameClock.UpdateClock(GetHour() + ":" + GetMinute());
		}
	}

	private void Update()
	{
		// The fog preference is read every frame, and any nonzero value turns volumetric fog on.
		if (PlayerPrefs.GetInt("Fog") == 0)
		{
			useVolumetricFog = false;
		}
		else
		{
			useVolumetricFog = true;
		}
		if (gameClock)
		{
			// The blend advances 0.04 per second, so a full colour change takes 25 seconds.
			colourLerpSun += 0.04f * Time.deltaTime;
			colourLerpSun = Mathf.Clamp01(colourLerpSun);
			dayLight.color = Color32.Lerp(currColourSun, newColourSun, colourLerpSun);
			// Night is hours 18 to 5 and day is 6 to 17. Stars, fog height and both light
			// intensities step by fixed amounts per frame, not per second.
			if (GetHour() > 17 || GetHour() < 6)
			{
				if (stars.maxParticles < 500)
				{
					stars.maxParticles++;
				}
				if (globalFog.height < 65f)
				{
					globalFog.height += 0.05f;
				}
				if (moonLight.intensity < 0.5)
				{
					moonLight.intensity += 0.002f;
				}
				if (dayLight.intensity > 0f)
				{
					dayLight.intensity -= 0.0005f;
				}
			}
			if (GetHour() <= 17 && GetHour() >= 6)
			{
				if (stars.maxParticles > 0)
				{
					stars.maxParticles--;
				}
				if (globalFog.height > 25f)
				{
					globalFog.height -= 0.05f;
				}
				if (moonLight.intensity > 0f)
				{
					moonLight.intensity -= 0.0005f;
				}
				if (dayLight.intensity < 0.9f)
				{
					dayLight.intensity += 0.004f;
				}
			}
			// Fog density rises at night or while rain falls, up to 0.0018 with volumetric fog or
			// 0.01 without; otherwise it thins slowly toward 0.001. The limit is checked before
			// adding, so it can pass by one step.
			if (GetHour() >= 18 || GetHour() < 6 || weatherSystem.Rainfall > 0f)
			{
				if (useVolumetricFog)
				{
					if (RenderSettings.fogDensity < 0.0018)
					{
						RenderSettings.fogDensity += 0.0002f;
					}
				}
				else if (RenderSettings.fogDensity < 0.01)
				{
					RenderSettings.fogDensity += 0.0002f;
				}
			}
			else if (RenderSettings.fogDensity > 0.001)
			{
				RenderSettings.fogDensity -= 0.00002f;
			}
			// ChangeHour moves nextHour on, so this fires once per hour boundary.
			if (nextHour == GetHour())
			{
				ChangeHour();
			}
			// Rainfall moves 0.001 per frame toward 1 or 0, depending on the hourly roll.
			if (weatherChance > weatherSystem.rainChance && weatherSystem.Rainfall < 1.0)
			{
				weatherSystem.Rainfall += 0.001f;
			}
			else if (weatherChance <= weatherSystem.rainChance && weatherSystem.Rainfall > 0.0)
			{
				weatherSystem.Rainfall -= 0.001f;
			}
			if (useVolumetricFog && !fogRenderer.enabled)
			{
				fogRenderer.enabled = true;
			}
			if (!useVolumetricFog && fogRenderer.enabled)
			{
				fogRenderer.enabled = false;
			}
		}
	}

	private void ChangeHour()
	{
		weatherChance = Random.value;
		// On a wet roll outside winter, there is a 20% chance of a storm, and half of those also
		// call ThunderStorm. Burning fires other than "Pyre Burning" are then put out.
		if (weatherChance > weatherSystem.rainChance)
		{
			if (Random.value <= 0.2f && weatherSystem.season.ToString() != "Winter")
			{
				weatherSystem.storm = true;
				if (Random.value <= 0.5f && weatherSystem.season != DynamicWeather.seasons.Winter)
				{
					weatherSystem.ThunderStorm();
				}
			}
			else
			{
				weatherSystem.storm = false;
			}
			if (weatherSystem.season.ToString() != "Winter")
			{
				Fire[] fires = Object.FindObjectsOfType<Fire>();
				foreach (Fire fire in fires)
				{
					if (fire.intensity > 0 && fire.name != "Pyre Burning")
					{
						fire.ExtinguishFire(-1);
					}
				}
			}
		}
		else
		{
			weatherSystem.storm = false;
		}
		if (GetHour() == 0)
		{
			seasonCount++;
			yearCount++;
			CharacterBase[] villagers = Object.FindObjectsOfType<CharacterBase>();
			foreach (CharacterBase characterBase in villagers)
			{
				// This applies to living, awake villagers older than 5 who are not the player.
				// Energy is capped at 20 and hunger and social are set to 80. Those with no energy
				// are warped to their house's InternalSpawn. Cart drivers release the cart, and
				// the rest are reset.
				if (!characterBase.CompareTag("Player") && !characterBase.dead && characterBase.action != "Sleep" && characterBase.age > 5)
				{
					if (characterBase.energy > 20f)
					{
						characterBase.energy = 20f;
					}
					characterBase.hunger = 80f;
					characterBase.social = 80f;
					if (characterBase.energy <= 0f)
					{
						characterBase.nav.Warp(characterBase.house.transform.Find("InternalSpawn").position);
					}
					if (characterBase.interaction && characterBase.interaction.GetComponent<Cart>())
					{
						characterBase.interaction.GetComponentInParent<Cart>().ReleaseDriver(true);
					}
					else
					{
						characterBase.ResetCharacter("All");
					}
				}
			}
			// When the season turns to winter, weatherChance is forced to 1, so rain builds until
			// the next hourly roll. Merchant camps whose closingSeason names the new season are
			// closed.
			if (seasonCount == daysPerSeason)
			{
				weatherSystem.ChangeSeason();
				gameClock.UpdateSeason();
				if (weatherSystem.season.ToString() == "Winter")
				{
					weatherChance = 1f;
				}
				MerchantCamp[] camps = Object.FindObjectsOfType<MerchantCamp>();
				foreach (MerchantCamp merchantCamp in camps)
				{
					if (merchantCamp.closingSeason == weatherSystem.season.ToString())
					{
						merchantCamp.CloseCamp();
					}
				}
				seasonCount = 0;
			}
			// With daysPerSeason 5, yearCount starts at 5 and reaches 20 after 15 midnights; after
			// the reset, each later year takes 20.
			if (yearCount == daysPerYear)
			{
				// The year moves in steps of yearsPerRound. EndGame is called when the year reaches
				// or passes 1066, and the year is then kept from going past 1066.
				year += yearsPerRound;
				// For example, with yearsPerRound 10, year 1060 becomes 1070 and EndGame fires; on
				// the next turn, 1066 + 10 - 10 is not below 1066, so it does not fire again.
				if (year >= 1066 && year - yearsPerRound < 1066)
				{
					GameObject.Find("GUI").GetComponent<Interface>().EndGame();
				}
				if (year > 1066)
				{
					year = 1066;
				}
				yearCount = 0;
				// Every villager, dead or alive, ages by yearsPerRound. Living CustomCharacters
				// refresh their age, and those tagged Child become adults at 16.
				foreach (CharacterBase villager in villagers)
				{
					villager.age += yearsPerRound;
					if (!villager.dead)
					{
						if (villager.GetComponent<CustomCharacter>() && villager.GetComponent<CustomCharacter>().resourseTag.Contains("Child") && villager.age >= 16)
						{
							villager.BecomeAdult();
						}
						if (villager.GetComponent<CustomCharacter>())
						{
							villager.GetComponent<CustomCharacter>().UpdateAge();
						}
					}
				}
				if (gameClock)
				{
					gameClock.UpdateYear(year.ToString());
				}
			}
			// An autosave named "AUTO " plus the player object's name is written at every
			// midnight.
			string toSave = "AUTO " + GameObject.FindGameObjectWithTag("Player").name;
			Util.SaveGame(toSave);
		}
		if (GetHour() < 23)
		{
			nextHour = GetHour() + 1;
		}
		else
		{
			nextHour = 0;
		}
		// Scattering builds during hours 6 and 7. From 8 to 16 it clears on a dry roll and builds
		// on a wet one, and at night it clears. No new run starts while one is active.
		if (GetHour() >= 6 && GetHour() < 8 && !fogStarted)
		{
			StartCoroutine(Fog(_active: true));
		}
		if (GetHour() >= 8 && GetHour() < 17)
		{
			if (weatherChance <= weatherSystem.rainChance)
			{
				if (!fogStarted)
				{
					StartCoroutine(Fog(_active: false));
				}
			}
			else if (!fogStarted)
			{
				StartCoroutine(Fog(_active: true));
			}
		}
		// At night the two day ambience sources stop, the night source starts after 5 seconds, and
		// cloud and fog turn dark.
		if (GetHour() < 6 || GetHour() >= 18)
		{
			if (!fogStarted)
			{
				StartCoroutine(Fog(_active: false));
			}
			weatherSystem.ChangeCloudColour(new Color32(15, 15, 15, 150));
			weatherSystem.ChangeFogColour(new Color32(20, 20, 20, byte.MaxValue));
			GameObject.Find("AmbianceDay").GetComponents<AudioSource>()[0].Stop();
			GameObject.Find("AmbianceDay").GetComponents<AudioSource>()[1].Stop();
			GameObject.Find("AmbianceNight").GetComponent<AudioSource>().PlayDelayed(5f);
		}
		if (GetHour() < 18 && GetHour() >= 6)
		{
			GameObject.Find("AmbianceDay").GetComponents<AudioSource>()[0].PlayDelayed(5f);
			GameObject.Find("AmbianceDay").GetComponents<AudioSource>()[1].PlayDelayed(5f);
			GameObject.Find("AmbianceNight").GetComponent<AudioSource>().Stop();
			// Daytime colours follow the rain actually falling, not the hourly roll.
			if (weatherSystem.Rainfall <= 0.0)
			{
				weatherSystem.ChangeCloudColour(new Color32(250, 250, 250, 160));
				weatherSystem.ChangeFogColour(new Color32(70, 70, 70, byte.MaxValue));
			}
			else
			{
				weatherSystem.ChangeCloudColour(new Color32(15, 15, 15, 150));
				weatherSystem.ChangeFogColour(new Color32(40, 40, 40, byte.MaxValue));
			}
		}
		// Dry hours tint the sun by time of day; wet hours use one fixed colour.
		if (weatherChance < weatherSystem.rainChance)
		{
			if (GetHour() <= 7)
			{
				ChangeSunColour(new Color32(157, 176, 182, byte.MaxValue));
			}
			if (GetHour() > 7 && GetHour() <= 16)
			{
				ChangeSunColour(new Color32(231, 231, 231, byte.MaxValue));
			}
			if (GetHour() > 16)
			{
				ChangeSunColour(new Color32(240, 193, 162, byte.MaxValue));
			}
		}
		else
		{
			ChangeSunColour(new Color32(201, 226, 255, byte.MaxValue));
		}
		Events.CheckEvents(year, GetHour());
	}

	public void ChangeSunColour(Color32 _color)
	{
		// Called mid-blend with the same target, it restarts the blend from the partly blended
		// colour.
		if (dayLight.color != _color)
		{
			colourLerpSun = 0f;
			currColourSun = dayLight.color;
			newColourSun = _color;
		}
	}

	public int GetHour()
	{
		// Each hour lasts dayLength / 24 seconds; for example, with dayLength 1300 and gameTime
		// 2000, 2000 / 54.17 = 36.9, and 36.9 % 24 gives hour 12.
		return (int)(gameTime / (dayLength / 24f) % 24f);
	}

	public string GetMinute()
	{
		// Each minute lasts dayLength / 1440 seconds; with the same numbers, 2215.4 % 60 gives 55.
		// Values below 10 get a leading zero.
		int minute = (int)(gameTime / (dayLength / 1440f) % 60f);
		if (minute < 10)
		{
			return "0" + minute;
		}
		return string.Empty + minute;
	}

	public int GetDay()
	{
		// Whole days elapsed, counting the startTime offset.
		return (int)(gameTime / dayLength);
	}

	/// <summary>
	/// Scattering changes every 0.1 seconds: it rises by 0.0001 up to 0.08, or falls by 0.0008 down
	/// to 0.015. Without volumetric fog the coroutine only clears fogStarted.
	/// </summary>
	private IEnumerator Fog(bool _active)
	{
		fogStarted = true;
		if (useVolumetricFog)
		{
			VolumetricLight volumetricLight = GetComponentInChildren<VolumetricLight>();
			if (_active)
			{
				while (volumetricLight.ScatteringCoef < 0.08)
				{
					volumetricLight.ScatteringCoef += 0.0001f;
					yield return new WaitForSeconds(0.1f);
				}
			}
			else
			{
				while (volumetricLight.ScatteringCoef > 0.015)
				{
					volumetricLight.ScatteringCoef -= 0.0008f;
					yield return new WaitForSeconds(0.1f);
				}
			}
		}
		fogStarted = false;
	}

	public void Save(string _toSave)
	{
		// Each value goes under _toSave plus a fixed suffix, and Load reads the same suffixes
		// back.
		ES2.Save(weatherChance, _toSave + "WeatherChance");
		ES2.Save(seasonCount, _toSave + "SeasonCount");
		ES2.Save(yearCount, _toSave + "YearCount");
		ES2.Save(moonLight.intensity, _toSave + "MoonLight");
		ES2.Save(dayLight.intensity, _toSave + "DayLight");
		ES2.Save(gameTime, _toSave + "GameTime");
		ES2.Save(fogRenderer.enabled, _toSave + "FogRenderer");
		ES2.Save(useVolumetricFog, _toSave + "UseVolumetricFog");
		ES2.Save(dayLength, _toSave + "DayLength");
		ES2.Save(daysPerSeason, _toSave + "DaysPerSeason");
		ES2.Save(yearsPerRound, _toSave + "YearsPerRound");
		ES2.Save(year, _toSave + "Year");
		ES2.Save(GetComponentInChildren<VolumetricLight>().ScatteringCoef, _toSave + "VogIntensitySun");
		ES2.Save(currColourSun, _toSave + "CurrentSunColour");
		ES2.Save(newColourSun, _toSave + "NewSunColour");
		ES2.Save(colourLerpSun, _toSave + "SunLerp");
		ES2.Save(globalFog.height, _toSave + "FogHeight");
	}

	private void Load(string _toLoad)
	{
		weatherChance = ES2.Load<float>(_toLoad + "WeatherChance");
		seasonCount = ES2.Load<int>(_toLoad + "SeasonCount");
		yearCount = ES2.Load<int>(_toLoad + "YearCount");
		moonLight.intensity = ES2.Load<float>(_toLoad + "MoonLight");
		dayLight.intensity = ES2.Load<float>(_toLoad + "DayLight");
		gameTime = ES2.Load<float>(_toLoad + "GameTime");
		fogRenderer.enabled = ES2.Load<bool>(_toLoad + "FogRenderer");
		useVolumetricFog = ES2.Load<bool>(_toLoad + "UseVolumetricFog");
		dayLength = ES2.Load<float>(_toLoad + "DayLength");
		daysPerSeason = ES2.Load<int>(_toLoad + "DaysPerSeason");
		yearsPerRound = ES2.Load<int>(_toLoad + "YearsPerRound");
		year = ES2.Load<int>(_toLoad + "Year");
		// The sun's speed and the year's length follow the saved day and season lengths.
		rotationSpeed = 1f / dayLength * 360f;
		daysPerYear = daysPerSeason * 4;
		GetComponentInChildren<VolumetricLight>().ScatteringCoef = ES2.Load<float>(_toLoad + "VogIntensitySun");
		currColourSun = ES2.Load<Color32>(_toLoad + "CurrentSunColour");
		newColourSun = ES2.Load<Color32>(_toLoad + "NewSunColour");
		colourLerpSun = ES2.Load<float>(_toLoad + "SunLerp");
		globalFog.height = ES2.Load<float>(_toLoad + "FogHeight");
		// The light starts at the blend's source colour, and Update resumes the blend from the
		// restored colourLerpSun.
		dayLight.color = currColourSun;
		// nextHour is recomputed from the restored gameTime, so the restored hour does not trigger
		// ChangeHour again.
		if (GetHour() < 23)
		{
			nextHour = GetHour() + 1;
		}
		else
		{
			nextHour = 0;
		}
		gameClock.UpdateYear(year.ToString());
	}
}
