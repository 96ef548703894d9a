using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Full-screen tutorial overlay: the step's message, the robot that speaks it, a hole over the highlighted UI
/// and the Next and Lobby buttons.
/// </summary>
public class TutorialOverlayUI : MonoBehaviour
{
    [Header("Message")]
    public TMP_Text messageText;
    public GameObject robot;

    [Header("Hole")]
    public HoleOverlayMaterialController holeController;
    public HoleRaycastFilter holeFilter;

    [Header("Buttons")]
    public Button nextButton;
    public Button lobbyButton;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SetMessage(string message, bool robotSpeaks)
    {
        messageText.text = message;
        robot.SetActive(robotSpeaks);
    }

    public void SetHole(RectTransform target)
    {
        holeController.holeTarget = target;
    }

    public void ClearHole()
    {
        holeController.holeTarget = null;
    }

    /// <summary>
    /// With allow set, clicks inside target pass through the overlay; otherwise the overlay takes every click.
    /// </summary>
    public void SetHoleClickThrough(RectTransform target, bool allow)
    {
        holeFilter.holeTarget = target;
        holeFilter.allowThroughHole = allow;
    }

    /// <summary>
    /// Replaces the Next button's listeners with action.
    /// </summary>
    public void SetNextAction(UnityAction action)
    {
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(action);
    }

    /// <summary>
    /// Replaces the Lobby button's listeners with action; null leaves it with none.
    /// </summary>
    public void SetLobbyAction(UnityAction action)
    {
        lobbyButton.onClick.RemoveAllListeners();
        if (action != null)
            lobbyButton.onClick.AddListener(action);
    }

    public void ShowNextButton(bool show)
    {
        nextButton.gameObject.SetActive(show);
    }

    public void ShowLobbyButton(bool show)
    {
        lobbyButton.gameObject.SetActive(show);
    }
}
