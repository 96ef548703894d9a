/*
 * Fades the alpha of the Image on its object between minAlpha and maxAlpha along a sine wave,
 * leaving its red, green and blue values unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRedPulse : MonoBehaviour
{
    public float pulseSpeed = 3f;
    public float minAlpha = 0.4f;
    public float maxAlpha = 1f;

    private Image img;

    private void Awake()
    {
        img = GetComponent<Image>();
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy) return;
        if (img == null) return;

        // Maps sin's -1..1 range onto 0..1; at pulseSpeed 3 one full pulse lasts 2π/3, about 2.1
        // seconds.
        float t = (Mathf.Sin(Time.time * pulseSpeed) + 1f) * 0.5f;
        float newAlpha = Mathf.Lerp(minAlpha, maxAlpha, t);

        // Color is a struct, so it is copied, changed, then assigned back for the Image to see the
        // change.
        Color c = img.color;
        c.a = newAlpha;
        img.color = c;
    }
}
