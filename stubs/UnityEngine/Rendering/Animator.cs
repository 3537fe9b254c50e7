// Stand-in for the Unity engine's Animator: keeps the parameters set on it and the last state played, so behaviour
// can be read back; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, object> parameters = new Dictionary<string, object>();
        [field: NonSerialized] public string state { get; private set; }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void Play(string stateName) { state = stateName; }
        public void StopPlayback() { }

        /// <summary>What a renderer would show of it: the state last played and the flags set on, for the host.</summary>
        public string pose
        {
            get
            {
                var shown = new List<string>();
                if (!string.IsNullOrEmpty(state)) shown.Add(state);
                foreach (var p in parameters) if (p.Value is bool on && on) shown.Add(p.Key);
                return string.Join(", ", shown);
            }
        }
    }
}
