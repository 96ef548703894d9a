/*
 * Steps through one of two slide packs inside a panel driven by a single button. StartIntroPack or
 * StartFollowUpPack shows the first slide of its pack and enables the button. Each press shows the
 * next slide, and a press on the last slide ends the pack. Ending the intro hides the panel, while
 * ending the follow-up loads the lobby scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class TwoPhaseSlideController : MonoBehaviour
{
    public enum SlidePackType
    {
        Intro,
        FollowUp
    }

    [Header("🪟 Panel (ROOT UI)")]
    [SerializeField] private GameObject panel;

    [Header("📦 Slide Packs")]
    public GameObject[] introSlides;
    public GameObject[] followUpSlides;

    [Header("🧭 UI")]
    public Button actionButton;
    public TMP_Text buttonLabel;

    [Header("🎬 Scene Flow")]
    [SerializeField] private string lobbySceneName = "Lobby_Scene";

    private GameObject[] activeSlides;
    private SlidePackType activePack;
    private int index;
    private bool running;

    void Awake()
    {
        // Everything starts hidden with the button disabled, so nothing shows until a pack is
        // started.
        if (panel) panel.SetActive(false);
        HideAllSlides();

        // Clearing listeners first leaves OnButtonPressed as the button's only handler.
        actionButton.onClick.RemoveAllListeners();
        actionButton.onClick.AddListener(OnButtonPressed);
        actionButton.interactable = false;
    }

    // Entry points (CALL THESE FROM HOTSPOTS)

    public void StartIntroPack()
    {
        StartPack(SlidePackType.Intro, introSlides);
    }

    public void StartFollowUpPack()
    {
        StartPack(SlidePackType.FollowUp, followUpSlides);
    }

    void StartPack(SlidePackType packType, GameObject[] slides)
    {
        // An empty or missing pack leaves the current state untouched.
        if (slides == null || slides.Length == 0)
        {
            Debug.LogWarning("[TwoPhaseSlideController] Slide pack is empty.");
            return;
        }

        activePack = packType;
        activeSlides = slides;
        index = 0;
        running = true;

        panel.SetActive(true);
        HideAllSlides();
        ShowSlide(index);

        actionButton.interactable = true;
        UpdateButtonLabel();
    }

    void OnButtonPressed()
    {
        if (!running) return;

        // Example with three slides: presses move index to 1, then 2, and the third press reaches
        // 3 and ends the pack.
        index++;

        if (index >= activeSlides.Length)
        {
            EndPack();
            return;
        }

        ShowSlide(index);
        UpdateButtonLabel();
    }

    void ShowSlide(int slideIndex)
    {
        HideAllSlides();
        if (activeSlides[slideIndex] != null)
            activeSlides[slideIndex].SetActive(true);
    }

    void UpdateButtonLabel()
    {
        // On the last slide the label names where the final press leads: Continue hides the intro
        // panel, Back to Lobby loads the lobby.
        if (index == activeSlides.Length - 1)
            buttonLabel.text = activePack == SlidePackType.Intro
                ? "Continue"
                : "Back to Lobby";
        else
            buttonLabel.text = "Next";
    }

    void EndPack()
    {
        running = false;
        actionButton.interactable = false;
        HideAllSlides();

        if (activePack == SlidePackType.Intro)
        {
            panel.SetActive(false);
        }
        else
        {
            SceneManager.LoadScene(lobbySceneName);
        }
    }

    void HideAllSlides()
    {
        // Both packs are hidden, so no slide of the other pack stays visible.
        HideSlidePack(introSlides);
        HideSlidePack(followUpSlides);
    }

    void HideSlidePack(GameObject[] pack)
    {
        if (pack == null) return;
        foreach (var s in pack)
            if (s != null) s.SetActive(false);
    }
}
