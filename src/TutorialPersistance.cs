/*
 * Serializable flag recording whether the tutorial was played, stored as JSON in tutorial.dat
 * under the persistent data path. Loading returns a fresh unplayed instance when the file is
 * missing, when parsing throws an ArgumentException, or when it yields null. Other exceptions
 * propagate.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class TutorialPersistance
{
    public bool hasPlayedTutorial = false;
    
    public static TutorialPersistance loadFromFile() {
        if (File.Exists(Application.persistentDataPath + "/tutorial.dat"))
		{
			try {
                TutorialPersistance persistance = JsonUtility.FromJson<TutorialPersistance>(File.ReadAllText(Application.persistentDataPath + "/tutorial.dat"));
                if (persistance != null) {
                    return persistance;
                }
            }
            catch (System.ArgumentException) {
            }
		}
        return new TutorialPersistance();
    }

    public void saveToFile() {
        File.WriteAllText(Application.persistentDataPath + "/tutorial.dat", JsonUtility.ToJson(this));
    }
}
