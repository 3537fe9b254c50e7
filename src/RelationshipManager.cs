/*
 * Keeps this character's scores toward other characters, keyed by their CharacterBase ID, starting
 * at 50 for anyone newly met. Setting or changing a score on one side pushes the same value to the
 * other person's RelationshipManager, so both sides end equal. Where the player is involved, the
 * open selection panel is reopened, and a change also shows a notification. A lookup of an unknown
 * person records them first, which is why even the getter adds entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class RelationshipManager : MonoBehaviour
{
    Interface gui;
    /// <summary>
    /// Searched linearly by personID; each lookup stops at the first match.
    /// </summary>
    public List<Relationship> relationships = new List<Relationship>();

    public void MeetSomeone(GameObject _person)
    {
        CharacterBase _personBase = _person.GetComponent<CharacterBase>();

        relationships.Add(new Relationship
        {
            personID = _personBase.GetID(),
            relation = 50,
        });
    }

    public void SetRelationship(GameObject _person, int _relation)
    {
        CharacterBase _personBase = _person.GetComponent<CharacterBase>();

        foreach (Relationship r in relationships)
        {
            if (r.personID == _personBase.GetID())
            {
                r.relation = _relation;
                // The other side is updated only when its value differs, which ends the mutual
                // recursion. For example, A sets 25, then B's SetRelationship(A, 25) sets B's
                // entry, sees that A already holds 25 and stops.
                if (_person.GetComponent<RelationshipManager>().GetRelationship(gameObject) != _relation)
                {
                    _person.GetComponent<RelationshipManager>().SetRelationship(gameObject, _relation);
                }

                if (gui && gui.viewing == _person && CompareTag("Player"))
                {
                    gui.OpenSelection(_person.transform, false);
                }

                return;
            }
        }

        // The recursive call finds the new entry at 50 and overwrites it with the requested value.
        MeetSomeone(_person);
        SetRelationship(_person, _relation);
    }

    public void ChangeRelationship(GameObject _person, int _amount)
    {
        CharacterBase _personBase = _person.GetComponent<CharacterBase>();

        foreach (Relationship r in relationships)
        {
            if (r.personID == _personBase.GetID())
            {
                r.relation += _amount;
                if(_person.GetComponent<RelationshipManager>().GetRelationship(gameObject) != r.relation)
                {
                    _person.GetComponent<RelationshipManager>().SetRelationship(gameObject, r.relation);
                }
                if(CompareTag("Player") || _person.CompareTag("Player"))
                {
                    string _amountText;
                    // Positive amounts get an explicit plus: 5 shows "+5", -5 shows "-5" and 0
                    // shows "0".
                    if (_amount > 0) _amountText = "+" + _amount;
                    else _amountText = _amount.ToString();
                    // The number appears over the other character when this one is the player, and
                    // over this one otherwise.
                    if (CompareTag("Player")) Notifications.CharacterNotification(_amountText, _person.transform);
                    else Notifications.CharacterNotification(_amountText, transform);

                    if (gui && gui.viewing == _person)
                    {
                        gui.OpenSelection(_person.transform, false);
                    }
                }
                return;
            }
        }

        // An unknown person starts at 50 before the change, so a first ChangeRelationship(p, -25)
        // leaves 25.
        MeetSomeone(_person);
        ChangeRelationship(_person, _amount);
    }

    public int GetRelationship(GameObject _person)
    {
        CharacterBase _personBase = _person.GetComponent<CharacterBase>();

        foreach (Relationship r in relationships)
        {
            if (r.personID == _personBase.GetID())
            {
                return r.relation;
            }
        }

        // Records the person at the default of 50 and returns that value.
        MeetSomeone(_person);
        return 50;
    }

    public List<string> LowestRelationships()
    {
        List<string> _peopleToDislike = new List<string>();

        foreach (Relationship r in relationships)
        {
            // The threshold is inclusive, so a score of exactly 30 counts.
            if (r.relation <= 30)
                _peopleToDislike.Add(r.personID);
        }

        return _peopleToDislike;
    }

    void Start()
    {
        gui = FindObjectOfType<Interface>();
    }

    public void Save(string _toSave)
    {
        // The key is the passed prefix followed by this character's ID and "_Relationships". Load
        // uses its key exactly as given.
        _toSave += GetComponent<CharacterBase>().GetID() + "_Relationships";
        ES2.Save(relationships, _toSave);
    }

    public void Load(string _toLoad)
    {
        relationships = ES2.LoadList<Relationship>(_toLoad);
    }
}
