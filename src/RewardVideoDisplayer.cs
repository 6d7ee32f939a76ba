/*
 * Shows a loading screen while ObdeRexManager plays a reward video for a fixed placement, then
 * reports the outcome through a boolean callback.
 */
using System;
using UnityEngine;

public class RewardVideoDisplayer : MonoBehaviour
{
    public GameObject loadingScreen;

    public void DisplayRewardVideo(Action<bool> callback)
    {
        loadingScreen.SetActive(true);
        ObdeRexManager.instance.displayRewardVideoAd(
            "continueRewardVideoPlacement",
            (string placementId) =>
            {
                // The first handler reports true.
                loadingScreen.SetActive(false);
                callback(true);
            },
            (string placementId) =>
            {
                // The second handler shows a translated popup and reports false.
                loadingScreen.SetActive(false);
                MNPopup popup = new MNPopup("No internet connection".translate(), "Connect to internet and try again.".translate());
                popup.AddAction("OK", () => { });
                popup.Show();
                callback(false);
            },
            (string placement) =>
            {
                // The third handler only hides the loading screen and never invokes the callback.
                loadingScreen.SetActive(false);
            });
    }
}
