// Stand-in for the MoPub SDK's Unity API: the static MoPub calls, the MoPubManager events they answer through,
// and MoPubAdPosition. A request (rewarded video, interstitial, banner) fills or fails a second of game time
// later; a shown ad plays about a second (rewarded: the reward, then closed).
using System;
using System.Collections.Generic;

public enum MoPubAdPosition
{
    BottomCenter
}

public static class MoPub
{
    private const float LoadTime = 1f;
    private const float PlayTime = 1f;
    private const float BannerHeight = 50f;

    private static readonly HashSet<string> rewardedLoaded = new HashSet<string>();
    private static readonly HashSet<string> interstitialLoaded = new HashSet<string>();
    private static readonly HashSet<string> banners = new HashSet<string>();

    /// <summary>For the host's screen print: the ad unit of the banner on screen, or null.</summary>
    public static string VisibleBanner { get; private set; }

    /// <summary>
    /// The three plugin loaders only log here, whereas the real SDK loads the network plugins for
    /// those ad units.
    /// </summary>
    public static void loadRewardedVideoPluginsForAdUnits(string[] adUnitIds)
    {
        UnityEngine.Debug.Log("[MoPub] loadRewardedVideoPluginsForAdUnits " + string.Join(",", adUnitIds));
    }

    public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds)
    {
        UnityEngine.Debug.Log("[MoPub] loadInterstitialPluginsForAdUnits " + string.Join(",", adUnitIds));
    }

    public static void loadBannerPluginsForAdUnits(string[] adUnitIds)
    {
        UnityEngine.Debug.Log("[MoPub] loadBannerPluginsForAdUnits " + string.Join(",", adUnitIds));
    }

    public static void initializeRewardedVideo()
    {
        UnityEngine.Debug.Log("[MoPub] initializeRewardedVideo");
    }

    public static void requestRewardedVideo(string adUnitId)
    {
        UnityEngine.Debug.Log("[MoPub] requestRewardedVideo " + adUnitId);
        Load(adUnitId, rewardedLoaded, "onRewardedVideo", MoPubManager.RewardedVideoLoaded, MoPubManager.RewardedVideoFailed);
    }

    /// <summary>The request fills (the ad is kept as loaded) or fails a second of game time later.</summary>
    private static void Load(string adUnitId, HashSet<string> loaded, string events, Action<string> onLoaded, Action<string> onFailed)
    {
        UnityEngine.Engine.After(LoadTime, () =>
        {
            if (AdStubs.Fills("mopub"))
            {
                loaded.Add(adUnitId);
                MoPubManager.Raise(events + "Loaded", adUnitId, onLoaded);
            }
            else
            {
                MoPubManager.Raise(events + "Failed", adUnitId, onFailed);
            }
        });
    }

    public static bool hasRewardedVideo(string adUnitId)
    {
        bool loaded = rewardedLoaded.Contains(adUnitId);
        UnityEngine.Debug.Log("[MoPub] hasRewardedVideo " + adUnitId + " -> " + loaded);
        return loaded;
    }

    public static void showRewardedVideo(string adUnitId)
    {
        UnityEngine.Debug.Log("[MoPub] showRewardedVideo " + adUnitId);
        if (!rewardedLoaded.Remove(adUnitId))
        {
            UnityEngine.Engine.After(0f, () => MoPubManager.Raise("onRewardedVideoFailedToPlay", adUnitId, MoPubManager.RewardedVideoFailedToPlay));
            return;
        }

        UnityEngine.Engine.After(PlayTime, () =>
        {
            UnityEngine.Debug.Log("[MoPub] onRewardedVideoReceivedReward " + adUnitId);
            MoPubManager.RewardedVideoReceivedReward(new MoPubManager.RewardedVideoData { adUnitId = adUnitId });
            MoPubManager.Raise("onRewardedVideoClosed", adUnitId, MoPubManager.RewardedVideoClosed);
        });
    }

    /// <summary>
    /// The keywords are ignored, whereas the real SDK sends them as targeting with the request.
    /// </summary>
    public static void requestInterstitialAd(string adUnitId, string keywords)
    {
        UnityEngine.Debug.Log("[MoPub] requestInterstitialAd " + adUnitId);
        Load(adUnitId, interstitialLoaded, "onInterstitial", MoPubManager.InterstitialLoaded, MoPubManager.InterstitialFailed);
    }

    public static void showInterstitialAd(string adUnitId)
    {
        bool loaded = interstitialLoaded.Remove(adUnitId);
        UnityEngine.Debug.Log("[MoPub] showInterstitialAd " + adUnitId + (loaded ? "" : ": nothing loaded"));
        if (!loaded)
        {
            return;
        }

        UnityEngine.Engine.After(0f, () => MoPubManager.Raise("onInterstitialShown", adUnitId, MoPubManager.InterstitialShown));
        UnityEngine.Engine.After(PlayTime, () => MoPubManager.Raise("onInterstitialDismissed", adUnitId, MoPubManager.InterstitialDismissed));
    }

    /// <summary>
    /// The position is only logged, and a filled banner is reported with the fixed BannerHeight of
    /// 50 and counted as visible at once.
    /// </summary>
    public static void createBanner(string adUnitId, MoPubAdPosition position)
    {
        UnityEngine.Debug.Log("[MoPub] createBanner " + adUnitId + " " + position);
        UnityEngine.Engine.After(LoadTime, () =>
        {
            if (AdStubs.Fills("mopub"))
            {
                banners.Add(adUnitId);
                VisibleBanner = adUnitId;
                UnityEngine.Debug.Log("[MoPub] onAdLoaded " + adUnitId + " height " + BannerHeight);
                MoPubManager.AdLoaded(BannerHeight);
            }
            else
            {
                MoPubManager.Raise("onAdFailed", adUnitId, MoPubManager.AdFailed);
            }
        });
    }

    public static void showBanner(string adUnitId, bool shouldShow)
    {
        UnityEngine.Debug.Log("[MoPub] showBanner " + adUnitId + " " + shouldShow);
        if (banners.Contains(adUnitId))
        {
            VisibleBanner = shouldShow ? adUnitId : (VisibleBanner == adUnitId ? null : VisibleBanner);
        }
    }

    public static void destroyBanner(string adUnitId)
    {
        UnityEngine.Debug.Log("[MoPub] destroyBanner " + adUnitId);
        banners.Remove(adUnitId);
        if (VisibleBanner == adUnitId)
        {
            VisibleBanner = null;
        }
    }

    internal static void ResetStub()
    {
        rewardedLoaded.Clear();
        interstitialLoaded.Clear();
        banners.Clear();
        VisibleBanner = null;
        MoPubManager.ResetStub();
    }
}

