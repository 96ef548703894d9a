/*
 * Lets the player step through a fixed array of locations with left and right buttons, showing the
 * current location's name and pulsing its dot, then commits the choice to the shared GameSession.
 * Start sets the index from the location id the session has stored, wires the buttons and draws
 * once. Prev and Next wrap the index and redraw through Refresh. ConfirmLocation writes the
 * location to the session, then either loads the game scene directly for the tutorial entry or
 * opens the fish popup for any other location.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LobbyLocationPicker : MonoBehaviour
{
    [Header("Locations (order matters)")]
    public LocationUI[] locations = new LocationUI[4];

    [Serializable]
    public struct LocationUI
    {
        public string id;
        public string displayName;  // text shown on the location label
        public Image dot;           // marker highlighted for the selected location
    }

    [Header("UI")]
    public TMP_Text locationLabel;
    public Button leftButton;
    public Button rightButton;
    public Button chooseFishButton;

    [Header("Colors")]
    public Color selectedColor = new Color(1f, 0.25f, 0.25f);
    public Color inactiveColor = new Color(1f, 0.9f, 0.25f);

    [Header("Flow")]
    [SerializeField] private string gameSceneName = "MainGame_Scene";
    [SerializeField] private string tutorialLocationId = "Tutorial";
    [SerializeField] private string defaultTutorialFishId = "0";

    [Header("Popup")]
    [SerializeField]
    private GameObject fishPopup;

    /// <summary>
    /// Index into locations for the current selection; every method reads locations[index]
    /// directly, so it must stay inside the array bounds.
    /// </summary>
    private int index;

    private void Start()
    {
        // Keep selection index aligned with persisted session value if available.
        if (GameSession.Instance != null && !string.IsNullOrEmpty(GameSession.Instance.selectedLocationId))
        {
            int found = Array.FindIndex(locations, l => l.id == GameSession.Instance.selectedLocationId);
            // FindIndex gives -1 when no element's id matches the stored id, and the clamp turns
            // that into 0, so an unknown id falls back to the first location.
            index = Mathf.Clamp(found, 0, locations.Length - 1);
        }
        else
        {
            index = 0;
        }

        if (leftButton) leftButton.onClick.AddListener(Prev);
        if (rightButton) rightButton.onClick.AddListener(Next);
        if (chooseFishButton) chooseFishButton.onClick.AddListener(ConfirmLocation);
        Refresh();
    }

    private void Prev()
    {
        // Adding the length before the modulo keeps the result non-negative: with 4 locations,
        // index 0 steps back to (0 - 1 + 4) % 4 = 3.
        index = (index - 1 + locations.Length) % locations.Length;
        Refresh();
    }

    private void Next()
    {
        // Wraps forward, so with 4 locations index 3 goes to (3 + 1) % 4 = 0.
        index = (index + 1) % locations.Length;
        Refresh();
    }

    private void Refresh()
    {
        if (locationLabel) locationLabel.text = locations[index].displayName;

        for (int i = 0; i < locations.Length; i++)
        {
            var l = locations[i];
            if (!l.dot) continue;

            bool on = (i == index);

            var pulse = l.dot.GetComponent<DotPulse>();
            // A DotPulse is added the first time it is needed on any dot that lacks one, so the
            // dots need no extra setup in the scene.
            if (!pulse) pulse = l.dot.gameObject.AddComponent<DotPulse>();

            // Each dot with an image is updated on every refresh: the selected one gets
            // selectedColor and all others get inactiveColor.
            pulse.SetActive(on, on ? selectedColor : inactiveColor);
        }
    }

    private void ConfirmLocation()
    {
        var session = GameSession.GetOrCreate();
        var selectedLocationId = locations[index].id;

        // Apply selected location on the current session.
        session.StartNewGame();
        session.SetLocation(selectedLocationId);

        // Tutorial is index 0 by default and can also be matched by id.
        bool isTutorialSelection =
            index == 0 ||
            string.Equals(selectedLocationId, tutorialLocationId, StringComparison.OrdinalIgnoreCase);

        // The id comparison ignores case, so a location id of "tutorial" matches the default
        // "Tutorial"; index 0 counts as the tutorial whatever its id.
        if (isTutorialSelection)
        {
            // Tutorial starts immediately with fixed fish, no fish popup.
            session.StartNewGame();
            session.SetFish(defaultTutorialFishId);

            if (!string.IsNullOrEmpty(gameSceneName))
            {
                SceneManager.LoadScene(gameSceneName);
            }
            else
            {
                Debug.LogError("[LobbyLocationPicker] gameSceneName is empty. Set it in the Inspector.");
            }

            return;
        }

        // Non-tutorial locations require fish selection before scene load.
        if (fishPopup)
        {
            // No scene is loaded on this path; for these locations the popup takes over the flow,
            // and the chosen location is already on the session.
            fishPopup.SetActive(true);
        }
        else
        {
            Debug.LogWarning("[LobbyLocationPicker] Fish popup reference not set.");
        }
    }
}
