// Stand-in for the Unity engine: Resources (objects the host registered, else text files of the Resources folder).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, TextAsset> cache = new Dictionary<string, TextAsset>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            foreach (var folder in Engine.resourceFolders)
                if (path.StartsWith(folder.Key, StringComparison.OrdinalIgnoreCase) && !Engine.resources.ContainsKey(path))
                    Engine.RegisterResource(path, folder.Value(path.Substring(folder.Key.Length)));
            if (Engine.resources.TryGetValue(path, out Object registered) && type.IsInstanceOfType(registered))
                return registered;
            if (!type.IsAssignableFrom(typeof(TextAsset)))
                return null;
            string full = Path.GetFullPath(Path.Combine(Engine.ResourcesFolder, path));
            if (!cache.TryGetValue(full, out TextAsset asset))
            {
                asset = ReadFile(full);
                if (asset != null)
                    cache[full] = asset;
            }
            return asset;
        }

        // <path>.<any extension>, read as text and bytes.
        static TextAsset ReadFile(string full)
        {
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir))
                return null;
            foreach (string f in Directory.GetFiles(dir, file + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == file && !f.EndsWith(".meta"))
                    return new TextAsset(File.ReadAllBytes(f)) { name = file };
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Frees nothing and is done at once, unlike Unity, which unloads assets no longer
            // referenced over time.
            return new AsyncOperation { isDone = true };
        }
    }
}
