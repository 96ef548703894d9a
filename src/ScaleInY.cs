using System.Collections;
using UnityEngine;

/// <summary>
/// Scales an object from 0 to its original size on the Y axis when it's enabled.
/// </summary>
public class ScaleInY : MonoBehaviour
{
    public float scaleDuration = 0.5f; // How long the scaling takes

    private Vector3 originalScale;

    private void Awake()
    {
        // Captured once in Awake, so re-enabling mid-animation still grows back to the true size.
        originalScale = transform.localScale;
    }

    private void OnEnable()
    {
        // Reset to zero scale on Y-axis
        transform.localScale = new Vector3(originalScale.x, 0, originalScale.z);
        StartCoroutine(AnimateScaleY());
    }

    private IEnumerator AnimateScaleY()
    {
        float time = 0f;

        // Uses scaled time, so the animation stalls while Time.timeScale is 0.
        while (time < scaleDuration)
        {
            float t = time / scaleDuration;
            float newY = Mathf.Lerp(0f, originalScale.y, t);
            transform.localScale = new Vector3(originalScale.x, newY, originalScale.z);

            time += Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact size, because the last loop frame stops short of t = 1.
        transform.localScale = originalScale;
    }
}
