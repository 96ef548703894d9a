using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EventPopupUI : MonoBehaviour
{
    public static EventPopupUI Instance;

    [Header("🔔 UI References")]
    public GameObject panel;                   // The whole popup panel (set inactive by default)
    public TMP_Text titleText;                   // Title text field
    public TMP_Text descriptionText;             // Description text field
    public Image eventIcon;                    // Optional icon image for the event
    public Button okButton;                    // The button that users click to dismiss the popup

    [Header("🔘 Optional Second Button")]
    public Button actionButton;                // Optional second button (e.g., Deploy Boom)
    public TMP_Text actionButtonText;            // Label for the second button

    [Header("🎵 Audio")]
    public AudioSource audioSource;            // Assign in inspector
    public AudioClip oilSpillClip;
    public AudioClip predatorClip;
    public AudioClip stormClip;
    public AudioClip powerShortageClip;

    [Header("🖼️ Icons")]
    public Sprite oilSpillIcon;
    public Sprite predatorIcon;
    public Sprite stormIcon;
    public Sprite powerShortageIcon;

    private Dictionary<GameEventType, AudioClip> clipByType;
    private Dictionary<GameEventType, Sprite> iconByType;
    private System.Action onConfirm;

    void Awake()
    {
        // Single instance: a second popup destroys itself and returns before adding listeners or
        // building lookups.
        if (Instance == null) Instance = this; else { Destroy(gameObject); return; }
        if (okButton != null) okButton.onClick.AddListener(OnOkPressed);

        // Built in Awake from inspector fields, so clips or icons assigned later are not picked
        // up; unassigned entries hold null and are skipped when shown.
        clipByType = new Dictionary<GameEventType, AudioClip>
        {
            { GameEventType.OilSpill, oilSpillClip },
            { GameEventType.PredatorAttack, predatorClip },
            { GameEventType.Storm, stormClip },
            { GameEventType.PowerShortage, powerShortageClip }
        };

        iconByType = new Dictionary<GameEventType, Sprite>
        {
            { GameEventType.OilSpill, oilSpillIcon },
            { GameEventType.PredatorAttack, predatorIcon },
            { GameEventType.Storm, stormIcon },
            { GameEventType.PowerShortage, powerShortageIcon }
        };

        Hide();
    }

    /// <summary>
    /// Show a popup for a specific event type. Optional icon override and second action button.
    /// </summary>
    public void ShowForEvent(GameEventType type, string title, string description, Sprite overrideIcon = null, System.Action confirmCallback = null, string actionLabel = null, System.Action actionCallback = null)
    {
        if (panel != null) panel.SetActive(true);
        if (titleText != null) titleText.text = title;
        if (descriptionText != null) descriptionText.text = description;

        if (eventIcon != null)
        {
            // An explicit icon wins; otherwise use the per-type icon; with neither, the icon image
            // is disabled rather than showing a stale sprite.
            Sprite iconToUse = overrideIcon != null ? overrideIcon : (iconByType != null && iconByType.ContainsKey(type) ? iconByType[type] : null);
            if (iconToUse != null)
            {
                eventIcon.enabled = true;
                eventIcon.sprite = iconToUse;
            }
            else
            {
                eventIcon.enabled = false;
            }
        }

        // Replaces any earlier pending confirm callback; a popup shown over another drops the
        // first popup's callback.
        onConfirm = confirmCallback;

        if (actionButton != null)
        {
            // The second button appears only when both a label and a callback are given; otherwise
            // it is hidden.
            bool hasAction = !string.IsNullOrEmpty(actionLabel) && actionCallback != null;
            actionButton.gameObject.SetActive(hasAction);
            if (hasAction)
            {
                if (actionButtonText != null) actionButtonText.text = actionLabel;
                // Clear old listeners so a reused button does not also run callbacks from earlier
                // popups.
                actionButton.onClick.RemoveAllListeners();
                actionButton.onClick.AddListener(() =>
                {
                    // Hide runs even if the callback throws, so the popup never stays open; the OK
                    // callback is not invoked on this path.
                    try { actionCallback?.Invoke(); }
                    finally { Hide(); }
                });
            }
        }

        // Sound plays only when a source and a non-null clip for the type both exist.
        if (audioSource != null && clipByType != null && clipByType.TryGetValue(type, out var clip) && clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// Show a standard popup with a single OK button and optional icon.
    /// Call this to notify the user about random events or announcements.
    /// </summary>
    /// <param name="title">Title text</param>
    /// <param name="description">Body text</param>
    /// <param name="icon">Optional icon (null to hide)</param>
    /// <param name="confirmCallback">Action invoked after OK is pressed</param>
    public void Show(string title, string description, Sprite icon, System.Action confirmCallback)
    {
        if (panel != null) panel.SetActive(true);
        if (titleText != null) titleText.text = title;
        if (descriptionText != null) descriptionText.text = description;

        if (eventIcon != null)
        {
            if (icon != null)
            {
                eventIcon.enabled = true;
                eventIcon.sprite = icon;
            }
            else
            {
                eventIcon.enabled = false;
            }
        }

        onConfirm = confirmCallback;

        if (actionButton != null)
        {
            // The plain Show always hides the action button so a previous popup's button does not
            // linger.
            actionButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Show a popup with an additional action button.
    /// The action button closes the popup and invokes the provided callback.
    /// </summary>
    public void Show(string title, string description, Sprite icon, System.Action confirmCallback, string actionLabel, System.Action actionCallback)
    {
        if (panel != null) panel.SetActive(true);
        if (titleText != null) titleText.text = title;
        if (descriptionText != null) descriptionText.text = description;

        if (eventIcon != null)
        {
            if (icon != null)
            {
                eventIcon.enabled = true;
                eventIcon.sprite = icon;
            }
            else
            {
                eventIcon.enabled = false;
            }
        }

        onConfirm = confirmCallback;

        if (actionButton != null)
        {
            bool hasAction = !string.IsNullOrEmpty(actionLabel) && actionCallback != null;
            actionButton.gameObject.SetActive(hasAction);
            if (hasAction)
            {
                if (actionButtonText != null) actionButtonText.text = actionLabel;
                actionButton.onClick.RemoveAllListeners();
                actionButton.onClick.AddListener(() =>
                {
                    try
                    {
                        actionCallback?.Invoke();
                    }
                    finally
                    {
                        Hide();
                    }
                });
            }
        }
    }

    private void OnOkPressed()
    {
        // Hide clears onConfirm, so the callback is taken first and invoked once the popup is closed.
        var confirm = onConfirm;
        Hide();
        confirm?.Invoke();
    }

    public void Hide()
    {
        if (panel != null) panel.SetActive(false);
        if (actionButton != null) actionButton.gameObject.SetActive(false);
        // Dropping the callback keeps a later OK press from running an old popup's action.
        onConfirm = null;
    }
}
