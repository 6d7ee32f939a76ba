/*
 * Declares callback signatures for interstitial ad events; the internal variants add an integer id
 * ahead of any error text.
 */
using UnityEngine;

namespace AudienceNetwork
{
    public delegate void FBInterstitialAdBridgeCallback();

    public delegate void FBInterstitialAdBridgeErrorCallback(string error);

    delegate void FBInterstitialAdBridgeExternalCallback(int uniqueId);

    delegate void FBInterstitialAdBridgeErrorExternalCallback(int uniqueId, string error);
}
