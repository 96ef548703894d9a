/*
 * Shows a lock overlay on a shop card while BuildingUnlockManager reports its category and
 * targetLevel as locked, checked at Start and on RefreshLockState.
 */
using UnityEngine;
using TMPro;


public class BuildingShopCard : MonoBehaviour
{
    public GameObject lockOverlay;
    public int targetLevel = 1;
    public BuildingCategory category;

    private void Start()
    {
        RefreshLockState();
    }

    public void RefreshLockState()
    {
        bool unlocked = BuildingUnlockManager.Instance.IsUnlocked(category, targetLevel);

        lockOverlay.SetActive(!unlocked);
    }
}
