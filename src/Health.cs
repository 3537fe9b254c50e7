/*
 * Tracks a character's health and immunity and the afflictions, buffs and debuffs acting on them,
 * each driven by one-second coroutines. A background loop started in Awake rolls against immunity
 * for random illnesses. ApplyAffliction, ApplyBuff and ApplyDebuff add an effect, start coroutines
 * that change health or immunity while the effect stays in its list, and start a Countdown that
 * removes it when its duration runs out. The Remove overloads take effects out by kind, which also
 * ends their coroutines at the next check. Update watches for health reaching zero, then stops
 * everything, calls Die on the character and destroys this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Health : MonoBehaviour {

    /// <summary>
    /// Set when an affliction is applied and cleared by Remove once the affliction list is empty;
    /// it is mirrored to the animator's Unwell flag.
    /// </summary>
    public bool unwell;
    CharacterBase character;
    /// <summary>
    /// Starts at 100. Afflictions lower it and buffs raise it, and Update treats zero or below as
    /// death.
    /// </summary>
    public float health = 100;
    /// <summary>
    /// Buffs raise it only while it is below 100 and debuffs lower it only while it is above 0. The
    /// Immunity roll reads it to decide whether illness strikes.
    /// </summary>
    public float immunity = 100;
    /// <summary>
    /// The effect coroutines check membership in these lists on each tick, so an effect stops
    /// acting as soon as it leaves its list.
    /// </summary>
    public List<Affliction> appliedAfflictions = new List<Affliction>(); 
    public List<HealthBuff> appliedBuffs = new List<HealthBuff>(); 
    public List<HealthDebuff> appliedDebuffs = new List<HealthDebuff>(); 

    void Awake() {
        character = GetComponent<CharacterBase>();
        StartCoroutine(Immunity());
    }

    void Update() {
        // The player's AIManager, found in Awake, is replaced by Player once the character is created.
        if (!character) character = GetComponent<CharacterBase>();
        if (health <= 0) {
            // Stopping every coroutine first ends the Immunity loop and all effect loops, so none
            // of them keep changing health after death.
            StopAllCoroutines();
            appliedAfflictions.Clear();
            appliedDebuffs.Clear();
            appliedBuffs.Clear();
            character.Die();
            // Only this component is destroyed, not the GameObject, so the death check cannot run
            // a second time.
            Destroy(this);
        }
    }

    public void ApplyAffliction(Affliction _affliction) {
        // Only one affliction can be active at a time; any new one is dropped while another is
        // applied.
        if (appliedAfflictions.Count > 0) { return; }
        if (_affliction.affliction == Affliction.afflictions.Broken_Bone) { Debug.Log(name + " broke a bone"); }
        unwell = true;
        character.anim.SetBool("Unwell", true);
        if (character.family.playerFamily) {
            Notifications.HiddenNotification("Illness", name + " is suffering from a " + _affliction.affliction.ToString().Replace('_', ' '), transform.position, null, true);
        }
        // The worker notice goes out only when the workplace is a Building owned by the
        // Player-tagged object and the character's job title matches the workplace's.
        if (character.jobLocWork != null) {
            if (character.jobLocWork.GetComponent<Building>() != null) {
                if (character.jobLocWork.GetComponent<Building>().primaryOwner == GameObject.FindGameObjectWithTag("Player") && character.jobTitle == character.jobLocWork.jobTitle) {
                    Notifications.HiddenNotification("Illness", "One of your workers, " + name + ", is suffering from a " + _affliction.affliction.ToString().Replace('_', ' ') + " and will not be able to work, but they will still receive a wage.", transform.position, null, true);
                }
            }
        }
        
        // A character at work is removed from the Production worker list and fully reset before
        // the affliction is recorded.
        if (character.atWork) {
            if (character.jobLocation.GetComponent<Production>()) {
                character.jobLocation.GetComponent<Production>().RemoveWorker(character.action, gameObject);
            }
            character.ResetCharacter("All");
        }
        appliedAfflictions.Add(_affliction);
        StartCoroutine(DecreaseHealth(_affliction));
        // A duration of zero starts no countdown, so such an affliction (Plague, from
        // RandomAffliction) lasts until it is cured or health runs out.
        if (_affliction.duration > 0) {
            StartCoroutine(Countdown(_affliction));
        }
    }

    /// <summary>
    /// Each cure removes only its matching affliction; Miracle removes all of them. Remove clears
    /// unwell and the animator flag once none is left.
    /// </summary>
    public void ApplyCure(Cure _cure) {
        if (_cure.cure == Cure.cures.Water) {
            // A copy is iterated because Remove changes appliedAfflictions during the loop, and
            // changing a list while enumerating it would throw.
            foreach (var affliction in new List<Affliction>(appliedAfflictions)) {
                if (affliction.affliction == Affliction.afflictions.Broken_Bone) {
                    Remove(affliction);
                }
            }
        }
        if (_cure.cure == Cure.cures.Balm) {
            foreach (var affliction in new List<Affliction>(appliedAfflictions)) {
                if (affliction.affliction == Affliction.afflictions.Mild_Illness) {
                    Remove(affliction);
                }
            }
        }
        if (_cure.cure == Cure.cures.Herbal_Tea) {
            foreach (var affliction in new List<Affliction>(appliedAfflictions)) {
                if (affliction.affliction == Affliction.afflictions.Violent_Illness) {
                    Remove(affliction);
                }
            }
        }
        // Among these branches, Miracle is the only cure that removes Plague.
        if (_cure.cure == Cure.cures.Miracle) {
            foreach (var affliction in new List<Affliction>(appliedAfflictions)) {
                Debug.Log("It's a miracle! I'm cured!");
                Remove(affliction);
            }
        }
    }

    public void ApplyBuff(HealthBuff _buff) {
        // A buff of a kind already applied is ignored, so its duration is not refreshed.
        foreach (var appliedBuff in appliedBuffs) {
            if (appliedBuff.buff == _buff.buff) { return; }
        }
        // WellFed cancels Hungry, WellHydrated cancels Thirsty and Warm cancels Cold, and the buff
        // is still added afterwards.
        foreach (var appliedDebuff in new List<HealthDebuff>(appliedDebuffs)) {
            if (appliedDebuff.debuff == HealthDebuff.debuffs.Hungry && _buff.buff == HealthBuff.buffs.WellFed) { Remove(appliedDebuff); }
            if (appliedDebuff.debuff == HealthDebuff.debuffs.Thirsty && _buff.buff == HealthBuff.buffs.WellHydrated) { Remove(appliedDebuff); }
            if (appliedDebuff.debuff == HealthDebuff.debuffs.Cold && _buff.buff == HealthBuff.buffs.Warm) { Remove(appliedDebuff); }
        }
        appliedBuffs.Add(_buff);
        if (_buff.immunityBuff > 0) { StartCoroutine(IncreaseImmunity(_buff)); }
        if (_buff.healthBuff > 0) { StartCoroutine(IncreaseHealth(_buff)); }
        if (_buff.duration > 0) { StartCoroutine(Countdown(_buff)); }
    }

    public void ApplyDebuff(HealthDebuff _debuff) {
        foreach (var appliedDebuff in appliedDebuffs) {
            if (appliedDebuff.debuff == _debuff.debuff) { return; }
        }
        // An active Warm buff blocks Cold outright. Hungry and Thirsty instead displace WellFed
        // and WellHydrated below and are then added.
        foreach (var appliedBuff in appliedBuffs) {
            if (appliedBuff.buff == HealthBuff.buffs.Warm && _debuff.debuff == HealthDebuff.debuffs.Cold) { return; }
        }
        foreach (var appliedBuff in new List<HealthBuff>(appliedBuffs)) {
            if (appliedBuff.buff == HealthBuff.buffs.WellFed && _debuff.debuff == HealthDebuff.debuffs.Hungry) { Remove(appliedBuff); }
            if (appliedBuff.buff == HealthBuff.buffs.WellHydrated && _debuff.debuff == HealthDebuff.debuffs.Thirsty) { Remove(appliedBuff); }
        }
        appliedDebuffs.Add(_debuff);
        if (_debuff.immunityDebuff > 0) { StartCoroutine(DecreaseImmunity(_debuff)); }
        if (_debuff.duration > 0) { StartCoroutine(Countdown(_debuff)); }
    }

    public void Remove(Affliction _affliction) {
        foreach (var affliction in new List<Affliction>(appliedAfflictions)) {
            // Matching is by kind, so every entry of that kind is removed, not only the instance
            // passed.
            if (affliction.affliction == _affliction.affliction) {
                appliedAfflictions.Remove(affliction);
            }
        }
        if (appliedAfflictions.Count == 0) { unwell = false; character.anim.SetBool("Unwell", false); }
    }

    public void Remove(HealthBuff _buff) {
        foreach (var buff in new List<HealthBuff>(appliedBuffs)) {
            if (buff.buff == _buff.buff) {
                appliedBuffs.Remove(buff);
                // While the character wears a coat, losing Warm, even through its own countdown,
                // applies a fresh Warm buff. The old entry is already gone, so ApplyBuff's
                // duplicate check lets the new one through.
                if (buff.buff == HealthBuff.buffs.Warm && character.currentCoat != string.Empty) { ApplyBuff(new HealthBuff(HealthBuff.buffs.Warm, 300)); }
            }
        }
    }

    public void Remove(HealthDebuff _debuff) {
        foreach (var debuff in new List<HealthDebuff>(appliedDebuffs)) {
            if (debuff.debuff == _debuff.debuff) {
                appliedDebuffs.Remove(debuff);
            }
        }
    }

    IEnumerator Countdown(Affliction _affliction) {
        // Ticks once per second, so an affliction with a duration of 300 is removed after about
        // 300 seconds.
        while (_affliction.duration > 0) {
            yield return new WaitForSeconds(1);
            _affliction.duration -= 1;
        }
        // One cured or cancelled before its time is gone; a new one of its kind is left alone.
        if (appliedAfflictions.Contains(_affliction)) { Remove(_affliction); }
    }

    IEnumerator Countdown(HealthBuff _buff) {
        while (_buff.duration > 0) {
            yield return new WaitForSeconds(1);
            _buff.duration -= 1;
        }
        // One cured or cancelled before its time is gone; a new one of its kind is left alone.
        if (appliedBuffs.Contains(_buff)) { Remove(_buff); }
    }

    IEnumerator Countdown(HealthDebuff _debuff) {
        while (_debuff.duration > 0) {
            yield return new WaitForSeconds(1);
            _debuff.duration -= 1;
        }
        // One cured or cancelled before its time is gone; a new one of its kind is left alone.
        if (appliedDebuffs.Contains(_debuff)) { Remove(_debuff); }
    }

    IEnumerator IncreaseImmunity(HealthBuff _buff) {
        // Adds immunityBuff each second until immunity reaches 100 or the buff leaves the list.
        // The limit is checked before each gain.
        while (appliedBuffs.Contains(_buff) && immunity < 100) {
            immunity += _buff.immunityBuff;
            yield return new WaitForSeconds(1);
        }
    }
    IEnumerator DecreaseImmunity(HealthDebuff _debuff) {
        while (appliedDebuffs.Contains(_debuff) && immunity > 0) {
            immunity -= _debuff.immunityDebuff;
            yield return new WaitForSeconds(1);
        }
    }
    IEnumerator IncreaseHealth(HealthBuff _buff) {
        while (appliedBuffs.Contains(_buff) && health < 100) {
            health += _buff.healthBuff;
            yield return new WaitForSeconds(1);
        }
    }
    
    IEnumerator DecreaseHealth(Affliction _affliction) {
        // Violent_Illness takes 0.02 per second over its 400 seconds, about 8 health in total.
        // Plague takes 0.06 per second with no end, so it needs about 1667 seconds to go from 100
        // to 0 unless something restores health. Mild_Illness has an effect of 0 and costs
        // nothing.
        while (appliedAfflictions.Contains(_affliction) && health > 0) {
            health -= _affliction.healthEffect;
            yield return new WaitForSeconds(1);
        }
    }

    IEnumerator Immunity() {
        while (true) {
            // Integer Random.Range excludes its maximum, so rolls come every 60 to 199 seconds.
            yield return new WaitForSeconds(Random.Range(60, 200));
            // The value is the threshold the roll must beat, not the chance of illness. At
            // immunity 50 it is 0.7, which gives a 30% chance. At 80 or more it reaches 1.0, and
            // Random.value never exceeds 1, so no illness strikes.
            float afflictionChance = (immunity / 100) + 0.2f;
            if (Random.value > afflictionChance) {
                Affliction affliction = RandomAffliction();
                bool add = true;
                // A new illness is dropped if the same kind is active, or if both it and any
                // active affliction are among Mild_Illness, Violent_Illness and Plague.
                foreach (var applied in appliedAfflictions) {
                    if (applied.affliction == affliction.affliction) { add = false; }
                    if (applied.affliction == Affliction.afflictions.Mild_Illness || applied.affliction == Affliction.afflictions.Violent_Illness || applied.affliction == Affliction.afflictions.Plague) {
                        if (affliction.affliction == Affliction.afflictions.Mild_Illness || affliction.affliction == Affliction.afflictions.Violent_Illness || affliction.affliction == Affliction.afflictions.Plague) {
                            add = false;
                        }
                    }
                }
                if (add) { ApplyAffliction(affliction); }
            }
        }
    }

    Affliction RandomAffliction() {
        Affliction result = new Affliction();
        // Integer Random.Range gives 1 to 9. Mild_Illness comes up 6 times in 9, Violent_Illness 2
        // in 9 and Plague 1 in 9. Broken_Bone never comes from here.
        switch (Random.Range(1, 10)) {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                result.affliction = Affliction.afflictions.Mild_Illness;
                result.healthEffect = 0f;
                result.duration = 300;
                break;
            case 7:
            case 8:
                result.affliction = Affliction.afflictions.Violent_Illness;
                result.healthEffect = 0.02f;
                result.duration = 400;
                break;
            case 9:
                result.affliction = Affliction.afflictions.Plague;
                result.healthEffect = 0.06f;
                result.duration = 0;
                break;
        }
        result.contagious = false;
        return result;
    }
}
