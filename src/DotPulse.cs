/*
 * Pulses a UI Image's scale and alpha, but only while switched on through SetActive. SetActive
 * also sets the color that the pulse builds on. Awake captures the resting scale, which switching
 * off restores.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class DotPulse : MonoBehaviour
{
    [Header("Pulse")]
    public float scaleAmplitude = 0.08f; 
    public float alphaAmplitude = 0.35f; 
    public float speed = 4f;            

    private Image img;
    private Color baseColor;
    private Vector3 baseScale;
    private bool active;

    void Awake()
    {
        img = GetComponent<Image>();
        baseScale = transform.localScale;
        baseColor = img.color;
    }

    public void SetActive(bool on, Color color)
    {
        active = on;
        // The new color becomes the base for every later Update, so a pulse started here rises
        // from this color's alpha.
        baseColor = color;               
        img.color = color;               
        if (!on)
        {
            transform.localScale = baseScale;
            img.color = color;
        }
    }

    void Update()
    {
        if (!active) return;

        // t runs from 0 to 1 and back along a sine wave. At t = 1 with the default 0.08, the scale
        // reaches 1.08 times the resting scale.
        float t = (Mathf.Sin(Time.time * speed) + 1f) * 0.5f; 

        transform.localScale = baseScale * (1f + scaleAmplitude * t);

        var c = baseColor;
        // Alpha only rises above the base. A base alpha of 0.8 plus 0.35 is clamped to 1.
        c.a = Mathf.Clamp01(baseColor.a + alphaAmplitude * t);
        img.color = c;
    }
}
