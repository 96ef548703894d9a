/*
 * Pulses the attached Image's alpha on a sine wave between 0.3 and 0.9, roughly every 2.1 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulseGlowCross : MonoBehaviour
{
    Image img;
    float t;

    void Awake()
    {
        img = GetComponent<Image>();
    }

    void Update()
    {
        t += Time.deltaTime * 3f;
        float alpha = 0.6f + Mathf.Sin(t) * 0.3f;

        Color c = img.color;
        c.a = alpha;
        img.color = c;
    }
}
