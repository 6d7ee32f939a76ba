/*
 * Sets up Unity IAP with one non-consumable no-ads product that has separate Apple and Google Play
 * store IDs, and keeps unlocked non-consumables in IAPStorage. Awake builds the configuration and
 * starts asynchronous initialization. The store controller is only set when OnInitialized is
 * called back, so purchases requested before then return false. The store callbacks
 * ProcessPurchase and OnPurchaseFailed raise OnProductPurchased and OnProductProcessed for
 * listeners. isIAPUnlocked answers from the stored list loaded at startup.
 */
using System;
using System.Collections;
using Callevel;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class IAPHandler : MonoBehaviour, IStoreListener
{
    private const float RestoreTimeout = 8f;
    
    // IAP product IDs
    public const string NoAdsProductId = "DancingBallV2NoAds";
    /// <summary>
    /// Google Play knows the product by this ID, but the IDs table in Initialize maps it to
    /// NoAdsProductId, so purchase callbacks report NoAdsProductId.
    /// </summary>
    private const string NoAdsProductIdGooglePlay = "com.brarotia.dancingball2.noads";

    /// <summary>
    /// Raised with the product id once ProcessPurchase accepts a purchase.
    /// </summary>
    public event Action<string> OnProductPurchased;
    
    // Event Name, isSuccessful
    public event Action<string, bool> OnProductProcessed;
    
    IStoreController _storeController;
    IExtensionProvider _storeExtensionProvider;
    IEnumerator _restoreTimeoutRoutine;
    IAPStorage _storage;
    public CallevelEventSender CallevelEventSender;

    void Awake()
    {
        Initialize();
    }

    void Initialize()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(NoAdsProductId, ProductType.NonConsumable, new IDs
        {
            { NoAdsProductId, AppleAppStore.Name },
            { NoAdsProductIdGooglePlay, GooglePlay.Name },
        });

        // Initialization finishes later, through OnInitialized or OnInitializeFailed on this
        // listener.
        UnityPurchasing.Initialize(this, builder);
        
        // ProcessPurchase and isIAPUnlocked read _storage. A missing or unreadable file gives an
        // empty list.
        _storage = IAPStorage.loadFromFile();
    }

    bool IsInitialized()
    {
        return _storeController != null && _storeExtensionProvider != null;
    }

    public void RestoreTransactions(Action<bool> callback)
    {
        // Only network reachability is checked here: the callback gets false with no connection
        // and true otherwise, and no store call is made.
        if ( Application.internetReachability == NetworkReachability.NotReachable )
        {
            callback( false );
            return;
        }
        
        callback( true );
    }

    /// <summary>
    /// Returns true only when the request is handed to the store. The result arrives later through
    /// ProcessPurchase or OnPurchaseFailed. With no network it shows a translated popup and returns
    /// false.
    /// </summary>
    public bool InitiatePurchase(string productId)
    {
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            var popup = new MNPopup(StringExtensions.translate("No internet connection"), StringExtensions.translate("Connect to internet and try again."));
         
            popup.AddAction("OK", () => { });
            popup.Show();        
         
            return false;
        }
        
        if (IsInitialized())
        {
            var product = _storeController.products.WithID(productId);
            // WithID gives null for an id outside the configuration, such as the raw Google Play
            // id instead of NoAdsProductId.
            if (product != null && product.availableToPurchase)
            {
                _storeController.InitiatePurchase(product);
                return true;
            }
        }
        // If Purchasing has not yet been set up ...

        return false;
    }

    IEnumerator FakeRestorePurchase(Action<bool> callback)
    {
        yield return new WaitForSeconds(1.5f);
        if (OnProductPurchased != null)
            OnProductPurchased(NoAdsProductId);
        if (OnProductProcessed != null)
            OnProductProcessed(NoAdsProductId, true);
        
        callback(true);
    }

    // Unity IAP interfaces

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _storeController = controller;
        _storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    /// <summary>
    /// Reports the purchase to Callevel and to listeners, then records it. A non-consumable is
    /// added only if it is absent, so a repeated delivery of DancingBallV2NoAds neither duplicates
    /// the entry nor rewrites the file.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        var productId = args.purchasedProduct.definition.id;
        
        CallevelEventSender.SendInAppPurchasedEvent(productId);

        if (OnProductPurchased != null)
            OnProductPurchased(productId);
        if (OnProductProcessed != null)
            OnProductProcessed(productId, true);

        if (args.purchasedProduct.definition.type == ProductType.NonConsumable &&
            !_storage.unlockedIAPs.Contains(productId))
        {
            _storage.unlockedIAPs.Add(productId);
            _storage.saveToFile();
        }

        // Complete tells Unity IAP the purchase is finished and needs no further delivery.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        var productId = product.definition.id;
        // A user cancellation shows nothing. Other reasons show a popup with the enum name
        // appended. Listeners get false in either case.
        if ( failureReason != PurchaseFailureReason.UserCancelled )
        {
            var alert = new MNPopup( StringExtensions.translate("Error"), StringExtensions.translate("Something went wrong. Failure reason = ") + failureReason );
 
            alert.AddAction( "OK", () => { } );
            alert.Show();
        }
        
        if (OnProductProcessed != null)
            OnProductProcessed(productId, false);
    }

    static IEnumerator CreateRestoreTimeoutRoutine(Action<bool> callback)
    {
        yield return new WaitForSeconds(RestoreTimeout);
        callback(false);
    }

    public bool isIAPUnlocked(string iapID)
    {
        // Linear scan for an exact, case-sensitive match.
        foreach (var unlockedId in _storage.unlockedIAPs)
        {
            if (unlockedId == iapID)
            {
                return true;
            }
        }

        return false;
    }
}
