using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The music player on the Util object. It plays the clips in Resources/Music from a shuffled
/// stack, one after another. A building can request its own track while the player is inside;
/// Restack goes back to a fresh stack.
/// </summary>
public class title : MonoBehaviour
{
    public float volume = 1;
    List<AudioClip> stack = new List<AudioClip>();
    AudioSource source;
    bool requested;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        if (!source)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
        if (PlayerPrefs.GetString("MusicVolume") != string.Empty)
        {
            volume = float.Parse(PlayerPrefs.GetString("MusicVolume"));
        }
    }

    void Update()
    {
        source.volume = volume;

        if (!requested && !source.isPlaying)
        {
            if (stack.Count == 0)
            {
                stack.AddRange(Resources.LoadAll<AudioClip>("Music"));
                Util.ShuffleArray(stack);
            }
            if (stack.Count > 0)
            {
                source.clip = stack[0];
                stack.RemoveAt(0);
                source.Play();
            }
        }
    }

    public void RequestTrack(AudioClip _clip)
    {
        requested = true;
        source.clip = _clip;
        source.loop = true;
        source.Play();
    }

    public void Restack()
    {
        requested = false;
        source.loop = false;
        source.Stop();
        stack.Clear();
    }
}
