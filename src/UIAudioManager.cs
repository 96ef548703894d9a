/*
 * Plays interface sounds (click, success, error, close, open) through a single AudioSource, adding
 * one at runtime if none was assigned. The effect level is read from the same SfxVolume key that
 * FxSoundManager saves. The setters clamp their input before applying it to the source. A
 * duplicate instance destroys itself before any of this setup.
 */
using UnityEngine;

public class UIAudioManager : MonoBehaviour
{
    public static UIAudioManager Instance { get; private set; }

    [Header("🔊 Audio Source")]
    public AudioSource audioSource;

    [Header("✨ UI Sounds")]
    public AudioClip clickSound;
    public AudioClip successSound;
    public AudioClip errorSound;
    public AudioClip closeSound;
    public AudioClip openSound;

    private float sfxVolume = 1f;
    private float masterVolume = 1f;

    private void Awake()
    {
        // Singleton
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(gameObject);
            // Returning keeps the duplicate from adding a component or touching volumes on an
            // object that is being destroyed.
            return;
        }

        // Create AudioSource if missing
        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();

        // With this off the source makes no sound of its own when enabled; only the one-shots from
        // Play are heard.
        audioSource.playOnAwake = false;

        // Load volume settings
        sfxVolume = PlayerPrefs.GetFloat("SfxVolume", 1f);
        masterVolume = PlayerPrefs.GetFloat("MasterVolume", 1f);

        ApplyVolume();
    }

    // ----------------------
    // ✅ Public UI sound functions
    // ----------------------
    public void PlayClick() => Play(clickSound);
    public void PlaySuccess() => Play(successSound);
    public void PlayError() => Play(errorSound);
    public void PlayClose() => Play(closeSound);
    public void PlayOpen() => Play(openSound);

    private void Play(AudioClip clip)
    {
        // A missing clip does nothing, so an unassigned sound slot stays silent.
        if (clip == null || audioSource == null) return;

        audioSource.PlayOneShot(clip);
    }

    // ----------------------
    // ✅ Volume settings (from Options Panel)
    // ----------------------
    public void SetSfxVolume(float value)
    {
        // Out-of-range values are pinned, so 1.5 is applied as 1.
        sfxVolume = Mathf.Clamp01(value);
        ApplyVolume();
    }

    public void SetMasterVolume(float value)
    {
        masterVolume = Mathf.Clamp01(value);
        ApplyVolume();
    }

    private void ApplyVolume()
    {
        // The listener applies the master volume to every source.
        if (audioSource != null)
            audioSource.volume = sfxVolume;
    }
}
