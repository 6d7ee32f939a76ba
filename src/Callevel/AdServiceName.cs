/*
 * Holds the lowercase string identifiers for ad networks and mediation as static readonly fields,
 * so every caller compares against one shared spelling of each name.
 */
using UnityEngine;

namespace Callevel
{
    public class AdServiceName
    {
        public static readonly string VungleAdServiceName = "vungle";
        public static readonly string UnityAdsAdServiceName = "unity";
        public static readonly string MopubAdServiceName = "mopub";
        public static readonly string MopubMediationServiceName = "mopubmediation";
        public static readonly string FacebookAdServiceName = "facebook";
        public static readonly string AdMobAdServiceName = "admob";
        public static readonly string AppLovinAdServiceName = "applovin";
    }
}
