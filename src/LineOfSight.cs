using UnityEngine;

/// <summary>
/// Sits in a child of a character and is switched on, with a range, while the character does
/// something that can be witnessed (a break-in, lighting a fire, a punch, a waylay).
/// </summary>
public class LineOfSight : MonoBehaviour
{
    public float _maxDistance = 10;
    // The field of view of whoever might be watching.
    public float viewAngle = 120;

    void Awake()
    {
        enabled = false;
    }

    /// <summary>
    /// True when something tagged _tag is within _maxDistance and is facing this character.
    /// </summary>
    public bool SeeByTag(string _tag)
    {
        foreach (GameObject watcher in GameObject.FindGameObjectsWithTag(_tag))
        {
            Vector3 toMe = transform.position - watcher.transform.position;

            if (watcher.transform != transform.root && toMe.magnitude <= _maxDistance && Vector3.Angle(watcher.transform.forward, toMe) <= viewAngle / 2)
            {
                return true;
            }
        }
        return false;
    }
}
