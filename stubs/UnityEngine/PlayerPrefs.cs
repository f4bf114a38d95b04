// Stand-in for the Unity engine: Unity's PlayerPrefs, kept in a file under the persistent data path.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "unity_prefs.txt"); } }

        // Reloaded whenever the persistent data path changes (or after Engine.Reset).
        static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (path != loadedFrom)
                {
                    loadedFrom = path;
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Each set, and each delete that removes a key, rewrites the file at once, unlike
            // Unity, which keeps changes in memory until PlayerPrefs.Save or quit.
            Save();
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        internal static void Reset()
        {
            loadedFrom = null;
        }
    }
}
