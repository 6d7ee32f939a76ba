/*
 * Runs a timed continue popup. Enabling it hides the success popup and starts a countdown that
 * fills a shader progress value; if the countdown runs out, it acts as if close was pressed. Three
 * events pass the user's choices to a listener. OnDisplayAd stops the countdown before asking for
 * a rewarded video, and the listener answers through OnAdDisplayed or OnAdFailed. A failed ad
 * shows a message popup whose OK button restarts the countdown.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ContinuePopupScript : MonoBehaviour
{
    public Image progressBar;
    public float duration;
    private Coroutine _countdownCoroutine;
    public GameObject rewardSuccessPopup;

    private void OnEnable()
    {       
        rewardSuccessPopup.SetActive(false);
        StartCountdown();
    }

    public event Action OnRewardedVideoSeen;
    public event Action OnUserWantRewardedVideo;
    public event Action OnUserWantGiveUp;

    public void HideAll()
    {
        gameObject.SetActive(false);
        rewardSuccessPopup.SetActive(false);
    }

    public void StartCountdown()
    {
        // Sets the bar back to empty so a reused popup begins from zero.
        progressBar.material.SetFloat("_Progress", 0f);
        // Stops any countdown already running, so two routines cannot drive the bar or give up
        // twice.
        StopCoroutine();
        _countdownCoroutine = StartCoroutine(CountDownRoutine());
    }

    private void StopCoroutine()
    {
        if (_countdownCoroutine != null)
        {
            StopCoroutine(_countdownCoroutine);
            _countdownCoroutine = null;
        }
    }

    private IEnumerator CountDownRoutine()
    {
        float time = 0f;

        // Time is added after the yield, so the first frame shows 0. With duration 5 and 2.5 s
        // elapsed, progress is 0.5. A duration of 0 or less skips the loop and gives up at once.
        while (time < duration)
        {
            progressBar.material.SetFloat("_Progress", time / duration);
            yield return null;
            time += Time.deltaTime;
        }

        // Running out of time counts as giving up.
        OnCloseButton();
    }

    public void OnCloseButton()
    {
        if (OnUserWantGiveUp != null)
        {
            OnUserWantGiveUp();
        }

        this.gameObject.SetActive(false);
    }

    public void OnAdDisplayed()
    {
        // Hides this popup and shows the success popup before raising the event.
        gameObject.SetActive(false);
        rewardSuccessPopup.gameObject.SetActive(true);
        if (this.OnRewardedVideoSeen != null)
        {
            this.OnRewardedVideoSeen();
        }
    }

    public void OnAdFailed()
    {
        var popup = new MNPopup(null, "No videos available,\nplease try again.");
        // OK restarts the countdown, since OnDisplayAd stopped it.
        popup.AddAction("OK", () => StartCountdown());
        popup.Show();
    }

    public void OnDisplayAd()
    {
        StopCoroutine();

        if (this.OnUserWantRewardedVideo != null)
        {
            this.OnUserWantRewardedVideo();
        }
    }
}
