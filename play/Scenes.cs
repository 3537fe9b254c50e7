// The scene builders: scenes are not written, so each builder creates what that scene holds from prefabs in
// src/Resources (build index and name as the game loads them).
using UnityEngine;

public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene(0, "Menu", () => Load("Scenes/Menu/Main Camera", "Scenes/Menu/Menu"));
        Engine.RegisterScene(1, "Tutorial", () => Load("Scenes/Tutorial/Game", "Scenes/Valley/Sky", "Scenes/Valley/Sundial",
            "Scenes/Valley/AmbianceDay", "Scenes/Valley/AmbianceNight", "Scenes/Valley/Terrain", "Scenes/Valley/Camera Rig",
            "Scenes/Tutorial/GUI", "Scenes/Tutorial/Tutshire", "Scenes/Tutorial/Tutorial"));
        Engine.RegisterScene(2, "MapSelect", () => Load("Scenes/Menu/Main Camera", "Scenes/MapSelect/MapSelect"));
        Engine.RegisterScene(3, "Valley", () => Load("Scenes/Valley/Game", "Scenes/Valley/Sky", "Scenes/Valley/Sundial",
            "Scenes/Valley/AmbianceDay", "Scenes/Valley/AmbianceNight", "Scenes/Valley/Terrain", "Scenes/Valley/Camera Rig",
            "Scenes/Valley/GUI", "Scenes/Valley/Ashford", "Scenes/Valley/Camp"));
    }

    /// <summary>Instantiates each prefab as a scene object, keeping its own name.</summary>
    public static void Load(params string[] prefabs)
    {
        foreach (string path in prefabs)
        {
            var prefab = Resources.Load<GameObject>(path);
            Object.Instantiate(prefab).name = prefab.name;
        }
    }
}
