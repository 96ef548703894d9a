/*
 * Serves sprites for item kinds from an Inspector list, built into a dictionary in Awake; a
 * repeated kind keeps its last sprite, unknown kinds give null, and the newest instance becomes
 * Instance.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemKindIconPair
{
    public ItemKind kind;
    public Sprite icon;
}

public class TreatmentIconDatabase : MonoBehaviour
{
    public static TreatmentIconDatabase Instance;

    public List<ItemKindIconPair> icons = new List<ItemKindIconPair>();
    Dictionary<ItemKind, Sprite> lookup;

    void Awake()
    {
        Instance = this;

        lookup = new Dictionary<ItemKind, Sprite>();
        foreach (var pair in icons)
            lookup[pair.kind] = pair.icon;
    }

    public Sprite GetIcon(ItemKind kind)
    {
        return lookup.TryGetValue(kind, out var icon)
            ? icon
            : null;
    }
}
