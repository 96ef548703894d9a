/*
 * Tutorial step that shows its UI and highlight, and then advances in one of two ways. Either a
 * button click completes it, or TutorialManager's per-frame Tick finds that its condition is met.
 * Begin can move a registered UI element on X before the highlight is applied. When click mode is
 * on, Begin attaches a listener to one button, and End removes it again. The button reference and
 * the listener are kept in fields on this asset, so the step holds at most one hooked button at a
 * time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[CreateAssetMenu(menuName="BAE/Tutorial/Action Step")]
public class TutorialActionStep : TutorialStep
{
    /// <summary>
    /// Polled only when advanceOnClick is false; a null condition never completes the step.
    /// </summary>
    public TutorialCondition condition;

    [Header("Auto-advance by UI click (optional)")]
    public bool advanceOnClick = false;

    [Tooltip("If empty, we will try to click the highlighted object (if it has a Button).")]
    public string clickAnchorId;

    [Tooltip("If set, we'll find the button under the HIGHLIGHTED object by path (no extra anchors needed). Example: 'Footer/BuyButton'")]
    public string clickButtonPath;

    [Header("Optional: Adjust UI X on Begin")]
    public bool adjustUiXOnBegin = false;

    [Tooltip("Anchor id of the UI RectTransform to move. This can be DIFFERENT from highlightId.")]
    public string adjustTargetId;

    public enum XAdjustMode { Set, Add }
    /// <summary>
    /// Example: with current x 100 and xValue 50, Set gives 50 and Add gives 150.
    /// </summary>
    public XAdjustMode xAdjustMode = XAdjustMode.Set;

    [Tooltip("If mode=Set, this becomes the new X. If mode=Add, this is added to current X.")]
    public float xValue = 0f;

    Button cachedButton;
    /// <summary>
    /// The exact delegate is kept because RemoveListener only detaches the same instance that
    /// AddListener received.
    /// </summary>
    UnityAction cachedAction;

    public override void Begin(TutorialManager mgr)
    {
        // Order matters: the UI is applied first, then the optional X move, then the highlight. A
        // moved target is therefore in its new place when the highlight reads it.
        ApplyStepUI(mgr, robotSpeaks: false);

        if (adjustUiXOnBegin)
            AdjustUiX();

        // X-ray highlighting is used only in the lock mode that blocks every UI element except the
        // hole.
        bool xRay = (lockMode == TutorialLockMode.BlockAllUIExceptHole);
        ApplyHighlight(mgr, xRay);

        if (advanceOnClick)
            HookButton(mgr);
    }

    public override void Tick(TutorialManager mgr)
    {
        // In click mode the condition is ignored; only the button click advances.
        if (advanceOnClick) return;

        if (condition != null && condition.IsMet())
            mgr.CompleteCurrentStep();
    }

    public override void End(TutorialManager mgr)
    {
        // The listener is detached before the base cleanup, so a later click on the same button
        // cannot complete some other step.
        UnhookButton();
        base.End(mgr);
    }

    void AdjustUiX()
    {
        if (string.IsNullOrWhiteSpace(adjustTargetId))
        {
            Debug.LogWarning("[Tutorial] adjustUiXOnBegin is ON but adjustTargetId is empty.");
            return;
        }

        var target = TutorialUIRegistry.Get(adjustTargetId);
        if (target == null)
        {
            Debug.LogWarning($"[Tutorial] AdjustUiX: target id not found: '{adjustTargetId}'");
            return;
        }

        var pos = target.anchoredPosition;
        if (xAdjustMode == XAdjustMode.Set) pos.x = xValue;
        else pos.x += xValue;

        target.anchoredPosition = pos;
        // Refreshes canvas layout at once, so code that runs later in Begin sees the new position.
        Canvas.ForceUpdateCanvases();
    }

    void HookButton(TutorialManager mgr)
    {
        // Clears any earlier hook first, so a repeated Begin never stacks two listeners.
        UnhookButton();

        // 1) If clickAnchorId exists, click that object's Button
        if (!string.IsNullOrWhiteSpace(clickAnchorId))
        {
            var rt = TutorialUIRegistry.Get(clickAnchorId);
            if (rt == null)
            {
                Debug.LogWarning($"[Tutorial] Click target anchor id not found: '{clickAnchorId}'");
                return;
            }

            cachedButton = rt.GetComponent<Button>();
        }
        // 2) Else if clickButtonPath exists, treat it as relative to HIGHLIGHTED object
        else if (!string.IsNullOrWhiteSpace(clickButtonPath))
        {
            var highlighted = TutorialUIRegistry.Get(highlightId);
            if (highlighted == null)
            {
                Debug.LogWarning($"[Tutorial] Highlight anchor id not found (needed for clickButtonPath): '{highlightId}'");
                return;
            }

            // Transform.Find takes a slash-separated child path, such as "Footer/BuyButton".
            var child = highlighted.transform.Find(clickButtonPath);
            if (child == null)
            {
                Debug.LogWarning($"[Tutorial] Could not find child path '{clickButtonPath}' under '{highlightId}'");
                return;
            }

            cachedButton = child.GetComponent<Button>();
        }
        // 3) Else default: click Button on highlighted object itself
        else
        {
            var highlighted = TutorialUIRegistry.Get(highlightId);
            if (highlighted == null)
            {
                Debug.LogWarning($"[Tutorial] Highlight id not found: '{highlightId}'");
                return;
            }

            cachedButton = highlighted.GetComponent<Button>();
        }

        if (cachedButton == null)
        {
            Debug.LogWarning("[Tutorial] No Button found for this step. Use clickAnchorId OR clickButtonPath OR highlight a Button.");
            return;
        }

        cachedAction = () => mgr.CompleteCurrentStep();
        cachedButton.onClick.AddListener(cachedAction);
    }

    void UnhookButton()
    {
        if (cachedButton != null && cachedAction != null)
            cachedButton.onClick.RemoveListener(cachedAction);

        cachedButton = null;
        cachedAction = null;
    }
}
