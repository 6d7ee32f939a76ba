/*
 * Wraps the MoPub plugin behind AdProvider for rewarded videos, interstitials and one bottom
 * banner. Initialize merges the placement-to-ad-unit maps into one lookup and subscribes handlers
 * to MoPubManager's static events, so it must run before any other call. Public calls turn a
 * placement into an ad unit id, then either show an ad that is already loaded or request one and
 * set a pending-intent flag. The load and fail handlers later read that flag. Request, fill and
 * display steps are reported to ObdeRexManager, and outcomes are raised through this class's own
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BouncingBallAds
{
    public class MoPubAdsManager : MonoBehaviour, AdProvider
    {
        /// <summary>
        /// Lets a banner that is hidden while still loading be destroyed by the load handler
        /// instead of shown.
        /// </summary>
        private enum BannerState
        {
            Destroyed,
            Creating,
            Created
        }

        private static float autoRetryLoadDelay = 5f;

        /// <summary>
        /// Automatic interstitial re-requests allowed after a failure or expiry;
        /// prepareInterstitialAd resets the countdown to this value, so with 1 each prepare call
        /// gets at most one retry.
        /// </summary>
        private static int nbInterstitialLoadRetry = 1;

        /// <summary>
        /// Seconds waited before that retry request is sent.
        /// </summary>
        private static float loadRetryDelay = 5f;

        /// <summary>
        /// Placement name to ad unit id for all three ad kinds; keys must be distinct across the
        /// three input maps, because Dictionary.Add throws on a duplicate.
        /// </summary>
        private Dictionary<string, string> _placementsDic;

        /// <summary>
        /// Set when a play call found no loaded video; the loaded handler then plays it.
        /// </summary>
        private bool _showRewardVideoOnceLoaded;

        /// <summary>
        /// Keeps repeated play calls from sending a second request while one is outstanding.
        /// </summary>
        private bool _isRequestingRewardVideo;

        /// <summary>
        /// Set by cancelRewardVideo; blocks deferred playing and every reward result event until
        /// playRewardVideo clears it.
        /// </summary>
        private bool _rewardVideoCanceled;

        /// <summary>
        /// False only between showing a video and receiving its reward; it starts true so a close
        /// with nothing pending reports no failure.
        /// </summary>
        private bool _IsRewardRecieved = true;

        /// <summary>
        /// When true, the next interstitial that loads is shown at once instead of only being
        /// marked ready.
        /// </summary>
        private bool showNextInterstitial;

        /// <summary>
        /// Readiness per ad unit id; a missing key counts as not ready.
        /// </summary>
        private Dictionary<string, bool> _interstitialReady = new Dictionary<string, bool>();

        /// <summary>
        /// The selected placements are what the callbacks report, since MoPub events carry ad unit
        /// ids, not placement names.
        /// </summary>
        private string _selectedInterstitialPlacement;

        private string _selectedVideoRewardPlacement;

        private string _selectedBannerPlacement;

        private BannerState _internalBannerState;

        /// <summary>
        /// A single flag for all ad units, so only one interstitial request is outstanding at a
        /// time.
        /// </summary>
        private bool _isInterstitialLoading;

        private int _interstitialLoadRetryCountdown;

        private Guid adID;

        public event RewardAdFinishedWithSuccessDelegate rewardFinishedSuccessfullyEvent;

        public event RewardAdStartDelegate rewardAdStartEvent;

        public event RewardAdFinishedWithFailureDelegate rewardFinishedWithFailureEvent;

        public event IntersitialClosed intersitialClosed;

        public event IntersitialDisplayed intersitialDisplayed;

        public event IntersitialWillDisplay intersitialWillDisplay;

        public event BannerDisplayed bannerDisplayed;

        public void Initialize(Dictionary<string, string> rewardedVideoIds, Dictionary<string, string> interstialIds, Dictionary<string, string> bannerIds)
        {
            _placementsDic = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> rewardedVideoId in rewardedVideoIds)
            {
                _placementsDic.Add(rewardedVideoId.Key, rewardedVideoId.Value);
            }
            foreach (KeyValuePair<string, string> interstialId in interstialIds)
            {
                _placementsDic.Add(interstialId.Key, interstialId.Value);
            }
            foreach (KeyValuePair<string, string> bannerId in bannerIds)
            {
                _placementsDic.Add(bannerId.Key, bannerId.Value);
            }
            // Each plugin loader receives the ad unit ids, not the placement names.
            MoPub.loadRewardedVideoPluginsForAdUnits(rewardedVideoIds.Values.ToArray());
            MoPub.loadInterstitialPluginsForAdUnits(interstialIds.Values.ToArray());
            MoPub.loadBannerPluginsForAdUnits(bannerIds.Values.ToArray());
            MoPub.initializeRewardedVideo();
            // An expired video is re-requested right away; _isRequestingRewardVideo is not changed
            // here.
            MoPubManager.onRewardedVideoExpiredEvent += delegate (string id)
            {
                MoPub.requestRewardedVideo(id);
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Requested, id, id);
            };
            // Clearing the request flag lets the next play call request again; failure is reported
            // only when not cancelled.
            MoPubManager.onRewardedVideoFailedEvent += delegate (string id)
            {
                _isRequestingRewardVideo = false;
                if (rewardFinishedWithFailureEvent != null && !_rewardVideoCanceled)
                {
                    rewardFinishedWithFailureEvent(_selectedVideoRewardPlacement);
                }
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Filled, id + ObdeRexConstants.Value_Ad_Filled_Fail, id);
            };
            // A video that cannot play reports failure the same way but leaves the request flags
            // as they are.
            MoPubManager.onRewardedVideoFailedToPlayEvent += delegate
            {
                if (rewardFinishedWithFailureEvent != null && !_rewardVideoCanceled)
                {
                    rewardFinishedWithFailureEvent(_selectedVideoRewardPlacement);
                }
            };
            // Setting _IsRewardRecieved keeps waitForEndOfRewardVideoAd from also reporting a
            // failure when the video closes.
            MoPubManager.onRewardedVideoReceivedRewardEvent += delegate (MoPubManager.RewardedVideoData id)
            {
                if (rewardFinishedSuccessfullyEvent != null && !_rewardVideoCanceled)
                {
                    rewardFinishedSuccessfullyEvent(_selectedVideoRewardPlacement);
                }
                _IsRewardRecieved = true;
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Displayed_From_Event_completed, id.adUnitId, id.adUnitId);
            };
            MoPubManager.onRewardedVideoClosedEvent += delegate (string id)
            {
                // The failure check is deferred by half a second so a reward callback arriving
                // after the close can still mark the reward received first.
                StartCoroutine(waitForEndOfRewardVideoAd());
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Displayed_From_Event, id, id);
            };
            MoPubManager.onRewardedVideoLoadedEvent += delegate (string id)
            {
                _isRequestingRewardVideo = false;
                // A play call made before the video was loaded is carried out now, unless it was
                // cancelled meanwhile.
                if (_showRewardVideoOnceLoaded)
                {
                    InternalPlayRewardVideo(_selectedVideoRewardPlacement);
                }
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Filled, id + ObdeRexConstants.Value_Ad_Filled_Success, id);
            };
            // A failed load marks the unit not ready and, while the retry countdown is above zero,
            // schedules another request after loadRetryDelay.
            MoPubManager.onInterstitialFailedEvent += delegate (string id)
            {
                _isInterstitialLoading = false;
                adID = Guid.Empty;
                print("failed");
                _interstitialReady[id] = false;
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Filled, id + ObdeRexConstants.Value_Ad_Filled_Fail, id);
                retryLoadInterstitial(id, loadRetryDelay);
            };
            // Expiry is handled like a failure, but no fill event is reported.
            MoPubManager.onInterstitialExpiredEvent += delegate (string id)
            {
                _isInterstitialLoading = false;
                adID = Guid.Empty;
                print("expired");
                _interstitialReady[id] = false;
                retryLoadInterstitial(id, loadRetryDelay);
            };
            MoPubManager.onInterstitialDismissedEvent += delegate
            {
                // Dismissal is reported for the placement last passed to playInterstitalAd.
                intersitialClosed(_selectedInterstitialPlacement);
            };
            MoPubManager.onInterstitialShownEvent += delegate (string id)
            {
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Displayed_From_Event, id, id);
            };
            MoPubManager.onInterstitialLoadedEvent += delegate (string id)
            {
                _isInterstitialLoading = false;
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Filled, id + ObdeRexConstants.Value_Ad_Filled_Success, id);
                // A play call waiting for this load gets the ad shown now if ObdeRexManager allows
                // interstitials; otherwise the ad stays ready for a later playInterstitalAd.
                if (showNextInterstitial)
                {
                    showNextInterstitial = false;
                    if (ObdeRexManager.instance.interstitialEnable)
                    {
                        adID = Guid.Empty;
                        if (intersitialWillDisplay != null)
                        {
                            intersitialWillDisplay();
                        }
                        MoPub.showInterstitialAd(id);
                        ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Displayed, id, id);
                        // A shown ad is used up, so its unit is no longer ready.
                        _interstitialReady[id] = false;
                        intersitialDisplayed(_selectedInterstitialPlacement);
                    }
                    else
                    {
                        _interstitialReady[id] = true;
                    }
                }
                else
                {
                    _interstitialReady[id] = true;
                }
            };
            MoPubManager.onAdLoadedEvent += delegate (float height)
            {
                // Destroyed here means DisplayBanner(false) ran while the banner was Creating, so
                // the newly loaded banner is removed instead of shown.
                if (_internalBannerState == BannerState.Destroyed)
                {
                    MoPub.destroyBanner(_placementsDic[_selectedBannerPlacement]);
                }
                else
                {
                    _internalBannerState = BannerState.Created;
                    // Uses the placement from the latest DisplayBanner call.
                    MoPub.showBanner(_placementsDic[_selectedBannerPlacement], true);
                    if (bannerDisplayed != null)
                    {
                        bannerDisplayed(_selectedBannerPlacement);
                    }
                }
            };
            MoPubManager.onAdCollapsedEvent += delegate (string id)
            {
            };
            MoPubManager.onAdExpandedEvent += delegate (string id)
            {
            };
            MoPubManager.onAdFailedEvent += delegate (string id)
            {
                // Returning to Destroyed lets the next DisplayBanner(true) create the banner
                // again.
                _internalBannerState = BannerState.Destroyed;
            };
            _internalBannerState = BannerState.Destroyed;
        }

        /// <summary>
        /// Only this public entry clears a cancel; the deferred play from the loaded handler does
        /// not, so cancelling between request and load stops that play.
        /// </summary>
        public void playRewardVideo(string placement)
        {
            _rewardVideoCanceled = false;
            InternalPlayRewardVideo(placement);
        }

        /// <summary>
        /// Example: show (Destroyed→Creating, create sent), hide before load (→Destroyed, no
        /// destroy call), then load arrives and the handler destroys it. A second show while
        /// Creating does nothing and waits for the load handler.
        /// </summary>
        public void DisplayBanner(bool visible, string placement)
        {
            _selectedBannerPlacement = placement;
            string adUnitId = _placementsDic[placement];
            if (!visible)
            {
                BannerState previousBannerState = _internalBannerState;
                _internalBannerState = BannerState.Destroyed;
                // Only an existing banner is destroyed here; one still Creating is destroyed by
                // the load handler.
                if (previousBannerState == BannerState.Created)
                {
                    MoPub.destroyBanner(adUnitId);
                }
            }
            else if (_internalBannerState == BannerState.Created)
            {
                // The second argument is ObdeRexManager's interstitialEnable value.
                MoPub.showBanner(adUnitId, ObdeRexManager.instance.interstitialEnable);
                if (bannerDisplayed != null)
                {
                    bannerDisplayed(_selectedBannerPlacement);
                }
            }
            else if (_internalBannerState != BannerState.Creating)
            {
                _internalBannerState = BannerState.Creating;
                MoPub.createBanner(adUnitId, MoPubAdPosition.BottomCenter);
            }
        }

        /// <summary>
        /// Shared by playRewardVideo and the loaded handler; does nothing after a cancel.
        /// </summary>
        private void InternalPlayRewardVideo(string placement)
        {
            if (!_rewardVideoCanceled)
            {
                _selectedVideoRewardPlacement = placement;
                string adUnitId = _placementsDic[_selectedVideoRewardPlacement];
                // A loaded video is shown now and its reward marked pending; otherwise playing is
                // deferred to the load, and a request is sent only if none is outstanding.
                if (MoPub.hasRewardedVideo(adUnitId))
                {
                    _showRewardVideoOnceLoaded = false;
                    _IsRewardRecieved = false;
                    MoPub.showRewardedVideo(adUnitId);
                    ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Displayed, adUnitId, adUnitId);
                    if (rewardAdStartEvent != null)
                    {
                        rewardAdStartEvent(placement);
                    }
                }
                else
                {
                    _showRewardVideoOnceLoaded = true;
                    if (!_isRequestingRewardVideo)
                    {
                        _isRequestingRewardVideo = true;
                        MoPub.requestRewardedVideo(adUnitId);
                        ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Requested, adUnitId, adUnitId);
                    }
                }
            }
        }

        /// <summary>
        /// Only sets a flag: a showing video keeps playing, but its reward, failure and deferred
        /// play are suppressed.
        /// </summary>
        public void cancelRewardVideo()
        {
            _rewardVideoCanceled = true;
        }

        public void cancelLoadInterstitial()
        {
            // The load itself continues; when it arrives the ad is kept ready instead of shown.
            showNextInterstitial = false;
        }

        /// <summary>
        /// Returns true when shown now or when it will be shown on load; returns false only when
        /// not ready and waitForReady is false, and a load is still prepared.
        /// </summary>
        public bool playInterstitalAd(string placement, bool waitForReady = true)
        {
            _selectedInterstitialPlacement = placement;
            string adUnitId = _placementsDic[placement];
            if (_interstitialReady.ContainsKey(adUnitId) && _interstitialReady[adUnitId])
            {
                adID = Guid.Empty;
                if (intersitialWillDisplay != null)
                {
                    intersitialWillDisplay();
                }
                MoPub.showInterstitialAd(adUnitId);
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Displayed, adUnitId, adUnitId);
                intersitialDisplayed(_selectedInterstitialPlacement);
                _interstitialReady[adUnitId] = false;
                return true;
            }
            prepareInterstitialAd(placement);
            showNextInterstitial = waitForReady;
            return waitForReady;
        }

        public void prepareInterstitialAd(string placement)
        {
            // The indexer throws for an unknown placement, so the null check only covers an id
            // mapped to null.
            string adUnitId = _placementsDic[placement];
            if (adUnitId != null)
            {
                _interstitialLoadRetryCountdown = nbInterstitialLoadRetry;
                StartCoroutine(internalPrepareInterstitialAd(adUnitId, 0f));
            }
        }

        private void retryLoadInterstitial(string id, float delay)
        {
            if (_interstitialLoadRetryCountdown > 0)
            {
                _interstitialLoadRetryCountdown--;
                StartCoroutine(internalPrepareInterstitialAd(id, delay));
            }
        }

        private IEnumerator internalPrepareInterstitialAd(string id, float delay)
        {
            yield return new WaitForSeconds(delay);
            // After the delay, a request is sent only if none is outstanding and this unit is not
            // ready, so repeated prepare calls and retries do not stack requests.
            if (!_isInterstitialLoading && (!_interstitialReady.ContainsKey(id) || !_interstitialReady[id]))
            {
                _isInterstitialLoading = true;
                adID = Guid.NewGuid();
                MoPub.requestInterstitialAd(id, string.Empty);
                ObdeRexManager.instance.sendMopubMediationEvent(ObdeRexConstants.Type_Ad_Requested, id, id);
            }
        }

        public void onInterstitialDisplayed(string adServiceName)
        {
        }

        public void onBannerDisplayed(string adServiceName)
        {
        }

        /// <summary>
        /// Runs after a rewarded video closes: without a reward by then, failure is reported unless
        /// cancelled. The flag is then reset so a later close cannot report again.
        /// </summary>
        private IEnumerator waitForEndOfRewardVideoAd()
        {
            yield return new WaitForSeconds(0.5f);
            if (!_IsRewardRecieved && rewardFinishedWithFailureEvent != null && !_rewardVideoCanceled)
            {
                rewardFinishedWithFailureEvent(_selectedVideoRewardPlacement);
            }
            _IsRewardRecieved = true;
        }
    }
}
