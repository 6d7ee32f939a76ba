/*
 * Names ad placements as shared static strings; casing differs between entries, so use these
 * fields instead of retyping the text.
 */
using UnityEngine;

namespace Callevel
{
    public class AdServicePlacementName
    {
        public static readonly string Interstitial = "Interstitial";
        public static readonly string Banner = "banner";
        public static readonly string MoreConsumableRewardVideo = "moreConsumableRewardVideo";
        public static readonly string ContinueRewardVideo = "continueRewardVideo";
    }
}
