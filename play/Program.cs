// The start: does the host's part for the game's scripts. It registers the scene builders, starts scene 0 (Menu)
// and reads one command a line from standard input or a script file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = null, script = null;
        int seed = 1;
        float step = 0;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") data = args[++i];
            else if (args[i] == "--step") step = float.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (args[i] == "--seed") seed = int.Parse(args[++i]);
            else if (args[i] == "--script") script = args[++i];
        }
        Host.Start(data ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "village"), seed);
        if (step > 0) Engine.frameStep = step;
        TextReader input = script != null ? new StreamReader(script) : Console.In;
        string line;
        while (!Engine.quitRequested && (line = input.ReadLine()) != null)
        {
            try { if (!Host.Command(line, Console.Out)) break; }
            catch (ArgumentException e) { Console.WriteLine("error: " + e.Message); }
            catch (Exception e) { Console.WriteLine("error: " + e); }
        }
        return 0;
    }
}

/// <summary>The host's part: a fresh engine with the scenes registered, and the typed commands.</summary>
public static class Host
{
    public static void Start(string dataPath, int seed)
    {
        Engine.Reset();
        Directory.CreateDirectory(dataPath);
        Engine.persistentDataPath = dataPath;
        UnityEngine.Random.InitState(seed);
        Scenes.Register();
        Engine.LoadSceneNow(0);
        Engine.Frame();
    }

