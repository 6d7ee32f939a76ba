using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Callevel
{
    /// <summary>
    /// The events waiting to be sent, kept as one binary file in the persistent data folder so the
    /// backlog survives a restart.
    /// </summary>
    public class CallevelEventStorage
    {
        private readonly string _storageFilePath = Application.persistentDataPath + "/callevel-event-storage.dat";

        /// <summary>
        /// An empty list when nothing was saved yet.
        /// </summary>
        public List<CallevelEventSender.EventPayload> GetSavedEvents()
        {
            if (!File.Exists(_storageFilePath)) return new List<CallevelEventSender.EventPayload>();
            using (FileStream storage = File.OpenRead(_storageFilePath))
            {
                BinaryFormatter bf = new BinaryFormatter();
                return (List<CallevelEventSender.EventPayload>)bf.Deserialize(storage);
            }
        }

        /// <summary>
        /// Replaces the saved backlog with the given list.
        /// </summary>
        public void SaveEvents(List<CallevelEventSender.EventPayload> events)
        {
            using (FileStream storage = File.Create(_storageFilePath))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(storage, events);
            }
        }
    }
}
