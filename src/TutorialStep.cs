using UnityEngine;

/// <summary>
/// One step of a tutorial stage: the message it shows, the UI it highlights and how the rest of the UI is
/// locked while it runs. Subclasses decide when it is complete.
/// </summary>
public abstract class TutorialStep : ScriptableObject
{
    [Header("Message")]
    [TextArea] public string message;

    [Header("Highlight")]
    [Tooltip("Id under which the highlighted RectTransform is registered in TutorialUIRegistry.")]
    public string highlightId;
    public TutorialLockMode lockMode;

    public virtual void Begin(TutorialManager mgr)
    {
    }

    public virtual void Tick(TutorialManager mgr)
    {
    }

    public virtual void End(TutorialManager mgr)
    {
    }

    protected void ApplyStepUI(TutorialManager mgr, bool robotSpeaks)
    {
        mgr.UI.SetMessage(message, robotSpeaks);
    }

    /// <summary>
    /// Opens the overlay's hole over the highlighted UI; with xRay, clicks inside the hole reach the UI below.
    /// </summary>
    protected void ApplyHighlight(TutorialManager mgr, bool xRay)
    {
        RectTransform target = TutorialUIRegistry.Get(highlightId);
        mgr.UI.SetHole(target);
        mgr.UI.SetHoleClickThrough(target, xRay);
    }
}
