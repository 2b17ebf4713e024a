// Stand-in for Unity's engine: AudioSource (takes the calls; nothing is heard).
namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    /// <summary>Keeps the clip and settings it is given; the play calls do nothing, as nothing reads a play state.</summary>
    public class AudioSource : AudioBehaviour
    {
        private float m_Volume = 1f;

        public bool loop { get; set; }
        public AudioClip clip { get; set; }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        /// <summary>Playback position in seconds, as last set.</summary>
        public float time { get; set; }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void UnPause()
        {
        }

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }
}
