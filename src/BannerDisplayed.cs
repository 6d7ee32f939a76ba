/// <summary>
/// Callback signature taking the placement id of a displayed banner.
/// </summary>
public delegate void BannerDisplayed(string placementId);
