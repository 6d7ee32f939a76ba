/*
 * Adapts the Vungle SDK to the mediation layer's advertiser interface by keeping per-placement
 * state in dictionaries keyed by Vungle placement id. initialize seeds every dictionary and
 * subscribes to the SDK events. prepareInterstitialAd and displayRewardVideoAd then store a
 * completion action, mark the placement Loading, call Vungle.loadAd and start a timeout coroutine.
 * Whichever comes first ends the load through onInterstitialPlacementLoadingFinish or
 * onRewardVideoPlacementLoadingFinish: the SDK playable event, the coroutine's one-second
 * availability poll, or the timeout. Each timeout doubles a per-placement counter, and that many
 * later requests minus one get "waiting" without loading. The display delegates are single fields,
 * so SDK start and finish events go to whichever delegates the latest display call stored.
 */
using UnityEngine;
using NotificationConstant;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Placement ids read through the dictionary indexers must first have been passed to initialize, or
/// the lookups throw KeyNotFoundException.
/// </summary>
public class BRAROTIAVungleAdsManager : BRAROTIAAdvertiserManager {

    /// <summary>
    /// NotLoaded becomes Loading on a request. Loading becomes Loaded on a fill, NotLoaded on a
    /// failure or Timeout when the coroutine gives up. A Timeout placement becomes Loaded only if a
    /// playable-and-ready event arrives later.
    /// </summary>
    enum VunglePlacementLoadingState {
        NotLoaded,
        Loading,
        Loaded,
        Timeout
    }

    /// <summary>
    /// Stays Unknown until the first request for the placement sets it. The event handlers have no
    /// Unknown case, so events for placements that were never requested are dropped.
    /// </summary>
    enum VunglePlacementKind {
        Unknown,
        Interstitial,
        RewardVideo
    }

    /// <summary>
    /// Each display call overwrites these fields, whatever the placement, and they are invoked by
    /// mediation placement id from the SDK start and finish events.
    /// </summary>
    IntersitialClosed currentIntersitialClosedDelegate;
    IntersitialDisplayed currentIntersitialDisplayedDelegate;
    RewardAdFinishedWithSuccessDelegate currentRewardVideoSuccessDelegate;
    RewardAdFinishedWithFailureDelegate currentRewardVideoFailureDelegate;
    RewardAdStartDelegate currentRewardVideoStartDelegate;

    /// <summary>
    /// Read by the playable event, by both request paths and by the polling loop, which stops as
    /// soon as the state leaves Loading.
    /// </summary>
    Dictionary<string, VunglePlacementLoadingState> vunglePlacementsLoadingStates = new Dictionary<string, VunglePlacementLoadingState>();
    /// <summary>
    /// Cleared when a timeout routine ends.
    /// </summary>
    Dictionary<string, Coroutine> vunglePlacementsloadingRoutines = new Dictionary<string, Coroutine>();

    Dictionary<string, VunglePlacementKind> vunglePlacementsKinds = new Dictionary<string, VunglePlacementKind>();

    /// <summary>
    /// Counts down once per request that reaches the back-off check; a load starts only when it
    /// drops to zero or below.
    /// </summary>
    Dictionary<string, int> vunglePlacementsWaitingDisplay = new Dictionary<string, int>();
    /// <summary>
    /// Back-off size: doubled on each timeout and copied into the countdown. For example 1 becomes
    /// 2, so one request waits and the next loads; a second timeout gives 4, so three requests
    /// wait.
    /// </summary>
    Dictionary<string, int> vunglePlacementsWaitingToAdd = new Dictionary<string, int>();
    /// <summary>
    /// Value both counters return to after any fill or failure, and their starting value; with 1,
    /// the first request loads at once.
    /// </summary>
    int vunglePlacementDefaultWaitingToAdd = 1;

    /// <summary>
    /// Set just before Vungle.loadAd and invoked without a null check by the loading-finish
    /// methods, so a finish status other than succesAfterTimeout needs a stored action.
    /// </summary>
    Dictionary<string,Action<BRAROTIAAdvertiserCompletionStatus>> vunglePlacementsCompletionActions = new Dictionary<string, Action<BRAROTIAAdvertiserCompletionStatus>>();

    void Awake () {
        // Identifies this manager to the base class.
        advertiserId = ObdeRexConstants.Advertiser_Vungle;

    }

