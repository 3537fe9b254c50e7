// Stand-in for the Unity engine's display settings: Screen, Resolution, QualitySettings and Cursor keep what is set
// (the host may set the screen size and the list of display modes).
namespace UnityEngine
{
    /// <summary>
    /// Static holders of display state; SetQualityLevel copies one preset column into the public
    /// quality fields.
    /// </summary>
    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static bool fullScreen = true;
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions = { currentResolution };

        /// <summary>
        /// Takes effect at once here, unlike Unity, which applies the switch after the current
        /// frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
            currentResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
        }
    }

    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    // Six levels with the presets of a new Unity project (Very Low .. Ultra); SetQualityLevel applies one.
    public static class QualitySettings
    {
        static readonly ShadowResolution[] presetShadows = { ShadowResolution.Low, ShadowResolution.Low, ShadowResolution.Low, ShadowResolution.Medium, ShadowResolution.High, ShadowResolution.High };
        static readonly float[] presetShadowDistance = { 15, 20, 20, 40, 70, 150 };
        static readonly float[] presetLodBias = { 0.3f, 0.4f, 0.7f, 1f, 1.5f, 2f };
        static readonly int[] presetTextureLimit = { 1, 0, 0, 0, 0, 0 };
        static readonly int[] presetVSync = { 0, 0, 1, 1, 1, 1 };
        static int level;

        public static readonly string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static ShadowResolution shadowResolution;
        public static float shadowDistance, lodBias;
        public static int masterTextureLimit, vSyncCount;

        static QualitySettings() { SetQualityLevel(names.Length - 1); }

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index)
        {
            level = Mathf.Clamp(index, 0, names.Length - 1);
            shadowResolution = presetShadows[level];
            shadowDistance = presetShadowDistance[level];
            lodBias = presetLodBias[level];
            masterTextureLimit = presetTextureLimit[level];
            vSyncCount = presetVSync[level];
        }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
        // The texture last given to SetCursor (the host can read it back).
        public static Texture2D texture { get; private set; }

        /// <summary>
        /// Hotspot and cursorMode are ignored here; Unity uses the hotspot as the click point.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; }
    }
}
