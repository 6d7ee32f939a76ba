// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api, GoogleMobileAds.Common): the single rewarded video
// ad. LoadAd fills (OnAdLoaded) or fails (OnAdFailedToLoad) a second of game time later; Show raises OnAdStarted,
// then about a second later OnAdRewarded and OnAdClosed.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Empty in this stub, unlike the Mobile Ads SDK's Reward, which carries the reward's Type and
    /// Amount.
    /// </summary>
    public class Reward : EventArgs
    {
    }

    public class RewardBasedVideoAd
    {
        private const float LoadTime = 1f;
        private const float PlayTime = 1f;

        private static RewardBasedVideoAd instance;

        private bool loaded;

        public static RewardBasedVideoAd Instance => instance ?? (instance = new RewardBasedVideoAd());

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdStarted;

        /// <summary>
        /// The request is ignored and the ad unit id is only logged, whereas the real SDK sends
        /// both to the ad server when loading.
        /// </summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            UnityEngine.Debug.Log("[AdMob] LoadAd " + adUnitId);
            UnityEngine.Engine.After(LoadTime, () =>
            {
                loaded = AdStubs.Fills("admob");
                if (loaded)
                {
                    UnityEngine.Debug.Log("[AdMob] OnAdLoaded " + adUnitId);
                    OnAdLoaded?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    UnityEngine.Debug.Log("[AdMob] OnAdFailedToLoad " + adUnitId + ": No fill");
                    OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
                }
            });
        }

        public bool IsLoaded()
        {
            UnityEngine.Debug.Log("[AdMob] IsLoaded -> " + loaded);
            return loaded;
        }

        public void Show()
        {
            UnityEngine.Debug.Log("[AdMob] Show" + (loaded ? "" : ": nothing loaded"));
            if (!loaded)
            {
                return;
            }

            loaded = false;
            UnityEngine.Engine.After(0f, () =>
            {
                UnityEngine.Debug.Log("[AdMob] OnAdStarted");
                OnAdStarted?.Invoke(this, EventArgs.Empty);
            });
            UnityEngine.Engine.After(PlayTime, () =>
            {
                UnityEngine.Debug.Log("[AdMob] OnAdRewarded, OnAdClosed");
                OnAdRewarded?.Invoke(this, new Reward());
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }

        internal static void ResetStub()
        {
            instance = null;
        }
    }
}

namespace GoogleMobileAds.Common
{
    // The game's AdMob manager imports this namespace but uses none of its members; this keeps it present.
    internal static class NamespaceMarker
    {
    }
}
