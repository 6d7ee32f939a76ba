/*
 * Plays reward videos, interstitials and banners through ad-provider components it adds to its own
 * GameObject. Reward videos rotate between two providers. The current index picks one, and every
 * start, failure or timeout moves to the next and writes the index to a file. A failed request
 * retries on the next provider until each has been tried once, then calls the caller's failure
 * delegate. A ten-second coroutine bounds the whole request. Interstitials and banners always use
 * the MoPub component, and recreateBannerIfNeeded reshows a banner that has been visible past a
 * threshold.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BouncingBallAds
{
    [System.Serializable]
    public class AdsPersistentData
    {
        /// <summary>
        /// Stays -1 only until initialize, which sets a random valid index each time the component
        /// wakes and replaces any value loaded from the file.
        /// </summary>
        public int currentAdProviderIndex = -1;

        /// <summary>
        /// Returns a new object with index -1 when no file exists yet, otherwise the saved object.
        /// </summary>
        public static AdsPersistentData loadFromFile()
        {
            if (File.Exists(Application.persistentDataPath + "/adsData.dat"))
            {
                BinaryFormatter bf = new BinaryFormatter();
                using (FileStream file = File.Open(Application.persistentDataPath + "/adsData.dat", FileMode.Open))
                {
                    AdsPersistentData data = (AdsPersistentData)bf.Deserialize(file);
                    return data;
                }
            }
            else
            {
                return new AdsPersistentData();
            }
        }

        public void saveToFile()
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Create(Application.persistentDataPath + "/adsData.dat"))
            {
                bf.Serialize(file, this);
            }
        }

    }
	
	public class AdManager : MonoBehaviour 
	{
		public bool inhibitInterstitials;

        private AdsPersistentData persistentData;

        private List<AdProvider> _AdProviders;

        private MoPubAdsManager interstitialManager;
        private MoPubAdsManager bannerManager;

        /// <summary>
        /// Seconds the banner must have been shown before recreateBannerIfNeeded hides and shows it
        /// again; BannerRecreateTimer counts up in Update only while BannerRecreateTimerEnabled is
        /// set.
        /// </summary>
        private float BannerRecreateTimerThreshold = 30;
        private float BannerRecreateTimer;
        private bool BannerRecreateTimerEnabled;

        private List<string> placement;

        //countCallForReward
        private int _consecutiveCallForRewardVideo;
        /// <summary>
        /// Kept so a failure callback can retry the same placement on the next provider.
        /// </summary>
        private string _currentVideoRewardPlacement;

        // Callback events
        private RewardAdFinishedWithFailureDelegate _currentRewardVideoFailureDelegate;
        private RewardAdFinishedWithSuccessDelegate _currentRewardVideoSuccessDelegate;
        private RewardAdStartDelegate _currentRewardVideoStartDelegate;

        private IntersitialDisplayed _currentInterstitialDisplayDelegate;
        private IntersitialClosed _currentInterstitialCloseDelegate;

        public event IntersitialWillDisplay interstitialWillDisplay;


        public float TimeSpentInGame { get; set; }

        void Awake()
		{
            // The data must be loaded before initialize, which writes the provider index into it.
            persistentData = AdsPersistentData.loadFromFile();
           
            initialize();
        }

        void Update()
        {
            if (BannerRecreateTimerEnabled)
            {
                BannerRecreateTimer += Time.deltaTime;
            }

        }

        /// <summary>
        /// Update only counts time; recreation happens only when this is called. With threshold 30,
        /// a banner shown for 31 s is hidden and redisplayed, and the timer restarts at 0.
        /// hideBanner stops the counting but does not reset the timer.
        /// </summary>
        public void recreateBannerIfNeeded(){
            if (BannerRecreateTimer > BannerRecreateTimerThreshold)
            {
                bannerManager.DisplayBanner(false, "bannerPlacement");
                bannerManager.DisplayBanner(true, "bannerPlacement");
                BannerRecreateTimer = 0;
            }
        }

        void initialize()
        {
            MoPubAdsManager mopubManager = gameObject.AddComponent<MoPubAdsManager>();


            AdMobAdManager adMobManager = gameObject.AddComponent<AdMobAdManager>();

            mopubManager.Initialize(new Dictionary<string, string>(AdsConstant.MopubRewardedVideoPlacements), new Dictionary<string, string>(AdsConstant.MopubInterstitialPlacements), new Dictionary<string, string>(AdsConstant.MopubBannerPlacements));


            adMobManager.Initialize(new Dictionary<string, string>(AdsConstant.AdMobPlacement));

            interstitialManager = mopubManager;
            interstitialManager.intersitialDisplayed += InternalInterstitialDisplayed;
            interstitialManager.intersitialWillDisplay += InternalIntersitialWillDisplay;
            interstitialManager.intersitialClosed += InternalInterstitialClosed;

            bannerManager = mopubManager;
            bannerManager.bannerDisplayed += InternalBannerDisplayed;
  
            _AdProviders =  new List<AdProvider>();

            _AdProviders.Add(mopubManager);
            _AdProviders.Add(adMobManager);

            // With two providers this yields 0 or 1, since the upper bound of the int overload is
            // exclusive.
            persistentData.currentAdProviderIndex = Random.Range(0, _AdProviders.Count); ;

            // Both providers report reward outcomes to the same three handlers, which act on
            // whichever request is current.
            foreach(AdProvider provider in _AdProviders){
                provider.rewardFinishedSuccessfullyEvent += onRewardAdFinishedWithSuccess;
                provider.rewardAdStartEvent += onRewardAdStart;
                provider.rewardFinishedWithFailureEvent += onRewardAdFinishedWithFailure;
            }


        }

        public void displayRewardVideoAd(string placement, RewardAdFinishedWithSuccessDelegate successDelegate, RewardAdFinishedWithFailureDelegate failureDelegate, RewardAdStartDelegate startDelegate = null)
        {
            // The timeout starts only if none is running, so a retry on the next provider shares
            // the ten seconds of the first attempt.
            if (timeoutReward == null) {
                timeoutReward = StartCoroutine(TimeoutReward(10f));
            }

            // A new caller's request starts counting again; a retry passes the stored delegate back.
            if (!ReferenceEquals(failureDelegate, _currentRewardVideoFailureDelegate))
            {
                _consecutiveCallForRewardVideo = 0;
            }

            // Once every provider has been tried, the previous failure delegate is called once, the
            // timeout stops and the counter resets.
            if (_consecutiveCallForRewardVideo >= _AdProviders.Count)
            {
                Debug.Log("Calmevia made all the ad manager, stops everything");
                StopRewardTimeout();
                if (_currentRewardVideoFailureDelegate != null)
                {
                    _currentRewardVideoFailureDelegate(placement);
                    _currentRewardVideoFailureDelegate = null;
                }

                _consecutiveCallForRewardVideo = 0;
                return;
            }

            AdProvider currentAdProvider = _AdProviders[persistentData.currentAdProviderIndex];
                      
            _currentRewardVideoFailureDelegate = failureDelegate;
            _currentRewardVideoSuccessDelegate = successDelegate;
            _currentRewardVideoStartDelegate = startDelegate;
            // Counts attempts for this request. With two providers, the first call makes it 1; a
            // failure rotates and retries with 2; a second failure finds 2 not below 2 and calls
            // the failure delegate.
            _consecutiveCallForRewardVideo++;
            _currentVideoRewardPlacement = placement;

            currentAdProvider.playRewardVideo(placement);
        }

        public bool displayInterstitial(string placement, IntersitialClosed intersitialClosedDelegate=null, IntersitialDisplayed intersitialDisplayedDelegate=null, bool waitForReady = true)
        {
            if (inhibitInterstitials)
            {
                return false;
            }

            _currentInterstitialCloseDelegate = intersitialClosedDelegate;
            _currentInterstitialDisplayDelegate = intersitialDisplayedDelegate;

            // Returns the provider's answer, or false when interstitials are inhibited. The
            // delegates are stored before the call so the display and close callbacks, routed
            // through InternalInterstitialDisplayed and InternalInterstitialClosed, reach this
            // caller.
            return interstitialManager.playInterstitalAd(placement, waitForReady);
        }

        public void prepareInterstitialAd(string placement)
        {
            interstitialManager.prepareInterstitialAd(placement);
        }

        public void cancelInterstitial(){
            interstitialManager.cancelLoadInterstitial();
        }

        public void displayBanner(string placement)
        {
            bannerManager.DisplayBanner(true, placement);
            BannerRecreateTimerEnabled = true;
        }

        public void hideBanner(string placement)
        {
            bannerManager.DisplayBanner(false, placement);
            BannerRecreateTimerEnabled = false;
        }

        private void onRewardAdFinishedWithSuccess(string placement)
        {
            StopRewardTimeout();
            if (_currentRewardVideoSuccessDelegate != null)
            {
                _currentRewardVideoSuccessDelegate(placement);
                _currentRewardVideoSuccessDelegate = null;
            }
            
            _consecutiveCallForRewardVideo = 0;
        }

        private void onRewardAdStart(string placement)
        {
            if (_currentRewardVideoStartDelegate != null)
            {
                _currentRewardVideoStartDelegate(placement);
            }
            _currentRewardVideoStartDelegate = null;
            // Starting a video rotates the provider so the next request begins with the other one,
            // and it stops the timeout because playback has begun; the success delegate is kept
            // until the video finishes.
            PassOntoNextAdProvider();
            StopRewardTimeout();
        }

        private void onRewardAdFinishedWithFailure(string placement)
        {
            PassOntoNextAdProvider();

            // The counter was already raised for this attempt. While it is below the provider
            // count, the same placement is retried with the stored delegates, and the counter is
            // kept because the failure delegate is the same reference. No start delegate is passed
            // on, so no start callback runs for the retry.
            if (_consecutiveCallForRewardVideo < _AdProviders.Count)
            {
                Debug.Log("Calmevia going for the next ad manager");
                displayRewardVideoAd(_currentVideoRewardPlacement, _currentRewardVideoSuccessDelegate, _currentRewardVideoFailureDelegate);
            }
            else if(_currentRewardVideoFailureDelegate != null)
            {
                Debug.Log("Calmevia stop reward ad call");

                StopRewardTimeout();
                _consecutiveCallForRewardVideo = 0;
                _currentRewardVideoFailureDelegate(placement);
                _currentRewardVideoFailureDelegate = null;
            }
        }


        private void PassOntoNextAdProvider()
        {
            persistentData.currentAdProviderIndex++;
            // Wraps around: with two providers, index 1 becomes 2 % 2 = 0. The index is saved to
            // disk on every move.
            persistentData.currentAdProviderIndex %= _AdProviders.Count;
            persistentData.saveToFile();
        }

        private void InternalInterstitialDisplayed(string placementId)
        {
            if (_currentInterstitialDisplayDelegate != null)
            {
                _currentInterstitialDisplayDelegate(placementId);
            }
        }

        private void InternalInterstitialClosed(string placementId)
        {
            if (_currentInterstitialCloseDelegate != null)
            {
                _currentInterstitialCloseDelegate(placementId);
            }
        }

        private void InternalBannerDisplayed(string placementId)
        {
            
        }

        private void InternalIntersitialWillDisplay()
        {
            if (interstitialWillDisplay != null)
            {
                interstitialWillDisplay();
            }
        }

        private Coroutine timeoutReward;
        private void StopRewardTimeout() {
            if (timeoutReward != null) {
                StopCoroutine(timeoutReward);
                timeoutReward = null;
            }
        }

        /// <summary>
        /// Runs its body only if no success, start or exhausted failure stops it within the
        /// duration. It then rotates the provider, asks each provider to cancel its reward video,
        /// and reports failure once for the current placement.
        /// </summary>
        private IEnumerator TimeoutReward(float duration) {
            yield return new WaitForSeconds(duration);

            PassOntoNextAdProvider();

            foreach(AdProvider provider in _AdProviders)
            {
                provider.cancelRewardVideo();
            }

            if (_currentRewardVideoFailureDelegate != null) {
                _consecutiveCallForRewardVideo = 0;
                _currentRewardVideoFailureDelegate(_currentVideoRewardPlacement);
                _currentRewardVideoFailureDelegate = null;
            }

            timeoutReward = null;
        }
    }
}