    /// <summary>Runs one command line; false on quit.</summary>
    public static bool Command(string line, TextWriter output)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "": case "#": break;
            case "run": Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
            case "click": Click(Object(rest)); break;
            case "hover": Hover(Object(rest)); break;
            case "rclick": PointAt(rest); Input.ClickMouse(1); Engine.Frame(); break;
            case "lclick": PointAt(rest); Input.ClickMouse(0); Engine.Frame(); break;
            case "key": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); Engine.Frame(); break;
            case "point": PointAt(rest); Engine.Frame(); break;
            case "hold": Input.Hold((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
            case "release": Input.Release((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
            case "axis": { int cut = rest.LastIndexOf(' '); Input.SetAxis(rest.Substring(0, cut), float.Parse(rest.Substring(cut + 1), CultureInfo.InvariantCulture)); Engine.Frame(); break; }
            case "type": { string[] p = Split(rest); var field = Object(p[0]).GetComponent<InputField>(); field.text = p[1]; Engine.Frame(); break; }
            case "choose": { string[] p = Split(rest); Choose(Object(p[0]), p[1]); Engine.Frame(); break; }
            case "show": foreach (string text in Show(Object(rest))) output.WriteLine(text); break;
            case "scene": int index; if (int.TryParse(rest, out index)) SceneManager.LoadScene(index); else SceneManager.LoadScene(rest); Engine.Frame(); break;
            case "quit": return false;
            default:
                if (!words[0].StartsWith("#")) output.WriteLine("unknown command: " + words[0]);
                break;
        }
        return !Engine.quitRequested;
    }

    static string[] Split(string rest)
    {
        int cut = rest.IndexOf(' ');
        return cut < 0 ? new[] { rest, "" } : new[] { rest.Substring(0, cut), rest.Substring(cut + 1) };
    }

    /// <summary>An active object by name or path (as GameObject.Find), else any object at that path, active or not.</summary>
    public static GameObject Object(string path)
    {
        int cut = path.LastIndexOf('#'), end = cut < 0 ? -1 : path.IndexOf('/', cut), slash = cut < 0 ? -1 : path.LastIndexOf('/', cut), n;
        if (cut > slash && slash > 0 && int.TryParse(end < 0 ? path.Substring(cut + 1) : path.Substring(cut + 1, end - cut - 1), out n))
        {
            // "PARENT/NAME#N[/CHILD]": the Nth active child of that name, as among the equal icons or rows of a list.
            string name = path.Substring(slash + 1, cut - slash - 1);
            GameObject parent = Object(path.Substring(0, slash));
            Transform nth = parent.transform.Cast<Transform>().Where(t => t.name == name && t.gameObject.activeSelf).Skip(n - 1).FirstOrDefault();
            if (nth != null && end >= 0) nth = nth.Find(path.Substring(end + 1));
            if (nth == null) throw new ArgumentException("nothing at " + path);
            return nth.gameObject;
        }
        GameObject go = GameObject.Find(path);
        if (go == null) throw new ArgumentException("nothing at " + path);
        return go;
    }

    /// <summary>A pointer click: on UI the button, toggle or dropdown; in the world a left click on the object.</summary>
    public static void Click(GameObject go)
    {
        if (go.GetComponent<RectTransform>() != null && Covering(go) != null) throw new ArgumentException(go.name + " is under " + Covering(go).name + ", which takes the click");
        // As the engine's UI raycast: a control whose images and texts are all hidden is not hit.
        Graphic[] drawn = go.GetComponentsInChildren<Graphic>();
        if (drawn.Length > 0 && drawn.All(g => !g.enabled)) throw new ArgumentException(go.name + " is hidden and takes no click");
        EventSystem.SetHovered(go.GetComponent<RectTransform>() != null ? go : null);
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        if (button != null) button.OnPointerClick(new PointerEventData(EventSystem.current));
        else if (toggle != null) { if (toggle.interactable) toggle.isOn = !toggle.isOn; }
        else if (go.GetComponent<RectTransform>() == null) { InView(go); Input.mousePosition = Camera.main.WorldToScreenPoint(go.transform.position); Input.ClickMouse(0); }
        Engine.Frame();
        EventSystem.SetHovered(null);
    }

    /// <summary>An image drawn above a UI object (later in its canvas) that stretches over a parent of it, so the
    /// engine's UI raycast hits it first (as a full-screen mask); null when none.</summary>
    static Transform Covering(GameObject go)
    {
        Transform canvas = go.transform;
        while (canvas.parent != null && canvas.parent.GetComponent<RectTransform>() != null) canvas = canvas.parent;
        bool above = false;
        foreach (Transform t in canvas.GetComponentsInChildren<Transform>())
        {
            if (t == go.transform) above = true;
            var image = t.GetComponent<Image>(); var rect = t as RectTransform;
            if (above && !t.IsChildOf(go.transform) && image != null && image.enabled && rect.anchorMin == Vector2.zero && rect.anchorMax == Vector2.one
                && t.parent != null && go.transform.IsChildOf(t.parent)) return t;
        }
        return null;
    }

    /// <summary>A Dropdown's option by index, or a Slider dragged to a value.</summary>
    static void Choose(GameObject go, string value)
    {
        if (go.GetComponent<Dropdown>() != null) go.GetComponent<Dropdown>().value = int.Parse(value);
        else go.GetComponent<Slider>().value = float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>As a player would, brings a world object into view (the game's own camera warp) when it is off screen
    /// or behind another object.</summary>
    static void InView(GameObject go)
    {
        NeedCamera();
        Vector3 screen = Camera.main.WorldToScreenPoint(go.transform.position);
        RaycastHit hit;
        bool seen = screen.z > 0 && screen.x >= 0 && screen.x <= Screen.width && screen.y >= 0 && screen.y <= Screen.height
            && Physics.Raycast(Camera.main.ScreenPointToRay(screen), out hit) && hit.transform.IsChildOf(go.transform);
        if (seen || Camera.main.name != "Main Camera") return;
        GhostFreeRoamCamera.WarpToLocation(go.transform.position);
        Engine.Frame();
        Engine.Frame();
    }

    // The world is pointed at through the main camera, which is off while a scene loads, and not before a new scene's
    // first frame has started it.
    static void NeedCamera()
    {
        if (Camera.main == null || Engine.sceneLoadFrame == Time.frameCount) throw new ArgumentException("no camera to point with yet: the scene is loading");
    }

    public static void Hover(GameObject go)
    {
        if (go.GetComponent<RectTransform>() != null) EventSystem.SetHovered(go);
        else { NeedCamera(); EventSystem.SetHovered(null); Input.mousePosition = Camera.main.WorldToScreenPoint(go.transform.position); }
        Engine.Frame();
    }

    static bool CanvasOff(Transform t)
    {
        for (; t != null; t = t.parent)
            if (t.GetComponent<Canvas>() != null && !t.GetComponent<Canvas>().enabled) return true;
        return false;
    }

    /// <summary>The pointer onto a world point "X Y Z", or onto a world object by path (brought into view first).</summary>
    static void PointAt(string xyz)
    {
        float x;
        EventSystem.SetHovered(null);
        if (!float.TryParse(xyz.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
        {
            GameObject go = Object(xyz);
            InView(go);
            Input.mousePosition = Camera.main.WorldToScreenPoint(go.transform.position);
            return;
        }
        NeedCamera();
        float[] p = xyz.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        Vector3 point = new Vector3(p[0], p[1], p[2]), screen = Camera.main.WorldToScreenPoint(point);
        // As a player would, the camera is first taken to a point it does not show (off screen the pointer would
        // land on whatever lies behind the screen's edge).
        if ((screen.z <= 0 || screen.x < 0 || screen.x > Screen.width || screen.y < 0 || screen.y > Screen.height) && Camera.main.name == "Main Camera")
        {
            GhostFreeRoamCamera.WarpToLocation(point);
            Engine.Frame();
            Engine.Frame();
        }
        Input.mousePosition = Camera.main.WorldToScreenPoint(point);
    }

    /// <summary>What is shown under an object: each active text, and each active button by name, unless its canvas is
    /// off (the renderer's only stand-in).</summary>
    public static List<string> Show(GameObject root)
    {
        var lines = new List<string>();
        foreach (Transform t in root.GetComponentsInChildren<Transform>())
        {
            if (CanvasOff(t)) continue;
            var text = t.GetComponent<Text>();
            var tmp = t.GetComponent<TMPro.TMP_Text>();
            string shown = text != null && text.enabled ? text.text : tmp != null ? tmp.text : null;
            if (t.GetComponent<Button>() != null) lines.Add("[" + t.name + "]" + (shown != null ? " " + shown : ""));
            else if (!string.IsNullOrEmpty(shown)) lines.Add(t.name + ": " + shown);
            // In the world (no UI): the particles playing and the sounds heard there.
            var fx = t.GetComponent<ParticleSystem>(); var au = t.GetComponent<AudioSource>();
            if (root.GetComponent<RectTransform>() == null && (fx != null && fx.isPlaying || au != null && au.isPlaying))
                lines.Add(t.name + ":" + (fx != null && fx.isPlaying ? " particles" : "") + (au != null && au.isPlaying ? " sound" + (au.clip != null ? " " + au.clip.name : "") : ""));
            // ... and how a body stands: the animation played last and its flags on.
            var an = t.GetComponent<Animator>();
            if (root.GetComponent<RectTransform>() == null && an != null && an.pose != "") lines.Add(t.name + ": pose " + an.pose);
            // ... and the tools in its hands.
            var body = t.GetComponent<CharacterBase>();
            if (root.GetComponent<RectTransform>() == null && body != null && (body.currentToolRight || body.currentToolLeft))
                lines.Add(t.name + ": holds " + string.Join(", ", new[] { body.currentToolRight, body.currentToolLeft }.Where(tool => tool).Select(tool => tool.name)));
            // ... and each watch it keeps on a road (Waylay).
            int watches = t.GetComponents<Waylay>().Length;
            if (root.GetComponent<RectTransform>() == null && watches > 0) lines.Add(t.name + ": watches the road" + (watches > 1 ? " x" + watches : ""));
        }
        return lines;
    }
}
