/*
 * Popup showing one skin with its lock state, its achievement progress and the achievement text.
 * It starts hidden and is shown by showForSkin.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinPopupInfo : MonoBehaviour {

	public Image skinImage;

	public Text achievementDescription;
	public Text achievementProgress;

	void Awake()
	{
        gameObject.SetActive(false);
        // Each popup gets its own material copy, so the shader values set below do not change the
        // shared material used by other images.
        skinImage.material = new Material(skinImage.material);
	}

    public void showForSkin(BallSkin skin)
    {
		skinImage.sprite = skin.ballSelectorSprite;
		skinImage.material.SetFloat("_IsUnlocked",skin.unlocked ? 1 : 0);
		skinImage.material.SetFloat("_IsSelected",0.0f);
		skinImage.material.SetFloat("_InformationPopup",1f);
        if (skin.linkedAchievement != null)
        {
			// Converts a percentage to the 0 to 1 range, for example 40 becomes 0.4.
			skinImage.material.SetFloat("_Progress",skin.linkedAchievement.percentCompleted / 100.0f);

            achievementDescription.enabled = true;
            achievementDescription.text = skin.linkedAchievement.description;

            achievementProgress.enabled = true;
            achievementProgress.text = skin.linkedAchievement.currentCount + "/" + skin.linkedAchievement.countTarget;
        }
        else
        {
            // Without a linked achievement the progress is zeroed and both texts are hidden, so
            // nothing from a previously shown skin is left on screen.
            skinImage.material.SetFloat("_Progress", 0);
            achievementProgress.enabled = false;
            achievementDescription.enabled = false;
        }
		gameObject.SetActive(true);
    }

	public void hide()
	{
		gameObject.SetActive(false);
	}

}
