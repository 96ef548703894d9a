/*
 * Follow stores the clicked focus target and its Building. LateUpdate then moves the tooltip to
 * that target's screen point every frame, and each UpdateTooltip call refills the texts from the
 * Building.
 */
using Exoa.Cameras.Demos;
using TMPro;
using UnityEngine;

/// <summary>
/// Tooltip that stays over the selected building on screen and shows its figures.
/// </summary>
public class TooltipObject : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text titleText;
    public TMP_Text detailsText;

    private FocusOnClick target;
    private Building building;

    public void Follow(FocusOnClick focus)
    {
        target = focus;
        building = focus.GetComponent<Building>();
    }

    public void UpdateTooltip()
    {
        // A target without a Building leaves the texts as they were.
        if (building == null) return;

        titleText.text = building.GetBuildingInfo();
        detailsText.text = building.GetDetailedInfo();
    }

    void LateUpdate()
    {
        if (target != null)
            transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, target.transform.position);
    }
}
