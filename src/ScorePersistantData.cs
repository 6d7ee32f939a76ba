/*
 * Saves and loads the best score as a binary-serialized object in score.dat under the persistent
 * data path. A missing file yields a new instance with maxScore 0, and saving overwrites the file.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

[System.Serializable]
public class ScorePersistantData
{
    public float maxScore;

    public ScorePersistantData()
    {

    }

    public static ScorePersistantData loadFromFile()
    {
        if (File.Exists(Application.persistentDataPath + "/score.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            // The binder accepts only this class's full type name, ignoring the assembly name, and
            // throws SerializationException for any other type. A file holding other types
            // therefore fails to load, and the exception reaches the caller.
            bf.Binder = new ScoreDataBinder();
            using (FileStream file = File.Open(Application.persistentDataPath + "/score.dat", FileMode.Open))
            {
                ScorePersistantData data = (ScorePersistantData)bf.Deserialize(file);

                return data;
            }
        }

        return new ScorePersistantData();
    }

    public void saveToFile()
    {
        BinaryFormatter bf = new BinaryFormatter();
        using (FileStream file = File.Create(Application.persistentDataPath + "/score.dat"))
        {
            bf.Serialize(file, this);
        }
    }

    private sealed class ScoreDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(ScorePersistantData).FullName)
            {
                return typeof(ScorePersistantData);
            }
            throw new SerializationException("Unexpected type in score file: " + typeName);
        }
    }
}
