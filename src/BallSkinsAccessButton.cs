/*
 * Shows how many achievements are flagged new: subscribes to the achievement manager while enabled
 * and refreshes at once from the current list. Clicking clears all new flags.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BallSkinsAccessButton : MonoBehaviour {

    public Text nbNewText;

    void OnEnable()
    {
        AchievementManager.instance.onNewArchivementCompletedUpdatedDelegate += OnNewSkinUpdated;
        // Immediate refresh, since updates raised while the button was disabled were not received.
        OnNewSkinUpdated(AchievementManager.instance.achievements.Where(c => c.isNew).ToArray());
    }

    void OnDisable()
    {
        AchievementManager.instance.onNewArchivementCompletedUpdatedDelegate -= OnNewSkinUpdated;
    }

    void OnDestroy()
    {
        AchievementManager.instance.onNewArchivementCompletedUpdatedDelegate -= OnNewSkinUpdated;
    }

    public void OnClick()
    {
        AchievementManager.instance.ResetAllNew();
    }

    void OnNewSkinUpdated(Achievement[] newAchievements)
    {
        int nbNew = newAchievements.Length;
        GetComponent<Animator>().SetBool("hasNew",nbNew > 0);
        // The label is rewritten only for a positive count, so at zero it keeps its last text.
        if (nbNew > 0)
        {
            nbNewText.text = "+" + nbNew;
        }
    }

}
