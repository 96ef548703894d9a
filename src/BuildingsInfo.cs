/*
 * Keeps one tooltip in step with the grid selector's current object. Each frame, Update compares
 * the selection with the last one seen and rebuilds the tooltip when it changes, or when something
 * is selected but has no tooltip. RefreshTooltipForSelected always destroys the old tooltip first.
 * It then creates a new one only for objects with a FocusOnClick component that is active in the
 * hierarchy.
 */
using Exoa.Cameras.Demos;
using SoulGames.EasyGridBuilderPro;
using UnityEngine;

public class BuildingsInfo : MonoBehaviour
{
    [Header("Tooltip Setup")]
    public GameObject tooltipPrefab;
    public Transform tooltipContainer; // Parent under canvas
    public GridObjectSelector selector;

    private TooltipObject currentTooltip;
    private GameObject lastSelected;

    void Update()
    {
        if (selector == null) return;

        GameObject selected = selector.selectedObject;

        // The second condition also retries every frame while the selected object gets no tooltip,
        // for example when it lacks an active FocusOnClick.
        if (selected != lastSelected ||
            (selected != null && currentTooltip == null))
        {
            lastSelected = selected;
            RefreshTooltipForSelected(selected);
        }
    }

    public void RefreshTooltipForSelected(GameObject selected)
    {
        if (currentTooltip != null)
        {
            Destroy(currentTooltip.gameObject);
            currentTooltip = null;
        }

        if (selected == null)
            return;

        var focus = selected.GetComponent<FocusOnClick>();
        if (focus == null || !focus.gameObject.activeInHierarchy)
            return;

        var tooltipInstance = Instantiate(tooltipPrefab, tooltipContainer);
        // As the container's first child, the tooltip is drawn behind its sibling UI elements.
        tooltipInstance.transform.SetSiblingIndex(0);
        var tooltip = tooltipInstance.GetComponent<TooltipObject>();
        if (tooltip != null)
        {
            tooltip.Follow(focus);
            tooltip.UpdateTooltip();
            currentTooltip = tooltip;
        }
        else
        {
            Debug.LogWarning("Tooltip prefab is missing TooltipObject script.");
            // The stray instance is removed and currentTooltip stays null, so Update will try
            // again on the next frame.
            Destroy(tooltipInstance);
        }
    }

    /// <summary>
    /// Refreshes the open tooltip's contents; does nothing when no tooltip is shown.
    /// </summary>
    private void OnDayChanged(int day)
    {
        if (currentTooltip != null)
        {
            currentTooltip.UpdateTooltip(); // Refresh tooltip every day
        }
    }
}
