// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and the UnityEngine.Audio namespace: state only, no sound.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool playOnAwake = true;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// This stub ignores the clip and leaves isPlaying unchanged, unlike Unity, which plays it
        /// once.
        /// </summary>
        public void PlayOneShot(AudioClip oneShotClip)
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
