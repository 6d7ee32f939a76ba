// Rules of the ad layer: the mediation waterfall in config order with MoPub behind it, the rewarded
// rotation between MoPub and AdMob with a single failure when nothing fills, Vungle's doubling
// back-off after timeouts, MoPub's single interstitial retry, and the banner's refresh; each network
// failing a placement it has no id for, answering a late load failure only once, AppLovin rewarding
// only an approved video, and a cancelled MoPub video not shown once loaded.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BouncingBallAds;
using UnityEngine;
using Xunit;
using Status = BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus;

public class RulesAdsTests : RulesTest
{
    const string Death = AdsConstant.DeathInterstitialPlacement, Continue = AdsConstant.ContinueRewardVideoPlacement;
    static readonly string[] Rotation = { "mopub", "admob" };
    static readonly string[] Shown = { "[MoPub] showRewardedVideo", "[AdMob] Show" };
    static readonly string[] Asked = { "[MoPub] requestRewardedVideo", "[AdMob] LoadAd" };

    ObdeRexManager mediation;
    AdManager ads;
    int ok, failed;

    /// <summary>Created offline with its fetch loop stopped (no config fetch), then online so that ads fill, with every placement going to vungle, unity, applovin.</summary>
    void StartAds()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        mediation = new GameObject("ObdeRexManager").AddComponent<ObdeRexManager>();
        mediation.StopAllCoroutines();
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        ads = mediation.GetComponent<AdManager>();
        var advertisers = "[{\"advertiser_id\":\"vungle\",\"interstitial_timeout\":2,\"rewarded_timeout\":2},{\"advertiser_id\":\"unity\"},{\"advertiser_id\":\"applovin\",\"interstitial_timeout\":2,\"rewarded_timeout\":2}]";
        mediation.currentConfig = JsonUtility.FromJson<ObdeRexConfig>("{\"mediation_id\":\"m\",\"placements\":[" +
            "{\"placement_id\":\"" + Death + "\",\"rule_id\":\"r1\",\"advertisers\":" + advertisers + "}," +
            "{\"placement_id\":\"" + Continue + "\",\"rule_id\":\"r2\",\"advertisers\":" + advertisers + "}]}");
    }

    int FirstRewarded => Get<AdsPersistentData>(ads, "persistentData").currentAdProviderIndex;

    void NoFill(params string[] networks)
    {
        AdStubs.NoFill.Clear();
        AdStubs.NoFill.UnionWith(networks);
    }

    void ShowRewarded() => mediation.displayRewardVideoAd(Continue, p => ok++, p => failed++);

    [Fact]
    public void ARewardedVideoGoesDownTheWaterfallThenToMoPubAndAdMobInTurnAndFailsOnceWhenNothingFills()
    {
        StartAds();
        NoFill("vungle", "unity");
        ShowRewarded();
        Wait(5);
        Assert.Equal((1, 0), (ok, failed));
        Assert.Single(Logged("[AppLovin] ShowRewardedInterstitial"));

        // Past the waterfall, the first provider plays, and the next request opens with the other one.
        var first = FirstRewarded;
        NoFill("vungle", "unity", "applovin");
        ShowRewarded();
        Wait(5);
        Assert.Equal((2, 0), (ok, failed));
        Assert.Single(Logged(Shown[first]));

        // That one fails and the first plays again.
        NoFill("vungle", "unity", "applovin", Rotation[1 - first]);
        ShowRewarded();
        Wait(5);
        Assert.Equal((3, 0), (ok, failed));
        Assert.Single(Logged(Asked[1 - first]));
        Assert.Equal(2, Logged(Shown[first]).Count);
        Assert.Empty(Logged(Shown[1 - first]));

        // Nothing fills: one failure, before the ten-second timeout and not again after it.
        NoFill("vungle", "unity", "applovin", "mopub", "admob");
        ShowRewarded();
        Wait(6);
        Assert.Equal((3, 1), (ok, failed));
        Wait(10);
        Assert.Equal((3, 1), (ok, failed));
        Assert.Equal(4, Logged("[Vungle] loadAd").Count);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EachAdvertiserFailsAPlacementItHasNoIdFor()
    {
        StartAds();
        var results = new List<Status>();
        foreach (var network in mediation.allAdvertiserManagers)
        {
            network.prepareInterstitialAd(AdsConstant.BannerPlacement, 1, results.Add);
            network.displayRewardVideoAd(AdsConstant.BannerPlacement, 1, null, null, null, results.Add);
            Assert.False(network.isReadyToDisplayInterstitial(AdsConstant.BannerPlacement));
            network.displayInterstitial(AdsConstant.BannerPlacement);
        }
        Assert.Equal(Enumerable.Repeat(Status.fail, 6), results);
    }

    [Fact]
    public void MoPubRequestsARewardedVideoAgainAfterANoFill()
    {
        StartAds();
        NoFill("vungle", "unity", "applovin", "mopub", "admob");
        ShowRewarded();
        Wait(15);
        NoFill("vungle", "unity", "applovin", "admob");
        ShowRewarded();
        Wait(15);
        Assert.Equal((1, 1), (ok, failed));
    }

    [Fact]
    public void AMoPubVideoCancelledWhileLoadingIsNotShownOnceLoaded()
    {
        StartAds();
        var mopub = mediation.GetComponent<MoPubAdsManager>();
        mopub.playRewardVideo(Continue);
        mopub.cancelRewardVideo();
        Wait(3);
        Assert.Single(Logged("[MoPub] onRewardedVideoLoaded"));
        Assert.Empty(Logged("[MoPub] showRewardedVideo"));
    }

    [Fact]
    public void AnInterstitialIsPreparedOnceShownFromTheFirstReadyAdvertiserAndFallsBackToMoPub()
    {
        StartAds();
        var (closed, displayed) = (0, 0);
        void Display() => mediation.displayInterstitial(Death, p => closed++, p => displayed++);

        mediation.prepareInterstitialAdIfNeeded(Death);
        mediation.prepareInterstitialAdIfNeeded(Death);
        Wait(3);
        Assert.Single(Logged("[Vungle] loadAd"));
        Display();
        Wait(2);
        Assert.Single(Logged("[Vungle] playAd"));
        Assert.Equal((1, 1), (closed, displayed));

        // None of the waterfall fills: MoPub loads and shows it.
        NoFill("vungle", "unity", "applovin");
        mediation.prepareInterstitialAdIfNeeded(Death);
        Wait(6);
        Assert.Equal(2, Logged("[Vungle] loadAd").Count);
        Assert.Single(Logged("[AppLovin] PreloadInterstitial"));
        Assert.Single(Logged("[MoPub] requestInterstitialAd"));
        Display();
        Wait(2);
        Assert.Single(Logged("[MoPub] showInterstitialAd"));
        Assert.Equal((2, 2), (closed, displayed));

        // Switched off, nothing shows, not even MoPub.
        mediation.prepareInterstitialAdIfNeeded(Death);
        Wait(6);
        mediation.disableInterstitial();
        Display();
        Wait(2);
        Assert.Equal((2, 2), (closed, displayed));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void VungleSkipsTwiceAsManyRequestsAfterEachTimeoutUntilAnAdFills()
    {
        StartAds();
        var vungle = mediation.GetComponent<BRAROTIAVungleAdsManager>();
        // The network stays silent: no playable event, nothing loaded.
        var playable = typeof(BRAROTIAVungleAdsManager).GetMethod("VungleAdPlayableEvent", BindingFlags.NonPublic | BindingFlags.Instance);
        Vungle.adPlayableEvent -= (System.Action<string, bool>)playable.CreateDelegate(typeof(System.Action<string, bool>), vungle);
        NoFill("vungle");

        var results = new List<Status>();
        void Prepare(float wait)
        {
            vungle.prepareInterstitialAd(Death, 1, results.Add);
            Wait(wait);
        }
        Prepare(4);
        // A late not-playable event neither answers the request again nor ends the back-off.
        playable.Invoke(vungle, new object[] { "MWMMEDI32690", false });
        Prepare(0);
        Prepare(4);
        Prepare(0);
        Prepare(0);
        Prepare(0);
        NoFill();
        Prepare(4);
        Prepare(0);

        var (fail, waiting, success) = (Status.fail, Status.waiting, Status.success);
        Assert.Equal(new[] { fail, waiting, fail, waiting, waiting, waiting, success, success }, results);
        Assert.Equal(3, Logged("[Vungle] loadAd").Count);
    }

    [Fact]
    public void AppLovinAnswersEachRequestOnceAndRewardsOnlyAnApprovedVideo()
    {
        StartAds();
        var applovin = mediation.GetComponent<BRAROTIAAppLovinAdsManager>();
        var results = new List<Status>();
        // No fill, and the network's failures only come after the timeouts.
        NoFill("applovin");
        AppLovin.SetUnityAdListener("nobody");
        applovin.prepareInterstitialAd(Death, 0, results.Add);
        applovin.displayRewardVideoAd(Continue, 0, p => ok++, p => failed++, null, results.Add);
        Wait(3);
        Call(applovin, "onAppLovinEventReceived", "LOADINTERFAILED");
        Call(applovin, "onAppLovinEventReceived", "LOADREWARDEDFAILED");
        Assert.Equal(Enumerable.Repeat(Status.fail, 2), results);

        // A rewarded video closed before its reward is approved fails.
        NoFill();
        AppLovin.SetUnityAdListener("ObdeRexManager");
        applovin.displayRewardVideoAd(Continue, 2, p => ok++, p => failed++, null, results.Add);
        for (var i = 0; i < 180 && Logged("[AppLovin] ShowRewardedInterstitial").Count == 0; i++) Engine.Frame();
        AppLovin.SetUnityAdListener("nobody");
        Call(applovin, "onAppLovinEventReceived", "HIDDENREWARDED");
        Assert.Equal((0, 1), (ok, failed));
    }

    [Fact]
    public void MoPubRetriesAFailedInterstitialOnceAndEachPrepareRenewsTheRetry()
    {
        StartAds();
        NoFill("mopub");
        ads.prepareInterstitialAd(Death);
        Wait(20);
        Assert.Equal(2, Logged("[MoPub] requestInterstitialAd").Count);
        ads.prepareInterstitialAd(Death);
        Wait(20);
        Assert.Equal(4, Logged("[MoPub] requestInterstitialAd").Count);

        // Not ready and not waiting: nothing shows now, but a load starts and the next call shows it.
        NoFill();
        Assert.False(ads.displayInterstitial(Death, null, null, false));
        Wait(2);
        Assert.True(ads.displayInterstitial(Death, null, null, false));
        Assert.Single(Logged("[MoPub] showInterstitialAd"));
    }

    [Fact]
    public void TheBannerIsRefreshedOnlyAfterThirtySecondsShownAndAHiddenOneIsDroppedWhenItLoads()
    {
        StartAds();
        ads.displayBanner("bannerPlacement");
        Wait(2);
        Assert.NotNull(MoPub.VisibleBanner);
        Wait(20);
        ads.recreateBannerIfNeeded();
        Assert.Single(Logged("[MoPub] createBanner"));
        Wait(10);
        ads.recreateBannerIfNeeded();
        Assert.Single(Logged("[MoPub] destroyBanner"));
        Assert.Equal(2, Logged("[MoPub] createBanner").Count);

        ads.hideBanner("bannerPlacement");
        Wait(2);
        Assert.Null(MoPub.VisibleBanner);
        Assert.Equal(2, Logged("[MoPub] destroyBanner").Count);
    }
}
