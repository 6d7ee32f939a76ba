/*
 * At start, creates one cell per skin in the holder under this transform. Each cell gets the
 * skin's unlock state, whether it is the current skin, and its achievement progress, or 1 when no
 * achievement is linked. Selecting an unlocked cell sets the current skin and hides the menu,
 * while a locked cell opens the info popup. Every cell subscribes to current-skin changes so that
 * the selection marks stay in sync.
 */
using UnityEngine;
using System.Collections.Generic;


public class SkinSelectionList : MonoBehaviour
{
    public SkinPopupInfo popupInfo;
	public GameObject cellPrefab;

    public GameObject menu;

    public BallSkinHolder ballSkinsHolder;
	// Use this for initialization
	void Start()
	{
		List<BallSkin> l = this.ballSkinsHolder.ballSkins;
		foreach (BallSkin s in l)
		{
			var cell = Instantiate(this.cellPrefab, this.transform);
			SkinSelectionCell cellContainer = cell.GetComponent<SkinSelectionCell>();
			if (s.linkedAchievement != null)
			{
				cellContainer.UpdateForSkin(s, s.unlocked, s.id == this.ballSkinsHolder.currentSkin.id,
					s.linkedAchievement.percentCompleted / 100);
			}
			else
			{
				cellContainer.UpdateForSkin(s, s.unlocked, s.id == this.ballSkinsHolder.currentSkin.id,1f);
            }
		
            cellContainer.OnSkinSelected += (BallSkin skinSelected) =>
            {
                this.ballSkinsHolder.setCurrentSkin(skinSelected);
                menu.SetActive(false);
            };
            cellContainer.OnRequestInfo += (BallSkin skinSelected) =>
            {
                this.popupInfo.showForSkin(skinSelected);
            };
            this.ballSkinsHolder.OnCurrentSkinChanged += cellContainer.OnSelectedSkinChanged;
        }
	}
}
