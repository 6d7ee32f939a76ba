/*
 * Shows one of two objects depending on whether no-ads is owned when it starts, and switches to
 * the "on" object once the purchase event fires. No handler switches it back to "off".
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class BottomMenuController : MonoBehaviour {

	public GameObject noAdsOn; 
	public GameObject noAdsOff;
	public NoAdsHandler noAdsHandler;
	// Use this for initialization
	void Start () {
		this.noAdsOn.SetActive(this.noAdsHandler.hasNoAds());
        this.noAdsOff.SetActive(!this.noAdsHandler.hasNoAds());
		this.noAdsHandler.OnNoAdsPurchased += () =>
		{
			this.noAdsOn.SetActive(true);
			this.noAdsOff.SetActive(false);
		};
    }
}
