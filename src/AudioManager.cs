/*
 * Keeps one music and ambience player alive across scenes. Awake loads three saved volume levels,
 * and Start loops the background and ambient clips set in the inspector. The volume setters clamp
 * their input to 0–1 and all pass through ApplyVolumes. ApplyVolumes puts master on the global
 * listener and each channel's level on its own source, so the audible level is the product of the
 * two. A second copy created by a later scene load destroys itself in Awake before it reads any
 * settings.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Assigned by the first instance's Awake; other scripts reach the player through this field.
    /// </summary>
    public static AudioManager Instance;

    [Header("🎶 Audio Sources")]
    public AudioSource musicSource;
    public AudioSource ambientSource;

    [Header("🎼 Audio Clips")]
    public AudioClip backgroundMusic;
    public AudioClip ambientSound;

    // 🔧 Volume settings (0 to 1)
    private float masterVolume = 1f;
    private float musicVolume = 1f;
    private float ambientVolume = 1f;

    private void Awake()
    {
        // Singleton pattern
        if (Instance == null)
        {
            Instance = this;
            // Without this the object would be destroyed with its scene, and the music would stop
            // on every load.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            // The duplicate skips loading settings and applying volumes, because its object is
            // already being destroyed.
            return;
        }

        // A missing key falls back to 1, so a fresh install plays at full volume.
        masterVolume = PlayerPrefs.GetFloat("MasterVolume", 1f);
        musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
        ambientVolume = PlayerPrefs.GetFloat("AmbientVolume", 1f);
        ApplyVolumes();
    }

    private void Start()
    {
        PlayMusic(backgroundMusic);
        PlayAmbient(ambientSound);
    }

    // ---- Play & Stop Functions ----
    public void PlayMusic(AudioClip clip)
    {
        // A null clip leaves whatever the source was already playing untouched.
        if (clip != null)
        {
            musicSource.clip = clip;
            musicSource.loop = true;
            musicSource.Play();
        }
    }

    public void PlayAmbient(AudioClip clip)
    {
        if (clip != null)
        {
            ambientSource.clip = clip;
            ambientSource.loop = true;
            ambientSource.Play();
        }
    }

    public void StopMusic() => musicSource.Stop();
    public void StopAmbient() => ambientSource.Stop();

    // ---- Volume Control ----
    public void SetMusicVolume(float volume)
    {
        // Out-of-range input is pinned to the ends: 1.3 becomes 1 and -0.2 becomes 0.
        musicVolume = Mathf.Clamp01(volume);
        ApplyVolumes();
    }

    public void SetAmbientVolume(float volume)
    {
        ambientVolume = Mathf.Clamp01(volume);
        ApplyVolumes();
    }

    public void SetMasterVolume(float volume)
    {
        masterVolume = Mathf.Clamp01(volume);
        ApplyVolumes();
    }

    // ---- Apply Final Volume ----
    private void ApplyVolumes()
    {
        // Master is applied once, on the listener, which scales every source; master 0.5 with
        // music 1 gives 0.5 audible.
        AudioListener.volume = masterVolume;

        // Either source may be left unassigned in the inspector; that channel's volume is then
        // skipped while the listener still gets master.
        if (musicSource != null)
            musicSource.volume = musicVolume;

        if (ambientSource != null)
            ambientSource.volume = ambientVolume;
    }
}
