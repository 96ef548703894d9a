/*
 * A popup carousel for picking a fish before starting a game. OnEnable preselects the session's
 * fish (or the first option) and subscribes the buttons. Prev and Next wrap around the options,
 * and Refresh writes the labels and swaps the image with a fade. The confirm button only enables a
 * TransitionAnimator. Confirm itself resets the session, records the fish id and loads the game
 * scene, with the loading flag blocking a repeat. Escape, the backdrop and the close button all
 * deactivate the GameObject, which unsubscribes the buttons through OnDisable.
 */
using System;
using System.Collections;
using TMPro;
using TransitionsPlus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FishPickerPopup : MonoBehaviour
{
    [Header("Fish Options (order matters)")]
    public FishOption[] options;

    [Header("Flow")]
    [SerializeField] private string sceneToLoad = "MainGame_Scene";

    [Header("UI")]
    public TMP_Text fishLabel;
    public Image fishImage;
    public TMP_Text difficultyLabel;
    public Button leftButton;
    public Button rightButton;
    public Button confirmButton;
    public Button closeButton;

    [Tooltip("Optional: clicking the dimmed backdrop closes the popup")]
    public Button backdrop;

    [Header("Behaviour")]
    public bool closeOnEsc = true;
    public float fadeDuration = 0.12f; 

    int index;
    Coroutine fadeCo;
    bool loading;

    public GameObject Transition;
    void OnEnable()
    {
        if (GameSession.Instance && !string.IsNullOrEmpty(GameSession.Instance.selectedFishId))
        {
            // FindIndex returns -1 for an unknown id, which the clamp turns into the first option.
            int i = System.Array.FindIndex(options, o => o.id == GameSession.Instance.selectedFishId);
            index = Mathf.Clamp(i, 0, Mathf.Max(0, options.Length - 1));
        }
        else
        {
            index = 0; 
        }

        // Subscribing here and unsubscribing in OnDisable keeps reopened popups from stacking
        // duplicate listeners.
        if (leftButton) leftButton.onClick.AddListener(Prev);
        if (rightButton) rightButton.onClick.AddListener(Next);
        if (confirmButton) confirmButton.onClick.AddListener(StartTransition);
        if (closeButton) closeButton.onClick.AddListener(Close);
        if (backdrop) backdrop.onClick.AddListener(Close);

        Refresh(false);
    }

    void OnDisable()
    {
        if (leftButton) leftButton.onClick.RemoveListener(Prev);
        if (rightButton) rightButton.onClick.RemoveListener(Next);
        if (confirmButton) confirmButton.onClick.RemoveListener(StartTransition);
        if (closeButton) closeButton.onClick.RemoveListener(Close);
        if (backdrop) backdrop.onClick.RemoveListener(Close);
    }

    void Update()
    {
        if (closeOnEsc && Input.GetKeyDown(KeyCode.Escape))
            Close();
    }

    void Prev()
    {
        if (options.Length == 0) return;
        // Adding Length before the modulo keeps the index from going negative. With 3 options,
        // index 0 wraps to (0 - 1 + 3) % 3 = 2.
        index = (index - 1 + options.Length) % options.Length;
        Refresh(true);
    }

    void Next()
    {
        if (options.Length == 0) return;
        index = (index + 1) % options.Length;
        Refresh(true);
    }

    void Refresh(bool animated)
    {
        if (options == null || options.Length == 0) return;
        // The clamp guards against an index left over from a longer options array.
        var o = options[Mathf.Clamp(index, 0, options.Length - 1)];

        if (fishLabel) fishLabel.text = o.displayName;
        if (difficultyLabel) difficultyLabel.text = o.difficulty;

        if (fishImage)
        {
            if (animated)
                StartFadeSwap(o.sprite);
            else
            {
                fishImage.sprite = o.sprite;
                fishImage.preserveAspect = true;
                // A fade cut short by closing the popup leaves the image faded; show it in full.
                var cg = fishImage.GetComponent<CanvasGroup>();
                if (cg) cg.alpha = 1f;
            }
        }
    }

    void StartFadeSwap(Sprite newSprite)
    {
        if (!fishImage) return;
        // Stops the running fade, so rapid clicks don't run two fades that fight over alpha; the
        // newest sprite wins.
        if (fadeCo != null) StopCoroutine(fadeCo);
        fadeCo = StartCoroutine(FadeSwap(newSprite));
    }

    IEnumerator FadeSwap(Sprite newSprite)
    {
        var cg = fishImage.GetComponent<CanvasGroup>();
        // A CanvasGroup is added on first use, so the image needs none in the prefab.
        if (!cg) cg = fishImage.gameObject.AddComponent<CanvasGroup>();

        // The 0.01 floor keeps t / d from dividing by zero when fadeDuration is 0 or negative.
        float d = Mathf.Max(0.01f, fadeDuration);

        float t = 0f;
        while (t < d)
        {
            cg.alpha = Mathf.Lerp(1f, 0f, t / d);
            // Unscaled time keeps the fade running while Time.timeScale is 0.
            yield return null; t += Time.unscaledDeltaTime;
        }
        // Snaps to exactly 0, because the loop exits at the first frame past d and never writes
        // the end value.
        cg.alpha = 0f;
        fishImage.sprite = newSprite;
        fishImage.preserveAspect = true;

        t = 0f;
        while (t < d)
        {
            cg.alpha = Mathf.Lerp(0f, 1f, t / d);
            yield return null; t += Time.unscaledDeltaTime;
        }
        cg.alpha = 1f;

        fadeCo = null;
    }
    public void StartTransition()
    {
        // The confirm button is wired to this method, not to Confirm, so pressing it only starts
        // the transition.
        Transition.GetComponent<TransitionAnimator>().enabled = true;
    }
    public void Confirm()
    {
        // The loading flag ensures a second call does nothing once a scene load has begun.
        if (loading || options == null || options.Length == 0) return;

        var session = GameSession.GetOrCreate();

        // StartNewGame clears the continue, sandbox and win-condition flags before the chosen fish
        // id is stored.
        session.StartNewGame();
        session.SetFish(options[index].id);

        loading = true;
        SceneManager.LoadScene(sceneToLoad);
    }

    void Close()
    {
        gameObject.SetActive(false);
    }

    [Serializable]
    public struct FishOption
    {
        public string id;                                      
        public string displayName;
        public Sprite sprite;
        public string difficulty;
    }
}
