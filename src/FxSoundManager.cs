/*
 * Plays effect clips through the AudioSource on the same object, with each public Play method
 * feeding one inspector clip into PlaySound. Awake loads the effect level from PlayerPrefs, and
 * SetSfxVolume saves each change. Clips can overlap, since PlayOneShot does not stop earlier
 * sounds on the source.
 */
using UnityEngine;

/// <summary>
/// One-shot sound effects at the sfx volume (the listener adds the master), both read from PlayerPrefs.
/// </summary>
public class FxSoundManager : MonoBehaviour
{
    /// <summary>
    /// Only this class can assign it, and only Awake does.
    /// </summary>
    public static FxSoundManager Instance { get; private set; }

    [Header("🔊 Sound Effects")]
    public AudioClip buySound;
    public AudioClip clickSound;
    public AudioClip closePanelSound;
    public AudioClip placeBuildingSound;
    public AudioClip nextSound;

    private AudioSource audioSource;

    private float sfxVolume = 1f;
    private float masterVolume = 1f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // GetComponent returns null when no AudioSource is attached; PlaySound and ApplyVolume
        // check for that, so effects stay silent instead of throwing.
        audioSource = GetComponent<AudioSource>();
        sfxVolume = PlayerPrefs.GetFloat("SfxVolume", 1f);
        masterVolume = PlayerPrefs.GetFloat("MasterVolume", 1f);

        ApplyVolume();
    }

    // --------------------------------------------
    // ✅ Public methods other scripts can call
    // --------------------------------------------
    public void PlayBuySound() => PlaySound(buySound);
    public void PlayClickSound() => PlaySound(clickSound);
    public void PlayClosePanelSound() => PlaySound(closePanelSound);
    public void PlayPlaceBuildingSound() => PlaySound(placeBuildingSound);
    public void PlayNextSound() => PlaySound(nextSound);
    // --------------------------------------------

    private void PlaySound(AudioClip clip)
    {
        // A missing clip or source makes the call do nothing, so callers need no checks of their
        // own.
        if (clip != null && audioSource != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }

    // --------------------------------------------
    // ✅ Volume controls for Options menu
    // --------------------------------------------
    public void SetSfxVolume(float value)
    {
        sfxVolume = Mathf.Clamp01(value);
        // Saved so that the next Awake here, and in UIAudioManager, which reads the same key,
        // starts at this level.
        PlayerPrefs.SetFloat("SfxVolume", sfxVolume);
        ApplyVolume();
    }

    public void SetMasterVolume(float value)
    {
        masterVolume = Mathf.Clamp01(value);
        ApplyVolume();
    }
    // --------------------------------------------

    private void ApplyVolume()
    {
        if (audioSource != null)
        {
            // The listener applies the master volume, so sfx 0.8 gives source volume 0.8.
            audioSource.volume = sfxVolume;
        }
    }
}
