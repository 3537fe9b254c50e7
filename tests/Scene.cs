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

    public static void Do(params string[] commands)
    {
        foreach (string c in commands) Host.Command(c, Console.Out);
    }
}
