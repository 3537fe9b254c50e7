/*
 * Holds a single assignable audio clip and has no behaviour of its own.
 */
using UnityEngine;

public class MusicRequest : MonoBehaviour
{
    public AudioClip musicToPlay;
}
