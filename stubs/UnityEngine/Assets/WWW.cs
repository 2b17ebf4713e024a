// Stand-in for Unity's engine: WWW over file:// paths, AssetBundle (a zip of placeholder assets) and AssetBundleRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Reads a file:// url at once (isDone is true right away). A missing file, a directory or another
    /// scheme sets error.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string m_Path;
        private byte[] m_Bytes;
        private string m_Error;
        private Texture2D m_Texture;
        private AudioClip m_AudioClip;
        private AssetBundle m_AssetBundle;
        private bool m_BundleTried;

        public WWW(string url)
        {
            const string scheme = "file://";
            if (url == null || !url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                m_Error = "Only file:// urls can be read here: " + url;
                return;
            }
            string path = url.Substring(scheme.Length);
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                string unescaped = Uri.UnescapeDataString(path);
                if (File.Exists(unescaped) || Directory.Exists(unescaped))
                    path = unescaped;
            }
            m_Path = path;
            try
            {
                if (Directory.Exists(path))
                    m_Error = "Cannot read a directory: " + path;
                else if (!File.Exists(path))
                    m_Error = "Couldn't open file " + path;
                else
                    m_Bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                m_Error = e.Message;
                m_Bytes = null;
            }
        }

        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>Null when the file was read; a message otherwise.</summary>
        public string error { get { return m_Error; } }

        public byte[] bytes { get { return m_Bytes ?? new byte[0]; } }

        /// <summary>A Texture2D with the PNG's size (8x8 when the data isn't a PNG).</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                    m_Texture = AssetFiles.MakeTexture(string.Empty, bytes);
                return m_Texture;
            }
        }

        /// <summary>An AudioClip with the WAV's length, named after the file.</summary>
        public AudioClip audioClip { get { return GetAudioClip(true); } }

        public AudioClip GetAudioClip(bool threeD = true)
        {
            return GetAudioClip(threeD, false, AudioType.UNKNOWN);
        }

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            if (m_AudioClip == null)
                m_AudioClip = AssetFiles.MakeAudioClip(m_Path == null ? string.Empty : Path.GetFileNameWithoutExtension(m_Path), bytes);
            return m_AudioClip;
        }

        /// <summary>The file opened as a zip; null when it isn't one.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_BundleTried)
                {
                    m_BundleTried = true;
                    m_AssetBundle = m_Bytes == null ? null : AssetBundle.Open(m_Bytes, m_Path);
                }
                return m_AssetBundle;
            }
        }

        public void Dispose()
        {
            m_Bytes = null;
        }
    }

    /// <summary>A bundle of placeholder assets: a zip whose entries are asset files (see AssetFiles).</summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>();

        private AssetBundle() { }

        internal static AssetBundle Open(byte[] zipBytes, string path)
        {
            try
            {
                var bundle = new AssetBundle();
                bundle.name = path == null ? string.Empty : Path.GetFileNameWithoutExtension(path);
                using (var archive = new ZipArchive(new MemoryStream(zipBytes), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.FullName.EndsWith("/"))
                            continue;
                        using (var data = entry.Open())
                        using (var copy = new MemoryStream())
                        {
                            data.CopyTo(copy);
                            bundle.m_Entries[entry.FullName.Replace('\\', '/').ToLowerInvariant()] = copy.ToArray();
                        }
                    }
                }
                return bundle;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The entry paths, lower-cased.</summary>
        public string[] GetAllAssetNames()
        {
            return m_Entries.Keys.ToArray();
        }

        /// <summary>By full entry path or file name (with or without extension), case-insensitive.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogWarning("AssetBundle " + this.name + ": no asset name given");
                return null;
            }
            string key = FindEntry(name, type);
            if (key == null)
                return null;
            Type resultType = AssetFiles.ResultType(Path.GetExtension(key), type);
            return AssetFiles.Create(resultType, Path.GetFileNameWithoutExtension(key), m_Entries[key]);
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return LoadAssetAsync(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest(LoadAsset(name, type));
        }

        /// <summary>Closes the bundle; what was loaded from it stays (the game only unloads with false).</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            m_Entries.Clear();
        }

        private string FindEntry(string name, Type type = null)
        {
            string wanted = name.Replace('\\', '/').ToLowerInvariant();
            Func<string, bool> fits = k => type == null || AssetFiles.ResultType(Path.GetExtension(k), type) != null;
            return m_Entries.Keys.FirstOrDefault(k => k == wanted && fits(k))
                ?? m_Entries.Keys.FirstOrDefault(k => Path.GetFileName(k) == wanted && fits(k))
                ?? m_Entries.Keys.FirstOrDefault(k => Path.GetFileNameWithoutExtension(k) == wanted && fits(k));
        }
    }

    /// <summary>An asynchronous bundle load: the asset is made at once, the request is done on the next frame.</summary>
    public class AssetBundleRequest : ResourceRequest
    {
        internal AssetBundleRequest(Object asset) : base(asset)
        {
        }
    }
}
