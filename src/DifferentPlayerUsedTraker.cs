/*
 * Keeps the distinct player ids seen so far, stored as a list in a file under the persistent data
 * path, and exposes how many there are. OnPlayerUsed ignores ids in the optional exclusion list
 * and ids already stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class DifferentPlayerUsedTraker
{
    [Serializable]
    class Storage
    {
        public List<String> list;

        private Storage()
        {
            list = new List<string>();
        }

        private static readonly string StorageFilePath = Application.persistentDataPath + "/different-player-used-storage.dat";

        public static Storage Fetch()
        {
            if (!File.Exists(StorageFilePath)) return new Storage();
            using (FileStream storage = File.OpenRead(StorageFilePath))
            {
                BinaryFormatter bf = new BinaryFormatter();
                return (Storage)bf.Deserialize(storage);
            }
        }

        public void Save()
        {
            using (FileStream storage = File.Create(StorageFilePath))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(storage, this);
            }
        }
    }

    private Storage _storage;

    public List<string> exclusionList { get; private set; }

    public DifferentPlayerUsedTraker(List<string> exclusionList = null)
    {
        this._storage = Storage.Fetch();
        this.exclusionList = exclusionList;
    }

    public int nbDifferentPlayerUsed
    {
        get { return _storage.list.Count; }
    }

    /// <summary>
    /// The file is rewritten only when a new id is added; a repeated or excluded id changes
    /// nothing. With "default" excluded, using default, a, a, b gives a count of 2.
    /// </summary>
    public void OnPlayerUsed(string playerId)
    {
        if (exclusionList != null && exclusionList.Contains(playerId)) return;
        if (!_storage.list.Contains(playerId))
        {
            _storage.list.Add(playerId);
            _storage.Save();
        }
    }
}
