/*
 * Drives the lobby's Continue and delete-save controls around the save file reported by
 * MainGameSaveSystem. RefreshContinueUi runs on every enable and after each action, so the
 * Continue control matches whether a save exists. ContinueGame gets the shared GameSession, copies
 * the stored location and fish ids from the save's JSON into it, clears the tutorial, sandbox and
 * win-condition flags, requests a continue load and then loads the main game scene.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LobbySaveButtons : MonoBehaviour
{
    [Header("Scenes")]
    [SerializeField] private string mainGameSceneName = "MainGame_Scene";

    [Header("Optional UI")]
    [SerializeField] private Button continueButton;
    [SerializeField] private GameObject continueContainer;
    [SerializeField] private bool hideContinueWhenNoSave = true;

    private string SavePath => MainGameSaveSystem.GetSavePath();

    private void OnEnable()
    {
        RefreshContinueUi();
    }

    public bool HasSaveGame()
    {
        return MainGameSaveSystem.HasSaveFile();
    }

    public void RefreshContinueUi()
    {
        bool hasSave = HasSaveGame();
        // With hideContinueWhenNoSave off, Continue stays visible but disabled when there is no
        // save, because interactable follows hasSave alone.
        bool showContinue = hasSave || !hideContinueWhenNoSave;

        if (continueButton != null)
        {
            continueButton.interactable = hasSave;
        }

        if (continueContainer != null)
        {
            // When a container is assigned, it is toggled instead of the button's own GameObject.
            continueContainer.SetActive(showContinue);
        }
        else if (continueButton != null)
        {
            continueButton.gameObject.SetActive(showContinue);
        }
    }

    public void ContinueGame()
    {
        if (!HasSaveGame())
        {
            Debug.Log("[LobbySaveButtons] No save found.");
            RefreshContinueUi();
            return;
        }

        GameSession session = EnsureSession();
        // The saved ids are copied before the flags are reset and the continue load is requested,
        // so the session already carries them when the scene loads.
        PreloadSessionFromSave(session);
        if (session != null)
        {
            session.isTutorialRun = false;
            session.isSandboxRun = false;
            session.disableWinCondition = false;
            session.RequestContinueLoad();
        }

        SceneManager.LoadScene(mainGameSceneName);
    }

    public void DeleteSaveGame()
    {
        if (File.Exists(SavePath))
        {
            File.Delete(SavePath);
        }

        RefreshContinueUi();
    }

    private void PreloadSessionFromSave(GameSession session)
    {
        if (session == null || !File.Exists(SavePath))
        {
            return;
        }

        try
        {
            string json = File.ReadAllText(SavePath);
            if (string.IsNullOrWhiteSpace(json))
            {
                return;
            }

            SavePreviewData save = JsonUtility.FromJson<SavePreviewData>(json);
            if (save == null || save.session == null)
            {
                return;
            }

            // Blank ids in the save are skipped, so the session keeps whatever values it already
            // holds for them.
            if (!string.IsNullOrWhiteSpace(save.session.selectedLocationId))
            {
                session.selectedLocationId = save.session.selectedLocationId;
            }

            if (!string.IsNullOrWhiteSpace(save.session.selectedFishId))
            {
                session.selectedFishId = save.session.selectedFishId;
            }
        }
        catch (Exception e)
        {
            // Read and parse failures are only logged, so ContinueGame still goes on to load the
            // scene.
            Debug.LogWarning($"[LobbySaveButtons] Failed to preload session from save: {e.Message}");
        }
    }

    private GameSession EnsureSession()
    {
        return GameSession.GetOrCreate();
    }

    [Serializable]
    private class SavePreviewData
    {
        /// <summary>
        /// Holds only the part of the save JSON needed here; JsonUtility fills these fields by name
        /// and ignores the rest of the file.
        /// </summary>
        public SessionPreviewData session;
    }

    [Serializable]
    private class SessionPreviewData
    {
        public string selectedLocationId;
        public string selectedFishId;
        public bool isTutorialRun;
    }
}
