/*
 * Runs ad mediation as a scene-persistent singleton. It owns the advertiser managers, fetches a
 * config that lists, for each placement, the advertisers to try in order, and routes interstitial,
 * rewarded and banner requests through that list, falling back to mopubManager. Preparation walks
 * a placement's advertisers one at a time through completion callbacks until one succeeds; display
 * takes the first advertiser that reports ready. A per-placement loading state keeps prepare calls
 * from overlapping and is reset to notLoaded after each interstitial display. Until the first
 * fetch answers, currentConfig is the default config; as the managers' eventDelegate, this class
 * tags their statistics with the config's mediation id and the placement's rule id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

public class ObdeRexManager : MonoBehaviour, BRAROTIAAdvertiserManagerEventDelegate
{
  private enum ObdeRexActionStatus
  {
    fail,
    success
  }

  private enum ObdeRexPlacementLoadingStates
  {
    notLoaded,
    loading,
    loaded
  }

  /// <summary>
  /// Set by the first instance to wake; any later instance removes itself.
  /// </summary>
  public static ObdeRexManager instance;

  [HideInInspector] public ObdeRexQuery mediationQuery;
  [HideInInspector] public ObdeRexConfig currentConfig;
  
  private BRAROTIAVungleAdsManager vungleAdsManager;
  private BRAROTIAUnityAdsManager unityAdsManager;
  private BRAROTIAAppLovinAdsManager appLovinAdsManager;

  [HideInInspector] public List<BRAROTIAAdvertiserManager> allAdvertiserManagers;

  private BouncingBallAds.AdManager mopubManager;

  private bool hasFetchConfig = false;
  /// <summary>
  /// Seconds between config fetch attempts; the wait does not depend on the previous request having
  /// answered.
  /// </summary>
  private float fetchMediationConfigTimeToRetry = 15f;

  /// <summary>
  /// Keys are seeded from ObdeRexConstants.AllMediationPlacements in initialize;
  /// prepareInterstitialAdIfNeeded indexes this directly, so any other placement id throws
  /// KeyNotFoundException.
  /// </summary>
  private Dictionary<string, ObdeRexPlacementLoadingStates> placementsLoadingStates =
      new Dictionary<string, ObdeRexPlacementLoadingStates>();

  // MARK: - Life Cycle

  public bool interstitialEnable { get; private set; }

  private void Awake()
  {
    // A second manager destroys only this component, not its GameObject, and returns before
    // initialize, so it adds no components and starts no fetch.
    if (instance == null)
    {
      instance = this;
    }
    else
    {
      Destroy(this);
      return;
    }

    DontDestroyOnLoad(this);

    initialize();
  }

  private void initialize()
  {
    interstitialEnable = true;

    foreach (string mediationPlacementId in ObdeRexConstants.AllMediationPlacements)
    {
      placementsLoadingStates[mediationPlacementId] = ObdeRexPlacementLoadingStates.notLoaded;
    }

    mediationQuery = gameObject.AddComponent<ObdeRexQuery>();
    currentConfig = ObdeRexConfig.getDefaultConfig();

    vungleAdsManager = gameObject.AddComponent<BRAROTIAVungleAdsManager>();
    vungleAdsManager.initialize("YOUR_VUNGLE_APP_ID", AdsConstant.VunglePlacement.Values.ToArray());

    // Unity Ads gets no initialize call; it is only added here and registered below.
    unityAdsManager = gameObject.AddComponent<BRAROTIAUnityAdsManager>();

    appLovinAdsManager = gameObject.AddComponent<BRAROTIAAppLovinAdsManager>();
    appLovinAdsManager.initialize("YOUR_APPLOVIN_SDK_KEY", AdsConstant.AppLovinPlacement.Values.ToArray());

    // This order sets no priority: managers are looked up by advertiser id, and the config's
    // advertiser order decides which one is tried first.
    allAdvertiserManagers = new List<BRAROTIAAdvertiserManager>();
    allAdvertiserManagers.Add(vungleAdsManager);
    allAdvertiserManagers.Add(unityAdsManager);
    allAdvertiserManagers.Add(appLovinAdsManager);

    foreach (BRAROTIAAdvertiserManager advertiserManager in allAdvertiserManagers)
    {
      // Routes each manager's statistics through sendMediationEvent, which adds the mediation id
      // and the rule id.
      advertiserManager.eventDelegate = this;
    }

    mopubManager = gameObject.AddComponent<BouncingBallAds.AdManager>();

    // Runs while the defaults are in effect; the fetched config replaces them when the first
    // non-null answer arrives.
    StartCoroutine(fetchMediationConfig());
  }

  private IEnumerator fetchMediationConfig()
  {
    // fetchObdeRexConfig answers null only when the network is unreachable; an HTTP or parse
    // failure yields the default config, which also ends the loop. If a request takes longer than
    // the 15-second wait, the next pass sends another one.
    while (!hasFetchConfig)
    {
      mediationQuery.fetchObdeRexConfig((ObdeRexConfig config) =>
      {
        if (config != null)
        {
          hasFetchConfig = true;
          currentConfig = config;

          // An empty placement list is still kept as the config, so every placement then finds no
          // entry and falls through to mopubManager.
          if (currentConfig.placements.Count == 0)
          {
            sendEmptyMediationEvent();
          }
        }
      });

      yield return new WaitForSeconds(fetchMediationConfigTimeToRetry);
    }
  }

  /// <summary>
  /// Linear scan of the current config: the first match wins, and the result is null when the
  /// placement is absent.
  /// </summary>
  private ObdeRexPlacement mediationPlacementForPlacementId(string placementId)
  {
    List<ObdeRexPlacement> availableMediationPlacements = currentConfig.placements;

    foreach (ObdeRexPlacement config in availableMediationPlacements)
    {
      if (config.placement_id.Equals(placementId))
      {
        return config;
      }
    }

    return null;
  }

  private BRAROTIAAdvertiserManager advertiserManagerForAdvertiserId(string advertiserId)
  {
    foreach (BRAROTIAAdvertiserManager am in allAdvertiserManagers)
    {
      if (am.advertiserId.Equals(advertiserId))
      {
        return am;
      }
    }

    return null;
  }

  // MARK: - Interstitial Actions

  public void disableInterstitial()
  {
    interstitialEnable = false;
  }

  public void allowInterstitial()
  {
    interstitialEnable = true;
  }

  /// <summary>
  /// Checks readiness on a new thread attached to the Java VM, while this coroutine polls every
  /// frame until the thread ends, so completion runs back on the main thread. Every exit from the
  /// thread detaches it first. success is true only when some configured advertiser with a known
  /// manager reports ready, checked in config order.
  /// </summary>
  private IEnumerator validateLoadedState(string placementId, System.Action<bool> completion)
  {
    bool success = false;
    Thread backgroundThread = new Thread(delegate ()
    {
      AndroidJNI.AttachCurrentThread();

      ObdeRexPlacement mediationPlacement = mediationPlacementForPlacementId(placementId);

      if (mediationPlacement == null)
      {
        success = false;

        AndroidJNI.DetachCurrentThread();
        return;
      }

      for (int i = 0; i < mediationPlacement.advertisers.Count; i++)
      {
        BRAROTIAAdvertiserManager am = advertiserManagerForAdvertiserId(mediationPlacement.advertisers[i].advertiser_id);

        if (am == null)
        {
          continue;
        }

        if (am.isReadyToDisplayInterstitial(placementId))
        {
          success = true;

          AndroidJNI.DetachCurrentThread();
          return;
        }
      }

      success = false;

      AndroidJNI.DetachCurrentThread();
      return;
    });
    backgroundThread.Start();

    yield return new WaitUntil(() => !backgroundThread.IsAlive);

    completion(success);
  }

  /// <summary>
  /// A placement in the loading state is left alone; notLoaded prepares; loaded re-checks readiness
  /// and prepares again only when no configured advertiser is still ready.
  /// </summary>
  public void prepareInterstitialAdIfNeeded(string placementId)
  {
    if (placementsLoadingStates[placementId] == ObdeRexPlacementLoadingStates.notLoaded)
    {
      prepareInterstitialAd(placementId);
    }
    else if (placementsLoadingStates[placementId] == ObdeRexPlacementLoadingStates.loaded)
    {
      StartCoroutine(validateLoadedState(placementId, (success) =>
      {
        if (!success)
        {
          prepareInterstitialAd(placementId);
        }
      }));
    }
  }

  private void prepareInterstitialAd(string placementId)
  {
    // Marked loading before anything else, so a second prepareInterstitialAdIfNeeded call during
    // the waterfall is ignored. Only the success branch moves it to loaded; every mopubManager
    // fallback leaves it loading until a display resets it to notLoaded.
    placementsLoadingStates[placementId] = ObdeRexPlacementLoadingStates.loading;

    var prepareMopubAction = new System.Action(() =>
    {
      mopubManager.prepareInterstitialAd(placementId);
    });

    ObdeRexPlacement mediationPlacement = mediationPlacementForPlacementId(placementId);

    if (mediationPlacement == null)
    {
      sendPlacementUnknownEvent(placementId);
      prepareMopubAction();
      return;
    }

    // The waterfall reads advertisers[0] unconditionally, so an empty list must go straight to the
    // fallback.
    if (mediationPlacement.advertisers.Count == 0)
    {
      prepareMopubAction();
      return;
    }

    recursivePrepareInterstitialAd(mediationPlacement, 0, (ObdeRexActionStatus status) =>
    {
      switch (status)
      {
        case ObdeRexActionStatus.fail:
          prepareMopubAction();
          break;
        case ObdeRexActionStatus.success:
          placementsLoadingStates[placementId] = ObdeRexPlacementLoadingStates.loaded;
          break;
      }
    });
  }

  /// <summary>
  /// Tries advertisers in config order, one per call: each completion either ends the chain or
  /// recurses to the next index. Example with [A, B]: A has no manager, so an unknown-advertiser
  /// event is sent and index 1 runs; if B then fails, nextIndex 2 equals Count and the whole chain
  /// reports fail.
  /// </summary>
  private void recursivePrepareInterstitialAd(ObdeRexPlacement mediationPlacement, int index, System.Action<ObdeRexActionStatus> completionAction)
  {
    string mediationPlacementId = mediationPlacement.placement_id;
    List<ObdeRexAdvertiser> allAdvertisers = mediationPlacement.advertisers;

    ObdeRexAdvertiser _mediationAdvertiser = allAdvertisers[index];
    BRAROTIAAdvertiserManager am = advertiserManagerForAdvertiserId(_mediationAdvertiser.advertiser_id);

    var goToNextIndexAction = new System.Action(() =>
    {
      var nextIndex = index + 1;

      if (nextIndex >= allAdvertisers.Count)
      {
        completionAction.Invoke(ObdeRexActionStatus.fail);
        return;
      }

      recursivePrepareInterstitialAd(mediationPlacement, nextIndex, completionAction);
    });

    if (am == null)
    {
      sendAdvertiserUnknownEvent(_mediationAdvertiser.advertiser_id, mediationPlacement.rule_id);
      goToNextIndexAction();
      return;
    }

    am.prepareInterstitialAd(mediationPlacementId, _mediationAdvertiser.interstitial_timeout, (BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus status) =>
    {
      switch (status)
      {
        // loading counts as success, so the placement is marked loaded and no further advertiser
        // is asked; waiting is handled like fail.
        case BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus.loading:
        case BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus.success:
          completionAction.Invoke(ObdeRexActionStatus.success);
          break;
          
        case BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus.fail:
        case BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus.waiting:
          goToNextIndexAction();
          break;
      }
    });
  }

  public void setShowBanner(bool show)
  {
    if (show)
    {
      // Banners always go through mopubManager under one fixed placement name, without consulting
      // the config.
      mopubManager.displayBanner("bannerPlacement");
    }
    else
    {
      mopubManager.hideBanner("bannerPlacement");
    }
  }

  public void reloadBanner()
  {
    mopubManager.recreateBannerIfNeeded();
  }

  // MARK: - Interstitial Ads

  public void displayInterstitial(string placementId, IntersitialClosed intersitialClosedDelegate = null,
      IntersitialDisplayed intersitialDisplayedDelegate = null)
  {
    // When disabled, returns without showing anything and without calling either delegate.
    if (!interstitialEnable)
    {
      return;
    }

    var mopubAction = new System.Action(() =>
    {
      mopubManager.displayInterstitial(placementId, intersitialClosedDelegate, intersitialDisplayedDelegate, false);
      placementsLoadingStates[placementId] = ObdeRexPlacementLoadingStates.notLoaded;
    });

    ObdeRexPlacement mediationPlacement = mediationPlacementForPlacementId(placementId);

    // Unknown placements go straight to the fallback; unlike prepareInterstitialAd, no
    // unknown-placement event is sent here.
    if (mediationPlacement == null)
    {
      mopubAction();
      return;
    }

    List<ObdeRexAdvertiser> availableAdvertisers = mediationPlacement.advertisers;

    bool fallbackOnMopub = true;
    // Shows from the first advertiser in config order that is ready, which need not be the one
    // that prepared the placement. Resetting the state to notLoaded lets the next
    // prepareInterstitialAdIfNeeded start a fresh waterfall.
    for (int i = 0; i < availableAdvertisers.Count; i++)
    {
      BRAROTIAAdvertiserManager am = advertiserManagerForAdvertiserId(availableAdvertisers[i].advertiser_id);

      if (am == null)
      {
        continue;
      }

      if (am.isReadyToDisplayInterstitial(placementId))
      {
        am.displayInterstitial(placementId, intersitialClosedDelegate, intersitialDisplayedDelegate);
        placementsLoadingStates[placementId] = ObdeRexPlacementLoadingStates.notLoaded;
        fallbackOnMopub = false;
        return;
      }
    }

    // Reached only when no advertiser was ready, since a successful display returns from inside
    // the loop.
    if (fallbackOnMopub)
    {
      mopubAction();
    }
  }

  /// <summary>
  /// Not gated by interstitialEnable and touches no loading state: rewarded ads run straight
  /// through the waterfall, and mopubManager shows the ad when every advertiser fails.
  /// </summary>
  public void displayRewardVideoAd(string placementId, RewardAdFinishedWithSuccessDelegate successDelegate, RewardAdFinishedWithFailureDelegate failureDelegate, RewardAdStartDelegate startDelegate = null)
  {
    var displayRewardedMopubAction = new System.Action(() =>
    {
      mopubManager.displayRewardVideoAd(placementId, successDelegate, failureDelegate, startDelegate);
    });

    ObdeRexPlacement mediationPlacement = mediationPlacementForPlacementId(placementId);

    if (mediationPlacement == null)
    {
      sendPlacementUnknownEvent(placementId);
      displayRewardedMopubAction();
      return;
    }

    if (mediationPlacement.advertisers.Count == 0)
    {
      displayRewardedMopubAction();
      return;
    }

    recursiveDisplayRewardVideoAd(mediationPlacement, 0, successDelegate, failureDelegate, startDelegate, (ObdeRexActionStatus status) =>
    {
      switch (status)
      {
        case ObdeRexActionStatus.fail:
          displayRewardedMopubAction();
          break;
        // Nothing more is needed on success: the advertiser has started the ad and reports the
        // reward through the delegates it was given.
        case ObdeRexActionStatus.success:
          break;
      }
    });
  }

  /// <summary>
  /// Same waterfall as recursivePrepareInterstitialAd, but each advertiser both checks and shows;
  /// the first one that starts an ad ends the chain and receives the rewarded_timeout of its config
  /// entry.
  /// </summary>
  private void recursiveDisplayRewardVideoAd(ObdeRexPlacement mediationPlacement, int index, RewardAdFinishedWithSuccessDelegate successDelegate, RewardAdFinishedWithFailureDelegate failureDelegate, RewardAdStartDelegate startDelegate, System.Action<ObdeRexActionStatus> completionAction)
  {
    string mediationPlacementId = mediationPlacement.placement_id;
    List<ObdeRexAdvertiser> allAdvertisers = mediationPlacement.advertisers;

    ObdeRexAdvertiser _mediationAdvertiser = allAdvertisers[index];
    BRAROTIAAdvertiserManager am = advertiserManagerForAdvertiserId(_mediationAdvertiser.advertiser_id);

    var goToNextIndexAction = new System.Action(() =>
    {
      var nextIndex = index + 1;

      if (nextIndex >= allAdvertisers.Count)
      {
        completionAction.Invoke(ObdeRexActionStatus.fail);
        return;
      }

      recursiveDisplayRewardVideoAd(mediationPlacement, nextIndex, successDelegate, failureDelegate, startDelegate, completionAction);
    });

    if (am == null)
    {
      sendAdvertiserUnknownEvent(_mediationAdvertiser.advertiser_id, mediationPlacement.rule_id);
      goToNextIndexAction();
      return;
    }

    am.displayRewardVideoAd(mediationPlacementId, _mediationAdvertiser.rewarded_timeout, successDelegate, failureDelegate, startDelegate, (BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus status) =>
    {
      switch (status)
      {
        case BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus.loading:
        case BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus.success:
          completionAction.Invoke(ObdeRexActionStatus.success);
          break;

        case BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus.fail:
        case BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus.waiting:
          goToNextIndexAction();
          break;
      }
    });
  }

  // MARK: - Statistics

  public void sendMediationEvent(string advertiser, string type, string value, string mediationPlacementId)
  {
    // Called by the advertiser managers; the mediation id and the rule id come from the current
    // config, so events sent before the fetch carry the default config's values.
    mediationQuery.SendMediationEvent(advertiser, type, value, currentConfig.mediation_id, ruleIdforMediationPlacementId(mediationPlacementId));
  }

  private void sendAdvertiserUnknownEvent(string advertiser, string rule_id)
  {
    mediationQuery.SendMediationEvent(advertiser, ObdeRexConstants.Type_Advertiser_Unknown, string.Empty, currentConfig.mediation_id, rule_id);
  }

  private void sendPlacementUnknownEvent(string mediationPlacementId)
  {
    mediationQuery.SendMediationEvent(string.Empty, ObdeRexConstants.Type_Mediation_Placement_Unknown, mediationPlacementId, currentConfig.mediation_id, string.Empty);
  }

  private void sendEmptyMediationEvent()
  {
    // "noid" is the same rule id that ruleIdforMediationPlacementId falls back to.
    mediationQuery.SendMediationEvent(string.Empty, ObdeRexConstants.Type_Empty_Mediation, string.Empty, currentConfig.mediation_id, "noid");
  }

  private string ruleIdforMediationPlacementId(string mediationPlacementId)
  {
    foreach (var placement in currentConfig.placements)
    {
      if (placement.placement_id.Equals(mediationPlacementId))
        return placement.rule_id;
    }

    // Placements absent from the current config are tagged with the fixed rule id "noid".
    return "noid";
  }

  // MARK: - Mopub Statistics

  public void sendMopubMediationEvent(string type, string value, string mopubPlacementId)
  {
    string mediationPlacementId = mediationPlacementIdForMopubPlacementId(mopubPlacementId);

    sendMediationEvent(ObdeRexConstants.Advertiser_Mopub, type, value, mediationPlacementId);
  }

  private string mediationPlacementIdForMopubPlacementId(string mopubPlacementId)
  {
    // Reverse lookup: First throws InvalidOperationException when the id is not a value in the
    // map, and with duplicate values the first key wins.
    return AdsConstant.MopubPlacements.First(x => x.Value.Equals(mopubPlacementId)).Key;
  }


  // MARK: - AdMob Statistics

  public void sendAdmobMediationEvent(string type, string value, string admobPlacementId)
  {
    string mediationPlacementId = mediationPlacementIdForAdmobPlacementId(admobPlacementId);

    sendMediationEvent(ObdeRexConstants.Advertiser_Admob, type, value, mediationPlacementId);
  }

  private string mediationPlacementIdForAdmobPlacementId(string admobPlacementId)
  {
    // Same reverse lookup as for mopub ids, over the AdMob map, with the same exception when no
    // value matches.
    return AdsConstant.AdMobPlacement.First(x => x.Value.Equals(admobPlacementId)).Key;
  }
}
