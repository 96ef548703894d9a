/*
 * Scrolls a credits panel upward at speed units per second, jumps back to resetPositionY once it
 * reaches endPositionY, and unloads its own scene when closed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CreditsScroller : MonoBehaviour
{
    [Header("Scrolling Settings")]
    public float speed = 50f;
    public float resetPositionY = -500f;
    public float endPositionY = 1500f;

    private RectTransform rect;

    void Start()
    {
        rect = GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, resetPositionY);
    }

    void Update()
    {
        rect.anchoredPosition += Vector2.up * speed * Time.deltaTime;

        // With the defaults, the 2,000 units from -500 to 1500 take 40 seconds per loop at 50 per
        // second.
        if (rect.anchoredPosition.y >= endPositionY)
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, resetPositionY);
        }
    }

    public void CloseCredits()
    {
        SceneManager.UnloadSceneAsync(gameObject.scene.name);
    }
}
