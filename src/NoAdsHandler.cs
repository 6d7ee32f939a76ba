/*
 * Sells the no-ads in-app product and reacts when it is bought. Awake subscribes to IAPHandler: a
 * purchase of that product unlocks no-ads, and any processed result for it hides the loading
 * screen that onBuyNoAds showed. Unlocking raises OnNoAdsPurchased, notifies AchievementManager
 * and shows the skin linked to one achievement id.
 */
using System;
using System.Linq;
using UnityEngine;

public class NoAdsHandler : MonoBehaviour
{
    public IAPHandler inAppHandler;

    public GameObject loadingScreen;

    public BallSkinHolder ballSkinHolder;

    public WinPlayerSkinPopup winPlayerSkinPopup;

    public event Action OnNoAdsPurchased;

    private void Awake()
    {
        inAppHandler.OnProductPurchased += delegate (string productID)
        {
            if (productID == "DancingBallV2NoAds")
            {
                unlockNoAds();
            }
        };
        inAppHandler.OnProductProcessed += delegate (string productID, bool success)
        {
            if (productID == "DancingBallV2NoAds")
            {
                loadingScreen.SetActive(false);
            }
        };
    }

    public void onBuyNoAds()
    {
        // The loading screen appears only if a purchase actually started.
        if (inAppHandler.InitiatePurchase("DancingBallV2NoAds"))
        {
            loadingScreen.SetActive(true);
        }
    }

    private void unlockNoAds()
    {
        if (OnNoAdsPurchased != null)
        {
            OnNoAdsPurchased();
        }
        AchievementManager.instance.OnNoAdsBought();
        string noAdsAchivementId = Achievement.Ids[7];
        // First throws if no skin is linked to that achievement id.
        BallSkin ballSkin = ballSkinHolder.ballSkins.First((BallSkin c) => c.linkedAchievementID == noAdsAchivementId);
        winPlayerSkinPopup.ShowForBallSkin(ballSkin);
    }

    public bool hasNoAds()
    {
        return inAppHandler.isIAPUnlocked("DancingBallV2NoAds");
    }
}
