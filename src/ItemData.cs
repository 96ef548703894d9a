/*
 * Per-item record shared by storage and building lists; for fishnets it also tracks health from 0
 * to 100 and a broken flag, which other kinds ignore.
 */
using UnityEngine;

[System.Serializable]
public class ItemData
{
    public string itemName;
    public string description;
    public Sprite icon;
    public ItemState state;
    public Building assignedBuilding;
    public ItemKind kind;

    [Range(0f, 100f)]
    public float netHealthPercent = 100f;

    public bool netDestroyed = false; // true when fully broken

    // True only for actual nets
    public bool IsFishnet => kind == ItemKind.Fishnet;

    // Called when net is damaged
    public void DamageNet(float percent)
    {
        if (!IsFishnet) return;
        // A broken net ignores further damage until RepairNet clears the flag.
        if (netDestroyed) return;

        // Uses the magnitude so a negative amount still damages; e.g. 30 health hit by 45 drops to
        // -15, is clamped to 0, and the net breaks.
        netHealthPercent -= Mathf.Abs(percent);
        netHealthPercent = Mathf.Clamp(netHealthPercent, 0f, 100f);

        if (netHealthPercent <= 0f)
        {
            // open net case
            netDestroyed = true;
        }
    }

    public void RepairNet()
    {
        if (!IsFishnet) return;

        netDestroyed = false;
        netHealthPercent = 100f;
    }
}
