/*
 * Persists the whole achievement list to a single file under the app's persistent data path with
 * BinaryFormatter, overwriting the file on each save. Loading returns null when the file does not
 * exist, which leaves the caller to build defaults. Errors from reading or deserializing are not
 * caught here.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class AchievementStorage
{
    private static readonly string AchievementStorageFilePath = Application.persistentDataPath + "/achievement-storage.dat";

    public AchievementStorage()
    {
    }

    [CanBeNull]
    public List<Achievement> GetSavedAchievements()
    {
        if (!File.Exists(AchievementStorageFilePath)) return null;
        using (FileStream storage = File.OpenRead(AchievementStorageFilePath))
        {
            BinaryFormatter bf = new BinaryFormatter();
            return (List<Achievement>)bf.Deserialize(storage);
        }
    }

    public void SaveAchievements(List<Achievement> achievement)
    {
        using (FileStream storage = File.Create(AchievementStorageFilePath))
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(storage, achievement);
        }
    }
}
