/*
 * Drives the settings menu: it loads volume and assistant-prompt choices from PlayerPrefs, pushes
 * them to the audio and prompts managers, and saves each later change back. Start sets every
 * control from stored values before wiring listeners, and OnDestroy unhooks those same listeners.
 * Username and avatar edits go through PlayerIdentity and then SyncProfileRoutine, which sends the
 * profile to the server, disables both save buttons until the callback arrives and shows the
 * outcome in the status text. The remaining methods open the profile popup or credits scene,
 * return to the lobby or quit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class SettingsUI : MonoBehaviour
{
    [Header("Audio Sliders")]
    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Slider ambientVolumeSlider;
    public Toggle promptsToggle;
    public TMP_Text promptsToggleLabel;

    [Header("Username")]
    public TMP_InputField usernameInputField;
    public Button saveUsernameButton;
    public TMP_Text usernameStatusText;

    [Header("Avatar")]
    public AvatarPickerUI avatarPicker;
    public Button saveAvatarButton;

    [Header("Profile Popup")]
    [SerializeField] private GameObject profilePopupPanel;

    [Header("Credits Scene")]
    public string creditsSceneName = "CreditsScene";

    void Start()
    {
        // Each volume defaults to 1 when nothing has been saved yet.
        float masterValue = PlayerPrefs.GetFloat("MasterVolume", 1f);
        float musicValue = PlayerPrefs.GetFloat("MusicVolume", 1f);
        float ambientValue = PlayerPrefs.GetFloat("AmbientVolume", 1f);

        // The clamp keeps AudioListener.volume within 0–1; sliders and managers still receive the
        // raw stored value.
        AudioListener.volume = Mathf.Clamp01(masterValue);

        if (masterVolumeSlider != null)
        {
            // Slider values are set before the AddListener calls below, so loading them does not
            // trigger the volume handlers or rewrite the stored prefs.
            masterVolumeSlider.value = masterValue;
        }

        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.value = musicValue;
        }

        if (ambientVolumeSlider != null)
        {
            ambientVolumeSlider.value = ambientValue;
        }

        // Stored as an int: an absent key reads as enabled, and any stored value other than 1
        // reads as disabled.
        bool promptsEnabled = PlayerPrefs.GetInt(PromptsManager.PromptsEnabledPrefKey, 1) == 1;
        if (promptsToggle != null)
        {
            // isOn is set before the listener is added, for the same reason as the sliders.
            promptsToggle.isOn = promptsEnabled;
            promptsToggle.onValueChanged.AddListener(SetPromptsEnabled);
        }
        UpdatePromptsToggleLabel(promptsEnabled);

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetMasterVolume(masterValue);
            AudioManager.Instance.SetMusicVolume(musicValue);
            AudioManager.Instance.SetAmbientVolume(ambientValue);
        }

        UIAudioManager uiManager = UIAudioManager.Instance;
        if (uiManager != null)
        {
            uiManager.SetMasterVolume(masterValue);
        }

        FxSoundManager fx = FxSoundManager.Instance;
        if (fx != null)
        {
            fx.SetMasterVolume(masterValue);
        }

        if (masterVolumeSlider != null)
        {
            masterVolumeSlider.onValueChanged.AddListener(SetMasterVolume);
        }

        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.onValueChanged.AddListener(SetMusicVolume);
        }

        if (ambientVolumeSlider != null)
        {
            ambientVolumeSlider.onValueChanged.AddListener(SetAmbientVolume);
        }

        // Identity is initialized before Username and AvatarId are read below.
        PlayerIdentity.Initialize();

        if (usernameInputField != null)
        {
            usernameInputField.text = PlayerIdentity.Username;
        }

        if (avatarPicker == null)
        {
            // The true argument includes inactive children, so a picker on a hidden panel is still
            // found.
            avatarPicker = GetComponentInChildren<AvatarPickerUI>(true);
        }

        if (avatarPicker != null)
        {
            avatarPicker.SetAvatarId(PlayerIdentity.AvatarId);
        }

        if (saveUsernameButton != null)
        {
            saveUsernameButton.onClick.AddListener(SaveUsernameFromSettings);
        }

        if (saveAvatarButton != null)
        {
            saveAvatarButton.onClick.AddListener(SaveAvatarFromSettings);
        }

        // Pushes the stored prompt choice to PromptsManager, or writes the pref back when no
        // manager exists, and refreshes the label.
        SetPromptsEnabled(promptsEnabled);
    }

    void OnDestroy()
    {
        // Each RemoveListener here pairs with an AddListener in Start.
        if (masterVolumeSlider != null)
        {
            masterVolumeSlider.onValueChanged.RemoveListener(SetMasterVolume);
        }

        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.onValueChanged.RemoveListener(SetMusicVolume);
        }

        if (ambientVolumeSlider != null)
        {
            ambientVolumeSlider.onValueChanged.RemoveListener(SetAmbientVolume);
        }

        if (promptsToggle != null)
        {
            promptsToggle.onValueChanged.RemoveListener(SetPromptsEnabled);
        }

        if (saveUsernameButton != null)
        {
            saveUsernameButton.onClick.RemoveListener(SaveUsernameFromSettings);
        }

        if (saveAvatarButton != null)
        {
            saveAvatarButton.onClick.RemoveListener(SaveAvatarFromSettings);
        }
    }

    public void SetMusicVolume(float value)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetMusicVolume(value);
        }

        PlayerPrefs.SetFloat("MusicVolume", value);
    }

    public void SetMasterVolume(float value)
    {
        // Only the listener volume is clamped; the managers and PlayerPrefs get the raw value.
        AudioListener.volume = Mathf.Clamp01(value);

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetMasterVolume(value);
        }

        UIAudioManager uiManager = UIAudioManager.Instance;
        if (uiManager != null)
        {
            uiManager.SetMasterVolume(value);
        }

        FxSoundManager fx = FxSoundManager.Instance;
        if (fx != null)
        {
            fx.SetMasterVolume(value);
        }

        PlayerPrefs.SetFloat("MasterVolume", value);
    }

    public void SetAmbientVolume(float value)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetAmbientVolume(value);
        }

        PlayerPrefs.SetFloat("AmbientVolume", value);
    }

    public void SetPromptsEnabled(bool enabled)
    {
        PromptsManager manager = PromptsManager.Instance;
        if (manager != null)
        {
            manager.SetPromptsEnabled(enabled);
        }
        else
        {
            // With no manager the choice is stored directly, using the same key and 1/0 encoding
            // that Start reads.
            PlayerPrefs.SetInt(PromptsManager.PromptsEnabledPrefKey, enabled ? 1 : 0);
        }

        UpdatePromptsToggleLabel(enabled);
    }

    private void UpdatePromptsToggleLabel(bool enabled)
    {
        if (promptsToggleLabel == null)
        {
            return;
        }

        // The same text is written for both states.
        promptsToggleLabel.text = "Disable Assistant";
    }

    public void SaveUsernameFromSettings()
    {
        string normalized;
        string message;
        // A missing input field is sent as an empty string; on failure TrySetUsername's message is
        // shown in red and no sync starts.
        if (!PlayerIdentity.TrySetUsername(usernameInputField != null ? usernameInputField.text : string.Empty, out normalized, out message))
        {
            SetUsernameStatus(message, true);
            return;
        }

        if (usernameInputField != null)
        {
            // The field shows the normalized form, matching what is sent to the server.
            usernameInputField.text = normalized;
        }

        // The picker's current choice takes priority over the stored avatar, so either save button
        // sends both username and avatar.
        int avatarId = avatarPicker != null ? avatarPicker.CurrentAvatarId : PlayerIdentity.AvatarId;
        PlayerIdentity.SetAvatarId(avatarId);
        StartCoroutine(SyncProfileRoutine(normalized, avatarId));
    }

    public void SaveAvatarFromSettings()
    {
        string username = PlayerIdentity.Username;
        string ignoredMessage;
        if (!PlayerIdentity.IsValidUsername(username, out ignoredMessage))
        {
            // An invalid stored username is replaced by "Player" for this request only;
            // PlayerIdentity's username is not changed here.
            username = "Player";
        }

        int avatarId = avatarPicker != null ? avatarPicker.CurrentAvatarId : PlayerIdentity.AvatarId;
        PlayerIdentity.SetAvatarId(avatarId);
        StartCoroutine(SyncProfileRoutine(username, avatarId));
    }

    public void OpenProfilePopup()
    {
        // Reloads identity so the fields show stored values, overwriting any unsaved edits in
        // them.
        PlayerIdentity.Initialize();

        if (usernameInputField != null)
        {
            usernameInputField.text = PlayerIdentity.Username;
        }

        if (avatarPicker != null)
        {
            avatarPicker.SetAvatarId(PlayerIdentity.AvatarId);
        }

        // An assigned panel takes priority; otherwise the scene's FirstLaunchUsernamePanel is
        // searched for and opened for editing.
        if (profilePopupPanel != null)
        {
            profilePopupPanel.SetActive(true);
            return;
        }

        FirstLaunchUsernamePanel lobbyProfilePanel = FindLobbyProfilePanel();
        if (lobbyProfilePanel != null)
        {
            lobbyProfilePanel.OpenPanelForEdit();
            return;
        }

        Debug.LogWarning("[SettingsUI] Could not open profile popup. Assign profilePopupPanel or add FirstLaunchUsernamePanel in scene.");
    }

    public void OnUserButtonPressed()
    {
        Debug.Log("[SettingsUI] User button pressed.");
        OpenProfilePopup();
    }

    public void CloseProfilePopup()
    {
        if (profilePopupPanel != null)
        {
            profilePopupPanel.SetActive(false);
        }
    }

    private System.Collections.IEnumerator SyncProfileRoutine(string username, int avatarId)
    {
        // Both save buttons stay disabled until the request finishes, so those buttons cannot
        // start a second sync in the meantime.
        SetUsernameBusy(true);
        SetUsernameStatus("Saving...", false);

        bool finished = false;
        bool success = false;
        string message = string.Empty;

        // The callback only records its results; they are acted on after the wait below.
        yield return PlayerProfileApiClient.RegisterOrUpdateProfile(
            PlayerIdentity.DeviceId,
            username,
            avatarId,
            (ok, player, msg) =>
            {
                success = ok;

                if (ok && player != null)
                {
                    PlayerRunStatsCache.UpdateFromProfile(player);
                }

                message = msg;
                finished = true;
                return;
        });

        // Waits a frame at a time until the callback has run, covering a callback that arrives
        // after the yielded request returns.
        while (!finished)
        {
            yield return null;
        }

        // Buttons are re-enabled on success and failure alike.
        SetUsernameBusy(false);

        if (success)
        {
            if (usernameInputField != null)
            {
                usernameInputField.text = username;
            }

            SetUsernameStatus("Profile updated.", false);
        }
        else
        {
            Debug.LogWarning("[SettingsUI] Profile sync failed: " + message);
            SetUsernameStatus("Saved locally. Server sync failed.", true);
        }
    }

    private void SetUsernameBusy(bool isBusy)
    {
        if (saveUsernameButton != null)
        {
            saveUsernameButton.interactable = !isBusy;
        }

        if (saveAvatarButton != null)
        {
            saveAvatarButton.interactable = !isBusy;
        }
    }

    private void SetUsernameStatus(string message, bool isError)
    {
        if (usernameStatusText == null)
        {
            return;
        }

        usernameStatusText.text = message;
        usernameStatusText.color = isError ? Color.red : Color.white;
    }

    private FirstLaunchUsernamePanel FindLobbyProfilePanel()
    {
        // The first search includes inactive objects in loaded scenes.
        FirstLaunchUsernamePanel panel = Object.FindObjectOfType<FirstLaunchUsernamePanel>(true);
        if (panel != null)
        {
            return panel;
        }

        // FindObjectsOfTypeAll also returns prefabs and other assets; scene.IsValid keeps only
        // instances that live in a scene.
        FirstLaunchUsernamePanel[] allPanels = Resources.FindObjectsOfTypeAll<FirstLaunchUsernamePanel>();
        for (int i = 0; i < allPanels.Length; i++)
        {
            FirstLaunchUsernamePanel candidate = allPanels[i];
            if (candidate != null && candidate.gameObject.scene.IsValid())
            {
                return candidate;
            }
        }

        return null;
    }
    public void ReturnToLobby()
    {
        // When a scoreboard is returned it handles ending the run and the scene change, and
        // nothing below runs.
        ScoreboardSystem scoreboard = ScoreboardSystem.GetOrCreate();
        if (scoreboard != null)
        {
            scoreboard.FinalizeAsQuitAndReturnToLobby();
            return;
        }

        // Runs only when no scoreboard came back: the game is prepared and saved, in that order,
        // before the lobby scene loads directly.
        MainGameSaveSystem saveSystem = Object.FindObjectOfType<MainGameSaveSystem>(true);
        if (saveSystem != null)
        {
            saveSystem.PrepareForSceneExit();
            saveSystem.SaveGameNow();
        }

        SceneManager.LoadScene("Lobby_Scene");
    }

    public void QuitGame()
    {
        ScoreboardSystem.GetOrCreate()?.FinalizeAsQuitAndCloseGame();
        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }

    public void OpenCredits()
    {
        // The isLoaded check stops repeated presses from stacking extra copies of the additive
        // credits scene.
        if (!SceneManager.GetSceneByName(creditsSceneName).isLoaded)
        {
            SceneManager.LoadScene(creditsSceneName, LoadSceneMode.Additive);
        }
    }

    public void CloseCredits()
    {
        if (SceneManager.GetSceneByName(creditsSceneName).isLoaded)
        {
            // Unloading is asynchronous, so the scene stays loaded until the operation completes.
            SceneManager.UnloadSceneAsync(creditsSceneName);
        }
    }
    
}
