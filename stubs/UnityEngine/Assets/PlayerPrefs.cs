// Stand-in for Unity's engine: PlayerPrefs, kept in <EngineHost.DataFolder>/PlayerPrefs.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keys with an int or string value. Save writes them to PlayerPrefs.json in EngineHost.DataFolder,
    /// apart from persistentDataPath; they are read back on first use and whenever that folder changes
    /// (unsaved values are then dropped, as when the app is restarted).
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly object gate = new object();
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private static string loadedFrom;
        private static bool loaded;

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value = Get(key);
            return value is int ? (int)value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value = Get(key);
            return value is string ? (string)value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Get(key) != null;
        }

        /// <summary>Writes every key to PlayerPrefs.json (nothing when no data folder is set).</summary>
        public static void Save()
        {
            lock (gate)
            {
                EnsureLoaded();
                if (string.IsNullOrEmpty(loadedFrom))
                    return;
                var ints = new SortedDictionary<string, int>();
                var strings = new SortedDictionary<string, string>();
                foreach (KeyValuePair<string, object> pair in values)
                {
                    if (pair.Value is int) ints[pair.Key] = (int)pair.Value;
                    else strings[pair.Key] = (string)pair.Value;
                }
                var document = new Dictionary<string, object> { { "ints", ints }, { "strings", strings } };
                Directory.CreateDirectory(loadedFrom);
                // Unlike Unity, which keeps PlayerPrefs in platform storage such as the Windows
                // registry, the keys go to a JSON file with an "ints" and a "strings" section,
                // each sorted by key.
                File.WriteAllText(Path.Combine(loadedFrom, FileName),
                    JsonSerializer.Serialize(document, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        /// <summary>As at start-up: the keys are read again from the file on next use.</summary>
        internal static void Reset()
        {
            lock (gate)
                loaded = false;
        }

        private static void Set(string key, object value)
        {
            lock (gate)
            {
                EnsureLoaded();
                values[key] = value;
            }
        }

        private static object Get(string key)
        {
            lock (gate)
            {
                EnsureLoaded();
                object value;
                return key != null && values.TryGetValue(key, out value) ? value : null;
            }
        }

        private static void EnsureLoaded()
        {
            string path = EngineHost.DataFolder;
            if (loaded && path == loadedFrom)
                return;
            loaded = true;
            loadedFrom = path;
            values.Clear();
            if (string.IsNullOrEmpty(path))
                return;
            string file = Path.Combine(path, FileName);
            if (!File.Exists(file))
                return;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    JsonElement root = document.RootElement;
                    JsonElement section;
                    if (root.TryGetProperty("ints", out section))
                        foreach (JsonProperty p in section.EnumerateObject()) values[p.Name] = p.Value.GetInt32();
                    if (root.TryGetProperty("strings", out section))
                        foreach (JsonProperty p in section.EnumerateObject()) values[p.Name] = p.Value.GetString() ?? string.Empty;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("PlayerPrefs: can't read " + file + ": " + e.Message);
            }
        }
    }
}
