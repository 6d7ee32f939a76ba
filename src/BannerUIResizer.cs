/*
 * Makes room on screen for the banner. At start it creates a black Image child anchored to the
 * bottom edge of this object's RectTransform. While a banner is expected it raises this panel's
 * bottom edge, fills the gap with that child and widens the camera's field of view. A banner
 * counts as expected only while no-ads is not owned, so buying no-ads restores the full panel and
 * the narrower view. Nothing here reacts to a banner actually loading.
 */
using UnityEngine;
using UnityEngine.UI;

public class BannerUIResizer : MonoBehaviour
{
    public NoAdsHandler noAdsHandler;
    public Camera mainCamera;

    private const float bannerHeight = 50;
    private GameObject bannerBackground;

    public float fovWithoutAd = 60f;
    public float fovWithAd = 70f;

    // Use this for initialization
    void Start ()
    {
        bannerBackground = new GameObject();
        bannerBackground.transform.parent = transform;

        bannerBackground.AddComponent<Image>();
        bannerBackground.GetComponent<Image>().color = Color.black;

        // This RectTransform comes with the Image added above, since a new GameObject has only a
        // plain Transform.
        var rt = bannerBackground.GetComponent<RectTransform>();
        rt.anchoredPosition3D = Vector3.zero;
        rt.anchorMin = Vector2.zero;
        // Anchors from (0,0) to (1,0) make a full-width strip of zero height on the parent's
        // bottom edge; with zero offsets it starts invisible.
        rt.anchorMax = new Vector2(1, 0);
        rt.sizeDelta = Vector2.zero;
        rt.localScale = Vector2.one;
        rt.offsetMax = Vector2.zero;
        rt.offsetMin = Vector2.zero;

        // Buying no-ads removes the reserved space at once, without waiting for a restart.
        noAdsHandler.OnNoAdsPurchased += () => { UpdateForBanner(false, bannerHeight); };

        bool visible=BannerShown;

        UpdateForBanner( visible, bannerHeight);




	}

    void OnDestroy()
    {


    }

    public bool BannerShown
    {
        get { return !noAdsHandler.hasNoAds(); }
    }


    /// <summary>
    /// With height 50 and i 4, this panel's bottom offset rises by 200 units, and the background's
    /// offsetMin of -200 stretches it 200 units down from its parent's bottom edge, exactly
    /// covering the freed band.
    /// </summary>
    void UpdateForBanner(bool visible, float height)
    {
        var i = 4;

        // The defaults are 70 with the banner and 60 without.
        mainCamera.fieldOfView = visible ? fovWithAd : fovWithoutAd;

        if (visible)
        {
            GetComponent<RectTransform>().offsetMin = new Vector2(0, height * i);
            bannerBackground.GetComponent<RectTransform>().offsetMin = new Vector2(0, -height * i);
        }
        else
        {
            GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            bannerBackground.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        }
    }

    void Update()
    {

    }
}
