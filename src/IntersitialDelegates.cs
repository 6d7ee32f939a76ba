/// <summary>
/// Callback signatures for interstitial events; two take the placement string and one takes
/// nothing.
/// </summary>
public delegate void IntersitialClosed(string placement);

public delegate void IntersitialDisplayed(string placement);

public delegate void IntersitialWillDisplay();
