// Starts the game as play does, in a temp persistentDataPath with a fixed seed, and runs host commands.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Scene
{
    public static void Start(int seed = 1)
    {
        string data = Path.Combine(Path.GetTempPath(), "village-test-" + Guid.NewGuid().ToString("N"));
        Host.Start(data, seed);
    }

    /// <summary>Menu, New Game, the MapSelect choices given ("choose PATH INDEX"), the start town Ashford and the
    /// Valley map.</summary>
    public static Town NewGame(params string[] choices)
    {
        Start();
        Do("click New Game", "run 1");
        Do(choices);
        Do("click Ashford", "click Valley", "run 1");
        return GameObject.Find("Ashford").GetComponent<Town>();
    }

    public static void Do(params string[] commands)
    {
        foreach (string c in commands) Host.Command(c, Console.Out);
    }
}
