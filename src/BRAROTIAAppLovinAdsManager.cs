/*
 * Drives AppLovin interstitial and rewarded ads for the mediation layer. It maps mediation
 * placement ids to AppLovin ids, starts loads, and turns SDK event strings into completion
 * callbacks and tracking events. Each load request starts a coroutine that polls the SDK once a
 * second and reports a timeout if no ad has arrived. onAppLovinEventReceived advances the same
 * loading-state fields from SDK messages, so whichever reports first settles the load. After a
 * timeout, later interstitial prepare calls are skipped for a doubling number of attempts.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class BRAROTIAAppLovinAdsManager : BRAROTIAAdvertiserManager
{
	
	/// <summary>
	/// Per-format load state. Timeout means the caller has already been told fail, while the SDK
	/// may still deliver the ad later.
	/// </summary>
	enum AppLovinPlacementLoadingState
	{
		NotLoaded,
		Loading,
		Loaded,
		Timeout
	}
	
	private static string interstitialLoadSuccessEvent = "LOADEDINTER";
	private static string interstitialLoadFailEvent = "LOADINTERFAILED";
	private static string interstitialDisplayedEvent = "DISPLAYEDINTER";
	private static string interstitialClosedEvent = "HIDDENINTER";
	
	private static string rewardedVideoLoadSuccessEvent = "LOADEDREWARDED";
	private static string rewardedVideoLoadFailEvent = "LOADREWARDEDFAILED";
	private static string rewardedVideoDisplayedEvent = "DISPLAYEDREWARDED";
	private static string rewardedVideoClosedEvent = "HIDDENREWARDED";
	private static string rewardedVideoApprovedEvent = "REWARDAPPROVED";

	private AppLovinPlacementLoadingState interstitialLoadingState;
	private Action<BRAROTIAAdvertiserCompletionStatus> interstitialLoadingCompletionAction;
	private Coroutine interstitialLoadingRoutine;
	/// <summary>
	/// Countdown of prepare calls left before a real load is started. Each prepare call decrements
	/// it, and a load starts only once it reaches zero or below.
	/// </summary>
	private int interstitialWaitingDisplay;
	/// <summary>
	/// Backoff size. It doubles on each timeout (1, 2, 4, ...) and is copied into
	/// interstitialWaitingDisplay. A success or a failure resets it to appLovinDefaultWaitingToAdd.
	/// </summary>
	private int interstitialWaitingToAdd;
	/// <summary>
	/// Placement id passed to tracking events and delegate calls for the interstitial currently
	/// loading or showing.
	/// </summary>
	private string currentInterstitialPlacement = string.Empty;
	private IntersitialClosed intersitialClosedDelegate;
	private IntersitialDisplayed intersitialDisplayedDelegate;

	private AppLovinPlacementLoadingState rewardedVideoLoadingState;
	private Action<BRAROTIAAdvertiserCompletionStatus> rewardedVideoDisplayCompletionAction;
	private int rewardVideoWaitingDisplay;
	private int rewardVideoWaitingToAdd;
	private string currentRewardedPlacement = string.Empty;
	private Coroutine rewardedVideoLoadingRoutine;
	private RewardAdFinishedWithSuccessDelegate rewardedSuccesDelegate;
	private RewardAdFinishedWithFailureDelegate rewardedFailureDelegate;
	private RewardAdStartDelegate rewardedStartDelegate;
	/// <summary>
	/// Set by the reward-approved event and read when the ad closes. It is cleared at the start of
	/// each rewarded request.
	/// </summary>
	private bool rewardedVideoApproved;


	private int appLovinDefaultWaitingToAdd = 1;
	
	private void Awake()
	{
		// Unity calls Awake when the component is created, so advertiserId is already set by the
		// time initialize runs.
		advertiserId = ObdeRexConstants.Advertiser_App_Lovin;
	}

	public override void initialize(string appId, string[] placements)
	{
		AppLovin.SetSdkKey(appId);
		AppLovin.InitializeSdk();
		// Registers this GameObject, by its name, as the receiver of SDK callbacks.
		AppLovin.SetUnityAdListener(gameObject.name);
		
		interstitialLoadingState = AppLovinPlacementLoadingState.NotLoaded;
		// Starting at 1 lets the first prepare call decrement to 0 and load at once.
		interstitialWaitingDisplay = 1;
		interstitialWaitingToAdd = appLovinDefaultWaitingToAdd;
		
		rewardedVideoLoadingState = AppLovinPlacementLoadingState.NotLoaded;
		rewardVideoWaitingDisplay = 1;
		rewardVideoWaitingToAdd = appLovinDefaultWaitingToAdd;
	}

	/// <summary>
	/// Answers through completionAction, either at once (fail for an unknown placement, loading,
	/// success if an ad is already loaded, waiting while backing off) or later from the load
	/// handler, once an SDK event or the timeout coroutine settles the load.
	/// </summary>
	public override void prepareInterstitialAd(string mediationPlacementId, float timeout,
		Action<BRAROTIAAdvertiserCompletionStatus> completionAction)
	{
		string placementId = applovinAdsPlacementForMediationPlacementId(mediationPlacementId);
		if (placementId == null)
		{
			SendAdNotRequestedUnknownAdvertiserPlacementEvent(mediationPlacementId);
			completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
			return;
		}

		if (interstitialLoadingState == AppLovinPlacementLoadingState.Loading)
		{
			completionAction(BRAROTIAAdvertiserCompletionStatus.loading);
			return;
		}
		
		if (interstitialLoadingState == AppLovinPlacementLoadingState.Loaded &&
		    AppLovin.HasPreloadedInterstitial())
		{
			completionAction(BRAROTIAAdvertiserCompletionStatus.success);
			return;
		}

		// Backoff example: after one timeout the counter is 2, so the next call drops it to 1 and
		// answers waiting, and the call after that drops it to 0 and loads. After a second
		// timeout, four calls are needed.
		interstitialWaitingDisplay -= 1;
		if (interstitialWaitingDisplay > 0)
		{
			SendAdNotRequestedTimeoutEvent(placementId);
			completionAction(BRAROTIAAdvertiserCompletionStatus.waiting);
			return;
		}

		interstitialLoadingState = AppLovinPlacementLoadingState.Loading;
		interstitialLoadingRoutine = StartCoroutine(interstitialTimeoutCheckRoutine(timeout));
		// The load handler calls this stored action later. A newer request replaces it.
		interstitialLoadingCompletionAction = completionAction;
		currentInterstitialPlacement = placementId; 

		AppLovin.PreloadInterstitial();
		
		SendAdRequestedEvent(placementId);
	}

	public override bool isReadyToDisplayInterstitial(string mediationPlacementId)
	{
		string placementId = applovinAdsPlacementForMediationPlacementId(mediationPlacementId);
		if (placementId == null)
		{
			return false;
		}

		// Asks the SDK directly, so this can be true even when interstitialLoadingState is not
		// Loaded.
		return AppLovin.HasPreloadedInterstitial();
	}

	public override void displayInterstitial(string mediationPlacementId,
		IntersitialClosed intersitialClosedDelegate = null, IntersitialDisplayed intersitialDisplayedDelegate = null)
	{
		if (isReadyToDisplayInterstitial(mediationPlacementId))
		{
			string placementId = applovinAdsPlacementForMediationPlacementId(mediationPlacementId);
			if (placementId == null)
			{
				return;
			}

			this.intersitialClosedDelegate = intersitialClosedDelegate;
			this.intersitialDisplayedDelegate = intersitialDisplayedDelegate;
			currentInterstitialPlacement = placementId; 
			AppLovin.ShowInterstitial(placementId);
			// Reset so the next prepare call starts a fresh load instead of reporting the ad just
			// shown as ready.
			interstitialLoadingState = AppLovinPlacementLoadingState.NotLoaded;
			SendAdDisplayedEvent(placementId);
		}
		else if (interstitialLoadingState == AppLovinPlacementLoadingState.Loaded)
		{
			// The SDK no longer holds an ad, so the stale Loaded state is cleared to match.
			interstitialLoadingState = AppLovinPlacementLoadingState.NotLoaded;
		}
	}

	/// <summary>
	/// Loads and shows in one request, with no separate prepare step. The load handler shows the ad
	/// as soon as it is ready and then reports success through completionAction. The reward result
	/// comes later, through the delegates, when the ad closes.
	/// </summary>
	public override void displayRewardVideoAd(string mediationPlacementId, float timeout,
		RewardAdFinishedWithSuccessDelegate successDelegate,
		RewardAdFinishedWithFailureDelegate failureDelegate, RewardAdStartDelegate startDelegate,
		Action<BRAROTIAAdvertiserCompletionStatus> completionAction)
	{
		string placementId = applovinAdsPlacementForMediationPlacementId(mediationPlacementId);
		if (placementId == null)
		{
			SendAdNotRequestedUnknownAdvertiserPlacementEvent(mediationPlacementId);
			completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
			return;
		}

		// Unlike interstitials, no loading or backoff check happens here. Every call starts a new
		// load and replaces the stored delegates and callback.
		rewardedVideoLoadingState = AppLovinPlacementLoadingState.Loading;
		rewardedSuccesDelegate = successDelegate;
		rewardedFailureDelegate = failureDelegate;
		rewardedStartDelegate = startDelegate;
		rewardedVideoApproved = false;
		rewardedVideoLoadingRoutine = StartCoroutine(rewardVideoTimeoutCheckRoutine(timeout));
		rewardedVideoDisplayCompletionAction = completionAction;
		currentRewardedPlacement = placementId; 
		AppLovin.LoadRewardedInterstitial();
		
		SendAdRequestedEvent(placementId);
	}

	/// <summary>
	/// Central result handler for interstitial loads, called by the event handler and by the
	/// timeout coroutine. It updates the counters and state and, for every status except
	/// succesAfterTimeout, calls the stored completion action.
	/// </summary>
	private void onInterstitialPlacementLoadingFinish(PlacementFillStatus status)
	{
		SendAdFilledEvent(currentInterstitialPlacement, status);
		#region Placement Fill Status
		switch (status)
		{
			// Late success: the caller was already told fail at the timeout, so the ad is only
			// marked Loaded for a later prepare or display, with no second callback.
			case PlacementFillStatus.succesAfterTimeout:
				interstitialWaitingDisplay = 1;
				interstitialWaitingToAdd = appLovinDefaultWaitingToAdd;
				interstitialLoadingState = AppLovinPlacementLoadingState.Loaded;
				break;
			case PlacementFillStatus.success:
			case PlacementFillStatus.forceSuccess:
				interstitialWaitingDisplay = 1;
				interstitialWaitingToAdd = appLovinDefaultWaitingToAdd;
				interstitialLoadingState = AppLovinPlacementLoadingState.Loaded;
				interstitialLoadingCompletionAction(BRAROTIAAdvertiserCompletionStatus.success);
				break;
			case PlacementFillStatus.fail:
				interstitialWaitingDisplay = 1;
				interstitialWaitingToAdd = appLovinDefaultWaitingToAdd;
				interstitialLoadingState = AppLovinPlacementLoadingState.NotLoaded;
				interstitialLoadingCompletionAction(BRAROTIAAdvertiserCompletionStatus.fail);
				break;
			case PlacementFillStatus.timeout:
				// Doubles the backoff, 1 to 2 to 4, so each further timeout skips more prepare
				// calls.
				var tmp = 2 * interstitialWaitingToAdd;
				interstitialWaitingToAdd = tmp;
				interstitialWaitingDisplay = tmp;
				interstitialLoadingState = AppLovinPlacementLoadingState.Timeout;
				interstitialLoadingCompletionAction(BRAROTIAAdvertiserCompletionStatus.fail);
				break;
		}
	}
	#endregion

	/// <summary>
	/// Follows the same rules as the interstitial handler, except that a success shows the rewarded
	/// ad at once.
	/// </summary>
	private void onRewardVideoPlacementLoadingFinish(PlacementFillStatus status)
	{
		SendAdFilledEvent(currentRewardedPlacement, status);
		#region Placement Fill Status
		switch (status)
		{
			// A late fill is kept as Loaded but not shown, since the caller has already been told
			// fail.
			case PlacementFillStatus.succesAfterTimeout:
				rewardVideoWaitingDisplay = 1;
				rewardVideoWaitingToAdd = appLovinDefaultWaitingToAdd;
				rewardedVideoLoadingState = AppLovinPlacementLoadingState.Loaded;
				break;
			case PlacementFillStatus.success:
			case PlacementFillStatus.forceSuccess:
				rewardVideoWaitingDisplay = 1;
				rewardVideoWaitingToAdd = appLovinDefaultWaitingToAdd;
				rewardedVideoLoadingState = AppLovinPlacementLoadingState.Loaded;
				AppLovin.ShowRewardedInterstitial();
				SendAdDisplayedEvent(currentRewardedPlacement);
				rewardedVideoDisplayCompletionAction(BRAROTIAAdvertiserCompletionStatus.success);
				break;
			case PlacementFillStatus.fail:
				rewardVideoWaitingDisplay = 1;
				rewardVideoWaitingToAdd = appLovinDefaultWaitingToAdd;
				rewardedVideoLoadingState = AppLovinPlacementLoadingState.NotLoaded;
				rewardedVideoDisplayCompletionAction(BRAROTIAAdvertiserCompletionStatus.fail);
				break;
			case PlacementFillStatus.timeout:
				var tmp = 2 * rewardVideoWaitingToAdd;
				rewardVideoWaitingToAdd = tmp;
				rewardVideoWaitingDisplay = tmp;
				rewardedVideoLoadingState = AppLovinPlacementLoadingState.Timeout;
				rewardedVideoDisplayCompletionAction(BRAROTIAAdvertiserCompletionStatus.fail);
				break;
		}
	}
	#endregion

	private void onInterstitialDisplayed()
	{
		// The delegate may be null because displayInterstitial defaults both delegates to null.
		if (intersitialDisplayedDelegate != null)
			intersitialDisplayedDelegate(currentInterstitialPlacement);
		
		SendAdStartedEvent(currentInterstitialPlacement);
	}

	private void onInterstitialClosed()
	{
		if (intersitialClosedDelegate != null)
			intersitialClosedDelegate(currentInterstitialPlacement);
		
		SendAdDisplayedFromEventEvent(currentInterstitialPlacement);
	}
	
	private void onRewardedVideoDisplayed()
	{
		if(rewardedStartDelegate!=null)
			rewardedStartDelegate(currentRewardedPlacement);
		
		SendAdStartedEvent(currentRewardedPlacement);
	}

	/// <summary>
	/// The result is given on close, not on the reward-approved event: success once the reward was
	/// approved, failure otherwise.
	/// </summary>
	private void onRewardedVideoClosed() {
		SendAdDisplayedEvent(currentRewardedPlacement);
		// At most one delegate runs, chosen by whether the approval event arrived before the
		// close. If the delegate for that outcome is null, nothing runs.
		if(rewardedVideoApproved && rewardedSuccesDelegate!=null)
			rewardedSuccesDelegate(currentRewardedPlacement);
		else if(!rewardedVideoApproved && rewardedFailureDelegate!=null)
			rewardedFailureDelegate(currentRewardedPlacement);
	}

	private void onRewardedApproved()
	{
		// Only records approval. The success delegate waits for the close event.
		rewardedVideoApproved = true;
		SendAdDisplayedFromEventCompletedEvent(currentRewardedPlacement);
	}

	public string applovinAdsPlacementForMediationPlacementId(string placementId)
	{
		// Null for a placement with no AppLovin id.
		string applovinPlacementId;
		AdsConstant.AppLovinPlacement.TryGetValue(placementId, out applovinPlacementId);
		return applovinPlacementId;
	}
	
	public override string mediationPlacementIdForPlacementId(string placementId)
	{
		// Reverse lookup over the map's values. First throws InvalidOperationException when no
		// entry holds this AppLovin id, and with duplicate values the first entry in enumeration
		// order wins.
		return AdsConstant.AppLovinPlacement.First(x => x.Value.Equals(placementId)).Key;
	}

	/// <summary>
	/// Matches SDK event strings by substring. Load results are accepted only while the load is
	/// Loading or Timeout. A load result returns before the display, close and reward checks, while
	/// those checks can all fire for one string.
	/// </summary>
	void onAppLovinEventReceived(string ev)
	{
		if (interstitialLoadingState == AppLovinPlacementLoadingState.Loading ||
		    interstitialLoadingState == AppLovinPlacementLoadingState.Timeout)
		{
			// A failure after the timeout is not reported again: the caller was told fail then.
			if (ev.Contains(interstitialLoadFailEvent))
			{
				if (interstitialLoadingState == AppLovinPlacementLoadingState.Loading)
					onInterstitialPlacementLoadingFinish(PlacementFillStatus.fail);
				return;
			}

			if (ev.Contains(interstitialLoadSuccessEvent))
			{
				// While Loading this is an ordinary success. In Timeout it becomes
				// succesAfterTimeout, so the caller is not called twice.
				onInterstitialPlacementLoadingFinish(interstitialLoadingState == AppLovinPlacementLoadingState.Loading
					? PlacementFillStatus.success
					: PlacementFillStatus.succesAfterTimeout);
				return;
			}
		}

		if (ev.Contains(interstitialDisplayedEvent))
		{
			onInterstitialDisplayed();
		}
		
		if (ev.Contains(interstitialClosedEvent))
		{
			onInterstitialClosed();
		}

		if (rewardedVideoLoadingState == AppLovinPlacementLoadingState.Loading ||
		    rewardedVideoLoadingState == AppLovinPlacementLoadingState.Timeout)
		{
			if (ev.Contains(rewardedVideoLoadFailEvent))
			{
				if (rewardedVideoLoadingState == AppLovinPlacementLoadingState.Loading)
					onRewardVideoPlacementLoadingFinish(PlacementFillStatus.fail);
				return;
			}

			if (ev.Contains(rewardedVideoLoadSuccessEvent))
			{
				onRewardVideoPlacementLoadingFinish(rewardedVideoLoadingState == AppLovinPlacementLoadingState.Loading
					? PlacementFillStatus.success
					: PlacementFillStatus.succesAfterTimeout);
				return;
			}
		}

		if (ev.Contains(rewardedVideoDisplayedEvent))
		{
			onRewardedVideoDisplayed();
		}
		
		if (ev.Contains(rewardedVideoClosedEvent))
		{
			onRewardedVideoClosed();
		}

		if (ev.Contains(rewardedVideoApprovedEvent))
		{
			onRewardedApproved();
		}
	}

	/// <summary>
	/// Waits one second, then polls HasPreloadedInterstitial once a second while the state stays
	/// Loading. A fill found this way is reported as forceSuccess. With timeout 3 it polls at timer
	/// 0, 1, 2 and 3, then timer 4 ends the loop and a timeout is reported about five seconds after
	/// the request.
	/// </summary>
	IEnumerator interstitialTimeoutCheckRoutine(float timeout)
	{
		var timer = 0f;
		var wait = 1f;
		var loadingFinishWithSuccess = false;
		yield return new WaitForSeconds(wait);

		while (timer <= timeout && interstitialLoadingState == AppLovinPlacementLoadingState.Loading)
		{
			if (AppLovin.HasPreloadedInterstitial())
			{
				onInterstitialPlacementLoadingFinish(PlacementFillStatus.forceSuccess);
				loadingFinishWithSuccess = true;
				break;
			}

			timer += wait;
			yield return new WaitForSeconds(wait);
		}

		// The state check skips the timeout report if an SDK event already settled the load during
		// the last wait.
		if (timer >= timeout && interstitialLoadingState == AppLovinPlacementLoadingState.Loading &&
		    !loadingFinishWithSuccess)
		{
			onInterstitialPlacementLoadingFinish(PlacementFillStatus.timeout);
		}

		interstitialLoadingRoutine = null;
	}

	/// <summary>
	/// Uses the same polling as the interstitial routine, checking IsIncentInterstitialReady for
	/// the rewarded ad.
	/// </summary>
	IEnumerator rewardVideoTimeoutCheckRoutine(float timeout)
	{
		var timer = 0f;
		var wait = 1f;
		var loadingFinishWithSuccess = false;
		yield return new WaitForSeconds(wait);
        
		while (timer <= timeout && rewardedVideoLoadingState == AppLovinPlacementLoadingState.Loading)
		{
			if (AppLovin.IsIncentInterstitialReady())
			{
				onRewardVideoPlacementLoadingFinish(PlacementFillStatus.forceSuccess);
				loadingFinishWithSuccess = true;
				break;
			}
        
			timer += wait;
			yield return new WaitForSeconds(wait);
		}
        
		if (timer >= timeout && rewardedVideoLoadingState == AppLovinPlacementLoadingState.Loading &&
		    !loadingFinishWithSuccess)
		{
			onRewardVideoPlacementLoadingFinish(PlacementFillStatus.timeout);
		}
        
		rewardedVideoLoadingRoutine = null;
	}
}
