/*
 * Shows a popup with the skin's sprite and, when an achievement is linked, its description and a
 * progress line. The OK button hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class WinPlayerSkinPopup : MonoBehaviour
{
    public Image skinImage;
    public Text achievementDescription;
    public Text achievementProgress;
    public void ShowForBallSkin(BallSkin ballSkin)
    {
        this.skinImage.sprite = ballSkin.ballSelectorSprite;
        this.gameObject.SetActive(true);
        
        if (ballSkin.linkedAchievement != null) {
            achievementDescription.text = ballSkin.linkedAchievement.description;
            // Both sides of the progress text use countTarget, so a target of 50 reads "50/50".
            achievementProgress.text = ballSkin.linkedAchievement.countTarget + "/" + ballSkin.linkedAchievement.countTarget;
        }
    }

    public void OnButtonOkClick() {
        this.gameObject.SetActive(false);
    }
}
