/*
 * Keeps a running count for one named event in its own file, whose name includes the id, so
 * instances with different ids keep separate totals. Each increment adds to the count and rewrites
 * the file at once.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class EventOccurenceCountTraker
{
    [Serializable]
    class Storage
    {
        public int count;
        /// <summary>
        /// Serialized with the count so Save can rebuild the same path after the object is read
        /// back from disk; id nb-game-played maps to
        /// event-occurent-count-traker-nb-game-played.dat.
        /// </summary>
        private string _prefix;

        private Storage(string prefix)
        {
            count = 0;
            this._prefix = prefix;
        }

        static string Path(string prefix)
        {
            return Application.persistentDataPath + "/event-occurent-count-traker-"+prefix+".dat";
        }

        public static Storage Fetch(string prefix)
        {
            var path = Path(prefix);
            if (!File.Exists(path)) return new Storage(prefix);
            using (FileStream storage = File.OpenRead(path))
            {
                BinaryFormatter bf = new BinaryFormatter();
                return (Storage)bf.Deserialize(storage);
            }
        }

        public void Save()
        {
            using (FileStream storage = File.Create(Path(_prefix)))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(storage, this);
            }
        }
    }

    private Storage _storage;

    public EventOccurenceCountTraker(string id)
    {
        this._storage = Storage.Fetch(id);
    }

    public int count{ get { return _storage.count; } }

    /// <summary>
    /// Any int may be added, and even 0 still rewrites the file.
    /// </summary>
    public void IncrementOccurence(int incrementation = 1)
    {
        _storage.count += incrementation;
        _storage.Save();
    }
}
