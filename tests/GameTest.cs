using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a clean engine, an empty save folder and the game's process-wide singletons
/// forgotten. The save folder is one for the process, since some save paths are read only once.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveFolder);
        if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        Directory.CreateDirectory(SaveFolder);
        Engine.Reset();
        UnityEngine.Random.InitState(1);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        typeof(AchievementManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>Runs frames for that many seconds of game time.</summary>
    protected static void Wait(float seconds)
    {
        for (var i = 0; i < Mathf.RoundToInt(seconds * 60); i++) Engine.Frame();
    }

    public virtual void Dispose()
    {
        var errors = Engine.Errors.ToArray();
        Engine.Reset();
        Assert.Empty(errors);
    }
}
