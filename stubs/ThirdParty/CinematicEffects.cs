// Stand-in for Unity Standard Assets' Cinematic Effects (camera image effects): components that only hold enabled.
using UnityEngine;

namespace UnityStandardAssets.CinematicEffects
{
    public class AntiAliasing : MonoBehaviour { }
    public class DepthOfField : MonoBehaviour { }
}
