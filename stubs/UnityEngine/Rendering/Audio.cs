// Stand-in for the Unity engine's audio components: holders of what is set. A source plays only while enabled and
// active (Play and PlayDelayed start it, Stop or disabling ends it); nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        [field: NonSerialized] public bool isPlaying { get; private set; }

        public void Play() { if (isActiveAndEnabled) isPlaying = true; }
        public void PlayDelayed(float delay) { Play(); }
        public void Stop() { isPlaying = false; }
        void OnDisable() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}
