/*
 * Adapts Unity Ads to the mediation layer's advertiser interface. Each call maps a mediation
 * placement id to a Unity Ads placement id through AdsConstant.UnityAdsPlacements, reads the Unity
 * Ads placement state, reports the outcome as statistics events, and answers through a completion
 * callback or delegates. Preparing an interstitial loads nothing: it only reads the current
 * placement state and reports success when that state is Ready. Ads are shown with
 * Advertisement.Show, whose result callback fires later, when the ad closes, so the displayed
 * event and delegate always run before the closed or reward delegates. The three fill events
 * defined here take the Unity id and map it back to the mediation id before handing the event to
 * eventDelegate.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;

public class BRAROTIAUnityAdsManager : BRAROTIAAdvertiserManager
{
  // MARK: - Life Cycle
  private void Awake()
  {
    // ObdeRexManager matches this id against the advertiser_id entries of the fetched config to
    // pick this manager; it is set in Awake, which Unity runs as soon as AddComponent adds the
    // component.
    advertiserId = ObdeRexConstants.Advertiser_Unity_Ads;
  }

  /// <summary>
  /// Does nothing; ObdeRexManager adds this component without calling initialize on it.
  /// </summary>
  public override void initialize(string appId, string[] placements)
  {
  }

  // MARK: - Ads Actions

  public override void prepareInterstitialAd(string mediationPlacementId, float timeout, System.Action<BRAROTIAAdvertiserCompletionStatus> completionAction)
  {
    // Null for a mediation id with no Unity Ads placement.
    string unityPlacementId = unityAdsPlacementForMediationPlacementId(mediationPlacementId);

    // An unmapped id fails at once, before any request event, and the event carries the mediation
    // id because no Unity id exists.
    if (unityPlacementId == null)
    {
      SendAdNotRequestedUnknownAdvertiserPlacementEvent(mediationPlacementId);
      completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
      return;
    }

    SendAdRequestedEvent(unityPlacementId);

    // Every state answers synchronously and only Ready yields success; Waiting reports fail rather
    // than the waiting status, so ObdeRexManager's waterfall moves on to its next advertiser.
    switch (Advertisement.GetPlacementState(unityPlacementId))
    {
      case PlacementState.Disabled:
        SendAdFilledDisabledEvent(unityPlacementId);
        completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
        break;

      case PlacementState.NotAvailable:
        SendAdFilledNotAvailableEvent(unityPlacementId);
        completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
        break;

      case PlacementState.NoFill:
        SendAdFilledEvent(unityPlacementId, PlacementFillStatus.fail);
        completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
        break;

      case PlacementState.Waiting:
        SendAdFilledWaitingEvent(unityPlacementId);
        completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
        break;

      case PlacementState.Ready:
        SendAdFilledEvent(unityPlacementId, PlacementFillStatus.success);
        completionAction(BRAROTIAAdvertiserCompletionStatus.success);
        break;
    }
  }

  /// <summary>
  /// True only when the mediation id maps to a Unity placement and Unity Ads reports it ready;
  /// unmapped ids return false without sending any event.
  /// </summary>
  public override bool isReadyToDisplayInterstitial(string mediationPlacementId)
  {
    var unityPlacementId = unityAdsPlacementForMediationPlacementId(mediationPlacementId);
    if (unityPlacementId == null)
    {
      return false;
    }

    return Advertisement.IsReady(unityPlacementId);
  }

  public override void displayInterstitial(string mediationPlacementId, IntersitialClosed intersitialClosedDelegate = null,
    IntersitialDisplayed intersitialDisplayedDelegate = null)
  {
    // Returns silently when not ready, so neither delegate is called; passing this check also
    // guarantees that the lookup below is not null.
    if (!isReadyToDisplayInterstitial(mediationPlacementId))
    {
      return;
    }

    string unityPlacementId = unityAdsPlacementForMediationPlacementId(mediationPlacementId);

    ShowOptions options = new ShowOptions
    {
      resultCallback = (ShowResult result) =>
      {
        // Runs when the ad closes, for any result; the completed event is added only for Finished,
        // while the closed delegate runs whether the ad finished, was skipped or failed.
        SendAdDisplayedFromEventEvent(unityPlacementId);

        if (result == ShowResult.Finished)
          SendAdDisplayedFromEventCompletedEvent(unityPlacementId);

        if (intersitialClosedDelegate != null)
          intersitialClosedDelegate(mediationPlacementId);
      }
    };

    Advertisement.Show(unityPlacementId, options);

    // Sent right after Show returns and before the result callback, so the displayed event and
    // delegate come before the closed delegate.
    SendAdDisplayedEvent(unityPlacementId);

    if (intersitialDisplayedDelegate != null)
      intersitialDisplayedDelegate(mediationPlacementId);
  }

  /// <summary>
  /// There is no separate prepare step here: a Ready placement is shown at once, and every other
  /// state fails synchronously so that the caller's waterfall can try the next advertiser.
  /// </summary>
  public override void displayRewardVideoAd(string mediationPlacementId, float timeout, RewardAdFinishedWithSuccessDelegate successDelegate, RewardAdFinishedWithFailureDelegate failureDelegate, RewardAdStartDelegate startDelegate, System.Action<BRAROTIAAdvertiserCompletionStatus> completionAction)
  {
    string unityPlacementId = unityAdsPlacementForMediationPlacementId(mediationPlacementId);

    if (unityPlacementId == null)
    {
      SendAdNotRequestedUnknownAdvertiserPlacementEvent(mediationPlacementId);
      completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
      return;
    }

    SendAdRequestedEvent(unityPlacementId);

    switch (Advertisement.GetPlacementState(unityPlacementId))
    {
      case PlacementState.Disabled:
        SendAdFilledDisabledEvent(unityPlacementId);
        completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
        break;

      case PlacementState.NotAvailable:
        SendAdFilledNotAvailableEvent(unityPlacementId);
        completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
        break;

      case PlacementState.NoFill:
        SendAdFilledEvent(unityPlacementId, PlacementFillStatus.fail);
        completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
        break;

      case PlacementState.Waiting:
        SendAdFilledWaitingEvent(unityPlacementId);
        completionAction(BRAROTIAAdvertiserCompletionStatus.fail);
        break;

      case PlacementState.Ready:

        SendAdFilledEvent(unityPlacementId, PlacementFillStatus.success);

        ShowOptions options = new ShowOptions
        {
          resultCallback = (ShowResult result) =>
          {
            SendAdDisplayedFromEventEvent(unityPlacementId);

            // Finished pays out through successDelegate; Skipped and Failed both go to
            // failureDelegate, so a skipped video never rewards.
            switch (result)
            {
              case ShowResult.Finished:
                SendAdDisplayedFromEventCompletedEvent(unityPlacementId);

                if (successDelegate != null)
                  successDelegate(mediationPlacementId);
                break;

              case ShowResult.Failed:
              case ShowResult.Skipped:

                if (failureDelegate != null)
                  failureDelegate(mediationPlacementId);
                break;
            }
          }
        };

        Advertisement.Show(unityPlacementId, options);

        SendAdDisplayedEvent(unityPlacementId);

        if (startDelegate != null)
          startDelegate(mediationPlacementId);

        // Success here means the ad was started, not that it finished; the reward outcome arrives
        // later through the delegates.
        completionAction(BRAROTIAAdvertiserCompletionStatus.success);

        break;
    }
  }

  public string unityAdsPlacementForMediationPlacementId(string placementId)
  {
    string unityPlacementId;
    // TryGetValue leaves the out value at its default, null, when the key is missing; the callers
    // treat that null as the unknown-placement signal.
    AdsConstant.UnityAdsPlacements.TryGetValue(placementId, out unityPlacementId);
    return unityPlacementId;
  }

  public override string mediationPlacementIdForPlacementId(string placementId)
  {
    // Reverse lookup by value: the first mediation id whose Unity id matches wins, and LINQ First
    // throws InvalidOperationException when none matches.
    return AdsConstant.UnityAdsPlacements.First(x => x.Value.Equals(placementId)).Key;
  }

  // MARK: - Statistics

  public void SendAdFilledNotAvailableEvent(string placementId)
  {
    // Appends a state suffix to the Unity id to form the event value, and tags the event with the
    // mediation id recovered by the reverse lookup so that ObdeRexManager can attach its rule id.
    eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Filled, placementId + ObdeRexConstants.Value_Ad_Filled_Not_Available, mediationPlacementIdForPlacementId(placementId));
  }

  public void SendAdFilledDisabledEvent(string placementId)
  {
    eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Filled, placementId + ObdeRexConstants.Value_Ad_Filled_Disable, mediationPlacementIdForPlacementId(placementId));
  }

  public void SendAdFilledWaitingEvent(string placementId)
  {
    eventDelegate.sendMediationEvent(advertiserId, ObdeRexConstants.Type_Ad_Filled, placementId + ObdeRexConstants.Value_Ad_Filled_Waiting, mediationPlacementIdForPlacementId(placementId));
  }
}
