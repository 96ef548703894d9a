/*
 * Rebuilds the building list: destroys every card under contentParent, then instantiates one card
 * per building in BuildingManager.Instance.allBuildings and hands that building to its
 * BuildingCardUI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildingListUI : MonoBehaviour
{
    [Header("UI References")]
    public Transform contentParent;
    public GameObject buildingCardPrefab;

    public void PopulateBuildingCards()
    {
        // Clear existing cards
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        // Regenerate cards from buildings list
        foreach (var building in BuildingManager.Instance.allBuildings)
        {
            GameObject card = Instantiate(buildingCardPrefab, contentParent);
            var cardUI = card.GetComponent<BuildingCardUI>();
            cardUI.Setup(building);
        }
    }
}
