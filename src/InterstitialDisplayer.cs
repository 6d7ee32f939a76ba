/*
 * Shows the death interstitial only after enough playing time has built up. A coroutine adds 0.1
 * per tenth of a second while a game runs. ShowInterstitialIfNeeded shows the ad only once that
 * total reaches the threshold, and the ad's second callback resets the total to zero. The
 * threshold starts at 20 and is replaced by the remote setting whenever RemoteSettings updates.
 * Each game start asks ObdeRexManager to prepare the interstitial, the first display callback
 * schedules another preparation half a second later, and owning no-ads stops both the timer and
 * the preloading.
 */
using System.Collections;
using UnityEngine;

public class InterstitialDisplayer : MonoBehaviour
{

    private const float minimumAmountOfPlayingTimeDefault = 20f;

    public float minimumAmountOfPlayingTime { get; private set; }

    private const string minimumPlayingTimeKey = "interstitialTimer";

    public GameProgression gameProgression;
    public NoAdsHandler noAdsHandler;

    private float interstitialTimer;

    private Coroutine incrementCoroutine;

    void Awake()
    {
        minimumAmountOfPlayingTime = minimumAmountOfPlayingTimeDefault;
        RemoteSettings.Updated += OnRemoteSettingsUpdated;
    }

    /// <summary>
    /// GetFloat falls back to 20 when the key is absent from the remote settings.
    /// </summary>
    void OnRemoteSettingsUpdated() => minimumAmountOfPlayingTime = RemoteSettings.GetFloat(minimumPlayingTimeKey, minimumAmountOfPlayingTimeDefault);

    void OnDestroy()
    {
        RemoteSettings.Updated -= OnRemoteSettingsUpdated;
    }

    void Start () {
        gameProgression.OnStart += () => {
            // The null check keeps a second timer from starting; the total carries over between
            // games, because only a shown ad resets it.
            if (incrementCoroutine == null) {
                incrementCoroutine = StartCoroutine (incrementInterstitialTimer ());
            }
            StartCoroutine (preloadNextInterstitial (0f));
        };

        gameProgression.OnEnd += () => {
            if (incrementCoroutine != null) {
                StopCoroutine (incrementCoroutine);
                incrementCoroutine = null;
            }
        };
	}

    private IEnumerator incrementInterstitialTimer() {
        if (noAdsHandler.hasNoAds()) {
            // Clearing the field lets the next game start try again.
            incrementCoroutine = null;
            yield break;
        }

        // One WaitForSeconds is reused, and each wait lasts at least a tenth of a second, so the
        // total can lag real time when frames are slow.
        var TenthSecondTimer = new WaitForSeconds (0.1f);

        while (true) {
            interstitialTimer += 0.1f;
            yield return TenthSecondTimer;
        }
    }

    public void ShowInterstitialIfNeeded() {
        // With the default threshold of 20, this takes about 200 ticks of the timer coroutine.
        if (interstitialTimer >= minimumAmountOfPlayingTime && !noAdsHandler.hasNoAds()) {

            ObdeRexManager.instance.displayInterstitial(AdsConstant.DeathInterstitialPlacement,(string placementId) =>
            {

                StartCoroutine (preloadNextInterstitial (0.5f));

            },(string placementId) =>
            {

                interstitialTimer = 0;

            });
		}
	}

    private IEnumerator preloadNextInterstitial(float waitTime) {

        if (noAdsHandler.hasNoAds())
            yield break;

        // A zero wait skips the yield, so the preparation at game start happens in the same frame.
        if (waitTime > 0f) {
            yield return new WaitForSeconds (waitTime);
        }

        ObdeRexManager.instance.prepareInterstitialAdIfNeeded(AdsConstant.DeathInterstitialPlacement);

    }
}
