// Stand-ins for the small SDKs the game calls: Facebook (Facebook.Unity.FB), AppsFlyer and Crashlytics
// (Fabric.Crashlytics) only log their calls; MNPopup (the native dialog plugin) prints its title, message and
// actions when shown and becomes the open popup, whose action the host taps with MNPopup.Tap.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete)
        {
            Debug.Log("[Facebook] Init");
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook] ActivateApp");
        }
    }
}

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void RecordCustomException(string name, string reason, string stackTrace)
        {
            Debug.Log("[Crashlytics] RecordCustomException " + name + ": " + reason);
        }
    }
}

public static class AppsFlyer
{
    public static void setIsDebug(bool shouldEnable)
    {
        Debug.Log("[AppsFlyer] setIsDebug " + shouldEnable);
    }

    public static void setAppID(string appleAppId)
    {
        Debug.Log("[AppsFlyer] setAppID " + appleAppId);
    }

    public static void init(string devKey)
    {
        Debug.Log("[AppsFlyer] init " + devKey);
    }
}

public class MNPopup
{
    private readonly List<KeyValuePair<string, Action>> actions = new List<KeyValuePair<string, Action>>();

    public MNPopup(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    /// <summary>The popup on screen, or null.</summary>
    public static MNPopup Current { get; internal set; }

    public string title { get; }
    public string message { get; }
    public IEnumerable<string> actionNames => actions.Select(a => a.Key);

    public void AddAction(string name, Action action)
    {
        actions.Add(new KeyValuePair<string, Action>(name, action));
    }

    public void Show()
    {
        Debug.Log("[MNPopup] " + title + " | " + (message ?? string.Empty).Replace("\n", " ") + " | [" + string.Join("] [", actionNames) + "]");
        Current = this;
    }

    /// <summary>Taps the open popup's action of that name: the popup closes, then the action runs. False if none.</summary>
    public static bool Tap(string actionName)
    {
        MNPopup popup = Current;
        KeyValuePair<string, Action> action = popup == null ? default : popup.actions.FirstOrDefault(a => a.Key == actionName);
        if (action.Key == null)
        {
            Debug.Log("[MNPopup] no open action " + actionName);
            return false;
        }

        Debug.Log("[MNPopup] tap " + actionName);
        Current = null;
        action.Value?.Invoke();
        return true;
    }
}
