using UnityEngine;

/// <summary>
/// Lets the overlay block clicks everywhere except inside the hole when that is enabled.
/// </summary>
public class HoleRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
    [Header("Set at runtime by TutorialOverlayUI")]
    public bool allowThroughHole;
    public RectTransform holeTarget;

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        // With click-through off or no target, the overlay takes every click.
        if (!allowThroughHole || holeTarget == null) return true;

        // clicks inside the hole pass through to the UI underneath
        return !RectTransformUtility.RectangleContainsScreenPoint(holeTarget, sp, eventCamera);
    }
}
