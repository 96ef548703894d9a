/*
 * Toggles game time between paused and running through GameTimeManager and keeps the button's
 * icon, background and glow in step with that state. isPaused starts false, so Start turns the
 * glow off and shows the running look before the first press.
 */
using UnityEngine;
using UnityEngine.UI;

public class PausePlayButtonController : MonoBehaviour
{
    [Header("🎮 Icons")]
    public Sprite playIcon;
    public Sprite pauseIcon;

    [Header("🖼️ Backgrounds (Child Image)")]
    public Sprite playBackground;
    public Sprite pauseBackground;
    public Image backgroundImage;

    [Header("✨ Glow Effect")]
    public GameObject glowObject;

    public Image buttonImage; // This is the main button Image

    private bool isPaused = false;

    void Start()
    {
        if (glowObject != null)
        {
            glowObject.SetActive(false); // default to off
        }

        UpdateButtonVisuals();
    }

    public void TogglePause()
    {
        isPaused = !isPaused;

        if (isPaused)
        {
            GameTimeManager.Instance.PauseTime();
        }
        else
        {
            GameTimeManager.Instance.ResumeTime();
        }

        UpdateGlowState();
        UpdateButtonVisuals();
    }

    void UpdateGlowState()
    {
        if (glowObject != null)
        {
            glowObject.SetActive(isPaused);
        }
    }

    void UpdateButtonVisuals()
    {
        if (buttonImage != null)
        {
            // The icon shows what the next press does: the play icon while paused, the pause icon
            // while running.
            buttonImage.sprite = isPaused ? playIcon : pauseIcon;
        }

        if (backgroundImage != null)
        {
            // Backgrounds are mapped the other way round from the icons: the pause background
            // shows while paused.
            backgroundImage.sprite = isPaused ? pauseBackground : playBackground;
        }
    }
}
