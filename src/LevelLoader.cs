using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour
{
    public GameObject SettingsPanel; // Reference to your settings panel

    public void LoadNextLevel()
    {
        SceneManager.LoadScene("Level_Scene");
    }

    /// <summary>
    /// Scene names must match entries in the Build Settings list exactly, or LoadScene fails at
    /// runtime.
    /// </summary>
    public void LoadTutorial()
    {
        SceneManager.LoadScene("Tutorial_Scene");
    }

    public void LoadMainGame()
    {
        SceneManager.LoadScene("MainGame_Scene");
    }

    public void LoadCredits()
    {
        SceneManager.LoadScene("Notice_Scene");
    }

    public void LoadLobbyWithDelay()
    {
        StartCoroutine(DelayedLoadLobby());
    }

    private IEnumerator DelayedLoadLobby()
    {
        // Loading waits ten seconds of scaled time, so setting Time.timeScale to 0 holds this
        // scene indefinitely.
        yield return new WaitForSeconds(10f); // Adjust the delay time (in seconds) as needed
        SceneManager.LoadScene("Lobby_Scene");
    }

    void Start()
    {
        // Check if the current scene is the Notice_Scene, and initiate the coroutine to load the Lobby_Scene after a delay
        if (SceneManager.GetActiveScene().name == "Notice_Scene")
        {
            LoadLobbyWithDelay();
        }
    }

    public void OpenSettingsPanel()
    {
        // SettingsPanel has to be assigned in the Inspector; a missing reference throws here.
        SettingsPanel.SetActive(true); // Enable the settings panel
    }

    public void CloseSettingsPanel()
    {
        SettingsPanel.SetActive(false); // Disable the settings panel
    }

    public void QuitGame()
    {
        // Application.Quit has no effect in the Editor.
        Application.Quit(); // Quit the game when this method is called
    }
}
