/*
 * Base component for one ad network: subclasses implement initialization, interstitial preparation
 * and display, and reward video display, reporting outcomes through completion callbacks and
 * delegates. The shared Send methods report each ad lifecycle step by calling
 * eventDelegate.sendMediationEvent with advertiserId, an event type constant, a placement id, and
 * the network's id for that placement from mediationPlacementIdForPlacementId. Both eventDelegate
 * and advertiserId are set from outside, and eventDelegate must be assigned before any Send method
 * runs, since each one dereferences it unchecked.
 */
using UnityEngine;
using System;

public abstract class BRAROTIAAdvertiserManager : MonoBehaviour
{
	/// <summary>
	/// Sent as the first argument of every mediation event, and stays empty unless assigned.
	/// </summary>
	public string advertiserId = string.Empty;
	/// <summary>
	/// Value type of the completionAction callbacks taken by prepareInterstitialAd and
	/// displayRewardVideoAd.
	/// </summary>
	public enum BRAROTIAAdvertiserCompletionStatus
	{
		fail = 0,
		loading = 1,
		waiting = 2,
		success = 3,
	}
	
	/// <summary>
	/// Receiver of all events; if it is null, every Send method throws NullReferenceException.
	/// </summary>
	public BRAROTIAAdvertiserManagerEventDelegate eventDelegate;

	public abstract void initialize (string appId, string[] placements);

	/// <summary>
	/// Maps an app placement id to the network's own id for it, and subclasses override it. The
	/// base returns string.Empty, so events from a subclass that does not override it carry an
	/// empty mediation id.
	/// </summary>
	public virtual string mediationPlacementIdForPlacementId (string placementId)
	{
		return string.Empty;
	
	}
	
	public abstract void prepareInterstitialAd (string mediationPlacementId, float timeout, Action<BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus> completionAction);

	public abstract bool isReadyToDisplayInterstitial (string mediationPlacementId);
	public abstract void displayInterstitial(string mediationPlacementId, IntersitialClosed intersitialClosedDelegate = null, IntersitialDisplayed intersitialDisplayedDelegate = null); 
	public abstract void displayRewardVideoAd(string mediationPlacementId, float timeout, RewardAdFinishedWithSuccessDelegate successDelegate, RewardAdFinishedWithFailureDelegate failureDelegate, RewardAdStartDelegate startDelegate, Action<BRAROTIAAdvertiserManager.BRAROTIAAdvertiserCompletionStatus> completionAction); 
	
	/// <summary>
	/// Chooses which suffix constant SendAdFilledEvent appends to the placement id.
	/// </summary>
	public enum PlacementFillStatus
	{
		success = 0,
		fail = 1,
		timeout = 2,
		forceSuccess = 3,
		succesAfterTimeout = 4,
	}
	
	public void SendAdRequestedEvent (string placementId)
	{
		eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Requested, placementId, mediationPlacementIdForPlacementId(placementId));
	}

	/// <summary>
	/// Sends one Type_Ad_Filled event whose third argument is the placement id with the status
	/// suffix appended, while the mediation id is still looked up from the bare placementId. A
	/// value outside the five named members reaches default and sends nothing.
	/// </summary>
	public void SendAdFilledEvent (string placementId, BRAROTIAAdvertiserManager.PlacementFillStatus status)
	{
		switch (status) {
		case BRAROTIAAdvertiserManager.PlacementFillStatus.success:
			eventDelegate.sendMediationEvent (advertiserId, ObdeRexConstants.Type_Ad_Filled, placementId + ObdeRexConstants.Value_Ad_Filled_Success, mediationPlacementIdForPlacementId (placementId));
			break;
		case BRAROTIAAdvertiserManager.PlacementFillStatus.forceSuccess:
			eventDelegate.sendMediationEvent (advertiserId, ObdeRexConstants.Type_Ad_Filled, placementId + ObdeRexConstants.Value_Ad_Filled_Force_Succes, mediationPlacementIdForPlacementId (placementId));
			break;
		case BRAROTIAAdvertiserManager.PlacementFillStatus.fail:
			eventDelegate.sendMediationEvent (advertiserId, ObdeRexConstants.Type_Ad_Filled, placementId + ObdeRexConstants.Value_Ad_Filled_Fail, mediationPlacementIdForPlacementId (placementId));
			break;
		case BRAROTIAAdvertiserManager.PlacementFillStatus.timeout:
			eventDelegate.sendMediationEvent (advertiserId, ObdeRexConstants.Type_Ad_Filled, placementId + ObdeRexConstants.Value_Ad_Filled_Timeout, mediationPlacementIdForPlacementId (placementId));
			break;
		case BRAROTIAAdvertiserManager.PlacementFillStatus.succesAfterTimeout:
			eventDelegate.sendMediationEvent (advertiserId, ObdeRexConstants.Type_Ad_Filled, placementId + ObdeRexConstants.Value_Ad_Filled_Success_After_Timeout, mediationPlacementIdForPlacementId (placementId));
			break;
		default:
			break;
		}
	}

	public void SendAdDisplayedEvent (string placementId)
	{
		eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Displayed, placementId, mediationPlacementIdForPlacementId(placementId));
	}
	
	public void SendAdDisplayedFromEventEvent (string placementId)
	{
		eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Displayed_From_Event, placementId, mediationPlacementIdForPlacementId(placementId));
	}
	
	public void SendAdDisplayedFromEventCompletedEvent (string placementId)
	{
		eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Displayed_From_Event_completed, placementId, mediationPlacementIdForPlacementId(placementId));
	}
	
	public void SendAdStartedEvent (string placementId)
	{
		eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Started_Event, placementId, mediationPlacementIdForPlacementId(placementId));
	}

	public void SendAdNotRequestedTimeoutEvent (string placementId)
	{
		eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Not_Requested_Timeout, placementId, mediationPlacementIdForPlacementId(placementId));
	}

	/// <summary>
	/// Takes the network's id directly and sends it as both the placement and the mediation id,
	/// with no lookup through mediationPlacementIdForPlacementId.
	/// </summary>
	public void SendAdNotRequestedUnknownAdvertiserPlacementEvent (string mediationPlacementId)
	{
		eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Not_Requested_Unknown_Advertiser_Placement, mediationPlacementId, mediationPlacementId);
	}
}