    /// <summary>
    /// Calling this more than once adds the SDK event handlers again, so each event would then be
    /// handled once per call.
    /// </summary>
    public override void initialize (string appId, string[] placements) {
        foreach (string vunglePlacementId in placements) {
            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.NotLoaded;
            vunglePlacementsloadingRoutines [vunglePlacementId] = null;
            vunglePlacementsKinds [vunglePlacementId] = VunglePlacementKind.Unknown;
            vunglePlacementsWaitingDisplay [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsWaitingToAdd [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsCompletionActions [vunglePlacementId] = null;
        }

        Vungle.adPlayableEvent += VungleAdPlayableEvent;
        Vungle.onAdStartedEvent += VungleOnAdStartedEvent;
        Vungle.onAdFinishedEvent += VungleOnAdFinishedEvent;

        Vungle.init(appId,placements);
    
    }

    private void VungleAdPlayableEvent(string vunglePlacementId, bool isReady) {

        // Playable events only count while a load is pending, or as a fill after a timeout. Events
        // in other states, and a not-playable one after the timeout, are ignored so that late or
        // repeated events cannot fire a completion twice.
        var loadingState = vunglePlacementsLoadingStates[vunglePlacementId];

        if(loadingState == VunglePlacementLoadingState.Loading || (loadingState == VunglePlacementLoadingState.Timeout && isReady)) {
            PlacementFillStatus status = PlacementFillStatus.fail;
            if(isReady) {
                status = (loadingState == VunglePlacementLoadingState.Timeout) ? PlacementFillStatus.succesAfterTimeout : PlacementFillStatus.success;
            }

            // The status is chosen above: a ready event during Loading gives success, a ready
            // event after Timeout gives succesAfterTimeout, and a not-ready event during Loading
            // gives fail.
            switch(vunglePlacementsKinds[vunglePlacementId]) {
            case VunglePlacementKind.Interstitial:

                onInterstitialPlacementLoadingFinish(vunglePlacementId, status);
                break;

            case VunglePlacementKind.RewardVideo:

                onRewardVideoPlacementLoadingFinish(vunglePlacementId, status);

                break;
            }
        }
    }

    private void VungleOnAdStartedEvent(string vunglePlacementId) {

        // The analytics event is sent before the kind switch, so it is sent even for Unknown
        // placements.
        SendAdStartedEvent(vunglePlacementId);

        switch(vunglePlacementsKinds[vunglePlacementId]) {
        case VunglePlacementKind.Interstitial:

            if(currentIntersitialDisplayedDelegate != null) {
                currentIntersitialDisplayedDelegate(mediationPlacementIdForPlacementId(vunglePlacementId));
            }

            break;
        case VunglePlacementKind.RewardVideo:

            if(currentRewardVideoStartDelegate != null) {
                currentRewardVideoStartDelegate(mediationPlacementIdForPlacementId(vunglePlacementId));
            }

            break;
        }
    }

    private void VungleOnAdFinishedEvent(string vunglePlacementId, AdFinishedEventArgs args) {

        // The displayed event is sent for every finish, and the completed event is added only when
        // the view was watched through.
        SendAdDisplayedFromEventEvent(vunglePlacementId);

        if(args.IsCompletedView) {
            SendAdDisplayedFromEventCompletedEvent(vunglePlacementId);
        }

        switch(vunglePlacementsKinds[vunglePlacementId]) {

        case VunglePlacementKind.Interstitial:

            if(currentIntersitialClosedDelegate != null) {
                currentIntersitialClosedDelegate(mediationPlacementIdForPlacementId(vunglePlacementId));
            }

            break;

        case VunglePlacementKind.RewardVideo:

            if(args.IsCompletedView) {
                if(currentRewardVideoSuccessDelegate != null) {
                    currentRewardVideoSuccessDelegate(mediationPlacementIdForPlacementId(vunglePlacementId));
                }
            } else {
                if(currentRewardVideoFailureDelegate != null) {
                    currentRewardVideoFailureDelegate(mediationPlacementIdForPlacementId(vunglePlacementId));
                }
            }

            // A reward video is marked NotLoaded only once it finishes, while an interstitial is
            // reset right after playAd in displayInterstitial.
            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.NotLoaded;
            break;
        }

    }

    /// <summary>
    /// Answers at once with fail (id unknown), loading (already loading), success (loaded and still
    /// available) or waiting (inside back-off). Otherwise it starts a load, and the completion
    /// action is called later by the loading-finish path.
    /// </summary>
    public override void prepareInterstitialAd (string mediationPlacementId, float timeout, Action<BRAROTIAAdvertiserCompletionStatus> completionAction) {

        string    vunglePlacementId = vunglePlacementForMopubPlacementId(mediationPlacementId);

        if(vunglePlacementId == null) {

            SendAdNotRequestedUnknownAdvertiserPlacementEvent(mediationPlacementId);
            completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
            return;
        }

        if(vunglePlacementsLoadingStates [vunglePlacementId] == VunglePlacementLoadingState.Loading) {
            completionAction(BRAROTIAAdvertiserCompletionStatus.loading);
            return;
        }

        // Both conditions are needed: the state can say Loaded while the SDK no longer has the ad,
        // and in that case the code falls through to a fresh load.
        if(vunglePlacementsLoadingStates [vunglePlacementId] == VunglePlacementLoadingState.Loaded && Vungle.isAdvertAvailable(vunglePlacementId)) {
            completionAction(BRAROTIAAdvertiserCompletionStatus.success);
            return;
        }

        // The decrement happens before the check, so with the default of 1 the count hits 0 and a
        // load starts on the first request.
        vunglePlacementsWaitingDisplay [vunglePlacementId]--;
        if(vunglePlacementsWaitingDisplay [vunglePlacementId] > 0) {
            SendAdNotRequestedTimeoutEvent(vunglePlacementId);
            completionAction(BRAROTIAAdvertiserCompletionStatus.waiting);
            return;
        }

        vunglePlacementsKinds [vunglePlacementId] = VunglePlacementKind.Interstitial;
        vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.Loading;
        // The timeout routine is started before loadAd, so a playable event raised during loadAd
        // already finds the state Loading.
        vunglePlacementsloadingRoutines [vunglePlacementId] = StartCoroutine(interstitialTimeoutCheckRoutine(vunglePlacementId,timeout));

        vunglePlacementsCompletionActions [vunglePlacementId] = completionAction;

        Vungle.loadAd(vunglePlacementId);

        SendAdRequestedEvent(vunglePlacementId);
    }

    public override bool isReadyToDisplayInterstitial (string mediationPlacementId) {

        string vunglePlacementId = vunglePlacementForMopubPlacementId(mediationPlacementId);
        if(vunglePlacementId == null) {
            return false;
        }

        return Vungle.isAdvertAvailable(vunglePlacementId);
    }

    /// <summary>
    /// Plays only when the SDK reports an ad; otherwise nothing is shown and no delegate is called.
    /// </summary>
    public override void displayInterstitial (string mediationPlacementId, IntersitialClosed intersitialClosedDelegate = null, IntersitialDisplayed intersitialDisplayedDelegate = null) {

        string vunglePlacementId = vunglePlacementForMopubPlacementId(mediationPlacementId);

        if(isReadyToDisplayInterstitial(mediationPlacementId)) {

            currentIntersitialClosedDelegate = intersitialClosedDelegate;
            currentIntersitialDisplayedDelegate = intersitialDisplayedDelegate;

            Vungle.playAd(vunglePlacementId);

            // Reset right after playAd, so the next prepareInterstitialAd starts a new load
            // instead of reporting success on the ad just shown.
            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.NotLoaded;

            SendAdDisplayedEvent(vunglePlacementId);

        } else {
            // The null check is needed because isReadyToDisplayInterstitial is false for an
            // unknown id, and a null dictionary key would throw. A Loaded state the SDK no longer
            // backs is reset so it stops claiming a fill.
            if(vunglePlacementId != null && vunglePlacementsLoadingStates [vunglePlacementId] == VunglePlacementLoadingState.Loaded) {
                vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.NotLoaded;
            }
        }
    }


    /// <summary>
    /// Unlike the interstitial path this never reports an already-loaded ad. Each call that passes
    /// the back-off loads again, and a success in onRewardVideoPlacementLoadingFinish plays the ad
    /// immediately.
    /// </summary>
    public override void displayRewardVideoAd (string mediationPlacementId, float timeout, RewardAdFinishedWithSuccessDelegate successDelegate, RewardAdFinishedWithFailureDelegate failureDelegate, RewardAdStartDelegate startDelegate, Action<BRAROTIAAdvertiserCompletionStatus> completionAction) {

        string vunglePlacementId = vunglePlacementForMopubPlacementId(mediationPlacementId);

        if(vunglePlacementId == null) {

            SendAdNotRequestedUnknownAdvertiserPlacementEvent(mediationPlacementId);
            completionAction(BRAROTIAAdvertiserCompletionStatus.fail);

            return;
        }

        if(vunglePlacementsLoadingStates [vunglePlacementId] == VunglePlacementLoadingState.Loading) {
            completionAction(BRAROTIAAdvertiserCompletionStatus.loading);
            return;
        }

        vunglePlacementsWaitingDisplay [vunglePlacementId]--;
        if(vunglePlacementsWaitingDisplay [vunglePlacementId] > 0) {
            SendAdNotRequestedTimeoutEvent(vunglePlacementId);
            completionAction(BRAROTIAAdvertiserCompletionStatus.waiting);
            return;
        }


        vunglePlacementsKinds [vunglePlacementId] = VunglePlacementKind.RewardVideo;
        vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.Loading;

        // Stored only after the back-off checks, so a call that returns early keeps the previous
        // display's delegates.
        currentRewardVideoSuccessDelegate = successDelegate;
        currentRewardVideoFailureDelegate = failureDelegate;
        currentRewardVideoStartDelegate = startDelegate;

        vunglePlacementsloadingRoutines [vunglePlacementId] = StartCoroutine(rewardVideoTimeoutCheckRoutine(vunglePlacementId,timeout));
        vunglePlacementsCompletionActions [vunglePlacementId] = completionAction;

        Vungle.loadAd(vunglePlacementId);

        SendAdRequestedEvent(vunglePlacementId);
    }

    /// <summary>
    /// Looks up the mediation id to Vungle id table: null for a key that is not in the table.
    /// </summary>
    public string vunglePlacementForMopubPlacementId(string placementId) {
        string vunglePlacementId;
        AdsConstant.VunglePlacement.TryGetValue(placementId, out vunglePlacementId);
        return vunglePlacementId;
    }

    /// <summary>
    /// Reverse lookup by linear scan over the same table. First throws InvalidOperationException
    /// when no entry has this Vungle id, and when several keys share the id it returns the first in
    /// enumeration order.
    /// </summary>
    public override string mediationPlacementIdForPlacementId (string placementId) {
        return AdsConstant.VunglePlacement.First(x => x.Value.Equals(placementId)).Key;
    }

    /// <summary>
    /// Every status except timeout resets the back-off counters to the default.
    /// </summary>
    private void onInterstitialPlacementLoadingFinish(string vunglePlacementId, PlacementFillStatus status) {
        
        SendAdFilledEvent(vunglePlacementId, status);

        switch(status) {
        // The completion was already called with fail when the timeout fired, so this late fill
        // only marks the placement Loaded for a later prepare to report as success.
        case PlacementFillStatus.succesAfterTimeout:

            vunglePlacementsWaitingDisplay [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsWaitingToAdd [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;

            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.Loaded;
            break;

        case PlacementFillStatus.success:
        case PlacementFillStatus.forceSuccess:
            
            vunglePlacementsWaitingDisplay [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsWaitingToAdd [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.Loaded;

            vunglePlacementsCompletionActions [vunglePlacementId](BRAROTIAAdvertiserCompletionStatus.success);

            break;

        case PlacementFillStatus.fail: 

            vunglePlacementsWaitingDisplay [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsWaitingToAdd [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;

            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.NotLoaded;

            vunglePlacementsCompletionActions [vunglePlacementId](BRAROTIAAdvertiserCompletionStatus.fail);

            break;

        // Doubles the back-off, for example 2 becomes 4, and moves the state to Timeout, so only a
        // later ready playable event can still mark the placement Loaded.
        case PlacementFillStatus.timeout:

            var newValue = 2 * vunglePlacementsWaitingToAdd [vunglePlacementId];

            vunglePlacementsWaitingToAdd [vunglePlacementId] = newValue;
            vunglePlacementsWaitingDisplay [vunglePlacementId] = newValue;

            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.Timeout;

            vunglePlacementsCompletionActions [vunglePlacementId](BRAROTIAAdvertiserCompletionStatus.fail);

            break;
        }

    }

    /// <summary>
    /// Same transitions as the interstitial version, except that a success or forced success plays
    /// the ad here, because the reward video request both loads and shows.
    /// </summary>
    private void onRewardVideoPlacementLoadingFinish(string vunglePlacementId, PlacementFillStatus status) {

        SendAdFilledEvent(vunglePlacementId, status);

        switch(status) {
        case PlacementFillStatus.succesAfterTimeout:

            vunglePlacementsWaitingDisplay [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsWaitingToAdd [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;

            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.Loaded;

            break;

        case PlacementFillStatus.success:
        case PlacementFillStatus.forceSuccess:

            vunglePlacementsWaitingDisplay [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsWaitingToAdd [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;

            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.Loaded;

            // Played before the completion action runs, so the caller hears success after playback
            // has been asked for.
            Vungle.playAd(vunglePlacementId);

            SendAdDisplayedEvent(vunglePlacementId);

            vunglePlacementsCompletionActions [vunglePlacementId](BRAROTIAAdvertiserCompletionStatus.success);

            break;

        case PlacementFillStatus.fail: 

            vunglePlacementsWaitingDisplay [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;
            vunglePlacementsWaitingToAdd [vunglePlacementId] = vunglePlacementDefaultWaitingToAdd;

            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.NotLoaded;

            vunglePlacementsCompletionActions [vunglePlacementId](BRAROTIAAdvertiserCompletionStatus.fail);

            break;

        case PlacementFillStatus.timeout:

            var newValue = 2 * vunglePlacementsWaitingToAdd [vunglePlacementId];

            vunglePlacementsWaitingToAdd [vunglePlacementId] = newValue;
            vunglePlacementsWaitingDisplay [vunglePlacementId] = newValue;

            vunglePlacementsLoadingStates [vunglePlacementId] = VunglePlacementLoadingState.Timeout;

            vunglePlacementsCompletionActions [vunglePlacementId](BRAROTIAAdvertiserCompletionStatus.fail);

            break;
        }

    }

    IEnumerator interstitialTimeoutCheckRoutine(string vunglePlacementId, float timeout) {
        // Runs the shared poll as a nested coroutine and clears the routine entry only after it
        // ends, whether by fill, state change or timeout.
        yield return timeoutLoadingCheckRoutine(vunglePlacementId,timeout,delegate() {
            onInterstitialPlacementLoadingFinish(vunglePlacementId,PlacementFillStatus.timeout);
        }
        );

        vunglePlacementsloadingRoutines [vunglePlacementId] = null;

    }

    IEnumerator rewardVideoTimeoutCheckRoutine(string vunglePlacementId, float timeout) {

        yield return timeoutLoadingCheckRoutine(vunglePlacementId,timeout,delegate() {
            onRewardVideoPlacementLoadingFinish(vunglePlacementId,PlacementFillStatus.timeout);
        }
        );

        vunglePlacementsloadingRoutines [vunglePlacementId] = null;

    }

    /// <summary>
    /// Waits one second, then checks about once a second while the placement is still Loading. For
    /// timeout 3 the checks run with timer 0, 1, 2 and 3, the loop exits with timer 4, and the
    /// timeout fires about 5 seconds after the start. With timeout 0, one check runs and the
    /// timeout fires about 2 seconds in.
    /// </summary>
    IEnumerator timeoutLoadingCheckRoutine(string vunglePlacementId, float timeout, Action timeoutAction) {
        float timer = 0.0f;
        float wait = 1.0f;

        bool loadingFinishWithSuccess = false;

        yield return new WaitForSeconds(wait);

        while(timer <= timeout && vunglePlacementsLoadingStates [vunglePlacementId] == VunglePlacementLoadingState.Loading) {
            // Polling catches an ad that becomes available without a playable event arriving while
            // Loading, and reports it as forceSuccess.
            if(Vungle.isAdvertAvailable(vunglePlacementId)) {
                if(vunglePlacementsKinds [vunglePlacementId] == VunglePlacementKind.RewardVideo) {
                    onRewardVideoPlacementLoadingFinish(vunglePlacementId, PlacementFillStatus.forceSuccess);
                } else {
                    onInterstitialPlacementLoadingFinish(vunglePlacementId, PlacementFillStatus.forceSuccess);
                }

                loadingFinishWithSuccess = true;
                break;
            }

            timer += wait;
            yield return new WaitForSeconds(wait);
        }

        // The state check stops a timeout after a playable event or a forced success has already
        // ended the load. The flag also guards the forced-success exit.
        if(timer >= timeout && vunglePlacementsLoadingStates [vunglePlacementId] == VunglePlacementLoadingState.Loading && !loadingFinishWithSuccess) {
            timeoutAction();
        }
    }
}
