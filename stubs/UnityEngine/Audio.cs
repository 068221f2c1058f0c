// Stand-in for UnityEngine's audio (Unity 4 engine): AudioSource and AudioListener keep their settings and play state (a clip plays for its length); nothing sounds.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        bool m_Playing;
        float m_Since;
        public bool isPlaying => m_Playing && (loop || clip == null || pitch <= 0f || Time.time - m_Since < clip.length / pitch);
        public void Play() { m_Playing = clip != null; m_Since = Time.time; time = 0f; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Playing = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

}
