/*
 * Singleton registry of every owned item, each either InStorage or Assigned to a building. Buying
 * copies an item prefab's ItemPrefabData into a new stored ItemData; assigning and unassigning
 * switch the state, keep the building's assignedItems list in step and add or remove capability
 * flags through ItemEffects. Consuming and full removal delete entries from allItems, while
 * destroying a fishnet only sends it back to storage.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemManager : MonoBehaviour
{
    public static ItemManager Instance;

    [Header("🧺 All Items")]
    public List<ItemData> allItems = new List<ItemData>();

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    public void AddItem(ItemData newItem)
    {
        allItems.Add(newItem);
    }

    public List<ItemData> GetAvailableItems()
    {
        // Only stored items are free to assign; assigned ones are excluded.
        return allItems.FindAll(i => i.state == ItemState.InStorage);
    }

    public List<ItemData> GetAvailableItemsByKind(ItemKind kind)
    {
        return allItems.FindAll(i => (i.state == ItemState.InStorage) && i.kind == kind);
    }

    public bool BuildingHasItem(Building building, ItemKind kind)
    {
        return allItems.Exists(i =>
            i.assignedBuilding == building &&
            i.kind == kind &&
            i.state == ItemState.Assigned);
    }

    public bool HasAssignedFishnet(Building building)
    {
        return allItems.Exists(i =>
            i.state == ItemState.Assigned &&
            i.assignedBuilding == building &&
            i.kind == ItemKind.Fishnet);
    }

    public void AssignItemToBuilding(ItemData item, Building building)
    {
        // OilBoomManager deploys only while a boom is in storage, so a boom is never marked
        // Assigned.
        if (item.kind == ItemKind.OilBoom)
        {
            PromptsManager.Instance.CreateNewPrompt("Oil boom stays in storage. Deploy it from the Office.");
            return;
        }

        item.state = ItemState.Assigned;
        item.assignedBuilding = building;

        // The Contains check keeps a repeated assignment from listing the item twice; with a null
        // list the item is still marked assigned and its effect still applied.
        if (building.assignedItems != null && !building.assignedItems.Contains(item))
            building.assignedItems.Add(item);

        // apply effect to this cage
        ItemEffects.OnAssign(item, building);
    }

    public void UnassignItem(ItemData item)
    {
        var oldBuilding = item.assignedBuilding;

        item.state = ItemState.InStorage;
        item.assignedBuilding = null;

        // ItemEffects.OnUnassign returns at once on a null building, so an item without a building
        // only changes state.
        if (oldBuilding != null && oldBuilding.assignedItems != null)
            oldBuilding.assignedItems.Remove(item);

        // remove effect from ONLY that cage
        ItemEffects.OnUnassign(item, oldBuilding);
    }

    public void BuyItemFromPrefab(GameObject itemPrefab)
    {
        // The prefab is instantiated only to read its ItemPrefabData; every path below destroys
        // the instance.
        GameObject itemObj = Instantiate(itemPrefab, transform);
        ItemPrefabData prefabData = itemObj.GetComponent<ItemPrefabData>();

        if (prefabData == null)
        {
            Debug.LogWarning("ItemPrefabData not found on prefab!");
            Destroy(itemObj);
            return;
        }

        // Any OilBoom entry still in allItems counts, whatever its state; an entry removed by
        // ConsumeOneInStorage or RemoveItemCompletely no longer blocks a purchase.
        if (prefabData.kind == ItemKind.OilBoom && HasBoughtOilBoom())
        {
            PromptsManager.Instance.CreateNewPrompt("Oil boom is a one-off purchase and has already been bought.");
            DisableSelectedBuyButton();
            Destroy(itemObj);
            return;
        }

        // Negative prices are treated as free.
        int cost = Mathf.Max(0, prefabData.price);
        if (PlayerManager.Instance.currentMoney < cost)
        {
            PromptsManager.Instance.CreateNewPrompt($"Not enough money to buy {prefabData.itemName} (cost {cost:N0}).");
            Destroy(itemObj);
            return;
        }

        PlayerManager.Instance.SpendMoney(cost);

        // Copies the prefab's values into a plain record that outlives the destroyed instance; net
        // health starts at its default of 100.
        ItemData newItem = new ItemData
        {
            itemName = prefabData.itemName,
            description = prefabData.description,
            icon = prefabData.icon,
            kind = prefabData.kind,
            state = ItemState.InStorage,
            assignedBuilding = null
        };

        allItems.Add(newItem);
        Debug.Log($"Bought item: {newItem.itemName} for {cost}");
        PromptsManager.Instance.CreateNewPrompt($"Bought {newItem.itemName} for {cost:N0}.");
        if (newItem.kind == ItemKind.OilBoom)
            DisableSelectedBuyButton();
        // Update the storage UI if it's open
        FishUIPanelController.Instance?.RefreshStorageUI();
        Destroy(itemObj);
    }

    private bool HasBoughtOilBoom()
    {
        return allItems.Exists(i => i != null && i.kind == ItemKind.OilBoom);
    }

    private static void DisableSelectedBuyButton()
    {
        // Relies on the clicked buy button still being the selected UI object; with no selection
        // nothing is disabled.
        if (UnityEngine.EventSystems.EventSystem.current == null) return;

        var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        if (selected == null) return;

        var button = selected.GetComponent<UnityEngine.UI.Button>();
        if (button != null)
            button.interactable = false;
    }

    public bool HasInStorage(ItemKind kind)
    {
        return allItems.Exists(i => i.state == ItemState.InStorage && i.kind == kind);
    }

    public bool ConsumeOneInStorage(ItemKind kind)
    {
        for (int i = 0; i < allItems.Count; i++)
        {
            var it = allItems[i];
            if (it.state != ItemState.InStorage) continue;
            if (it.kind != kind) continue;

            // Removes the first match in list order and applies no effects, since stored items
            // carry none; false means no item of that kind was in storage.
            allItems.RemoveAt(i);
            return true;
        }
        return false;
    }

    public void DestroyFishnet(ItemData net)
    {
        if (net == null) return;
        if (net.kind != ItemKind.Fishnet) return;

        var oldBuilding = net.assignedBuilding;
        if (oldBuilding != null)
            oldBuilding.assignedItems.Remove(net);

        // Health and the broken flag are left unchanged, so the net sits in storage still broken
        // until RepairNet.
        net.assignedBuilding = null;
        net.state = ItemState.InStorage;

        PromptsManager.Instance.CreateNewPrompt("A fishnet has been destroyed and removed from the cage.");
    }

    public bool RemoveItemCompletely(ItemData item)
    {
        if (item == null) return false;

        if (item.assignedBuilding != null && item.assignedBuilding.assignedItems != null)
        {
            item.assignedBuilding.assignedItems.Remove(item);
        }

        // Effects are cleared before the building reference is dropped, because OnUnassign needs
        // that building.
        ItemEffects.OnUnassign(item, item.assignedBuilding);
        item.assignedBuilding = null;
        // False when the item was not in allItems, even though the building list and effects were
        // already updated.
        return allItems.Remove(item);
    }
}
