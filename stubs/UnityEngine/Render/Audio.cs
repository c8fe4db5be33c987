// Stand-in for UnityEngine.AudioSource and AudioClip (Unity engine, absent here).
namespace UnityEngine
{
    // Sound data is absent; a clip has a name and a length (0 for placeholders).
    public sealed class AudioClip : Object
    {
        private float m_Length;
        public AudioClip() { }
        public float length { get { return m_Length; } }
    }

    // Plays nothing. After Play it counts as playing until Stop, or until a non-looping clip's length has passed.
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        private bool m_Playing;
        private float m_StartTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Clip == null || !isActiveAndEnabled) return false;
                if (m_Loop || m_Clip.length <= 0f) return true;
                return Time.time - m_StartTime < m_Clip.length;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Stop() { m_Playing = false; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
