/*
 * Runs the first-launch username and avatar panel, and can also reopen it for edits. Start
 * initializes PlayerIdentity and syncs the avatar picker. It hides the panel if a username already
 * exists; otherwise it shows the panel and can try to restore the profile stored under the device
 * id. A submit validates the name locally, then a coroutine registers or updates the backend
 * profile with the chosen avatar. On success it refreshes reward flags and every avatar display,
 * then hides the panel. SetBusy keeps isBusy and the submit button's interactable state in step,
 * blocking a second submit while a request runs.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FirstLaunchUsernamePanel : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject usernamePanel;
    [SerializeField] private TMP_InputField usernameInputField;
    [SerializeField] private Button submitButton;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private AvatarPickerUI avatarPicker;

    [Header("Behavior")]
    [SerializeField] private bool tryRestoreProfileFromBackend = true;
    [SerializeField] private bool allowOfflineContinue = true;

    private bool isBusy;

    private void Awake()
    {
        if (submitButton != null)
        {
            // Added here and removed in OnDestroy, so the listener lives exactly as long as this
            // component.
            submitButton.onClick.AddListener(SubmitUsernameFromUI);
        }
    }

    private void OnDestroy()
    {
        if (submitButton != null)
        {
            submitButton.onClick.RemoveListener(SubmitUsernameFromUI);
        }
    }

    private void Start()
    {
        // Must run before HasUsername and AvatarId are read below.
        PlayerIdentity.Initialize();
        if (avatarPicker == null)
        {
            // The true argument includes inactive children, so a picker inside the still-hidden
            // panel is found.
            avatarPicker = GetComponentInChildren<AvatarPickerUI>(true);
        }
        if (avatarPicker != null)
        {
            avatarPicker.SetAvatarId(PlayerIdentity.AvatarId);
        }

        if (PlayerIdentity.HasUsername)
        {
            SetPanelActive(false);
            return;
        }

        SetPanelActive(true);
        if (tryRestoreProfileFromBackend)
        {
            SetStatus("Checking your profile...", false);
            // Busy during the restore, so a submit cannot race the restore request.
            SetBusy(true);
            StartCoroutine(TryRestoreProfileRoutine());
        }
        else
        {
            SetStatus("Set your username to continue.", false);
            SetBusy(false);
        }
    }

    public void SubmitUsernameFromUI()
    {
        if (isBusy)
        {
            return;
        }

        string normalized;
        string errorMessage;

        // A missing input field counts as an empty name. TrySetUsername returns either the
        // normalized name or an error message for the status line.
        if (!PlayerIdentity.TrySetUsername(usernameInputField != null ? usernameInputField.text : string.Empty, out normalized, out errorMessage))
        {
            SetStatus(errorMessage, true);
            return;
        }

        if (usernameInputField != null)
        {
            // Shows the player the normalized form that is being saved.
            usernameInputField.text = normalized;
        }

        StartCoroutine(SubmitAndSyncRoutine(normalized));
    }

    public void OpenPanelForEdit()
    {
        PlayerIdentity.Initialize();
        if (usernameInputField != null)
        {
            usernameInputField.text = PlayerIdentity.Username;
        }
        if (avatarPicker == null)
        {
            avatarPicker = GetComponentInChildren<AvatarPickerUI>(true);
        }
        if (avatarPicker != null)
        {
            avatarPicker.SetAvatarId(PlayerIdentity.AvatarId);
        }
        SetStatus("Update your profile.", false);
        SetBusy(false);
        SetPanelActive(true);
    }

    private IEnumerator TryRestoreProfileRoutine()
    {
        // The callback fills these locals. The wait loop below covers a callback that fires after
        // the yielded enumerator has finished.
        bool completed = false;
        bool success = false;
        PlayerProfileApiClient.PlayerProfileData restored = null;
        string message = string.Empty;

        yield return PlayerProfileApiClient.GetProfile(
            PlayerIdentity.DeviceId,
            (ok, player, msg) =>
            {
                success = ok;
                restored = player;
                message = msg;
                completed = true;
            }
        );

        while (!completed)
        {
            yield return null;
        }

        SetBusy(false);

        // Stats and avatar are applied whenever a profile comes back, even one with a blank
        // username.
        if (success && restored != null)
        {
            PlayerRunStatsCache.UpdateFromProfile(restored);
            PlayerIdentity.SetAvatarId(restored.avatarId);
            if (avatarPicker != null)
            {
                avatarPicker.SetAvatarId(PlayerIdentity.AvatarId);
            }
        }

        if (success && restored != null && !string.IsNullOrWhiteSpace(restored.username))
        {
            string normalized;
            string errorMessage;
            // The result is ignored, and the panel closes whether or not the restored name passes
            // validation.
            PlayerIdentity.TrySetUsername(restored.username, out normalized, out errorMessage);
            if (BackendRewardFlagService.Instance != null)
            {
                BackendRewardFlagService.Instance.RefreshFromBackend();
            }
            RefreshAvatarDisplays();
            SetPanelActive(false);
        }
        else
        {
            // Failure, a missing profile or a blank username all leave the panel open for manual
            // entry.
            if (!string.IsNullOrWhiteSpace(message))
            {
                // A missing profile is expected for a new player, so it is logged apart from other
                // failures.
                if (IsPlayerNotFoundMessage(message))
                {
                    Debug.Log("[FirstLaunchUsernamePanel] No backend profile yet (new player).");
                }
                else
                {
                    Debug.Log("[FirstLaunchUsernamePanel] Profile restore skipped: " + message);
                }
            }
            SetStatus("Set your username to continue.", false);
        }
    }

    private IEnumerator SubmitAndSyncRoutine(string username)
    {
        SetBusy(true);
        SetStatus("Saving profile...", false);

        // The picker's current choice wins. Without a picker, the stored avatar id is resent.
        int selectedAvatarId = avatarPicker != null ? avatarPicker.CurrentAvatarId : PlayerIdentity.AvatarId;
        // Stored locally before the request, so the choice persists even if the sync fails.
        PlayerIdentity.SetAvatarId(selectedAvatarId);

        bool completed = false;
        bool success = false;
        string message = string.Empty;

        yield return PlayerProfileApiClient.RegisterOrUpdateProfile(
            PlayerIdentity.DeviceId,
            username,
            selectedAvatarId,
            (ok, player, msg) =>
            {
                success = ok;
                // Stats are cached only when the backend returned a player object.
                if (ok && player != null)
                {
                    PlayerRunStatsCache.UpdateFromProfile(player);
                }
                message = msg;
                completed = true;
            }
        );

        while (!completed)
        {
            yield return null;
        }

        SetBusy(false);

        if (success)
        {
            if (BackendRewardFlagService.Instance != null)
            {
                BackendRewardFlagService.Instance.RefreshFromBackend();
            }
            RefreshAvatarDisplays();
            SetPanelActive(false);
            yield break;
        }

        Debug.LogWarning("[FirstLaunchUsernamePanel] Backend sync failed: " + message);

        // With offline continue enabled, a failed sync still closes the panel. Otherwise the panel
        // stays open with an error so the player can resubmit.
        if (allowOfflineContinue)
        {
            SetPanelActive(false);
            yield break;
        }

        SetStatus("Server unavailable. Try again.", true);
    }

    private void SetBusy(bool busy)
    {
        isBusy = busy;
        if (submitButton != null)
        {
            submitButton.interactable = !busy;
        }
    }

    private void SetPanelActive(bool isActive)
    {
        if (usernamePanel != null)
        {
            usernamePanel.SetActive(isActive);
        }
    }

    private void SetStatus(string message, bool isError)
    {
        if (statusText == null)
        {
            return;
        }

        statusText.text = message;
        statusText.color = isError ? Color.red : Color.white;
    }

    private void RefreshAvatarDisplays()
    {
        // Includes inactive objects, so hidden avatar displays are also up to date when shown.
        PlayerAvatarDisplay[] displays = FindObjectsOfType<PlayerAvatarDisplay>(true);
        for (int i = 0; i < displays.Length; i++)
        {
            if (displays[i] != null)
            {
                displays[i].Refresh();
            }
        }
    }

    /// <summary>
    /// Case-insensitive; both "404" and "player not found" must appear, so a message with only one
    /// of them counts as a real failure.
    /// </summary>
    private static bool IsPlayerNotFoundMessage(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return false;
        }

        string lower = message.ToLowerInvariant();
        return lower.Contains("404") && lower.Contains("player not found");
    }
}
