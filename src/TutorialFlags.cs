/*
 * Process-wide set of named tutorial flags. Keys that are null, empty or whitespace are ignored by
 * Set and Clear, and Get reports them as false.
 */
using System.Collections.Generic;

public static class TutorialFlags
{
    /// <summary>
    /// Static, so flags outlive scene loads until cleared.
    /// </summary>
    static readonly HashSet<string> flags = new();

    public static void Set(string key) { if (!string.IsNullOrWhiteSpace(key)) flags.Add(key); }
    public static bool Get(string key) => !string.IsNullOrWhiteSpace(key) && flags.Contains(key);
    public static void Clear(string key) { if (!string.IsNullOrWhiteSpace(key)) flags.Remove(key); }
    public static void ClearAll() => flags.Clear();
}
