// Stand-in for UnityEngine's audio (Unity 4 engine): AudioSource and AudioListener keep their settings and play state; nothing sounds.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float time { get; set; }
        public float maxDistance { get; set; } = 500f;
        public float pan { get; set; }
        public int priority { get; set; } = 128;
        public bool isPlaying { get; private set; }
        /// <summary>The last clip given to PlayOneShot (kept for programs and tests).</summary>

        public void Play() { isPlaying = clip != null; time = 0f; }
        public void Play(ulong delay) => Play();
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

}
