/*
 * One cell of a ball-skin picker. It shows the skin's sprite on its own copy of a material whose
 * shader floats encode unlocked, selected and achievement progress, and it shows a lock icon for
 * locked skins. Clicking a locked skin raises an info request; clicking an unlocked one raises a
 * selection event. UpdateForSkin must run first, because UpdateProgress, OnClick and
 * OnSelectedSkinChanged dereference the stored skin. OnSelectedSkinChanged only changes the cell
 * whose skin is the new or the old selection.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkinSelectionCell : MonoBehaviour
{

    public BRAROTIAImage image;
    public Material baseMaterial;
    public Image lockImage;
    public event Action<BallSkin> OnSkinSelected;
    public event Action<BallSkin> OnRequestInfo;
    
    MaterialPropertyBlock _propBlock;
    BallSkin _skin;

    /// <summary>
    /// The selection state is stored so that UpdateProgress and OnEnable can reapply the selected
    /// flag.
    /// </summary>
    bool _IsSelected; 


    void Awake() {
        // Copies the assigned material so that floats set on this cell do not change other cells
        // that share the asset.
        baseMaterial = new Material(baseMaterial);
        image.material = baseMaterial;
    }

	public void UpdateForSkin(BallSkin skin, bool isUnlocked, bool isSelected, float achievementProgress) {
        image.sprite = skin.ballSelectorSprite;
        Material currentMaterial = image.material;
        currentMaterial.SetFloat("_IsUnlocked", isUnlocked ? 1 : 0);
        lockImage.gameObject.SetActive(!isUnlocked);
        currentMaterial.SetFloat("_IsSelected", isSelected ? 1 : 0);
        this._IsSelected = isSelected;
        currentMaterial.SetFloat("_Progress", achievementProgress);
        this._skin = skin;
    }
    public void UpdateProgress() {
        if (this._skin.linkedAchievement != null) {
            // Progress is percentCompleted divided by 100; a skin without a linked achievement
            // shows full progress of 1.
            UpdateForSkin(this._skin, this._skin.unlocked, this._IsSelected, _skin.linkedAchievement.percentCompleted / 100);
        }
        else {
            UpdateForSkin(this._skin, this._skin.unlocked, this._IsSelected, 1);
        }
    }

    public void OnClick() {
        if (!this._skin.unlocked) {
            if (this.OnRequestInfo != null) {
                OnRequestInfo(this._skin);
            }
            return;
        }

        if (this.OnSkinSelected != null) {
            OnSkinSelected(this._skin);
        }
    }

    void OnEnable() {
        if (this.image != null && this.baseMaterial != null && this._skin != null) {
            // After a re-enable, flags are reapplied to the material that GetModifiedMaterial
            // returns for the base copy; UpdateProgress then rewrites all flags and the progress.
            Material currentMaterial = this.image.GetModifiedMaterial(this.baseMaterial);
            currentMaterial.SetFloat("_IsUnlocked", this._skin.unlocked ? 1 : 0);
            lockImage.gameObject.SetActive(!this._skin.unlocked);
            currentMaterial.SetFloat("_IsSelected", this._IsSelected ? 1 : 0);
            this.image.material = currentMaterial;
        }
        
        if (this._skin != null) {
            UpdateProgress();
        }
    }

    public void OnSelectedSkinChanged(BallSkin skin, BallSkin oldSkin)
    {
        
        // The new skin is checked first, so if the new and old skins share an id the cell ends up
        // selected. Both branches set the unlocked flag to 1.
        if (skin.id == this._skin.id) {
            Material currentMaterial = this.image.GetModifiedMaterial(this.baseMaterial);
            currentMaterial.SetFloat("_IsUnlocked", 1);
            currentMaterial.SetFloat("_IsSelected", 1);

            
            this.image.material = currentMaterial;
            this._IsSelected = true;
        }
        else if (oldSkin.id == this._skin.id) {
            Material currentMaterial = this.image.GetModifiedMaterial(this.baseMaterial);
            currentMaterial.SetFloat("_IsUnlocked", 1);
            currentMaterial.SetFloat("_IsSelected", 0);
            this._IsSelected = false;
            this.image.material = currentMaterial;
        }
    }
}
