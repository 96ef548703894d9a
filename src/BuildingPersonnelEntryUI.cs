/*
 * Shows one person's name and portrait in a list entry. The portrait is the person's own sprite,
 * otherwise one looked up by role in a map built from every loaded PersonnelPrefabData.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildingPersonnelEntryUI : MonoBehaviour
{
    public TMP_Text nameText;
    public Image portraitImage;

    /// <summary>
    /// Static, so the map is shared by all entries.
    /// </summary>
    private static Dictionary<PersonnelType, Sprite> portraitByRoleCache;

    public void Setup(PersonnelData data)
    {
        nameText.text = data.name;

        if (portraitImage != null)
            portraitImage.sprite = ResolvePortrait(data);
    }

    private static Sprite ResolvePortrait(PersonnelData data)
    {
        if (data == null)
            return null;

        if (data.portrait != null)
            return data.portrait;

        // Built on the first lookup that needs it and never rebuilt; the first prefab found for a
        // role wins, and prefabs without a portrait are skipped.
        if (portraitByRoleCache == null)
        {
            portraitByRoleCache = new Dictionary<PersonnelType, Sprite>();
            var prefabs = Resources.FindObjectsOfTypeAll<PersonnelPrefabData>();
            foreach (var p in prefabs)
            {
                if (p == null || p.portrait == null)
                    continue;

                if (!portraitByRoleCache.ContainsKey(p.type))
                    portraitByRoleCache.Add(p.type, p.portrait);
            }
        }

        if (portraitByRoleCache.TryGetValue(data.role, out Sprite portrait))
            return portrait;

        return null;
    }
}
