using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns Prompt toasts, caps list size, and can disable all.
/// </summary>
public class PromptsManager : MonoBehaviour
{

    [SerializeField] public List<GameObject> ActivePrompts = new List<GameObject>();


    [Header("Settings")]
    [SerializeField] private int MaxPrompts = 5;
    [SerializeField] private bool promptsEnabled = true;

    public const string PromptsEnabledPrefKey = "PromptsEnabled";

    public static PromptsManager Instance { get; private set; }

    void Awake()
    {
        // Only the first instance is kept and later ones destroy themselves. The stored enabled
        // flag defaults to 1, so prompts are on for a first run.
        if (Instance == null) Instance = this;
        else { Destroy(gameObject); return; }

        // Restore persisted enabled state
        promptsEnabled = PlayerPrefs.GetInt(PromptsEnabledPrefKey, 1) == 1;
    }

    [Header("Assign in Inspector")]
    public GameObject PromptGameObject;
    public GameObject promptsParent;

    // API
    public void CreateNewPrompt(string promptText)
    {
        CreatePromptInternal(promptText, false);
    }

    /// <summary>Force show prompt even if prompts are disabled in settings.</summary>
    public void CreateNewPromptForced(string promptText)
    {
        CreatePromptInternal(promptText, true);
    }

    private void CreatePromptInternal(string promptText, bool ignoreEnabledSetting)
    {
        // Forced prompts skip only this check; a missing prefab or parent still blocks them.
        if (!ignoreEnabledSetting && !promptsEnabled)
            return;

        if (PromptGameObject == null || promptsParent == null)
        {
            Debug.LogWarning("PromptsManager: Prompt prefab or parent not assigned.");
            return;
        }

        string sanitized = SanitizePromptText(promptText);

        GameObject spawnedPrompt = Instantiate(PromptGameObject);
        // worldPositionStays false keeps the prefab's local layout under the UI parent.
        spawnedPrompt.transform.SetParent(promptsParent.transform, false);

        // Put on TOP of the prompts stack for this UI parent.
        spawnedPrompt.transform.SetAsFirstSibling();

        var promptPro = spawnedPrompt.GetComponent<Prompt>();
        if (promptPro != null)
        {
            promptPro.Init(sanitized); // auto-closes after promptPro.lifeSeconds
        }
        else
        {
            // Fallback for older/simple prompt layouts.
            var txtMesh = spawnedPrompt.transform.Find("background/PromptText")?.GetComponent<TMPro.TMP_Text>();
            if (txtMesh != null) txtMesh.text = sanitized;
        }

        // Index 0 is the newest entry, matching the first sibling, so trimming from the end
        // removes the oldest prompt.
        ActivePrompts.Insert(0, spawnedPrompt);
        EnforceCap();
    }

    private void EnforceCap()
    {
        // Example: a sixth prompt with MaxPrompts 5 removes one entry, the oldest.
        while (ActivePrompts.Count > MaxPrompts)
        {
            var oldest = ActivePrompts[ActivePrompts.Count - 1];
            ActivePrompts.RemoveAt(ActivePrompts.Count - 1);
            // Entries can already be destroyed, so nulls are only dropped from the list.
            if (oldest != null) Destroy(oldest);
        }
    }

    /// <summary>Remove a prompt (used by Prompt.CloseNow() and others).</summary>
    public void RemovePrompt(GameObject promptToRemove)
    {
        if (promptToRemove == null) return;

        // List.Remove does nothing for a prompt that is not in the list, such as one already
        // trimmed by the cap.
        ActivePrompts.Remove(promptToRemove);
        Destroy(promptToRemove);
    }

    public bool PromptsEnabled => promptsEnabled;

    /// <summary>Turn prompts on/off. This affects all future prompt creation.</summary>
    public void SetPromptsEnabled(bool enabled)
    {
        promptsEnabled = enabled;
        // The setting is saved to PlayerPrefs and read back in Awake on the next run.
        PlayerPrefs.SetInt(PromptsEnabledPrefKey, enabled ? 1 : 0);
        if (!promptsEnabled)
        {
            ClearAllPrompts();
        }
    }

    /// <summary>Immediately destroys all currently active prompts.</summary>
    public void ClearAllPrompts()
    {
        // Iterate backwards and destroy each; keep list consistent.
        for (int i = ActivePrompts.Count - 1; i >= 0; i--)
        {
            var go = ActivePrompts[i];
            if (go != null) Destroy(go);
        }
        // The list is cleared after the loop, so no destroyed entries are left behind.
        ActivePrompts.Clear();
    }

    private static string SanitizePromptText(string raw)
    {
        // Null or whitespace-only text becomes an empty string, and the prompt still spawns.
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

        var sb = new System.Text.StringBuilder(raw.Length);
        foreach (char c in raw)
        {
            // Keep line breaks/tabs, but strip other control chars.
            if (c == '\n' || c == '\r' || c == '\t')
            {
                sb.Append(c);
                continue;
            }

            // Only printable ASCII is kept, so emoji and accented letters are dropped.
            if (c >= ' ' && c <= '~')
            {
                sb.Append(c);
            }
        }

        string cleaned = sb.ToString().Trim();
        // If every character was stripped, "Notification" is shown so the prompt is never blank.
        return string.IsNullOrEmpty(cleaned) ? "Notification" : cleaned;
    }
}
