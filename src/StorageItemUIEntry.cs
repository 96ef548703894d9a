/*
 * Fills one row of the item list and wires its buttons. With no target building, Setup makes both
 * buttons remove the item from storage. With a target, the assign button hands the item to that
 * building through ItemManager. SetupReadOnly shows text only and hides both buttons. Button
 * references left unset in the inspector are first looked up among the child objects by name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StorageItemUIEntry : MonoBehaviour
{
    [Header("🔠 UI References")]
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemDescriptionText;
    public Image itemIcon;
    public Button assignButton;
    public Button removeButton;

    private ItemData item;

    public void Setup(ItemData itemData, Building targetBuilding = null)
    {
        item = itemData;

        itemNameText.text = item.itemName;
        itemDescriptionText.text = item.description;
        if (itemIcon != null && item.icon != null)
        {
            itemIcon.sprite = item.icon;
        }

        // This must run before the listeners are attached, or unassigned buttons would get no
        // handler.
        TryAutoWireButtons();

        if (targetBuilding == null)
        {
            if (removeButton != null)
            {
                removeButton.onClick.RemoveAllListeners();
                removeButton.onClick.AddListener(RemoveFromStorage);
            }

            // In storage mode, assign should remove too (common UX expectation).
            if (assignButton != null)
            {
                assignButton.onClick.RemoveAllListeners();
                assignButton.onClick.AddListener(RemoveFromStorage);
            }
            return;
        }

        // Building assign mode
        if (assignButton != null)
        {
            assignButton.onClick.RemoveAllListeners();
            assignButton.onClick.AddListener(() => AssignToBuilding(targetBuilding));
        }
    }

    public void SetupReadOnly(string displayName, string description, Sprite iconSprite = null)
    {
        // Clearing the item makes both click handlers return at once, even if they are still
        // attached.
        item = null;
        itemNameText.text = displayName;
        itemDescriptionText.text = description;
        if (itemIcon != null)
        {
            itemIcon.sprite = iconSprite;
        }

        TryAutoWireButtons();

        // Read-only mode: hide interaction controls.
        if (assignButton != null)
        {
            assignButton.onClick.RemoveAllListeners();
            assignButton.gameObject.SetActive(false);
        }
        if (removeButton != null)
        {
            removeButton.onClick.RemoveAllListeners();
            removeButton.gameObject.SetActive(false);
        }
    }

    private void TryAutoWireButtons()
    {
        if (assignButton == null)
        {
            assignButton = FindButtonByNameCandidates("AssignButton", "Assign", "AddButton");
        }

        if (removeButton == null)
        {
            removeButton = FindButtonByNameCandidates("RemoveButton", "RemoveItem", "DeleteButton", "Remove");
        }
    }

    /// <summary>
    /// Candidates are tried in order, and each is matched case-insensitively as a substring against
    /// every child button, inactive ones included. The first candidate with any match wins, so
    /// "AssignButton" takes priority over a button that only contains "Add".
    /// </summary>
    private Button FindButtonByNameCandidates(params string[] candidates)
    {
        Button[] all = GetComponentsInChildren<Button>(true);
        foreach (string candidate in candidates)
        {
            foreach (Button b in all)
            {
                if (b == null) continue;
                if (b.name.ToLowerInvariant().Contains(candidate.ToLowerInvariant()))
                {
                    return b;
                }
            }
        }
        return null;
    }

    private void RemoveFromStorage()
    {
        if (item == null)
        {
            return;
        }

        // Nothing changes in the UI unless ItemManager reports that the removal succeeded.
        if (ItemManager.Instance == null || !ItemManager.Instance.RemoveItemCompletely(item))
        {
            return;
        }

        PromptsManager.Instance.CreateNewPrompt(item.itemName + " removed from storage.");
        Destroy(gameObject);
        // The item panel is reshown so the list is rebuilt without this entry.
        FishUIPanelController.Instance?.ShowItemPanel();
    }

    private void AssignToBuilding(Building target)
    {
        if (item == null)
        {
            return;
        }

        // Without a target building the item is removed from storage instead.
        if (target == null)
        {
            RemoveFromStorage();
            return;
        }
        // When the building refuses the item, the item stays in storage and the row remains.
        if (!target.CanAssignItem())
        {
            PromptsManager.Instance.CreateNewPrompt(target.buildingName + " cannot use this item.");
            return;
        }

        ItemManager.Instance.AssignItemToBuilding(item, target);
        PromptsManager.Instance.CreateNewPrompt(item.itemName + " assigned to " + target.buildingName + ".");
        Destroy(gameObject);
        FishUIPanelController.Instance?.ShowItemPanel();
    }
}
