/*
 * Maps an item's kind to a capability flag on the building's BuildingCapabilities component,
 * setting it on assign and clearing it on unassign; kinds with no case, and SpotlightSystem,
 * change nothing.
 */
using UnityEngine;

public static class ItemEffects
{
    public static void OnAssign(ItemData item, Building b)
    {
        if (item == null || b == null) return;

        // assign item effect to this cage type
        var caps = b.GetComponent<BuildingCapabilities>();
        // Adds the component on first assignment so the flag has somewhere to live; OnUnassign
        // never adds it.
        if (caps == null) caps = b.gameObject.AddComponent<BuildingCapabilities>();

        switch (item.kind)
        {
            case ItemKind.Camera: caps.hasCamera = true; break;
            case ItemKind.AutoFeeder: caps.autoFeedersInstalled = true; break;
            case ItemKind.AntiPredator: caps.hasAntiPredator = true; break;
            // Both oxygen kinds share one flag, and all flags are plain booleans, so unassigning
            // any one such item clears the flag even if another stays assigned to the building.
            case ItemKind.OxiGuard:
            case ItemKind.RAS_OxygenSystem: caps.hasOxygenSystem = true; break;
            case ItemKind.Light: caps.hasLights = true; break;
            case ItemKind.SpotlightSystem: break;
        }
    }

    public static void OnUnassign(ItemData item, Building b)
    {
        if (item == null || b == null) return;

        var caps = b.GetComponent<BuildingCapabilities>();
        // No component means no flag was ever set here, so there is nothing to clear.
        if (caps == null) return;

        switch (item.kind)
        {
            case ItemKind.Camera: caps.hasCamera = false; break;
            case ItemKind.AutoFeeder: caps.autoFeedersInstalled = false; break;
            case ItemKind.AntiPredator: caps.hasAntiPredator = false; break;
            case ItemKind.OxiGuard:
            case ItemKind.RAS_OxygenSystem: caps.hasOxygenSystem = false; break;
            case ItemKind.Light: caps.hasLights = false; break;
            case ItemKind.SpotlightSystem: break;
        }
    }
}
