/*
 * Declares native ad event callbacks, internal variants that carry an integer id, and a callback
 * reporting validation success as a boolean.
 */
using UnityEngine;

namespace AudienceNetwork
{
    public delegate void FBNativeAdBridgeCallback();

    public delegate void FBNativeAdBridgeErrorCallback(string error);

    delegate void FBNativeAdBridgeExternalCallback(int uniqueId);

    delegate void FBNativeAdBridgeErrorExternalCallback(int uniqueId, string error);

    public delegate void FBNativeAdHandlerValidationCallback(bool success);
}
