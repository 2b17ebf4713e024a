// Stand-in for Unity's engine: AudioSource (keeps play state on the engine clock; nothing is heard).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    /// <summary>
    /// Plays its clip on the engine clock: isPlaying stays true until clip.length seconds have passed
    /// (forever with loop, or when the clip's length is unknown), time is the position in the clip.
    /// </summary>
    public class AudioSource : AudioBehaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        private bool m_Playing;
        private bool m_Paused;
        private float m_Position;
        private float m_StartClock;
        private List<AudioClip> m_OneShots;

        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (m_Clip == value) return;
                Stop();
                m_Clip = value;
            }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing;
            }
        }

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                Advance();
                return m_Playing ? m_Position + (Time.time - m_StartClock) * pitch : m_Position;
            }
            set
            {
                float length = m_Clip != null ? m_Clip.length : 0f;
                m_Position = Mathf.Clamp(value, 0f, length);
                m_StartClock = Time.time;
            }
        }

        /// <summary>Every clip given to PlayOneShot, oldest first (a stand-in record, not Unity's).</summary>
        public List<AudioClip> oneShotClips
        {
            get { return m_OneShots ?? (m_OneShots = new List<AudioClip>()); }
        }

        public void Play()
        {
            if (m_Clip == null)
                return;
            Advance();
            if (!m_Playing && !m_Paused && m_Position >= m_Clip.length)
                m_Position = 0f;
            m_Playing = true;
            m_Paused = false;
            m_StartClock = Time.time;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            m_Position = time;
            m_Playing = false;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused)
                return;
            m_Paused = false;
            m_Playing = true;
            m_StartClock = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Position = 0f;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
                return;
            oneShotClips.Add(clip);
        }

        private void Advance()
        {
            if (!m_Playing || m_Clip == null)
                return;
            float length = m_Clip.length;
            float position = m_Position + (Time.time - m_StartClock) * pitch;
            if (position < length || length <= 0f)
                return;
            if (loop && length > 0f)
            {
                m_Position = position % length;
                m_StartClock = Time.time;
            }
            else
            {
                m_Playing = false;
                m_Position = 0f;
            }
        }
    }
}
