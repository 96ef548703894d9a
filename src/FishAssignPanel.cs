/*
 * Shows a modal for moving part of a fish pack into a building. Open checks its inputs, fills a
 * count slider from 1 to the pack's alive count and wires the buttons. OnConfirm checks the target
 * again before handing the split to FishUIPanelController. Cancel and a successful confirm both
 * just hide panelRoot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FishAssignPanel : MonoBehaviour
{
    public GameObject panelRoot;
    public TextMeshProUGUI titleText;          // "Assign Tilapia Fry"
    public Slider countSlider;                 // 1..maxAlive
    public TextMeshProUGUI countLabel;         // "1000 / 5000"
    public Button confirmButton;
    public Button cancelButton;

    private FishPackSimulator sourcePack;
    private Building targetBuilding;
    private bool targetIsRAS;

    public static FishAssignPanel Instance;

    void Awake()
    {
        // Assigned every time, so the last panel to wake becomes the instance, and the panel
        // starts hidden.
        Instance = this;
        if (panelRoot != null)
        {
            panelRoot.SetActive(false);
        }
    }

    public void Open(FishPackSimulator pack, Building building, bool isRAS)
    {
        if (pack == null || building == null)
        {
            PromptsManager.Instance?.CreateNewPrompt("Cannot open fish assignment panel.");
            return;
        }

        if (panelRoot == null)
            panelRoot = gameObject;

        if (countSlider == null || confirmButton == null || cancelButton == null || countLabel == null || titleText == null)
        {
            PromptsManager.Instance?.CreateNewPrompt("Fish assign panel is not configured correctly.");
            return;
        }

        sourcePack   = pack;
        targetBuilding = building;
        targetIsRAS    = isRAS;

        // Set title based on the fish name
        titleText.text = "Assign " + pack.fishName;

        countSlider.wholeNumbers = true;
        countSlider.minValue     = 1;
        countSlider.maxValue     = pack.GetAliveFishCount();
        // The slider starts at the whole alive count, so the default moves the entire pack.
        countSlider.value        = pack.GetAliveFishCount();

        UpdateLabel((int)countSlider.value);

        // Listeners are cleared before adding, so reopening the panel does not stack handlers.
        countSlider.onValueChanged.RemoveAllListeners();
        countSlider.onValueChanged.AddListener((v) => UpdateLabel((int)v));

        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(OnConfirm);

        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() => panelRoot.SetActive(false));

        panelRoot.SetActive(true);
    }

    private void UpdateLabel(int value)
    {
        // Reads the alive count again on each change, for example 1,000 / 5,000.
        countLabel.text = $"{value:N0} / {sourcePack.GetAliveFishCount():N0}";
    }

    private void OnConfirm()
    {
        if (sourcePack == null || targetBuilding == null)
        {
            PromptsManager.Instance?.CreateNewPrompt("Fish assignment target is no longer valid.");
            if (panelRoot != null) panelRoot.SetActive(false);
            return;
        }

        int chosenCount = Mathf.RoundToInt(countSlider.value);
        if (chosenCount <= 0) return;

        // Block Fish Cage assignment without a fishnet assigned
        if (targetBuilding != null && targetBuilding.buildingType == BuildingCategory.Cage && !ItemManager.Instance.HasAssignedFishnet(targetBuilding))
        {
            // A cage needs a fishnet from ItemManager first, and in that case the panel stays
            // open.
            PromptsManager.Instance.CreateNewPrompt("You need a fishnet to assign fish to this cage.");
            return;
        }

        if (FishUIPanelController.Instance == null)
        {
            PromptsManager.Instance?.CreateNewPrompt("Fish UI controller is missing.");
            return;
        }

        // FishUIPanelController performs the split itself; this panel only passes the chosen count
        // and whether the target is a RAS.
        FishUIPanelController.Instance.AssignFishWithSplit(
            sourcePack,
            targetBuilding,
            chosenCount,
            targetIsRAS
        );

        panelRoot.SetActive(false);
    }
}
