// Stand-in for the Unity engine's player loop: object registry, messages, frames, Destroy, scene loading.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives an imitation of the player loop in which each Frame advances game time by the fixed
    /// frameStep and runs FixedUpdate and the physics step exactly once, where Unity runs
    /// FixedUpdate zero or more times per frame by its own fixed timestep. Scenes are builder
    /// delegates given to RegisterScene rather than scene assets.
    /// </summary>
    public static class Engine
    {
        internal class Invocation { public string method; public float at; public float repeat; }

        static readonly List<GameObject> live = new List<GameObject>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
        static List<Component> deferredAwake;
        static object pendingScene;
        /// <summary>The frame at whose end the current scene was built: until the next frame runs its Starts, no input reaches it.</summary>
        public static int sceneLoadFrame;

        /// <summary>Seconds of game time one frame advances (times Time.timeScale).</summary>
        public static float frameStep = 0.1f;
        public static string persistentDataPath = System.IO.Path.GetTempPath();
        public static bool quitRequested;
        public static int activeSceneIndex = -1;
        public static string activeSceneName = "";

        // Bumped by every change of which objects and components exist or are active, so lookups can be kept.
        internal static int version;
        static readonly Dictionary<Type, KeyValuePair<int, Object[]>> found = new Dictionary<Type, KeyValuePair<int, Object[]>>();
        static KeyValuePair<int, List<Behaviour>> behaviours;

        internal static IEnumerable<GameObject> LiveObjects() { return live.Where(g => !g.destroyed).ToArray(); }

        internal static Object[] Found(Type type, Func<Object[]> find)
        {
            KeyValuePair<int, Object[]> kept;
            if (!found.TryGetValue(type, out kept) || kept.Key != version) found[type] = kept = new KeyValuePair<int, Object[]>(version, find());
            return (Object[])kept.Value.Clone();
        }

        internal static void Register(GameObject go) { live.Add(go); version++; }

        // A new component is woken at once if its object is active (after the whole scene or clone is built when
        // building one).
        internal static void Added(Component c)
        {
            if (c.gameObject.isPrefab) return;
            version++;
            if (deferredAwake != null) deferredAwake.Add(c);
            else if (c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void Wake(Component c)
        {
            var b = c as Behaviour;
            if (b == null || b.awoken || c.destroyed || !c.gameObject.activeInHierarchy) return;
            b.awoken = true;
            Call(b, "Awake", null);
            if (b.enabledFlag && !b.destroyed) { Call(b, "OnEnable", null); pendingStart.Add(b); }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            version++;
            foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true))
            {
                if (b.gameObject.activeInHierarchy != nowActive) continue;
                if (nowActive)
                {
                    if (!b.awoken) Wake(b);
                    else if (b.enabledFlag) { Call(b, "OnEnable", null); if (!b.started) pendingStart.Add(b); }
                }
                else if (b.awoken)
                {
                    if (b.enabledFlag) Call(b, "OnDisable", null);
                    if (b is MonoBehaviour m) m.StopAllCoroutines();
                }
            }
        }

        /// <summary>Creates objects with their Awake held back until the whole group exists, as a scene load does.</summary>
        public static void Build(Action build)
        {
            bool outer = deferredAwake == null;
            if (outer) deferredAwake = new List<Component>();
            try { build(); }
            finally
            {
                if (outer)
                {
                    var list = deferredAwake;
                    deferredAwake = null;
                    foreach (Component c in list) Wake(c);
                }
            }
        }

        internal static object Call(Component target, string name, object arg)
        {
            if (target == null || target.destroyed) return null;
            Type type = target.GetType();
            var key = (type, name);
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1).FirstOrDefault();
                methods[key] = m;
            }
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void QueueStart(Behaviour b) { if (!b.started) pendingStart.Add(b); }

        internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            version++;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                live.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && b.awoken)
            {
                if (b.enabledFlag && c.gameObject.activeInHierarchy) Call(b, "OnDisable", null);
                Call(b, "OnDestroy", null);
            }
            if (c is MonoBehaviour m) m.StopAllCoroutines();
            c.destroyed = true;
        }

        public static void RegisterScene(int index, string name, Action build) { scenes[index] = new KeyValuePair<string, Action>(name, build); }
        internal static int SceneIndex(string name) { foreach (var s in scenes) if (s.Value.Key == name) return s.Key; return -1; }
        internal static string SceneName(int index) { return scenes.ContainsKey(index) ? scenes[index].Key : ""; }
        internal static void RequestScene(object scene) { pendingScene = scene; }

        /// <summary>Destroys the current scene's objects (not DontDestroyOnLoad ones) and runs the scene's builder.</summary>
        public static void LoadSceneNow(object scene)
        {
            int index = scene is int i ? i : SceneIndex((string)scene);
            if (!scenes.ContainsKey(index)) { Debug.LogError("Scene '" + scene + "' couldn't be loaded: it is not registered"); return; }
            foreach (GameObject go in LiveObjects().Where(g => g.transform.parent == null && !g.dontDestroy)) DestroyNow(go);
            pendingStart.RemoveAll(b => b.destroyed);
            activeSceneIndex = index;
            activeSceneName = scenes[index].Key;
            Time.levelLoadTime = Time.time;
            sceneLoadFrame = Time.frameCount;
            Build(scenes[index].Value);
        }

        /// <summary>Forgets every object and scene state (a fresh start for a test or a run).</summary>
        public static void Reset()
        {
            foreach (GameObject go in LiveObjects().Where(g => g.transform.parent == null)) DestroyNow(go);
            live.Clear(); pendingStart.Clear(); pendingDestroy.Clear(); pendingScene = null;
            activeSceneIndex = -1; activeSceneName = ""; quitRequested = false;
            Time.Reset();
        }

        /// <summary>Runs frames for the given seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / frameStep));
            for (int i = 0; i < frames && !quitRequested; i++) Frame();
        }

        /// <summary>One frame: Start, FixedUpdate, physics and mouse messages, Update, Invoke, coroutines, LateUpdate,
        /// then pending Destroy and scene loads.</summary>
        public static void Frame()
        {
            Time.Advance(frameStep);
            RunStarts();
            ForEachBehaviour("FixedUpdate");
            Physics.Step();
            ForEachBehaviour("Update");
            foreach (MonoBehaviour m in Behaviours().OfType<MonoBehaviour>())
            {
                foreach (Invocation inv in m.invocations.ToArray())
                {
                    if (inv.at > Time.time || m.destroyed) continue;
                    if (inv.repeat < 0) m.invocations.Remove(inv); else inv.at += Mathf.Max(inv.repeat, 0.0001f);
                    Call(m, inv.method, null);
                }
                foreach (Coroutine co in m.coroutines.ToArray()) co.Step();
            }
            ForEachBehaviour("LateUpdate");
            foreach (var d in pendingDestroy.ToArray())
                if (d.Value <= Time.time) { pendingDestroy.Remove(d); DestroyNow(d.Key); }
            Input.EndFrame();
            if (pendingScene != null) { object s = pendingScene; pendingScene = null; LoadSceneNow(s); }
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Behaviour b in list)
                    if (!b.started && !b.destroyed && b.isActiveAndEnabled && !DestroyPending(b)) { b.started = true; Call(b, "Start", null); }
            }
        }

        // An object destroyed in the frame it was made never gets its Start.
        static bool DestroyPending(Behaviour b)
        {
            foreach (var d in pendingDestroy)
                if (d.Value <= Time.time && (d.Key == b || d.Key is GameObject g && b.transform.IsChildOf(g.transform))) return true;
            return false;
        }

        static List<Behaviour> Behaviours()
        {
            if (behaviours.Value != null && behaviours.Key == version) return behaviours.Value;
            var list = new List<Behaviour>();
            foreach (GameObject go in live.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components) if (c is Behaviour b && b.awoken) list.Add(b);
            behaviours = new KeyValuePair<int, List<Behaviour>>(version, list);
            return list;
        }

        static void ForEachBehaviour(string message)
        {
            foreach (Behaviour b in Behaviours())
                if (!b.destroyed && b.isActiveAndEnabled && b.started) Call(b, message, null);
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray()) if (c is Behaviour b && b.isActiveAndEnabled) Call(b, message, arg);
        }
    }
}
