using System.Collections;
using UnityEngine;

public class UpgradeAnimation : MonoBehaviour
{
    public float animationDuration = 0.5f; // Duration of the animation

    private Vector3 originalScale;
    private Vector3 originalPosition;

    /// <summary>
    /// Caching in Awake means the scale and position seen at first activation are the grow target
    /// on every later enable.
    /// </summary>
    void Awake()
    {
        originalScale = transform.localScale;
        originalPosition = transform.localPosition;

        // Start with the height collapsed to 0
        transform.localScale = new Vector3(originalScale.x, originalScale.y, 0);
        transform.localPosition = originalPosition;
    }

    void OnEnable()
    {
        // A second enable mid-grow restarts from zero height instead of running two coroutines on
        // the same transform.
        StopAllCoroutines(); // In case it's activated quickly multiple times
        StartCoroutine(AnimateGrow());
    }

    private IEnumerator AnimateGrow()
    {
        float time = 0;

        while (time < animationDuration)
        {
            // t stays below 1 inside the loop, so the exact final scale is set after it.
            float t = time / animationDuration;
            float zHeight = Mathf.Lerp(0f, originalScale.z, t);

            transform.localScale = new Vector3(originalScale.x, originalScale.y, zHeight);

            // To keep the base grounded, move the object up as it "grows"
            transform.localPosition = originalPosition + new Vector3(0f, 0f, (zHeight - originalScale.z) / 2f);

            time += Time.deltaTime;
            yield return null;
        }

        // Ensure it ends perfectly at the full scale
        transform.localScale = originalScale;
        transform.localPosition = originalPosition;
    }
}
