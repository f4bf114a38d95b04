// Stand-in for the Unity engine: SystemInfo (a stable device id kept under the persistent data path).
using System;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string idPath, id;

        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "unity_device_id.txt");
                if (path != idPath)
                {
                    if (!File.Exists(path))
                        File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                    id = File.ReadAllText(path).Trim();
                    idPath = path;
                }
                return id;
            }
        }

        /// <summary>
        /// A fixed string, unlike Unity, which reports the device's model.
        /// </summary>
        public static string deviceModel { get { return "Generic Phone"; } }
        public static string deviceName { get { return Environment.MachineName; } }
    }
}
