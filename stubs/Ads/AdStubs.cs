// Stand-in switch shared by the ad network stand-ins (Unity Ads, AppLovin, Vungle, MoPub, AdMob): not part of any SDK.
// No network fills while the device is offline; tests can also make a network answer every request with no fill, and clear the networks' state between runs.
using System.Collections.Generic;

public static class AdStubs
{
    /// <summary>
    /// Network names ("vungle", "unity", "applovin", "mopub", "admob") that answer with no fill. Only tests set it.
    /// </summary>
    public static readonly HashSet<string> NoFill = new HashSet<string>();

    internal static bool Fills(string network) => !NoFill.Contains(network) && UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;

    /// <summary>Forgets the switch, every loaded ad and every listener the game registered with the SDKs.</summary>
    public static void Reset()
    {
        NoFill.Clear();
        UnityEngine.Advertisements.Advertisement.ResetStub();
        AppLovin.ResetStub();
        Vungle.ResetStub();
        MoPub.ResetStub();
        GoogleMobileAds.Api.RewardBasedVideoAd.ResetStub();
    }
}
