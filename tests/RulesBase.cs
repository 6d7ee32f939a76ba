// Shared by the rule tests: finding log lines, reaching private members, and the game started
// from the host's scenes (offline, so nothing leaves the machine).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public abstract class RulesTest : GameTest
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>The lines logged so far that contain the text.</summary>
    protected List<string> Logged(string text) => Logs.Where(l => l.Contains(text)).ToList();

    /// <summary>Compares floats to a thousandth.</summary>
    protected static readonly IEqualityComparer<float> Near = new NearComparer();

    class NearComparer : IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Mathf.Abs(a - b) < 1e-3f;
        public int GetHashCode(float f) => 0;
    }

    protected static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, Any).GetValue(target);

    protected static object Call(object target, string method, params object[] args) => target.GetType().GetMethod(method, Any).Invoke(target, args);

    /// <summary>Builds the launch scene offline and runs frames until the game scene is up.</summary>
    protected static void StartGame()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        GameScenes.Register();
        Engine.LoadScene(0);
        for (var i = 0; i < 600 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex != 1; i++) Engine.Frame();
        Wait(0.5f);
    }

    protected static Callevel.CallevelEventSender OfflineSender()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        var go = new GameObject("CallevelEventSender");
        var sender = go.AddComponent<Callevel.CallevelEventSender>();
        sender.GamesQuery = go.AddComponent<GamesQuery>();
        return sender;
    }
}
