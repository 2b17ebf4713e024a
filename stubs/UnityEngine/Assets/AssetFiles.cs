// Stand-in for Unity's engine: turns asset files (JSON, PNG, WAV, placeholder .prefab / .anim) into engine objects.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// File kinds shared by Resources and AssetBundle (those the game's Resources and the CMS content hold):
    /// .json as TextAsset, .png as Sprite (or Texture2D), .wav as AudioClip, .prefab as a prefab GameObject
    /// (one component type name per line), .anim as AnimationClip (optional length in seconds, default 1).
    /// </summary>
    internal static class AssetFiles
    {
        internal static readonly string[] Extensions = { ".json", ".png", ".wav", ".prefab", ".anim" };

        internal static bool IsKnown(string extension)
        {
            return Array.IndexOf(Extensions, extension.ToLowerInvariant()) >= 0;
        }

        /// <summary>The type a file of this extension gives when the caller wants <paramref name="wanted"/>, or null.</summary>
        internal static Type ResultType(string extension, Type wanted)
        {
            wanted = wanted ?? typeof(Object);
            string ext = extension.ToLowerInvariant();
            Type main = null;
            if (ext == ".json") main = typeof(TextAsset);
            else if (ext == ".png") main = typeof(Sprite);
            else if (ext == ".wav") main = typeof(AudioClip);
            else if (ext == ".prefab") main = typeof(GameObject);
            else if (ext == ".anim") main = typeof(AnimationClip);
            if (main == null) return null;
            if (wanted.IsAssignableFrom(main)) return main;
            if (main == typeof(Sprite) && wanted.IsAssignableFrom(typeof(Texture2D))) return typeof(Texture2D);
            if (main == typeof(GameObject) && typeof(Component).IsAssignableFrom(wanted)) return wanted;
            return null;
        }

        /// <summary>Makes the object of type <paramref name="resultType"/> (from ResultType) out of a file's bytes.</summary>
        internal static Object Create(Type resultType, string name, byte[] bytes, Func<Texture2D> sharedTexture = null)
        {
            if (resultType == typeof(TextAsset))
                return new TextAsset(bytes) { name = name };
            if (resultType == typeof(Texture2D))
                return MakeTexture(name, bytes);
            if (resultType == typeof(Sprite))
            {
                Texture2D texture = sharedTexture != null ? sharedTexture() : MakeTexture(name, bytes);
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (resultType == typeof(AudioClip))
                return MakeAudioClip(name, bytes);
            if (resultType == typeof(AnimationClip))
                return new AnimationClip { name = name, length = ReadAnimLength(bytes) };
            if (resultType == typeof(GameObject))
                return MakePrefab(name, bytes);
            if (typeof(Component).IsAssignableFrom(resultType))
            {
                GameObject prefab = MakePrefab(name, bytes);
                return prefab.GetComponent(resultType);
            }
            return null;
        }

        internal static Texture2D MakeTexture(string name, byte[] bytes)
        {
            int width, height;
            if (!TryReadPngSize(bytes, out width, out height))
            {
                // Unity shows undecodable image data as a small 8x8 placeholder texture.
                width = 8;
                height = 8;
            }
            return new Texture2D(width, height) { name = name };
        }

        /// <summary>Width and height from a PNG's IHDR chunk.</summary>
        internal static bool TryReadPngSize(byte[] bytes, out int width, out int height)
        {
            width = height = 0;
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (bytes == null || bytes.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++)
                if (bytes[i] != signature[i]) return false;
            if (Encoding.ASCII.GetString(bytes, 12, 4) != "IHDR") return false;
            width = ReadInt32BigEndian(bytes, 16);
            height = ReadInt32BigEndian(bytes, 20);
            return true;
        }

        /// <summary>An AudioClip whose length is the WAV's data bytes / byte rate; other data gives length 0.</summary>
        internal static AudioClip MakeAudioClip(string name, byte[] bytes)
        {
            int channels, frequency, samples;
            if (!TryReadWav(bytes, out channels, out frequency, out samples))
            {
                channels = 1;
                frequency = 44100;
                samples = 0;
            }
            return AudioClip.Create(name, samples, channels, frequency, false);
        }

        internal static bool TryReadWav(byte[] bytes, out int channels, out int frequency, out int samples)
        {
            channels = frequency = samples = 0;
            if (bytes == null || bytes.Length < 12) return false;
            if (Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
                return false;
            int byteRate = 0;
            long dataBytes = -1;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                long size = BitConverter.ToUInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt " && body + 16 <= bytes.Length)
                {
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    frequency = BitConverter.ToInt32(bytes, body + 4);
                    byteRate = BitConverter.ToInt32(bytes, body + 8);
                }
                else if (id == "data")
                {
                    dataBytes = Math.Min(size, bytes.Length - body);
                    break;
                }
                pos = (int)Math.Min(int.MaxValue, body + size + (size & 1));
            }
            if (frequency <= 0 || byteRate <= 0 || dataBytes < 0) return false;
            // length = samples / frequency = data bytes / byte rate
            samples = (int)(dataBytes * frequency / byteRate);
            return true;
        }

        /// <summary>
        /// Unlike a Unity .anim, which holds serialized clip data whose length follows from its
        /// keyframes, the length here is the first non-negative number in the text: "length: 2.5"
        /// splits into "length" and "2.5" and gives 2.5, and text with no such number gives 1.
        /// </summary>
        internal static float ReadAnimLength(byte[] bytes)
        {
            string text = new TextAsset(bytes).text;
            foreach (string token in text.Split(new[] { ' ', '\t', '\r', '\n', ':', '=' }, StringSplitOptions.RemoveEmptyEntries))
            {
                float value;
                if (float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= 0)
                    return value;
            }
            return 1f;
        }

        /// <summary>A prefab outside the scene with one component per listed type name.</summary>
        internal static GameObject MakePrefab(string name, byte[] bytes)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            string text = new TextAsset(bytes).text;
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
                    continue;
                Type type = FindComponentType(line);
                if (type == null)
                {
                    Debug.LogWarning("Prefab " + name + ": unknown component type " + line);
                    continue;
                }
                // Every GameObject already carries a Transform, so a listed Transform line adds
                // nothing, and the GetComponent check below keeps a repeated type name from adding
                // a second component.
                if (type == typeof(Transform))
                    continue;
                if (prefab.GetComponent(type) == null)
                    prefab.AddComponent(type);
            }
            return prefab;
        }

        /// <summary>A Component type by full name: in the stand-ins, then in every loaded assembly.</summary>
        internal static Type FindComponentType(string typeName)
        {
            string[] candidates = typeName.Contains(".")
                ? new[] { typeName }
                : new[] { typeName, "UnityEngine." + typeName, "UnityEngine.UI." + typeName };
            foreach (string candidate in candidates)
            {
                Type type = typeof(AssetFiles).Assembly.GetType(candidate) ?? Type.GetType(candidate);
                if (type == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(candidate);
                        if (type != null) break;
                    }
                }
                if (type != null && typeof(Component).IsAssignableFrom(type))
                    return type;
            }
            return null;
        }

        private static int ReadInt32BigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }
}
