/*
 * Slides a panel between hidden and shown anchored positions at a fixed speed, playing a sound on
 * each toggle. The container animator's Open trigger fires when a slide ends. A toggle is ignored
 * while a slide runs, and isOpen flips at the start, so during a slide it already holds the target
 * state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class SlidePanelToggle : MonoBehaviour
{
    public RectTransform containerPanel; // The panel to slide
    public Vector2 hiddenPosition;      // Off-screen position
    public Vector2 shownPosition;       // On-screen position

    public float transitionSpeed = 500f; // Speed of transition
    private bool isOpen = false;        // Track state
    private bool isMoving = false;       // Prevent interruptions

    public AudioSource toggleSound;     // Sound effect for button
    public Animator containerAnimator;

    public void TogglePanel()
    {
        if (isMoving) return; // Prevent double toggling

        // Play sound if assigned
        if (toggleSound != null)
        {
            toggleSound.Play();
        }

        // Start transition
        StartCoroutine(SlidePanel(isOpen ? shownPosition : hiddenPosition,
                                   isOpen ? hiddenPosition : shownPosition));

        // Toggle state
        isOpen = !isOpen;
    }

    private IEnumerator SlidePanel(Vector2 from, Vector2 to)
    {
        isMoving = true;

        float elapsedTime = 0f;
        // Duration follows from distance and speed: 1000 units at the default 500 per second gives
        // 2 seconds; equal positions give 0, so the loop is skipped and the panel snaps.
        float duration = Vector2.Distance(from, to) / transitionSpeed;

        containerPanel.anchoredPosition = from;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // Clamping keeps t at 1 or below when the last frame's deltaTime overshoots the
            // duration.
            float t = Mathf.Clamp01(elapsedTime / duration);
            containerPanel.anchoredPosition = Vector2.Lerp(from, to, t);

            yield return null;
        }

        containerPanel.anchoredPosition = to;
        // Open is fired after both opening and closing slides.
        containerAnimator.SetTrigger("Open");
        isMoving = false;
    }
    public void OnButtonPressedPlaySound(AudioSource audio)
    {
        audio.Play();

    }

    public void OnButtonPressedAnimate(Animator animator)
    {
        animator.SetTrigger("Click");
    }
}
