// Stand-in for the Vungle SDK's static Unity API (and the NotificationConstant namespace the game's Vungle
// manager imports). loadAd answers through adPlayableEvent a second of game time later; playAd raises
// onAdStartedEvent, then about a second later onAdFinishedEvent with a completed view.
using System;
using System.Collections.Generic;

public class AdFinishedEventArgs : EventArgs
{
    public bool IsCompletedView { get; set; }
}

public static class Vungle
{
    private const float LoadTime = 1f;
    private const float PlayTime = 1f;

    private static readonly HashSet<string> available = new HashSet<string>();

    public static event Action<string, bool> adPlayableEvent;
    public static event Action<string> onAdStartedEvent;
    public static event Action<string, AdFinishedEventArgs> onAdFinishedEvent;

    public static void init(string appId, string[] placements)
    {
        UnityEngine.Debug.Log("[Vungle] init " + appId + " placements " + string.Join(",", placements));
    }

    public static void loadAd(string placementId)
    {
        UnityEngine.Debug.Log("[Vungle] loadAd " + placementId);
        UnityEngine.Engine.After(LoadTime, () =>
        {
            bool fill = AdStubs.Fills("vungle");
            if (fill)
            {
                available.Add(placementId);
            }

            UnityEngine.Debug.Log("[Vungle] adPlayable " + placementId + " " + fill);
            adPlayableEvent?.Invoke(placementId, fill);
        });
    }

    public static bool isAdvertAvailable(string placementId)
    {
        bool isAvailable = available.Contains(placementId);
        UnityEngine.Debug.Log("[Vungle] isAdvertAvailable " + placementId + " -> " + isAvailable);
        return isAvailable;
    }

    public static void playAd(string placementId)
    {
        bool isAvailable = available.Remove(placementId);
        UnityEngine.Debug.Log("[Vungle] playAd " + placementId + (isAvailable ? "" : ": nothing loaded"));
        if (!isAvailable)
        {
            return;
        }

        UnityEngine.Engine.After(0f, () =>
        {
            UnityEngine.Debug.Log("[Vungle] onAdStart " + placementId);
            onAdStartedEvent?.Invoke(placementId);
        });
        UnityEngine.Engine.After(PlayTime, () =>
        {
            UnityEngine.Debug.Log("[Vungle] onAdFinished " + placementId + " completed");
            onAdFinishedEvent?.Invoke(placementId, new AdFinishedEventArgs { IsCompletedView = true });
        });
    }

    internal static void ResetStub()
    {
        available.Clear();
        adPlayableEvent = null;
        onAdStartedEvent = null;
        onAdFinishedEvent = null;
    }
}

namespace NotificationConstant
{
    // The game's Vungle manager imports this namespace but uses none of its members; this keeps it present.
    internal static class NamespaceMarker
    {
    }
}
