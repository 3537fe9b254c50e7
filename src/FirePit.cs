/*
 * Drives a fire pit's flames, smoke, embers and light from the weather and, for wood-burning pits,
 * from a Firewood stock. Each frame it dims the fire while it is rained on or out of wood,
 * stopping it once smoke maxParticles reaches zero. Otherwise it brightens the fire towards fixed
 * caps. BurnWood burns one Firewood per interval and tops up from a sibling Market, and
 * ReLightFire restarts a stopped fire when the weather is dry.
 */
using UnityEngine;
using System.Collections;

public class FirePit : MonoBehaviour {
    public bool exposedToRain, burnsWood, fireStarted = true, hasWood = true;
    /// <summary>
    /// Subtracted from 40 to give the seconds between logs. Update sets it to 15 in winter and 5
    /// otherwise, so a log lasts 25 or 35 seconds.
    /// </summary>
    public int woodBurnRate = 5;
    DynamicWeather weather;

    Light fireLight;
    ParticleSystem flames, smoke, embers;
    ParticleSystem.MainModule flameMain, smokeMain, embersMain;

    Inventory inventory;

    // Use this for initialization
    void Start() {
        fireLight = transform.GetComponentInChildren<Light>();
        flames = transform.Find("Fire/Flames").GetComponent<ParticleSystem>();
        smoke = transform.Find("Fire/Smoke").GetComponent<ParticleSystem>();
        embers = transform.Find("Fire/Embers").GetComponent<ParticleSystem>();
        
        if (burnsWood) {
            // The Inventory comes from this object or, if there is none, from a parent.
            if (GetComponent<Inventory>()) {
                inventory = GetComponent<Inventory>();
            }
            else {
                inventory = GetComponentInParent<Inventory>();
            }
        }

        flameMain = flames.main;
        smokeMain = smoke.main;
        embersMain = embers.main;

        if (burnsWood) {
            StartCoroutine(BurnWood());
        }
    }

    private void Update() {
        // Weather is looked up lazily, and ReLightFire relies on Update having found it.
        if (!weather) { weather = FindObjectOfType<DynamicWeather>(); }

        if (weather.season.ToString() == "Winter") {
            woodBurnRate = 15;
        }
        else {
            woodBurnRate = 5;
        }

        //When the fire is started
        if (fireStarted) {
            //If the fire is exposed to rain and it is raining, put the fire out.
            if (((exposedToRain == true && (weather.RainIntensity > 0 || weather.storm == true))) || (burnsWood == true && hasWood == false)) {
                // Dimming runs once per frame. With smoke losing 2 per frame, a full 500-particle
                // smoke takes about 250 frames before the fire stops.
                if (smokeMain.maxParticles > 0) {
                    flameMain.maxParticles -= 4;
                    smokeMain.maxParticles -= 2;
                    if (fireLight.intensity > 0) {
                        fireLight.intensity -= 0.01f;
                    }
                    if (embersMain.maxParticles > 0) {
                        embersMain.maxParticles -= 1;
                    }
                }
                else {
                    fireStarted = false;
                    flames.Stop();
                    smoke.Stop();
                    embers.Stop();
                    fireLight.intensity = 0;
                }
            }

            //When it's not raining, gradually relight the fire. OR
            //If the fire is not exposed to rain and it burns wood, the fire has wood and the weather isn't that bad
            if ((exposedToRain == false && burnsWood == true && hasWood == true) ||
                (burnsWood == false && exposedToRain == true && weather.RainIntensity <= 0 && weather.storm == false) ||
                (burnsWood == true && hasWood == true && exposedToRain == true && weather.RainIntensity <= 0 && weather.storm == false)) {
                // This is reached only when the dimming branch above was not, because their
                // conditions exclude each other. A pit that neither burns wood nor is exposed to
                // rain matches neither branch and keeps its current state.
                if (fireLight.intensity < 3) {
                    fireLight.intensity += 0.01f;
                }
                // The caps are: light 3, smoke up to 505, embers 5 and flames 500.
                if (smokeMain.maxParticles <= 500) {
                    smokeMain.maxParticles += 5;
                }
                if (embersMain.maxParticles < 5) {
                    embersMain.maxParticles += 1;
                }
                if (flameMain.maxParticles < 500) {
                    flameMain.maxParticles += 2;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while it is raining or stormy, or while a wood pit has no wood. A wood pit also
    /// gets a fresh BurnWood.
    /// </summary>
    public void ReLightFire() {
        //If there's no rain, relight the fire (when the rain turns off normally)
        if (weather.RainIntensity <= 0 && weather.storm == false) {
            if (burnsWood == false || (burnsWood == true && hasWood == true)) {
                flames.Play();
                smoke.Play();
                embers.Play();
                fireStarted = true;

                if (burnsWood == true) {
                    StartCoroutine(BurnWood());
                }
            }
        }
    }

    IEnumerator BurnWood() {
        yield return new WaitForSeconds(5);
        // The loop ends when the fire goes out or the firewood runs out; hasWood then tells whether
        // any firewood is left.
        while (fireStarted == true && inventory.CheckItemCount("Firewood") > 0) {
            // woodBurnRate is read at each wait, so a change of season takes effect from the next
            // log.
            yield return new WaitForSeconds(40 - woodBurnRate);
            inventory.RemoveItem("Firewood", 1);

            // When one log is left after burning, half the Market's Firewood, rounded down by
            // integer division, is added; a market with 7 gives 3. A market with one log or none
            // gives nothing.
            if (inventory.CheckItemCount("Firewood") == 1) {
                Inventory marketInv = null;
                if (transform.parent.GetComponentInChildren<Market>()) {
                    marketInv = transform.parent.GetComponentInChildren<Market>().GetComponent<Inventory>();

                    if (marketInv.CheckItemCount("Firewood") > 1) {
                        inventory.AddItem("Firewood", marketInv.CheckItemCount("Firewood") / 2, marketInv.transform);
                    }
                }
            }
        }
        // When hasWood is false, Update dims and then stops the fire.
        hasWood = inventory.CheckItemCount("Firewood") > 0;
    }
}
