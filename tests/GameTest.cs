using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a clean engine, an empty save folder, the game's process-wide singletons
/// forgotten and the lines logged. The save folder is one for the process, since some save paths are read only once.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
    readonly List<string> _logs = new List<string>();

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveFolder);
        if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        Directory.CreateDirectory(SaveFolder);
        Engine.Reset();
        UnityEngine.Random.InitState(1);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        typeof(AchievementManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Debug.Logged += OnLog;
    }

    // Some stand-ins (the backend, the ad readiness checks) log from their own threads.
    void OnLog(string line)
    {
        lock (_logs) _logs.Add(line);
    }

    /// <summary>The lines logged during this test.</summary>
    protected List<string> Logs
    {
        get { lock (_logs) return _logs.ToList(); }
    }

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    /// <summary>Runs frames for that many seconds of game time.</summary>
    protected static void Wait(float seconds)
    {
        for (var i = 0; i < Mathf.RoundToInt(seconds * 60); i++) Engine.Frame();
    }

    public void Dispose()
    {
        Debug.Logged -= OnLog;
        var errors = Engine.Errors.ToArray();
        Engine.Reset();
        Assert.Empty(errors);
    }
}
