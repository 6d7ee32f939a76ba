// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements). The SDK initializes and loads its placements by
// itself: a placement is ready a second of game time after start and a second after each show ends; a shown ad
// plays about a second, then reports through ShowOptions.resultCallback.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum PlacementState
    {
        Ready,
        NotAvailable,
        Disabled,
        Waiting,
        NoFill
    }

    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        private const float LoadTime = 1f;
        private const float PlayTime = 1f;

        // Game time at which each placement is (again) ready; a placement not in here is ready after LoadTime.
        private static readonly Dictionary<string, float> readyAt = new Dictionary<string, float>();

        public static PlacementState GetPlacementState(string placementId)
        {
            PlacementState state = StateOf(placementId);
            Debug.Log("[UnityAds] GetPlacementState " + placementId + " -> " + state);
            return state;
        }

        public static bool IsReady(string placementId)
        {
            bool ready = StateOf(placementId) == PlacementState.Ready;
            Debug.Log("[UnityAds] IsReady " + placementId + " -> " + ready);
            return ready;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            Action<ShowResult> callback = options != null ? options.resultCallback : null;
            if (StateOf(placementId) != PlacementState.Ready)
            {
                Debug.Log("[UnityAds] Show " + placementId + ": not ready");
                Engine.After(0f, () => callback?.Invoke(ShowResult.Failed));
                return;
            }

            Debug.Log("[UnityAds] Show " + placementId);
            readyAt[placementId] = Time.time + PlayTime + LoadTime;
            Engine.After(PlayTime, () =>
            {
                Debug.Log("[UnityAds] " + placementId + " finished");
                callback?.Invoke(ShowResult.Finished);
            });
        }

        private static PlacementState StateOf(string placementId)
        {
            if (!AdStubs.Fills("unity"))
            {
                return PlacementState.NoFill;
            }

            float at;
            if (!readyAt.TryGetValue(placementId, out at))
            {
                at = LoadTime;
            }

            return Time.time >= at ? PlacementState.Ready : PlacementState.Waiting;
        }

        internal static void ResetStub()
        {
            readyAt.Clear();
        }
    }
}
