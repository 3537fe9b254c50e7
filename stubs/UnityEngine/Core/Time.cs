// Stand-in for the Unity engine's Time, Application, Debug and SceneManager: clocks, storage path, log, scenes.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }
        internal static float levelLoadTime;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }
        internal static void Reset() { timeScale = 1f; time = deltaTime = unscaledTime = unscaledDeltaTime = levelLoadTime = 0; frameCount = 0; }
    }

    public static class Application
    {
        public static string persistentDataPath { get { return Engine.persistentDataPath; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static void Quit() { Engine.quitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine(message); }
        public static void LogException(Exception e) { Console.WriteLine(e); }
    }

    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }

    public class AsyncOperation : YieldInstruction { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = Engine.activeSceneName, buildIndex = Engine.activeSceneIndex }; }
        // Loads at the end of the current frame, as the engine does.
        public static void LoadScene(int index) { Engine.RequestScene(index); }
        public static void LoadScene(string name) { Engine.RequestScene(name); }
        public static AsyncOperation LoadSceneAsync(int index) { Engine.RequestScene(index); return new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(string name) { Engine.RequestScene(name); return new AsyncOperation(); }
    }
}
