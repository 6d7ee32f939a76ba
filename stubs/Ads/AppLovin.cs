// Stand-in for the AppLovin SDK's static Unity API. Its events go back as the SDK's event words through
// SendMessage("onAppLovinEventReceived", word) to the listener object named in SetUnityAdListener.
// A load fills (or fails) a second of game time later; a shown ad plays about a second.
public static class AppLovin
{
    private const float LoadTime = 1f;
    private const float PlayTime = 1f;

    private static string listenerName;
    private static bool interstitialLoaded;
    private static bool rewardedLoaded;

    /// <summary>
    /// Only logs the key, whereas the real SDK keeps it to identify the app.
    /// </summary>
    public static void SetSdkKey(string sdkKey)
    {
        UnityEngine.Debug.Log("[AppLovin] SetSdkKey " + sdkKey);
    }

    /// <summary>
    /// Only logs; nothing is set up here.
    /// </summary>
    public static void InitializeSdk()
    {
        UnityEngine.Debug.Log("[AppLovin] InitializeSdk");
    }

    public static void SetUnityAdListener(string gameObjectName)
    {
        UnityEngine.Debug.Log("[AppLovin] SetUnityAdListener " + gameObjectName);
        listenerName = gameObjectName;
    }

    public static void PreloadInterstitial()
    {
        UnityEngine.Debug.Log("[AppLovin] PreloadInterstitial");
        UnityEngine.Engine.After(LoadTime, () =>
        {
            interstitialLoaded = AdStubs.Fills("applovin");
            Send(interstitialLoaded ? "LOADEDINTER" : "LOADINTERFAILED");
        });
    }

    public static bool HasPreloadedInterstitial()
    {
        UnityEngine.Debug.Log("[AppLovin] HasPreloadedInterstitial -> " + interstitialLoaded);
        return interstitialLoaded;
    }

    public static void ShowInterstitial(string placement)
    {
        UnityEngine.Debug.Log("[AppLovin] ShowInterstitial " + placement + (interstitialLoaded ? "" : ": nothing loaded"));
        if (!interstitialLoaded)
        {
            return;
        }

        interstitialLoaded = false;
        UnityEngine.Engine.After(0f, () => Send("DISPLAYEDINTER"));
        UnityEngine.Engine.After(PlayTime, () => Send("HIDDENINTER"));
    }

    public static void LoadRewardedInterstitial()
    {
        UnityEngine.Debug.Log("[AppLovin] LoadRewardedInterstitial");
        UnityEngine.Engine.After(LoadTime, () =>
        {
            rewardedLoaded = AdStubs.Fills("applovin");
            Send(rewardedLoaded ? "LOADEDREWARDED" : "LOADREWARDEDFAILED");
        });
    }

    public static bool IsIncentInterstitialReady()
    {
        UnityEngine.Debug.Log("[AppLovin] IsIncentInterstitialReady -> " + rewardedLoaded);
        return rewardedLoaded;
    }

    public static void ShowRewardedInterstitial()
    {
        UnityEngine.Debug.Log("[AppLovin] ShowRewardedInterstitial" + (rewardedLoaded ? "" : ": nothing loaded"));
        if (!rewardedLoaded)
        {
            return;
        }

        rewardedLoaded = false;
        UnityEngine.Engine.After(0f, () => Send("DISPLAYEDREWARDED"));
        UnityEngine.Engine.After(PlayTime, () =>
        {
            Send("REWARDAPPROVED");
            Send("HIDDENREWARDED");
        });
    }

    private static void Send(string eventWord)
    {
        UnityEngine.Debug.Log("[AppLovin] event " + eventWord + " -> " + listenerName);
        UnityEngine.GameObject listener = listenerName == null ? null : UnityEngine.GameObject.Find(listenerName);
        if (listener != null)
        {
            listener.SendMessage("onAppLovinEventReceived", eventWord);
        }
    }

    internal static void ResetStub()
    {
        listenerName = null;
        interstitialLoaded = false;
        rewardedLoaded = false;
    }
}
