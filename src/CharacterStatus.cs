/*
 * Serializable data holders describing a character's condition: afflictions with a duration and
 * contagion flag, cures, timed health buffs and debuffs, inventory entries of name and quantity,
 * and relationships keyed by a person ID. They carry no behaviour beyond constructors that fill in
 * fields, so whatever counts durations down or applies effects works on these fields from outside.
 */
using UnityEngine;

#region Afflictions
[System.Serializable]
public class Affliction
{

    public enum afflictions { Broken_Bone, Mild_Illness, Violent_Illness, Plague }

    public afflictions affliction;
    public int duration = 0;
    public bool contagious = false;
    /// <summary>
    /// No constructor sets this, so it stays 0 unless assigned after construction or by serialized
    /// data.
    /// </summary>
    public float healthEffect;

    public Affliction() { }

    public Affliction(afflictions _affliction)
    {
        affliction = _affliction;
        duration = 0;
        contagious = false;
    }


    public Affliction(afflictions _affliction, int _duration)
    {
        affliction = _affliction;
        duration = _duration;
        contagious = false;
    }

    /// <summary>
    /// The rest time passed as _hoursToRest is stored in duration, the same field the two-argument
    /// constructor fills.
    /// </summary>
    public Affliction(afflictions _affliction, int _hoursToRest, bool _contagious)
    {
        affliction = _affliction;
        duration = _hoursToRest;
        contagious = _contagious;
    }


}

[System.Serializable]
public class Cure
{

    public enum cures { Rest, Balm, Herbal_Tea, Miracle, Water }

    public cures cure;

    public Cure() { }

    public Cure(cures _cure)
    {
        cure = _cure;
    }
}
#endregion

#region Health Buffs (Debuffs)
[System.Serializable]
public class HealthBuff
{
    public enum buffs { WellRested, Happy, InLove, Warm, WellFed, WellHydrated }

    public buffs buff;
    public int duration;
    public float immunityBuff;
    public float healthBuff;

    public HealthBuff() { }

    /// <summary>
    /// Without a duration argument, duration defaults to 200, and both the immunity and health
    /// bonuses start at 0.2 in either constructor.
    /// </summary>
    public HealthBuff(buffs _buff)
    {
        buff = _buff;
        duration = 200;
        immunityBuff = 0.2f;
        healthBuff = 0.2f;
    }

    public HealthBuff(buffs _buff, int _duration)
    {
        buff = _buff;
        duration = _duration;
        immunityBuff = 0.2f;
        healthBuff = 0.2f;
    }
}

[System.Serializable]
public class HealthDebuff
{
    public enum debuffs { Tired, Sad, Cold, Hungry, Thirsty }

    public debuffs debuff;
    public int duration;
    public float immunityDebuff;

    public HealthDebuff() { }

    /// <summary>
    /// duration is not set here and stays 0; only the immunity penalty of 0.05 is filled in.
    /// </summary>
    public HealthDebuff(debuffs _debuff)
    {
        debuff = _debuff;
        immunityDebuff = 0.05f;
    }
}
#endregion

#region Inventory
[System.Serializable]
public class InventoryItem
{
    public string itemName;
    public int quantity;

    public InventoryItem() { }

    public InventoryItem(string _itemName, int _quantity)
    {
        itemName = _itemName;
        quantity = _quantity;
    }
}
#endregion

#region Relationship
[System.Serializable]
public class Relationship
{
    public string personID;
    public int relation;
}
#endregion
