/*
 * Holds the list of unlocked purchase ids and round-trips it as JSON, through JsonUtility, to
 * iapData.dat under Application.persistentDataPath. Loading falls back to a new empty instance
 * when the file is absent or cannot be parsed, so callers get an object with a list rather than
 * null.
 */
using System.Collections.Generic;

[System.Serializable]
public class IAPStorage
{
    public List<string> unlockedIAPs = new List<string>();

    public static IAPStorage loadFromFile()
    {
        // Read the stored purchase data
        if (System.IO.File.Exists(UnityEngine.Application.persistentDataPath + "/iapData.dat"))
        {
            string json = System.IO.File.ReadAllText(UnityEngine.Application.persistentDataPath + "/iapData.dat");
            IAPStorage data = null;
            try
            {
                // Malformed JSON throws ArgumentException, which is swallowed, so data stays null
                // and the empty default is returned.
                data = UnityEngine.JsonUtility.FromJson<IAPStorage>(json);
            }
            catch (System.ArgumentException)
            {
            }

            if (data != null)
            {
                // Ensures callers can iterate, Add and Contains without a null check.
                if (data.unlockedIAPs == null)
                {
                    data.unlockedIAPs = new List<string>();
                }
                return data;
            }
        }

        return new IAPStorage();
    }

    public void saveToFile()
    {
        // Store the purchase data
        System.IO.File.WriteAllText(UnityEngine.Application.persistentDataPath + "/iapData.dat", UnityEngine.JsonUtility.ToJson(this));
    }
}
