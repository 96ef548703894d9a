/*
 * Keeps its used flag in PlayerPrefs under the configured key suffixed with PlayerIdentity's
 * device id. Awake builds that key, wires the button's click to LoadSceneOnce and disables the
 * button if the flag is already set. LoadSceneOnce sets and saves the flag before loading the
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Attach this to a UI Button to load a scene only once per device profile.
/// After the first successful use, the button can be disabled and further loads are blocked.
/// </summary>
public class OneTimeSceneButtonLoader : MonoBehaviour
{
    [Header("Target Scene")]
    [SerializeField] private string sceneName = "Notice_Scene";

    [SerializeField] private bool disableButtonIfAlreadyUsed = true;

    [Header("Save Key")]
    [SerializeField] private string playerPrefsKey = "CookiesCompleted";

    [Header("Optional UI")]
    [SerializeField] private Button loadButton;

    private string scopedPrefsKey;

    private void Awake()
    {
        PlayerIdentity.Initialize();
        scopedPrefsKey = playerPrefsKey + "_" + PlayerIdentity.DeviceId;

        if (loadButton == null)
        {
            loadButton = GetComponent<Button>();
        }

        if (loadButton != null)
        {
            loadButton.onClick.RemoveListener(LoadSceneOnce);
            // Removing first means this component's runtime listener is registered only once.
            loadButton.onClick.AddListener(LoadSceneOnce);
        }

        RefreshButtonState();
    }

    private void OnDestroy()
    {
        if (loadButton != null)
        {
            loadButton.onClick.RemoveListener(LoadSceneOnce);
        }
    }

    public void LoadSceneOnce()
    {
        if (HasLoadedBefore())
        {
            return;
        }

        // The flag is written and saved before the load, and even when sceneName is blank, so one
        // click marks the button used whatever happens next.
        PlayerPrefs.SetInt(scopedPrefsKey, 1);
        PlayerPrefs.Save();

        if (!string.IsNullOrWhiteSpace(sceneName))
        {
            SceneManager.LoadScene(sceneName);
        }
    }

    public bool HasLoadedBefore()
    {
        // Only a stored 1 counts; an absent key reads as 0.
        return PlayerPrefs.GetInt(scopedPrefsKey, 0) == 1;
    }

    public void ResetForTesting()
    {
        // Both the bare base key and the device-scoped key are deleted, so neither form of the
        // flag survives a reset.
        PlayerPrefs.DeleteKey(playerPrefsKey);
        if (!string.IsNullOrWhiteSpace(scopedPrefsKey))
        {
            PlayerPrefs.DeleteKey(scopedPrefsKey);
        }
        PlayerPrefs.Save();
        if (loadButton != null)
        {
            loadButton.interactable = true;
        }
        RefreshButtonState();
    }

    private void RefreshButtonState()
    {
        if (loadButton == null)
        {
            return;
        }

        // The button is only disabled here; ResetForTesting enables it again.
        if (disableButtonIfAlreadyUsed && HasLoadedBefore())
        {
            loadButton.interactable = false;
        }
    }
}
