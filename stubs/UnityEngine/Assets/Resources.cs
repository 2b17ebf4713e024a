// Stand-in for Unity's engine: Resources (assets read from files under EngineHost.ResourcesFolder) and ResourceRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets from EngineHost.ResourcesFolder: a path without extension, '/' separated; see AssetFiles for
    /// the file kinds. Loaded assets are cached per file and kind, so two loads give the same object (until the
    /// file changes, the asset is unloaded or destroyed).
    /// </summary>
    public static class Resources
    {
        private sealed class Entry
        {
            public Object asset;
            public DateTime written;
        }

        private static readonly Dictionary<string, Entry> cache = new Dictionary<string, Entry>();
        private static readonly object gate = new object();

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file;
            Type resultType;
            if (!Find(path, systemTypeInstance, out file, out resultType))
                return null;
            return LoadFile(file, resultType);
        }

        /// <summary>Loads at once; the request is done on the next frame.</summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            return new ResourceRequest(Load(path, type));
        }

        /// <summary>Drops the asset from the cache; the next Load reads its file again.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if ((object)assetToUnload == null)
                return;
            lock (gate)
            {
                foreach (string key in cache.Where(e => ReferenceEquals(e.Value.asset, assetToUnload)).Select(e => e.Key).ToList())
                    cache.Remove(key);
            }
        }

        /// <summary>Forgets cached assets that were destroyed; the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            lock (gate)
            {
                foreach (string key in cache.Where(e => e.Value.asset == null).Select(e => e.Key).ToList())
                    cache.Remove(key);
            }
            return new AsyncOperation { isDone = true, progress = 1f };
        }

        private static bool Find(string path, Type wanted, out string file, out Type resultType)
        {
            file = null;
            resultType = null;
            string root = EngineHost.ResourcesFolder;
            if (string.IsNullOrEmpty(root) || path == null || !Directory.Exists(root))
                return false;
            string[] parts = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return false;
            string dir = root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                dir = FindEntry(Directory.GetDirectories(dir), parts[i]);
                if (dir == null)
                    return false;
            }
            string stem = parts[parts.Length - 1];
            List<string> files = Directory.GetFiles(dir)
                .Where(f => AssetFiles.IsKnown(Path.GetExtension(f)))
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileNameWithoutExtension(f) == stem ? 0 : 1)
                .ThenBy(f => Array.IndexOf(AssetFiles.Extensions, Path.GetExtension(f).ToLowerInvariant()))
                .ToList();
            foreach (string candidate in files)
            {
                Type type = AssetFiles.ResultType(Path.GetExtension(candidate), wanted);
                if (type != null)
                {
                    file = candidate;
                    resultType = type;
                    return true;
                }
            }
            return false;
        }

        private static string FindEntry(string[] entries, string name)
        {
            return entries.FirstOrDefault(e => Path.GetFileName(e) == name)
                ?? entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
        }

        private static Object LoadFile(string file, Type resultType)
        {
            // Components of a prefab come from the cached prefab itself.
            if (typeof(Component).IsAssignableFrom(resultType))
            {
                GameObject prefab = (GameObject)LoadFile(file, typeof(GameObject));
                return prefab != null ? prefab.GetComponent(resultType) : null;
            }
            string key = Path.GetFullPath(file) + "|" + resultType.Name;
            DateTime written = File.GetLastWriteTimeUtc(file);
            lock (gate)
            {
                Entry entry;
                if (cache.TryGetValue(key, out entry) && entry.asset != null && entry.written == written)
                    return entry.asset;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            byte[] bytes = File.ReadAllBytes(file);
            Object asset = AssetFiles.Create(resultType, name, bytes, () => (Texture2D)LoadFile(file, typeof(Texture2D)));
            lock (gate)
                cache[key] = new Entry { asset = asset, written = written };
            return asset;
        }
    }

    /// <summary>An asynchronous Resources load: the asset is read at once, the request is done on the next frame.</summary>
    public class ResourceRequest : AsyncOperation
    {
        private readonly Object m_Asset;

        internal ResourceRequest(Object asset)
        {
            m_Asset = asset;
            EngineHost.RunOnMainThread(() =>
            {
                progress = 1f;
                isDone = true;
            });
        }

        public Object asset { get { return m_Asset; } }
    }
}
