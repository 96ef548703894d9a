/*
 * One row in the item panel bound to an ItemData: Setup fills name and icon, wires the unassign
 * button and shows or hides the net widgets depending on whether the item is a fishnet. Repairing
 * re-runs Setup so the row shows the new state; unassigning returns the item to storage, removes
 * this row and asks the panel to rebuild.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ItemUIEntry : MonoBehaviour
{
    [Header("UI Elements")]
    public TextMeshProUGUI itemNameText;
    public Image iconImage;
    public Button unassignButton;

    [Header("Net UI")]
    public Slider netHealthSlider;   // optional
    public TextMeshProUGUI netHealthText;  // optional
    public Button repairNetButton;   // optional

    private ItemData item;

    public void Setup(ItemData itemData)
    {
        item = itemData;

        if (itemNameText != null)
            itemNameText.text = item.itemName;

        if (iconImage != null && item.icon != null)
            iconImage.sprite = item.icon;

        if (unassignButton != null)
        {
            // Clearing before adding keeps repeated Setup calls, such as the one after a repair,
            // from stacking handlers.
            unassignButton.onClick.RemoveAllListeners();
            unassignButton.onClick.AddListener(UnassignItem);
        }

        if (item.IsFishnet)
        {
            SetupNetUI();
        }
        else
        {
            HideNetUI();
        }
    }

    private void SetupNetUI()
    {
        if (netHealthSlider != null)
        {
            // The slider takes a fraction, so 75 percent health sets 0.75, and the slider is
            // expected to span 0 to 1.
            netHealthSlider.value = item.netHealthPercent / 100f;
            netHealthSlider.gameObject.SetActive(true);
        }

        if (netHealthText != null)
        {
            if (item.netDestroyed)
            {
                netHealthText.text = "BROKEN";
                netHealthText.color = Color.red;
            }
            else
            {
                netHealthText.text = $"{item.netHealthPercent:F0}%";
                netHealthText.color = Color.white;
            }

            netHealthText.gameObject.SetActive(true);
        }

        if (repairNetButton != null)
        {
            // An unbroken net at full health hides the button; after a repair health is 100, so
            // the re-run Setup hides it.
            bool canRepair = (item.netDestroyed || item.netHealthPercent < 100f);
            repairNetButton.gameObject.SetActive(canRepair);

            // Cleared even when hidden, so a repair handler left from an earlier Setup cannot
            // fire.
            repairNetButton.onClick.RemoveAllListeners();

            if (canRepair)
            {
                repairNetButton.onClick.AddListener(() =>
                {
                    // Repair acts on the shared ItemData, so the change is seen by every list
                    // holding this item.
                    item.RepairNet();
                    PromptsManager.Instance.CreateNewPrompt(item.itemName + " repaired!");

                    // refresh UI safely
                    Setup(item);
                });
            }
        }
    }

    private void HideNetUI()
    {
        if (netHealthSlider != null)
            netHealthSlider.gameObject.SetActive(false);

        if (netHealthText != null)
            netHealthText.gameObject.SetActive(false);

        if (repairNetButton != null)
            repairNetButton.gameObject.SetActive(false);
    }

    private void UnassignItem()
    {
        if (item == null) return;

        ItemManager.Instance.UnassignItem(item);
        PromptsManager.Instance.CreateNewPrompt(item.itemName + " returned to storage.");
        // Destroy takes effect at the end of the frame, so the panel call below still runs from
        // this component.
        Destroy(gameObject);
        FishUIPanelController.Instance?.ShowItemPanel();
    }
}
