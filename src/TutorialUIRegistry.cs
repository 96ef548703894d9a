using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI that tutorial steps highlight, move and click, by id. The scene registers each target once it is
/// built; a later Register under the same id replaces the earlier one.
/// </summary>
public static class TutorialUIRegistry
{
    static readonly Dictionary<string, RectTransform> targets = new();

    public static void Register(string id, RectTransform target)
    {
        targets[id] = target;
    }

    /// <summary>
    /// A blank or unknown id gives null.
    /// </summary>
    public static RectTransform Get(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return null;
        targets.TryGetValue(id, out RectTransform target);
        return target;
    }
}
