/*
 * Deactivates every listed object if no-ads is already owned at start, and again when the purchase
 * event fires later. No code here reactivates them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NoadsHider : MonoBehaviour {

	public NoAdsHandler noAdsHandler;
	public GameObject[] gameObjects;
	// Use this for initialization
	void Start () {
		if (this.noAdsHandler.hasNoAds()) {
			hideObjects();
		}
		this.noAdsHandler.OnNoAdsPurchased += () =>
		{
            hideObjects();
        };
	}

	private void hideObjects() {
		foreach (var go in gameObjects)
		{
			go.SetActive(false);
		}	
	}
}
