using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Single prompt toast.
/// - Prefers explicit refs. If empty, auto-wires from typical prefab names:
///   background/PromptText  (TMP_Text)
///   background/Inner/XButton (Button)
/// - Auto-dismisses after lifeSeconds (optional fade over last fadeSeconds).
/// - Close button removes the prompt via PromptsManager.RemovePrompt.
/// </summary>
public class Prompt : MonoBehaviour
{
    [Header("Optional (auto-wired if left empty)")]
    public TMP_Text messageText;
    public Button closeButton;

    [Header("Auto-dismiss")]
    public float lifeSeconds = 1f;

    public float fadeSeconds = 0.35f;

    private CanvasGroup canvasGroup;
    private bool closing;

    private void Awake()
    {
        // --- Auto-wire references if not assigned ---
        if (messageText == null)
        {
            // Awake runs before Init, so these fallback lookups are wired before any text is set.
            var t = transform.Find("background/PromptText");
            if (t) messageText = t.GetComponent<TMP_Text>();
        }

        if (closeButton == null)
        {
            var b = transform.Find("background/Inner/XButton");
            if (b) closeButton = b.GetComponent<Button>();
        }

        // CanvasGroup for optional fade
        canvasGroup = GetComponent<CanvasGroup>();
        // A CanvasGroup is added when missing, so the fade always has something to change.
        if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 1f;

        // Wire close button
        if (closeButton != null)
        {
            // Existing listeners are cleared so a close click runs CloseNow only once.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(CloseNow);
        }
    }

    public void Init(string text)
    {
        if (messageText != null) messageText.text = text;
        StartCoroutine(AutoClose());
    }

    private IEnumerator AutoClose()
    {
        // Visible time plus fade equals lifeSeconds: with the defaults, 0.65 s visible, then a
        // 0.35 s fade. If the fade is longer than the life, there is no wait.
        float wait = Mathf.Max(0f, lifeSeconds - fadeSeconds);
        yield return new WaitForSeconds(wait);

        if (fadeSeconds > 0f)
        {
            float t = 0f;
            while (t < fadeSeconds)
            {
                t += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(1f, 0f, t / fadeSeconds);
                yield return null;
            }
        }

        // Closing goes through the manager so ActivePrompts stays in step with the scene.
        CloseNow();
    }

    // Button-friendly close (no args)
    public void CloseNow()
    {
        // The closing guard stops a second removal when the X click and auto-close both arrive.
        if (closing) return;
        closing = true;
        PromptsManager.Instance?.RemovePrompt(gameObject);
    }
}
