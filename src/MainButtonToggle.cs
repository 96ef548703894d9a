/*
 * Shows and hides a submenu from a main button, playing the main button's click animation and
 * sound on each press. The submenu helpers only fire a Click trigger or play a sound on whatever
 * the button event passes in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class MainButtonToggle : MonoBehaviour
{
    [Header("Main Button")]
    public Animator mainButtonAnimator;
    public AudioSource mainButtonSound;

    [Header("SubMenu Container")]
    public GameObject subMenu;
    public Animator subMenuAnimator;

    /// <summary>
    /// The flag is never read from subMenu, so it must match the submenu's starting state; if the
    /// submenu starts active, the first press only flips the flag and the second one closes it.
    /// </summary>
    public bool isSubMenuActive = false;

    // Called by Main Button OnClick()
    public void OnMainButtonPressed()
    {
        PlayMainButtonFeedback();

        if (isSubMenuActive)
        {
            // CLOSE SUBMENU
            if (subMenuAnimator != null)
            {
                subMenuAnimator.SetTrigger("Close");
            }

            subMenu.SetActive(false);
        }
        else
        {
            // OPEN SUBMENU
            subMenu.SetActive(true);
        }

        isSubMenuActive = !isSubMenuActive;

    }

    public void OnSubMenuButtonPressed(Animator animator)
    {
        if (animator != null)
            animator.SetTrigger("Click");
    }

    public void OnSubMenuButtonPressedSound(AudioSource audio)
    {
        if (audio != null)
            audio.Play();
    }
    private void PlayMainButtonFeedback()
    {
        if (mainButtonAnimator != null)
            mainButtonAnimator.SetTrigger("Click");

        if (mainButtonSound != null)
            mainButtonSound.Play();
    }
}
