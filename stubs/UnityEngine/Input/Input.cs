// Stand-in for the Unity engine's Input and KeyCode: answers what the host set for the coming frame
// (keys, mouse buttons, pointer position, axes).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        // Down this frame and held; released (up) on the next frame.
        public static void Press(KeyCode key) { held.Add(key); down.Add(key); up.Remove(key); once.Add(key); }
        public static void ClickMouse(int button) { Press(KeyCode.Mouse0 + button); }
        // Down on the coming frame and held until released (up on the frame after the release).
        public static void Hold(KeyCode key) { held.Add(key); down.Add(key); up.Remove(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }

        // After each frame: one-frame down/up flags end, keys pressed for one frame come up, and the mouse
        // axes (per-frame movement in Unity) go back to 0.
        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyCode key in once) { held.Remove(key); up.Add(key); }
            once.Clear();
            foreach (string axis in new List<string>(axes.Keys)) if (axis.StartsWith("Mouse")) axes[axis] = 0f;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
