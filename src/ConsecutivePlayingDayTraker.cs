/*
 * Counts how many consecutive calendar days the player has come back, using the local clock, and
 * stores the count in a file under the persistent data path. Each OnUserComeBack compares today's
 * date with the last stored visit, adjusts the count and saves; nbConsecutivePlayingDay reads the
 * count.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class ConsecutivePlayingDayTraker
{
    [Serializable]
    class Storage
    {
        public DateTime lastCommingDate;
        public int consecutiveDays;

        /// <summary>
        /// A fresh record starts at the current time with 0, so the first visit after install falls
        /// on the same day and leaves the streak at 0.
        /// </summary>
        private Storage()
        {
            lastCommingDate = DateTime.Now;
            consecutiveDays = 0;
        }

        private static readonly string StorageFilePath = Application.persistentDataPath + "/consecutive-playing-day-storage.dat";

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

    public ConsecutivePlayingDayTraker()
    {
        this._storage = Storage.Fetch();
    }

    public int nbConsecutivePlayingDay{ get { return _storage.consecutiveDays; } }

    public void OnUserComeBack()
    {
        var now = DateTime.Now;
        var lastComming = _storage.lastCommingDate;

        // Coming back the same day leaves the streak, the next day adds 1, and a gap of two or
        // more days resets it. A change of year resets it unless today is 1 January, so 31
        // December to 1 January still counts as the next day. Two visits on consecutive days give
        // 1.
        if (now.Year != lastComming.Year && !(now.Month == 1 && now.Day == 1))
        {
            _storage.consecutiveDays = 0;
        }
        else if ((now.Date - lastComming.Date).Days > 1)
        {
            _storage.consecutiveDays = 0;
        }
        else if ((now.Date - lastComming.Date).Days == 1)
        {
            _storage.consecutiveDays += 1;
        }

        // The visit time is saved even when the count is unchanged, so the next comparison is
        // against this visit.
        _storage.lastCommingDate = now;
        _storage.Save();
    }
}
