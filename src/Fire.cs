/*
 * Sets an object on fire. On Start it adds fire, ember and light prefabs to every Burnable child
 * and switches their materials to a dissolving burn shader. GrowFire then raises intensity by one
 * every two seconds up to 60. Each step strengthens the effects, chars the materials, raises the
 * Building's damage when the fire is extinguishable, and may spread the fire when spreading is
 * allowed. Twenty seconds after reaching 60 the object turns to rubble. ExtinguishFire runs
 * ShrinkFire, which winds the effects down one step per second and removes the fire once intensity
 * reaches zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Handles the building fires during events
/// </summary>
public class Fire : MonoBehaviour {
    List<Burnable> burnable = new List<Burnable>();
    List<ParticleSystem> activeFires = new List<ParticleSystem>();
    List<Light>          activeLights = new List<Light>();
    List<ParticleSystem> activeEmbers = new List<ParticleSystem>();
    SphereCollider       fireSphere;

    bool spreadable = true, canBeExtinguished = true;
    /// <summary>
    /// Fire strength in steps: each GrowFire step adds one and each ShrinkFire step removes one. If
    /// the value is already 60 or more when Start runs, the growth loop is skipped and the object
    /// turns to rubble twenty seconds later.
    /// </summary>
    public int intensity;
    
    // Use this for initialization
    void Start() {
        burnable.AddRange(GetComponentsInChildren<Burnable>());

        if (burnable.Count == 0) {
            // With nothing to burn the component removes itself.
            Destroy(this);
            return;
        }

        foreach (Burnable burn in burnable) {
            //Instantiate the fire and embers for this burnable object
            GameObject     fire    = Instantiate(Resources.Load("Props/Fire/Fire"), burn.transform) as GameObject;
            GameObject     embers  = Instantiate(Resources.Load("Props/Fire/FireEmbers"), burn.transform) as GameObject;
            GameObject     light   = Instantiate(Resources.Load("Props/Fire/Light"), burn.transform) as GameObject;

            //Position the fire so that everything fits
            fire.transform.localScale      = burn.transform.localScale;
            embers.transform.localScale    = burn.transform.localScale;
            fire.transform.localPosition   = Vector3.zero;
            embers.transform.localPosition = Vector3.zero;
            light.transform.localPosition  = Vector3.zero;
            fire.transform.localRotation   = Quaternion.identity;
            embers.transform.localRotation = Quaternion.identity;

            //Add to the list of active fires, active lights and active embers
            activeFires.Add(fire.GetComponent<ParticleSystem>());
            activeLights.Add(light.GetComponent<Light>());
            activeEmbers.Add(embers.GetComponent<ParticleSystem>());

            //Position the burn location
            ParticleSystem fireParticles    = fire.GetComponent<ParticleSystem>();
            ParticleSystem emberParticles   = embers.GetComponent<ParticleSystem>();
            ParticleSystem.ShapeModule    fireShape     = fireParticles.shape;
            ParticleSystem.ShapeModule    embersShape   = emberParticles.shape;
            fireShape.shapeType                         = ParticleSystemShapeType.Mesh;
            embersShape.shapeType                       = ParticleSystemShapeType.Mesh;
            // Particles are emitted from the Burnable's meshToBurn, so the flames follow that
            // mesh's shape.
            fireShape.mesh                              = burn.GetComponent<Burnable>().meshToBurn;
            embersShape.mesh                            = burn.GetComponent<Burnable>().meshToBurn;

            //Give the mesh a burn material
            foreach (Material mat in burn.GetComponent<Renderer>().materials) {
                // Each material instance gets the Dissolving shader with burn size and slice set
                // to zero, so GrowFire can raise them step by step.
                mat.shader = Shader.Find("Dissolving");
                mat.SetTexture("_SliceGuide", Resources.Load<Texture2D>("Textures/burnSlice"));
                mat.SetTexture("_BurnRamp", Resources.Load<Texture2D>("Textures/burnRamp"));
                mat.SetFloat("_BurnSize", 0);
                mat.SetFloat("_SliceAmount", 0);
            }
        }

        // The trigger sphere, kinematic Rigidbody and EventTrig set to the Fire event are added
        // only here. NoExtinguish has to be called before Start to prevent them, and DestroyFire
        // removes all three.
        if (canBeExtinguished) {
            fireSphere           = gameObject.AddComponent<SphereCollider>();
            fireSphere.isTrigger = true;
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
            gameObject.AddComponent<EventTrig>().SetEvent("Fire");
        }

        StartCoroutine(GrowFire());
    }

    public void NoSpread() {
        spreadable = false;
    }

    public void NoExtinguish() {
        canBeExtinguished = false;
    }

    IEnumerator GrowFire() {
        // Sixty steps of two seconds give roughly two minutes of growth, followed by the
        // twenty-second wait after the loop.
        while (intensity < 60) {
            intensity++;

            foreach(ParticleSystem _fires in activeFires) {
                ParticleSystem.EmissionModule fireEmission  = _fires.emission;
                fireEmission.rateOverTimeMultiplier        += 1;
            }

            foreach (Light _light in activeLights) {
                _light.range     +=  0.4f;
                _light.intensity +=  0.1f;
            }

            foreach (ParticleSystem _ember in activeEmbers) {
                ParticleSystem.EmissionModule emberEmission  = _ember.emission;
                emberEmission.rateOverTimeMultiplier        += 1.5f;
            }

            foreach (Burnable burn in burnable) {
                foreach (Material mat in burn.GetComponent<Renderer>().materials) {
                    // Burn size rises by 0.002 while it is at most 0.15, so it stops near 0.152.
                    // Slice amount stops near 0.101 in the same way.
                    if (mat.GetFloat("_BurnSize") <= 0.15f) {
                        mat.SetFloat("_BurnSize", mat.GetFloat("_BurnSize") + 0.002f);
                    }
                    if (mat.GetFloat("_SliceAmount") <= 0.1f) {
                        mat.SetFloat("_SliceAmount", mat.GetFloat("_SliceAmount") + 0.001f);
                    }

                    if (GetComponent<Building>()) {
                        // The Building copies the first material's values, repeated once for every
                        // material of each Burnable.
                        GetComponent<Building>().fireDamageMarks = burn.GetComponent<Renderer>().materials[0].GetFloat("_BurnSize");
                        GetComponent<Building>().fireDamageMarks2 = burn.GetComponent<Renderer>().materials[0].GetFloat("_SliceAmount");
                    }
                }
            }

            //If the fire is extinguishable, increase the firesphere and toggle it on and off
            if (canBeExtinguished) {
                // This requires a Building on this object whenever the fire is extinguishable.
                // Damage rises by 2 per step, which adds 120 over a full growth from zero.
                GetComponent<Building>().damagedState += 2;

                if (fireSphere.radius <= 80) {
                    // The radius follows intensity times 10 until it passes 80: intensity 8 gives
                    // 80, intensity 9 gives 90, and after that it stops changing.
                    fireSphere.radius = intensity * 10;
                }

                // Toggling each step leaves the trigger on during every other step.
                fireSphere.enabled = !fireSphere.enabled;
            }

            yield return new WaitForSeconds(2);

            if (spreadable) {
                SpreadFire();
            }
        }

        yield return new WaitForSeconds(20);
        // If a partial extinguish drops intensity below 60 during the wait, the object is not
        // turned to rubble.
        if (intensity >= 60) {
            TurnToRubble();
        }
    }

    /// <summary>
    /// Runs one step per second for _amount steps. Light range and burn size shrink faster than
    /// they grew, by 0.8 and 0.015 per step. The fire is removed only if intensity ends at zero or
    /// below.
    /// </summary>
    IEnumerator ShrinkFire(int _amount) {
        while (_amount > 0) {
            _amount--;
            intensity--;

            foreach (ParticleSystem _fires in activeFires) {
                ParticleSystem.EmissionModule fireEmission = _fires.emission;
                if (fireEmission.rateOverTimeMultiplier > 0) {
                    fireEmission.rateOverTimeMultiplier -= 1;
                }
            }

            foreach (Light _light in activeLights) {
                if (_light.range > 0) {
                    _light.range -= 0.8f;
                }
            }

            foreach (ParticleSystem _ember in activeEmbers) {
                ParticleSystem.EmissionModule emberEmission = _ember.emission;
                if (emberEmission.rateOverTimeMultiplier > 0) {
                    emberEmission.rateOverTimeMultiplier -= 2;
                }
            }

            foreach (Burnable burn in burnable) {
                foreach (Material mat in burn.GetComponent<Renderer>().materials) {
                    if (mat.GetFloat("_BurnSize") > 0) {
                        mat.SetFloat("_BurnSize", mat.GetFloat("_BurnSize") - 0.015f);
                    }
                }
            }
            yield return new WaitForSeconds(1);
        }
        if (intensity <= 0) {
            DestroyFire();
        }
    }

    public void ExtinguishFire(int _amount = -1) {
        // The default of -1 means putting the fire out fully: it stops GrowFire and any running
        // shrink, then shrinks by the whole intensity. A given amount instead runs alongside
        // GrowFire, which may still be adding steps.
        if (_amount == -1) {
            _amount = intensity;
            StopAllCoroutines();
        }
        StartCoroutine(ShrinkFire(_amount));
    }

    void SpreadFire() {
        // Integer Random.Range excludes the upper bound, so this is a 1 in 100 chance per call,
        // with one call after each growth step.
        if (Random.Range(0, 100) == 15) {
            List<GameObject> burningObjects = new List<GameObject>();
            foreach (Burnable burn in FindObjectsOfType<Burnable>()) {
                // GetComponentInParent also checks the Burnable's own object, so any Burnable
                // already under a Fire is skipped.
                if (!burn.GetComponentInParent<Fire>()) {
                    burningObjects.Add(burn.gameObject);
                }
            }

            Transform closest = Util.FindClosest(burningObjects.ToArray(), transform);
            // Only the closest candidate is tried, and only within 10 units. If it qualifies, its
            // parent Building is lit.
            if (Vector3.Distance(closest.position, transform.position) <= 10) {
                closest.GetComponentInParent<Building>().LightOnFire();
            }
        }
    }

    /// <summary>
    /// Removes everything Start added, plus this component. The Dissolving materials are left as
    /// they are.
    /// </summary>
    void DestroyFire() {
        //Destroy fire particles
        foreach (ParticleSystem fire in activeFires) {
            Destroy(fire.gameObject);
        }

        //Destroy each light
        foreach (Light light in activeLights) {
            Destroy(light.gameObject);
        }

        //Destroy each embers
        foreach (ParticleSystem ember in activeEmbers) {
            Destroy(ember.gameObject);
        }

        //Destroy the fire object and fire script
        Destroy(GetComponent<Rigidbody>());
        Destroy(GetComponent<EventTrig>());
        Destroy(fireSphere);
        // Destroy takes effect at the end of the frame, so TurnToRubble keeps running after
        // calling this.
        Destroy(this);
    }

    public void TurnToRubble() {
        DestroyFire();

        //Set building to destroyed, if it is in fact a building
        if (GetComponent<Building>()) {
            GetComponent<Building>().MakeDestroyed();
        }

        //Remove the burnt object
        foreach (MeshRenderer _mr in GetComponentsInChildren<MeshRenderer>()) {
            _mr.enabled = false;
        }

        //Replace with rubble
        GameObject rubble = Instantiate(Resources.Load("Buildings/Rubble"), transform) as GameObject;
        // The rubble sits 20 units above this object's origin in local space.
        rubble.transform.localPosition = new Vector3(0, 20, 0);
    }
}
