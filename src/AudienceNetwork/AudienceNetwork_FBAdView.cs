/*
 * Declares the three banner size choices and the callback signatures for banner ad events; the
 * internal variants also carry an integer id.
 */
using UnityEngine;

namespace AudienceNetwork
{
    public enum AdSize
    {
        BANNER_HEIGHT_50 = 0,
        BANNER_HEIGHT_90 = 1,
        RECTANGLE_HEIGHT_250 = 2
    }

    public delegate void FBAdViewBridgeCallback();

    public delegate void FBAdViewBridgeErrorCallback(string error);

    delegate void FBAdViewBridgeExternalCallback(int uniqueId);

    delegate void FBAdViewBridgeErrorExternalCallback(int uniqueId, string error);
}
