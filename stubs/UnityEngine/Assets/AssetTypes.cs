// Stand-in for Unity's engine: asset objects (TextAsset, Texture, Texture2D, Sprite, AudioClip, AudioType, AnimationClip).
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>A text or binary file from Resources or a bundle.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        private string m_Text;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        /// <summary>The file's text (UTF-8, a byte order mark is dropped).</summary>
        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    using (var reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true))
                        m_Text = reader.ReadToEnd();
                }
                return m_Text;
            }
        }

        public override string ToString() { return text; }
    }

    /// <summary>A texture: only its size is kept; nothing is drawn.</summary>
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    /// <summary>A rectangle of a texture.</summary>
    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
                return null;
            return new Sprite
            {
                rect = rect,
            };
        }
    }

    public enum AudioType
    {
        UNKNOWN = 0, MPEG = 13,
    }

    /// <summary>A sound: its length is kept; nothing is heard.</summary>
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }

        /// <summary>Seconds: samples / frequency.</summary>
        public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }

        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    /// <summary>An animation clip: its length (seconds) and name.</summary>
    public class AnimationClip : Object
    {
        /// <summary>Seconds. Settable here (read-only in Unity) so hosts and loaders can make clips.</summary>
        public float length { get; set; } = 1f;
    }
}
