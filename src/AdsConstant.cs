/*
 * Defines the game's three logical placement keys and, for each ad network, a dictionary from
 * those keys to that network's own placement or ad unit identifier, together with the network app
 * id and SDK key strings. Callers look up a network's identifier by logical key, so a key missing
 * from a network's dictionary means that network has no entry for that placement. The banner key
 * appears only in the Mopub dictionaries.
 */
using System.Collections.Generic;

public class AdsConstant
{
	
    // PLACEMENTS
    public const string BannerPlacement = "bannerPlacement";

    public const string DeathInterstitialPlacement = "deathInterstitialPlacement";
    
	public const string ContinueRewardVideoPlacement = "continueRewardVideoPlacement";

    public const string VungleAppId = "YOUR_VUNGLE_APP_ID";


    /// <summary>
    /// Static readonly fixes only the reference; entries can still be added or changed at runtime,
    /// and the indexer throws KeyNotFoundException for the banner key, which is absent here.
    /// </summary>
    public static readonly Dictionary<string,string> VunglePlacement= new Dictionary<string, string> {
        {DeathInterstitialPlacement, "MWMMEDI32690"},
        {ContinueRewardVideoPlacement, "MWMMEDI04902"},
    };

    public static readonly Dictionary<string,string> UnityAdsPlacements= new Dictionary<string, string> {
        {DeathInterstitialPlacement, "obdeRexDeathInterstitial"},
        {ContinueRewardVideoPlacement, "obdeRexRewardedContinue"},
    };

    public static readonly Dictionary<string,string> AdMobPlacement = new Dictionary<string, string>
    {
        {DeathInterstitialPlacement, "YOUR_ADMOB_DEATH_INTERSTITIAL_AD_UNIT_ID"},
        {ContinueRewardVideoPlacement, "YOUR_ADMOB_CONTINUE_REWARDED_AD_UNIT_ID"},
    };


    public static readonly Dictionary<string,string> MopubBannerPlacements = new Dictionary<string, string>
    {
        {BannerPlacement, "YOUR_MOPUB_BANNER_AD_UNIT_ID"},
    };

    public static readonly Dictionary<string,string> MopubInterstitialPlacements = new Dictionary<string, string>
    {

        {DeathInterstitialPlacement, "YOUR_MOPUB_DEATH_INTERSTITIAL_AD_UNIT_ID"},
    };

    public static readonly Dictionary<string,string> MopubRewardedVideoPlacements = new Dictionary<string, string>
    {
        {ContinueRewardVideoPlacement, "YOUR_MOPUB_CONTINUE_REWARDED_AD_UNIT_ID"},
    };

    /// <summary>
    /// Repeats the entries of the three per-format Mopub dictionaries above in one map, so changing
    /// a Mopub id means editing it in two places.
    /// </summary>
    public static readonly Dictionary<string,string> MopubPlacements = new Dictionary<string, string>
    {

        {BannerPlacement, "YOUR_MOPUB_BANNER_AD_UNIT_ID"},
        {DeathInterstitialPlacement, "YOUR_MOPUB_DEATH_INTERSTITIAL_AD_UNIT_ID"},
        {ContinueRewardVideoPlacement, "YOUR_MOPUB_CONTINUE_REWARDED_AD_UNIT_ID"},
    };



	  public static readonly Dictionary<string,string> AppLovinPlacement= new Dictionary<string, string> {
        {DeathInterstitialPlacement, "ObdeRexDeathInterstitial"},
        {ContinueRewardVideoPlacement, "ObdeRexRewardedContinue"}
    };

    public const string AppLovinSdkKey = "YOUR_APPLOVIN_SDK_KEY";



}