/// <summary>The SDK's event hub: the static events the MoPub calls answer through.</summary>
public class MoPubManager
{
    public class RewardedVideoData
    {
        public string adUnitId;
    }

    /// <summary>
    /// None of the expired, collapsed and expanded events is ever raised by this stub, whereas the
    /// real SDK raises them when a loaded ad expires or a banner is expanded or collapsed.
    /// </summary>
    public static event Action<string> onRewardedVideoExpiredEvent;
    public static event Action<string> onRewardedVideoFailedEvent;
    public static event Action<string> onRewardedVideoFailedToPlayEvent;
    public static event Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;
    public static event Action<string> onRewardedVideoClosedEvent;
    public static event Action<string> onRewardedVideoLoadedEvent;
    public static event Action<string> onInterstitialFailedEvent;
    public static event Action<string> onInterstitialExpiredEvent;
    public static event Action<string> onInterstitialDismissedEvent;
    public static event Action<string> onInterstitialShownEvent;
    public static event Action<string> onInterstitialLoadedEvent;
    public static event Action<float> onAdLoadedEvent;
    public static event Action<string> onAdCollapsedEvent;
    public static event Action<string> onAdExpandedEvent;
    public static event Action<string> onAdFailedEvent;

    internal static void Raise(string name, string adUnitId, Action<string> raise)
    {
        UnityEngine.Debug.Log("[MoPub] " + name + " " + adUnitId);
        raise(adUnitId);
    }

    internal static void RewardedVideoFailed(string id) => onRewardedVideoFailedEvent?.Invoke(id);
    internal static void RewardedVideoFailedToPlay(string id) => onRewardedVideoFailedToPlayEvent?.Invoke(id);
    internal static void RewardedVideoReceivedReward(RewardedVideoData data) => onRewardedVideoReceivedRewardEvent?.Invoke(data);
    internal static void RewardedVideoClosed(string id) => onRewardedVideoClosedEvent?.Invoke(id);
    internal static void RewardedVideoLoaded(string id) => onRewardedVideoLoadedEvent?.Invoke(id);
    internal static void InterstitialFailed(string id) => onInterstitialFailedEvent?.Invoke(id);
    internal static void InterstitialDismissed(string id) => onInterstitialDismissedEvent?.Invoke(id);
    internal static void InterstitialShown(string id) => onInterstitialShownEvent?.Invoke(id);
    internal static void InterstitialLoaded(string id) => onInterstitialLoadedEvent?.Invoke(id);
    internal static void AdLoaded(float height) => onAdLoadedEvent?.Invoke(height);
    internal static void AdFailed(string id) => onAdFailedEvent?.Invoke(id);

    internal static void ResetStub()
    {
        onRewardedVideoExpiredEvent = null;
        onRewardedVideoFailedEvent = null;
        onRewardedVideoFailedToPlayEvent = null;
        onRewardedVideoReceivedRewardEvent = null;
        onRewardedVideoClosedEvent = null;
        onRewardedVideoLoadedEvent = null;
        onInterstitialFailedEvent = null;
        onInterstitialExpiredEvent = null;
        onInterstitialDismissedEvent = null;
        onInterstitialShownEvent = null;
        onInterstitialLoadedEvent = null;
        onAdLoadedEvent = null;
        onAdCollapsedEvent = null;
        onAdExpandedEvent = null;
        onAdFailedEvent = null;
    }
}
