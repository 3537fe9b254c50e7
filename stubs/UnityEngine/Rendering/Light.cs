// Stand-in for the Unity engine's Light and RenderSettings: plain holders of what is set (Unity's defaults).
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
        public Color color = Color.white;
        public int cullingMask = -1;
    }

    public static class RenderSettings
    {
        public static float fogDensity = 0.01f;
    }
}
