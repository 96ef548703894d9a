using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the buildings list: the building's name and type, its level details and its icon.
/// </summary>
public class BuildingCardUI : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text nameText;
    public TMP_Text detailsText;
    public Image iconImage;

    public void Setup(Building building)
    {
        nameText.text = building.GetBuildingInfo();
        detailsText.text = building.GetDetailedInfo();
        iconImage.sprite = building.buildingIcon;
    }
}
