/*
 * Turns the Inspector icon list into a kind-to-sprite lookup in Awake, where a repeated kind keeps
 * its last sprite, and sets Instance; GetIcon gives null for unlisted kinds.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemIconLibrary : MonoBehaviour
{
    public static ItemIconLibrary Instance;

    [System.Serializable]
    public class IconEntry
    {
        public ItemKind kind;
        public Sprite icon;
    }

    public List<IconEntry> icons = new List<IconEntry>();

    private Dictionary<ItemKind, Sprite> lookup;

    void Awake()
    {
        Instance = this;

        lookup = new Dictionary<ItemKind, Sprite>();
        foreach (var e in icons)
            lookup[e.kind] = e.icon;
    }

    public Sprite GetIcon(ItemKind kind)
    {
        return lookup.TryGetValue(kind, out var icon) ? icon : null;
    }
}
