/*
 * Adapts AdMob's shared rewarded-video instance to the AdProvider interface. Callers pass a
 * logical placement key, which is mapped to an AdMob ad unit id through the dictionary copied in
 * Initialize. playRewardVideo shows an ad that is already loaded; otherwise it requests one and
 * sets a flag, so the loaded callback calls playRewardVideo again to show it. Two cancel flags
 * suppress that automatic show and the outcome events. Every AdMob callback also reports a
 * mediation event to ObdeRexManager, which requires Initialize before playRewardVideo, and only
 * one placement is tracked at a time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;

namespace BouncingBallAds
{
public class AdMobAdManager : MonoBehaviour, AdProvider
{
        Dictionary<string,string> placementsDic;

        /// <summary>
        /// Logical key, reported back in the outcome events.
        /// </summary>
        string _currentPlacement;
        /// <summary>
        /// AdMob ad unit id, used for the analytics events; it stays null until the first play,
        /// which is why every callback checks it.
        /// </summary>
        string _currentInternalPlacement;

        /// <summary>
        /// Set when playRewardVideo has to request a load; cancelLoadRewardVideo clears it.
        /// </summary>
        bool _showRewardVideoOnceLoaded;
        /// <summary>
        /// Reset by each playRewardVideo and set by cancelRewardVideo; while set it blocks the
        /// automatic show and both outcome events.
        /// </summary>
        bool _rewardVideoCanceled;


        private RewardBasedVideoAd _rewardBasedVideoAd ;

	 public event RewardAdFinishedWithSuccessDelegate rewardFinishedSuccessfullyEvent;
	 public event  RewardAdStartDelegate rewardAdStartEvent;   
	 public event  RewardAdFinishedWithFailureDelegate rewardFinishedWithFailureEvent;




	public void Initialize( Dictionary<string,string>placements ) 
	{
        // Copying means later edits to the caller's dictionary do not change the lookups.
        placementsDic=new Dictionary<string, string>(placements);


        _rewardBasedVideoAd = RewardBasedVideoAd.Instance;
        // Handlers go on the shared instance before any LoadAd, so the load outcome reaches this
        // class.
        _rewardBasedVideoAd.OnAdLoaded += OnRewardVideoLoaded;
        _rewardBasedVideoAd.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
        _rewardBasedVideoAd.OnAdRewarded += OnRewardVideoSuccess;
        _rewardBasedVideoAd.OnAdClosed += OnRewardVideoClose;
        _rewardBasedVideoAd.OnAdStarted += OnRewardVideoStarted;





	}


	public void playRewardVideo(string placement)
	{

        _rewardVideoCanceled = false;
        _currentPlacement = placement;

        // Throws KeyNotFoundException for a key that is not in the dictionary, before any state
        // beyond the two fields above has changed.
        string admobPlacement= placementsDic[placement];
        _currentInternalPlacement = admobPlacement;


        if(_rewardBasedVideoAd.IsLoaded())
        {

            _rewardBasedVideoAd.Show();

            // Raised right after Show, separately from AdMob's own started callback, which only
            // feeds analytics.
            if (rewardAdStartEvent != null)
                rewardAdStartEvent(placement);

        }
        else
            {
                _showRewardVideoOnceLoaded = true;
                
                // Create an empty ad request.
                AdRequest request = new AdRequest.Builder().Build();

                // The ad unit id is passed both as the event value and as the placement.
                ObdeRexManager.instance.sendAdmobMediationEvent(ObdeRexConstants.Type_Ad_Requested, admobPlacement, admobPlacement);
                
                // Load the rewarded video ad with the request.
                _rewardBasedVideoAd.LoadAd(request, admobPlacement);
            }	


	}

    public void cancelLoadRewardVideo()
    {
        _showRewardVideoOnceLoaded = false;
    }



	private void OnRewardVideoLoaded(
			object sender,
            System.EventArgs args)
	{
		    
            if(_currentInternalPlacement!=null)
                ObdeRexManager.instance.sendAdmobMediationEvent(ObdeRexConstants.Type_Ad_Filled,_currentInternalPlacement+ObdeRexConstants.Value_Ad_Filled_Success,_currentInternalPlacement);

            if (_showRewardVideoOnceLoaded && !_rewardVideoCanceled)
            {
                // The ad is now loaded, so this re-entry takes the Show branch and raises the
                // start event.
                playRewardVideo(_currentPlacement);
            }  

    }

	private void OnRewardVideoFailedToLoad(
			object sender,
			AdFailedToLoadEventArgs args)
	{

            if(_currentInternalPlacement!=null)
                ObdeRexManager.instance.sendAdmobMediationEvent(ObdeRexConstants.Type_Ad_Filled,_currentInternalPlacement+ObdeRexConstants.Value_Ad_Filled_Fail,_currentInternalPlacement);


        // No retry follows; the caller gets the logical key and decides what to do.
        if (rewardFinishedWithFailureEvent != null && !_rewardVideoCanceled)
            rewardFinishedWithFailureEvent(_currentPlacement);


	}

    private void OnRewardVideoSuccess(object sender, Reward reward)
	{

       
        if(_currentInternalPlacement!=null)
            ObdeRexManager.instance.sendAdmobMediationEvent(ObdeRexConstants.Type_Ad_Displayed_From_Event_completed,_currentInternalPlacement,_currentInternalPlacement);


        if (rewardFinishedSuccessfullyEvent != null && !_rewardVideoCanceled)
            rewardFinishedSuccessfullyEvent(_currentPlacement);


    }

    private void OnRewardVideoClose(
            object sender,
            System.EventArgs args)
    {
        // Closing only reports analytics; callers learn the outcome from the rewarded or failed
        // callbacks, so a close without a reward raises neither event.
        if (_currentInternalPlacement != null)
            ObdeRexManager.instance.sendAdmobMediationEvent(ObdeRexConstants.Type_Ad_Displayed_From_Event, _currentInternalPlacement, _currentInternalPlacement);
    }

    private void OnRewardVideoStarted(
            object sender,
            System.EventArgs args)
    {
        if (_currentInternalPlacement != null)
            ObdeRexManager.instance.sendAdmobMediationEvent(ObdeRexConstants.Type_Ad_Started_Event, _currentInternalPlacement, _currentInternalPlacement);

    }


    public void cancelRewardVideo()
    {
        _rewardVideoCanceled = true;
    }


  }
}
