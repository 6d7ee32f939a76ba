/*
 * Declares callback signatures for rewarded video ad events; the internal variants add an integer
 * id ahead of any error text.
 */
using UnityEngine;

namespace AudienceNetwork
{
    public delegate void FBRewardedVideoAdBridgeCallback();

    public delegate void FBRewardedVideoAdBridgeErrorCallback(string error);

    delegate void FBRewardedVideoAdBridgeExternalCallback(int uniqueId);

    delegate void FBRewardedVideoAdBridgeErrorExternalCallback(int uniqueId, string error);
}
