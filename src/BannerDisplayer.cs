/*
 * Turns the banner on and off through ObdeRexManager according to the no-ads state. It shows the
 * banner at start unless no-ads is owned, hides it when no-ads is bought, and reloads it each time
 * the game progression ends.
 */
using UnityEngine;

public class BannerDisplayer : MonoBehaviour
{

    public NoAdsHandler noAdsHandler;

    public GameProgression progression;
    // Use this for initialization
    void Start ()
    {

        noAdsHandler.OnNoAdsPurchased += () => { HideBanner(); };

        if (!noAdsHandler.hasNoAds())
        {
            DisplayBanner();
        }

        // The reload is skipped once no-ads is owned, so a banner hidden by a purchase stays
        // hidden.
        progression.OnEnd += () => { ReloadBanner(); };

    }

    void DisplayBanner()
    {
        if (!noAdsHandler.hasNoAds())
        {
            ObdeRexManager.instance.setShowBanner(true);
        }
    }

    void HideBanner()
    {
        ObdeRexManager.instance.setShowBanner(false);
    }

    void ReloadBanner()
    {
        if (!noAdsHandler.hasNoAds())
        {
            ObdeRexManager.instance.reloadBanner();
        }
    }
}
