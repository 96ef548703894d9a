/*
 * Grows this object's Y scale from 0 to its Awake-time size over scaleDuration seconds each time
 * the object is enabled.
 */
using System.Collections;
using UnityEngine;
public class LightsScale : MonoBehaviour
{
    public float scaleDuration = 0.5f;

    private Vector3 originalScale;

    private void Awake()
    {
        originalScale = transform.localScale;
    }

    private void OnEnable()
    {
        transform.localScale = new Vector3(originalScale.x, 0f, originalScale.z);

        StartCoroutine(AnimateScaleY());
    }

    private IEnumerator AnimateScaleY()
    {
        float time = 0f;

        while (time < scaleDuration)
        {
            float t = time / scaleDuration;

            float y = Mathf.Lerp(0f, originalScale.y, t);
            transform.localScale = new Vector3(originalScale.x, y, originalScale.z);

            time += Time.deltaTime;
            yield return null;
        }

        // The loop ends with t just under 1, so the exact size is set here; a scaleDuration of 0
        // or less skips the loop and snaps to full size at once.
        transform.localScale = originalScale;
    }
}
