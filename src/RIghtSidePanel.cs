/*
 * Forwards button events to play a given audio source or fire a given animator's Click trigger.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class RIghtSidePanel : MonoBehaviour
{
    public void OnButtonPressedPlaySound(AudioSource audio)
    {
        audio.Play();

    }

    public void OnButtonPressedAnimate(Animator animator)
    {
        animator.SetTrigger("Click");
    }
}
