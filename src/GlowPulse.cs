/*
 * Pulses a UI Image's scale and alpha for as long as the component is enabled. OnEnable recaptures
 * the resting scale, and OnDisable restores that scale and the base color. SetBaseColor changes
 * the color the alpha rises from.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GlowPulse : MonoBehaviour
{
    public float scaleAmplitude = 0.07f; 
    public float alphaAmplitude = 0.35f; 
    public float speed = 2f;             

    Image img;
    Color baseColor;
    Vector3 baseScale;

    void Awake()
    {
        img = GetComponent<Image>();
        baseScale = transform.localScale;   
        baseColor = img.color;              
    }

    void OnEnable()
    {
        baseScale = transform.localScale;
    }

    void OnDisable()
    {
        transform.localScale = baseScale;
        img.color = baseColor;
    }

    void Update()
    {
        // t runs from 0 to 1 and back. At the default speed of 2, one full pulse takes about 3.14
        // seconds.
        float t = (Mathf.Sin(Time.time * speed) + 1f) * 0.5f; 

        float s = 1f + Mathf.Lerp(0f, scaleAmplitude, t);
        float a = Mathf.Lerp(0f, alphaAmplitude, t);

        transform.localScale = baseScale * s;

        var c = img.color;
        // Alpha is built from baseColor, not from the current color, so the pulse never compounds
        // frame to frame.
        c.a = Mathf.Clamp01(baseColor.a + a);
        img.color = c;
    }

    public void SetBaseColor(Color c)
    {
        baseColor = c;
        img.color = c;
    }
}
