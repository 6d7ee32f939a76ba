/*
 * Holds the configured ball skins and the currently selected one, which is saved between runs as
 * JSON in the app's persistent data folder. Awake restores the saved id, falling back to the first
 * skin. Start links each achievement-gated skin to its Achievement from AchievementManager.
 * setCurrentSkin saves the choice and raises OnCurrentSkinChanged with the new and the old skin.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

[System.Serializable]
public class BallSkin
{
	public Sprite ballSelectorSprite;
    public Mesh ballMesh;
	public Texture texture;
    public ParticleSystem[] baseFeedback;
    public ParticleSystem[] fullFeedback;
    public ParticleSystem[] fullOnceFeedback;
	public bool conserveColors;
    public string id;
    /// <summary>
    /// True unless the skin needs an achievement and one is linked, in which case it follows that
    /// achievement; an unlinked gated skin counts as unlocked.
    /// </summary>
    public bool unlocked
    {
        get
        {
            if (needAchievement && linkedAchievement != null)
                return linkedAchievement.completed;
            return true;
        }
    }
    public string linkedAchievementID;
    public bool needAchievement;
    [HideInInspector]
    public Achievement linkedAchievement;
}

[System.Serializable]
public class BallSkinStorage
{
    public string selectedSkin;

    /// <summary>
    /// A missing file, JSON that makes JsonUtility throw ArgumentException, or a null parse result
    /// all give a new storage selecting defaultSkin.
    /// </summary>
    public static BallSkinStorage loadFromFile(string defaultSkin)
    {
        if (File.Exists(Application.persistentDataPath + "/ballSkin.dat"))
        {
            try
            {
                BallSkinStorage data = JsonUtility.FromJson<BallSkinStorage>(File.ReadAllText(Application.persistentDataPath + "/ballSkin.dat"));
                if (data != null)
                    return data;
            }
            catch (System.ArgumentException)
            {
            }
        }
        return new BallSkinStorage()
        {
            selectedSkin = defaultSkin
        };
    }

    public void saveToFile()
    {
        File.WriteAllText(Application.persistentDataPath + "/ballSkin.dat", JsonUtility.ToJson(this));
    }
}

public class BallSkinHolder : MonoBehaviour {

    public List<BallSkin> ballSkins;

    [HideInInspector]
    public BallSkin currentSkin {get; private set;}

    BallSkinStorage skinStorage;

    public event System.Action<BallSkin,BallSkin> OnCurrentSkinChanged;

    void Awake()
    {
        currentSkin = null;
        // Needs at least one skin in the list, because the first one is both the default id and
        // the fallback.
        skinStorage = BallSkinStorage.loadFromFile(ballSkins[0].id);
        foreach (BallSkin skin in ballSkins)
        {
            if (skin.id == skinStorage.selectedSkin)
            {
                currentSkin = skin;
                break;
            }
        }
        // Covers a saved id that no longer matches any configured skin.
        if (currentSkin == null)
        {
            currentSkin = ballSkins[0];
        }
    }

    void Start()
    {
        AchievementManager achievementManager = AchievementManager.instance;
        foreach (BallSkin skin in ballSkins)
        {
            // An empty achievement id skips linking, so the skin stays unlocked. First throws if
            // no achievement has the id.
            if (skin.needAchievement && skin.linkedAchievementID.Length > 0)
            {
                Achievement achievement = achievementManager.achievements.First(a => skin.linkedAchievementID == a.id);
                skin.linkedAchievement = achievement;
            }
        }
    }

    public void setCurrentSkin(BallSkin skin)
    {
        BallSkin oldSkin = currentSkin;
        currentSkin = skin;
        skinStorage.selectedSkin = skin.id;
        // The choice is written to disk before listeners are told, so a handler that throws does
        // not stop it being saved.
        skinStorage.saveToFile();
        if (OnCurrentSkinChanged != null)
        {
            OnCurrentSkinChanged(skin, oldSkin);
        }
    }
}
