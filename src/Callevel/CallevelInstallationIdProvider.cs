using System;
using System.IO;
using UnityEngine;

namespace Callevel
{
    /// <summary>
    /// The installation id sent with every event: made once on first use and kept in a file in the
    /// persistent data folder, so it stays the same across launches.
    /// </summary>
    public class CallevelInstallationIdProvider
    {
        private string _installationId;

        public string GetInstallationId()
        {
            if (_installationId != null) return _installationId;

            string path = Application.persistentDataPath + "/callevel-installation-id.dat";
            if (File.Exists(path))
            {
                _installationId = File.ReadAllText(path);
            }
            else
            {
                _installationId = Guid.NewGuid().ToString();
                File.WriteAllText(path, _installationId);
            }
            return _installationId;
        }
    }
}
