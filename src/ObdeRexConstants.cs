/// <summary>
/// Shared string constants for the mediation code: the mediation placement keys, the advertiser
/// ids, the tracking event type names and the event value strings. All are static readonly fields.
/// </summary>
public class ObdeRexConstants
{

    #region Mediation Placements

    /// <summary>
    /// Mediation placement keys. These must match the keys of AdsConstant.AppLovinPlacement, or
    /// AppLovin finds no placement for them.
    /// </summary>
    public static readonly string[] AllMediationPlacements =
    {
		"continueRewardVideoPlacement",
		"deathInterstitialPlacement",
		"bannerPlacement"
	};
	#endregion

	#region Advertisers

	public static readonly string Advertiser_Vungle = "vungle";
	public static readonly string Advertiser_Unity_Ads = "unity";
	/// <summary>
	/// BRAROTIAAppLovinAdsManager assigns this to advertiserId in Awake, so changing it changes the
	/// id that manager reports under.
	/// </summary>
	public static readonly string Advertiser_App_Lovin = "applovin";
	public static readonly string Advertiser_Mopub = "mopub";
	public static readonly string Advertiser_Admob = "admob";
	
	#endregion
	
	#region Event Types

	public static readonly string Type_Ad_Requested = "ad_requested";
	public static readonly string Type_Ad_Filled = "ad_filled";
	public static readonly string Type_Ad_Displayed = "ad_displayed";
	public static readonly string Type_Ad_Started_Event = "ad_started";
	public static readonly string Type_Ad_Displayed_From_Event = "ad_displayed_from_event";
	public static readonly string Type_Ad_Displayed_From_Event_completed = "ad_displayed_from_event_completed";
	public static readonly string Type_Ad_Not_Requested_Timeout = "ad_not_requested_timeout";
	public static readonly string Type_Ad_Not_Requested_Unknown_Advertiser_Placement = "ad_not_requested_unknown_advertiser_placement";
	public static readonly string Type_Mediation_Placement_Unknown = "mediation_placement_unknown";
	public static readonly string Type_Advertiser_Unknown = "advertiser_unknown";
	public static readonly string Type_Empty_Mediation = "empty_mediation";

	#endregion
	
	#region Event Values

	/// <summary>
	/// Each value starts with '#'. Five of them end in names that line up with the
	/// PlacementFillStatus cases used by the AppLovin manager: success, forcesuccess, fail, timeout
	/// and successaftertimeout.
	/// </summary>
	public static readonly string Value_Ad_Filled_Success = "#success";
	public static readonly string Value_Ad_Filled_Force_Succes = "#forcesuccess";
	public static readonly string Value_Ad_Filled_Fail = "#fail";
	public static readonly string Value_Ad_Filled_Timeout = "#timeout";
	public static readonly string Value_Ad_Filled_Success_After_Timeout = "#successaftertimeout";
	public static readonly string Value_Ad_Filled_Not_Available = "#notavailable";
	public static readonly string Value_Ad_Filled_Disable = "#disable";
	public static readonly string Value_Ad_Filled_Waiting = "#waiting";
	#endregion
}
