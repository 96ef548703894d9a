/*
 * Drives the building detail panel. Opening a building hides the sub-panels, fills the header,
 * health and upgrade widgets, and then shows the fish, staff, feed and item sections that fit its
 * category. Fish packs, feed and items go to cages and RAS tanks through buttons built at runtime.
 * Every refresh method reads the shared selection, the shown RAS tank index and the lists of live
 * rows. The component is a scene singleton registered with the game clock, so SimulateDay
 * refreshes the live rows each day and releases dead or moved packs, while Update rebuilds staff
 * rows when the hour changes. Most handlers act on the stored selection, so OpenBuilding must run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;


/// <summary>
/// Implements ISimulatable so that, once Start registers it with GameTimeManager, the clock can
/// call SimulateDay on it.
/// </summary>
public class FishUIPanelController : MonoBehaviour, ISimulatable
{
    [Header("‚¨ÜÔ∏è Upgrade")]
    public Button upgradeButton;
    public TextMeshProUGUI upgradeCostText;

    [Header("üß± Building Health UI")]
    public TextMeshProUGUI buildingHealthText;
    public Slider buildingHealthSlider;
    public Button fixBuildingButton;

    [Header("Panels")]
    public GameObject generalPanel;
    public GameObject addFishPanel;

    public GameObject availableFishPanel;

    public GameObject fishInfoPanel;

    public GameObject workerPanel;

    public GameObject feedPanel;
    public GameObject fishPanel;
    public GameObject ItemsPanel;

    [Header("Fish Buttons")]
    public Button addFishButton;

    [Header("Fish UI Containers")]
    public Transform availableFishListContainer;
    public Transform fishInfoContainer;

    [Header("Prefabs")]
    public GameObject availableFishButtonPrefab;
    public GameObject cageFishInfoPrefab;
    public GameObject storageFishInfoPrefab;
    public GameObject fridgeFishInfoPrefab;
    public GameObject packagingFishInfoPrefab;

    [Header("Personnel Panels")]
    public GameObject noPersonnelPanel;
    public GameObject personnelListPanel;
    public GameObject assignedPersonnelPanel;

    [Header("Personnel UI")]
    public Transform availablePersonnelListContainer;
    public GameObject availablePersonnelButtonPrefab;
    public GameObject assignedPersonnelInfoPrefab;
    /// <summary>
    /// Tab bar that is reset on each OpenBuilding and then reactivated. In these calls Panel1
    /// carries the fish tab and Panel2 the staff tab.
    /// </summary>
    public TapMenuManager tapMenuManager;

    [Header("Feed Panels")]
    public GameObject noFeedPanel;
    public GameObject feedListPanel;
    public GameObject assignedFeedPanel;

    [Header("Feed UI")]
    public Transform availableFeedListContainer;
    public GameObject availableFeedButtonPrefab;
    public GameObject assignedFeedInfoPrefab;
    
    [Header("üêü Item Panels")]
    public GameObject noItemPanel;
    public GameObject itemListPanel;
    public GameObject assignedItemPanel;

    [Header("üìã Building Info UI")]
    public TextMeshProUGUI buildingNameText;
    public TextMeshProUGUI buildingInfoText;

    public Image buildingImage;

    [Header("Item UI")]
    public GameObject availableItemButtonPrefab;
    public GameObject storageItemInfoPrefab;
    public GameObject assignedItemInfoPrefab;
    public Transform availableItemListContainer;
    public GameObject addItemCardPrefab;

    [Header("ü©∫ Office Buttons")]
    public Button checkTemperatureButton;

    /// <summary>
    /// When unset, the first TextMeshProUGUI under the button is used instead, searching inactive
    /// children as well.
    /// </summary>
    public TextMeshProUGUI checkTemperatureButtonLabel; // optional

    /// <summary>
    /// Shown only for offices while OilBoomManager reports a boom in storage and none active. It is
    /// rewired on every update.
    /// </summary>
    public Button deployOilBoomButton;

    [Header("üê† Cage Buttons")]
    public Button checkCageWaterTemperatureButton;
    public TextMeshProUGUI checkCageWaterTemperatureButtonLabel;
    public Button repairFishnetButton;
    public TextMeshProUGUI repairFishnetButtonLabel;
    /// <summary>
    /// When set, this root alone is toggled to show or hide the fishnet health widgets. Otherwise
    /// the slider and the text are toggled one by one.
    /// </summary>
    public GameObject fishnetHealthPanelRoot;
    public Slider fishnetHealthSlider;
    public TextMeshProUGUI fishnetHealthText;

    [Header("RAS Navigation")]
    public GameObject rasNavPanel;
    public Button rasPrevButton;
    public Button rasNextButton;
    public TextMeshProUGUI rasIndexText;

    [Header("üî¨ Lab Panels")]
    public GameObject labDiagnosisPanel;
    public GameObject labReportsPanel;
    [SerializeField] private Transform diagnosisContentParent;
    [SerializeField] private GameObject scientistCardPrefab;
    [SerializeField] private GameObject reportCardPrefab;

    [Header("Lab Stock Icons (Fallback)")]
    [SerializeField] private Sprite vaccinesStockIcon;
    [SerializeField] private Sprite tarpaulinStockIcon;
    [SerializeField] private Sprite hydrogenStockIcon;
    [SerializeField] private Sprite formalinStockIcon;
    [SerializeField] private Sprite vaccinationMachineStockIcon;
    [SerializeField] private Sprite vaccinationCrewStockIcon;

    [Header("üêü Auto-select Fish Tab (optional)")]
    [Tooltip("Assign the existing Fish tab button for CAGE builds here (so we can click it programmatically).")]
    public Button cageFishTabButton;
    [Tooltip("Assign the existing Fish tab button for RAS builds here (so we can click it programmatically).")]
    public Button rasFishTabButton;

    // üîß Private references
    private Building selectedBuilding;
    /// <summary>
    /// Live rows that are rebuilt along with their containers and refreshed once per simulated day
    /// by SimulateDay.
    /// </summary>
    private List<FishUIEntry> activeFishEntries = new List<FishUIEntry>();
    private List<PersonnelUIEntry> activePersonnelEntries = new List<PersonnelUIEntry>();
    private List<FeedUIEntry> activeFeedEntries = new List<FeedUIEntry>();
    private List<ItemUIEntry> activeItemEntries = new List<ItemUIEntry>();
    /// <summary>
    /// -1 means no hour has been seen yet. Update compares the clock hour with this value, so staff
    /// rows are rebuilt once per hour change rather than every frame.
    /// </summary>
    private int lastObservedHour = -1;

    /// <summary>
    /// When not assigned, CloseBuilding looks this up in the scene and resets it, so grid selection
    /// leaves its current mode.
    /// </summary>
    [SerializeField] private SoulGames.EasyGridBuilderPro.GridObjectSelector gridObjectSelector;
    /// <summary>
    /// Index into selectedBuilding.rasSubCages of the tank being shown. It is clamped before use
    /// because the tank list can change size, and reset to 0 when a different RAS is opened.
    /// </summary>
    private int currentRASIndex;
    /// <summary>
    /// Set by the first instance in Awake. Other scripts and the assign panel flow reach the
    /// controller through it.
    /// </summary>
    public static FishUIPanelController Instance { get; private set; }

    /// <summary>
    /// Mirrors the selection's BuildingHealth into the text, the slider and the repair button. With
    /// no selection only the repair button is hidden. With no BuildingHealth the text is blanked
    /// and the slider and button are hidden.
    /// </summary>
    private void RefreshBuildingHealthUI()
    {
        if (selectedBuilding == null)
        {
            if (fixBuildingButton != null) fixBuildingButton.gameObject.SetActive(false);
            return;
        }

        BuildingHealth bh = selectedBuilding.GetComponent<BuildingHealth>();
        if (bh == null)
        {
            if (buildingHealthText != null) buildingHealthText.text = "";
            if (buildingHealthSlider != null) buildingHealthSlider.gameObject.SetActive(false);
            if (fixBuildingButton != null) fixBuildingButton.gameObject.SetActive(false);
            return;
        }

        // healthPercent is read as a 0..100 value. 75 gives the text 75%, slider 0.75 and a green
        // fill. Exactly 70 gives yellow and exactly 30 gives red, because both bounds are strict.
        float hp = bh.healthPercent;

        // Texto
        if (buildingHealthText != null)
            buildingHealthText.text = $"{hp:F0}%";

        // Slider (0..1)
        if (buildingHealthSlider != null)
        {
            buildingHealthSlider.gameObject.SetActive(true);
            buildingHealthSlider.value = hp / 100f;

            if (hp > 70f) buildingHealthSlider.fillRect.GetComponent<Image>().color = Color.green;
            else if (hp > 30f) buildingHealthSlider.fillRect.GetComponent<Image>().color = Color.yellow;
            else buildingHealthSlider.fillRect.GetComponent<Image>().color = Color.red;
        }

        // Bot√≥n reparar
        bool needsFix = hp < 100f;
        if (fixBuildingButton != null)
        {
            fixBuildingButton.gameObject.SetActive(needsFix);
            // Listeners are cleared on every refresh, so the repair action stays registered once
            // however often the panel is refreshed.
            fixBuildingButton.onClick.RemoveAllListeners();
            if (needsFix)
            {
                // The closure captures this BuildingHealth, repairs it, prompts, and then
                // refreshes so the button, colours and text follow the repaired value.
                fixBuildingButton.onClick.AddListener(() =>
                {
                    bh.RepairToFull();
                    PromptsManager.Instance.CreateNewPrompt(selectedBuilding.buildingName + " repaired!");
                    RefreshBuildingHealthUI();
                });
            }
        }
        // A cage's info text also shows building health, so it is rewritten here to stay in step
        // with the slider.
        if (selectedBuilding != null && selectedBuilding.buildingType == BuildingCategory.Cage)
        {
            SetBuildingInfoText(selectedBuilding);
        }
    }


    /// <summary>
    /// Keeps a single instance. A later copy destroys its whole GameObject, not just this
    /// component.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Opens the fish section in its add state and registers with the game clock so SimulateDay
    /// gets called. The office, cage and RAS navigation buttons get their listeners once here;
    /// per-building buttons are rewired on every refresh instead.
    /// </summary>
    private void Start()
    {


        ShowAddFishPanel();

        GameTimeManager.Instance.RegisterSimulatable(this);

        // Seeded from the clock so the first Update does not rebuild staff rows for an hour that
        // has not changed.
        lastObservedHour = GameTimeManager.Instance != null ? GameTimeManager.Instance.Hour : -1;

        if (checkTemperatureButton != null)
            checkTemperatureButton.onClick.AddListener(OnCheckTemperaturePressed);

        if (checkCageWaterTemperatureButton != null)
            checkCageWaterTemperatureButton.onClick.AddListener(OnCheckCageWaterTemperaturePressed);

        if (repairFishnetButton != null)
            repairFishnetButton.onClick.AddListener(OnRepairFishnetPressed);

        if (rasPrevButton != null)
            rasPrevButton.onClick.AddListener(() => ChangeRASIndex(-1));

        if (rasNextButton != null)
            rasNextButton.onClick.AddListener(() => ChangeRASIndex(1));

        // The RAS navigator stays hidden until a RAS building is opened.
        HideRASNavUI();
    }
    /// <summary>
    /// Polls the clock hour every frame but does work only when a building is selected, the staff
    /// panel is visible and the hour has changed. Shift-based buildings then rebuild their staff
    /// rows so the on-duty worker is current.
    /// </summary>
    private void Update()
    {
        if (selectedBuilding == null || workerPanel == null || !workerPanel.activeSelf)
            return;
        if (GameTimeManager.Instance == null)
            return;

        int hour = GameTimeManager.Instance.Hour;
        if (hour == lastObservedHour)
            return;

        lastObservedHour = hour;
        if (selectedBuilding.SupportsShifts())
            ShowAssignedPersonnelInfo();
    }
   
    // ------------------------------------------------------------------
// RAS HELPERS (UI-ONLY)
// ------------------------------------------------------------------
private bool IsRASSelected()
{
    return selectedBuilding != null && selectedBuilding.buildingType == BuildingCategory.RAS;
}

/// <summary>
/// Counts tank slots, null entries included. Returns 0 when nothing is selected or the list is
/// missing.
/// </summary>
private int RASCount()
{
    if (selectedBuilding == null || selectedBuilding.rasSubCages == null)
        return 0;

    return selectedBuilding.rasSubCages.Count;
}

/// <summary>
/// Clamps currentRASIndex into range as a side effect before reading it, so an index left from a
/// longer list still gives a valid slot: with 3 tanks and index 5 the index becomes 2. A null entry
/// in the list is returned as null.
/// </summary>
private RASSubCage CurrentRAS()
{
    if (!IsRASSelected() || RASCount() == 0)
        return null;

    currentRASIndex = Mathf.Clamp(currentRASIndex, 0, RASCount() - 1);
    return selectedBuilding.rasSubCages[currentRASIndex];
}

/// <summary>
/// Picks the tank a new pack goes into. When preferSelectedSlot is set and this building is the one
/// on screen, the shown tank wins if it is empty. Otherwise the first empty tank by index is used,
/// with a prompt naming it. Returns false for a non-RAS building, a building with no tanks, or one
/// whose tanks are all occupied or null.
/// </summary>
private bool TryGetRasTargetSlot(Building ras, bool preferSelectedSlot, out RASSubCage slot, out int slotIndex)
{
    slot = null;
    slotIndex = -1;
    if (ras == null ||
        ras.buildingType != BuildingCategory.RAS ||
        ras.rasSubCages == null ||
        ras.rasSubCages.Count == 0)
    {
        return false;
    }

    if (preferSelectedSlot && selectedBuilding == ras)
    {
        currentRASIndex = Mathf.Clamp(currentRASIndex, 0, ras.rasSubCages.Count - 1);
        slot = ras.rasSubCages[currentRASIndex];
        slotIndex = currentRASIndex;

        // A null slot at the shown index ends the lookup with false, without falling back to the
        // other tanks.
        if (slot == null)
            return false;

        if (slot.assignedFish == null)
            return true;
    }

    // Fallback scan. With tanks [full, empty, empty] and index 0 shown, i becomes 1 and the prompt
    // names tank 2, because the number displayed is i + 1.
    for (int i = 0; i < ras.rasSubCages.Count; i++)
    {
        RASSubCage candidate = ras.rasSubCages[i];
        if (candidate != null && candidate.assignedFish == null)
        {
            slot = candidate;
            slotIndex = i;

            if (preferSelectedSlot && selectedBuilding == ras && i != currentRASIndex)
            {
                PromptsManager.Instance?.CreateNewPrompt($"Selected tank is occupied. Assigned to empty tank {i + 1}.");
            }

            return true;
        }
    }

    return false;
}

/// <summary>
/// Clamps a requested index, then redraws the navigator and the fish and feed views for that tank.
/// Ignored when no RAS with tanks is selected.
/// </summary>
private void SetRASIndex(int idx)
{
    if (!IsRASSelected() || RASCount() == 0) return;

    currentRASIndex = Mathf.Clamp(idx, 0, RASCount() - 1);
    UpdateRASNavUI();
    RefreshRASCurrentSlotUI();
}

/// <summary>
/// Steps through tanks with wrap-around. C# % keeps the sign of the left operand, so with 4 tanks
/// at index 0 and delta -1 the remainder is -1 and adding 4 gives 3. At index 3 with delta 1 it
/// gives 0.
/// </summary>
private void ChangeRASIndex(int delta)
{
    if (!IsRASSelected() || RASCount() == 0) return;

    int next = (currentRASIndex + delta) % RASCount();
    if (next < 0) next += RASCount();
    SetRASIndex(next);
}


/// <summary>
/// Shows the navigator only for RAS and disables both arrows when there are fewer than two tanks.
/// It then writes one TextMeshPro rich-text marker per tank under a heading line.
/// </summary>
private void UpdateRASNavUI()
{
    if (rasNavPanel != null)
    {
        bool shouldShow = IsRASSelected();
        rasNavPanel.SetActive(shouldShow);
    }

    if (!IsRASSelected())
        return;

    int count = RASCount();

    if (rasPrevButton != null) rasPrevButton.interactable = (count > 1);
    if (rasNextButton != null) rasNextButton.interactable = (count > 1);

    if (rasIndexText == null)
        return;

    if (count <= 0)
    {
        rasIndexText.text = "No RAS tanks";
        return;
    }

    currentRASIndex = Mathf.Clamp(currentRASIndex, 0, count - 1);

    System.Text.StringBuilder sb = new System.Text.StringBuilder(96);
    // With 3 tanks, index 1 and only tank 1 stocked, this gives the heading Tank 2/3, then a grey
    // [1●], a bold green [2○] and a grey [3○]. The filled dot marks a tank that holds a pack.
    sb.Append($"Tank {currentRASIndex + 1}/{count}\n");

    for (int i = 0; i < count; i++)
    {
        bool hasFish = selectedBuilding.rasSubCages[i] != null &&
                       selectedBuilding.rasSubCages[i].assignedFish != null;

        string marker = hasFish ? "●" : "○";

        if (i == currentRASIndex)
        {
            sb.Append($"<b><color=#35C26B>[{i + 1}{marker}]</color></b> ");
        }
        else
        {
            sb.Append($"<color=#B8C0C8>[{i + 1}{marker}]</color> ");
        }
    }

    // TrimEnd drops the space appended after the last marker.
    rasIndexText.text = sb.ToString().TrimEnd();
}

private void HideRASNavUI()
{
    if (rasNavPanel != null)
        rasNavPanel.SetActive(false);
}

/// <summary>
/// Redraws everything that depends on the shown tank. It makes sure the fish tab is on, rewrites
/// the info text, replaces the fish row with the current tank's pack or falls back to the add
/// state, then refreshes feed and the navigator. Runs on tank changes, after split assignments into
/// RAS and after daily cleanup.
/// </summary>
private void RefreshRASCurrentSlotUI()
{
    if (!IsRASSelected())
        return;

    // ‚úÖ En RAS evitamos prender TODO el TapMenuManager (Panel1+Panel2),
    // para que no aparezcan Staff/Items/Feed al mismo tiempo.
    // Solo queremos la pesta√±a Fish visible y el contenido del tanque actual.
    if (tapMenuManager != null && tapMenuManager.Panel1 != null)
    {
        // ActivatePanels is called only when Panel1 is off, so it is not re-run on every tank
        // switch while the fish tab is already open.
        if (!tapMenuManager.Panel1.activeSelf)
        {
            tapMenuManager.ActivatePanels(tapMenuManager.Panel1.name);
        }
    }

    // Asegur√° el panel de Fish (por si se apag√≥ al tocar otros botones)
    if (fishPanel != null)
        fishPanel.SetActive(true);
    // Re-evaluated here because a RAS's add button depends on whether it has all required items.
    UpdateAddFishButtonInteractable();

    SetBuildingInfoText(selectedBuilding);

    // limpiar lo que estaba del tanque anterior
    HideAllFishPanels();
    // Clearing the container and the entry list together keeps SimulateDay from refreshing the
    // previous tank's row.
    ClearContainer(fishInfoContainer);
    activeFishEntries.Clear();

    // mostrar el tanque actual
    RASSubCage slot = CurrentRAS();
    if (slot != null && slot.assignedFish != null)
    {
        // aseguramos que se vea el panel correcto
        if (fishInfoPanel != null)
            fishInfoPanel.SetActive(true);

        GameObject entryObj = Instantiate(cageFishInfoPrefab, fishInfoContainer);
        FishUIEntry entry = entryObj.GetComponent<FishUIEntry>();
        entry.Setup(slot.assignedFish);
        entry.SetLimitedInfoMode(false); // RAS siempre muestra info completa
        activeFishEntries.Add(entry);
    }
    else
    {
        // empty tank ‚Üí mostrar Add Fish
        ShowAddFishPanel();
    }

    // ‚úÖ FEED tiene que refrescarse en cada click de tanque
    ShowFeedPanel();

    // refrescar el indicador
    UpdateRASNavUI();
}

/// <summary>
/// Works only for a staffed office. If a PowerManager reports the office sensors offline, a prompt
/// replaces the reading. With no clock the reading falls back to 20 °C.
/// </summary>
public void OnCheckTemperaturePressed()
{
    if (selectedBuilding != null && selectedBuilding.IsOfficeAndStaffed())
    {
        if (PowerManager.Instance != null && !PowerManager.Instance.OfficeSensorsEnabled(selectedBuilding))
        {
            PromptsManager.Instance?.CreateNewPromptForced("Power outage: office sensors are offline today.");
            return;
        }

        float temp = GameTimeManager.Instance != null
            ? GameTimeManager.Instance.CurrentTemperature
            : 20f; // Default fallback

        PromptsManager.Instance?.CreateNewPromptForced($"Farm temperature: {temp:F1}°C");

        // Optional: also update UI directly
        GameTimeManager.Instance.UpdateTemperatureUI();
    }
}

/// <summary>
/// Reads cage water temperature as ambient minus 1 or 2 degrees, because the int overload of
/// Random.Range excludes its upper bound. Ambient 20 gives 19 or 18; ambient 1.5 gives 0.5 or is
/// floored at 0. Without a thermometer it prompts and refreshes the button instead.
/// </summary>
public void OnCheckCageWaterTemperaturePressed()
{
    if (selectedBuilding == null || selectedBuilding.buildingType != BuildingCategory.Cage)
        return;

    if (!SelectedCageHasThermometer())
    {
        PromptsManager.Instance?.CreateNewPromptForced("No thermometer installed on this cage.");
        UpdateCageTemperatureButton();
        return;
    }

    float ambient = GameTimeManager.Instance != null
        ? GameTimeManager.Instance.CurrentTemperature
        : 20f;

    int randomOffset = Random.Range(1, 3);
    float waterTemp = Mathf.Max(0f, ambient - randomOffset);

    PromptsManager.Instance?.CreateNewPromptForced($"Water temperature reading: {waterTemp:F1}°C");
}




    /// <summary>
    /// Puts the fish section in its empty state with only the add panel on. The add button stays
    /// enabled unless the selection is a RAS lacking items.
    /// </summary>
    public void ShowAddFishPanel()
    {
        UpdateAddFishButtonInteractable();
        if (addFishPanel) addFishPanel.SetActive(true);
        if (availableFishPanel) availableFishPanel.SetActive(false);
        if (fishInfoPanel) fishInfoPanel.SetActive(false);
    }

    /// <summary>
    /// Switches the fish section to the pack list after blocking an incomplete RAS. Which list gets
    /// built depends on whether a RAS is selected.
    /// </summary>
    public void OnAddFishButtonPressed()
    {
        // Block while RAS is not complete
        if (selectedBuilding != null &&
            selectedBuilding.buildingType == BuildingCategory.RAS &&
            !selectedBuilding.HasAllRASItems())
        {
            UpdateAddFishButtonInteractable();
            PromptsManager.Instance?.CreateNewPrompt("Cannot add fish to RAS until all required RAS items are installed.");
            return;
        }

        if (addFishPanel) addFishPanel.SetActive(false);
        if (availableFishPanel) availableFishPanel.SetActive(true);
        if (fishInfoPanel) fishInfoPanel.SetActive(false);

        // Populate different things based on building type
        if (IsRASSelected())
        {
            PopulateAvailableFishForRAS();
        }
        else
        {
            PopulateAvailableFishForCage();
        }
    }

    /// <summary>
    /// Builds one button per pack that CanBeAssignedToCage allows, finding the name, logo and count
    /// children by path inside the button prefab. A click does not assign anything itself: it opens
    /// FishAssignPanel with the pack, the building and false for a cage.
    /// </summary>
    private void PopulateAvailableFishForCage()
    {
        ClearContainer(availableFishListContainer);

        List<FishPackSimulator> allFish = FishPackManager.Instance.GetAllFish();

        foreach (FishPackSimulator fish in allFish)
        {
            if (!fish.CanBeAssignedToCage())
                continue;

            GameObject buttonObj = Instantiate(availableFishButtonPrefab, availableFishListContainer);
            TextMeshProUGUI nameTMP = buttonObj.transform.Find("Image/FishNameText").GetComponent<TextMeshProUGUI>();
            nameTMP.text = fish.fishName;

            Image logoImg = buttonObj.transform.Find("Image/Image").GetComponent<Image>();
            logoImg.sprite = fish.logoSprite;

            TextMeshProUGUI countTMP = buttonObj.transform.Find("Image/FishCountText").GetComponent<TextMeshProUGUI>();
            countTMP.text = $"{fish.GetAliveFishCount():N0}";

            // The pack and building are copied into locals when the list is built, so a button
            // keeps targeting the building it was built for even after the selection changes.
            FishPackSimulator capturedFish = fish;
            Building capturedBuilding = selectedBuilding;

            buttonObj.GetComponent<Button>().onClick.RemoveAllListeners();
            buttonObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Unity objects destroyed since the list was built compare equal to null here, so
                // a stale button shows a prompt instead of opening the assign panel.
                if (capturedFish == null || capturedBuilding == null)
                {
                    PromptsManager.Instance?.CreateNewPrompt("Fish or target building is no longer available.");
                    return;
                }

                FishAssignPanel assignPanel = ResolveFishAssignPanel();
                if (assignPanel != null)
                {
                    assignPanel.Open(capturedFish, capturedBuilding, false);
                }
                else
                {
                    PromptsManager.Instance?.CreateNewPrompt("Fish assign panel is missing in the scene.");
                }
            });
        }
    }

    /// <summary>
    /// Assigns a whole pack after checks: a cage needs a fishnet and no current pack, and a RAS
    /// needs all required items and a free tank. On success the pack leaves the first storage that
    /// lists it, takes the assignment impact, and the building is reopened to show it.
    /// </summary>
    public void AssignFishDirect(FishPackSimulator fish, Building building, bool isRAS)
    {
        if (building == null || fish == null) return;
        
        if (building.buildingType == BuildingCategory.Cage &&
            !ItemManager.Instance.HasAssignedFishnet(building))
        {
            PromptsManager.Instance.CreateNewPrompt("Cannot assign fish without a fishnet on the cage.");
            return;
        }

        if (building.buildingType == BuildingCategory.Cage && building.assignedFish != null)
        {
            PromptsManager.Instance.CreateNewPrompt($"{building.buildingName} already has fish assigned.");
            return;
        }

        if (building.buildingType == BuildingCategory.RAS && !building.HasAllRASItems())
        {
            PromptsManager.Instance.CreateNewPrompt(
                "‚ùå Cannot add fish to RAS.\n" +
                "Install all required RAS components:\n" +
                "• Drum Filter\n" +
                "• Bead Filter\n" +
                "• MBBR\n" +
                "• Ozone System\n" +
                "• Oxygen System");
            return;
        }

        // ‚úÖ RAS: assign into a free sub-cage
        if (isRAS && building.buildingType == BuildingCategory.RAS)
        {
            RASSubCage targetSlot;
            int targetSlotIndex;
            // The chosen tank becomes the shown tank, so the OpenBuilding call at the end displays
            // the new pack.
            if (TryGetRasTargetSlot(building, true, out targetSlot, out targetSlotIndex))
            {
                targetSlot.assignedFish = fish;
                currentRASIndex = targetSlotIndex;

                fish.MarkInRAS(true);
                fish.currentBuilding = building;
            }
            else
            {
                // The prompt appears only when no empty tank exists at all. A false result for any
                // other reason returns without a message.
                if (building.rasSubCages == null || !building.rasSubCages.Exists(s => s != null && s.assignedFish == null))
                    PromptsManager.Instance.CreateNewPrompt("No free RAS sub-cage available.");
                return;
            }
        }
        // ‚úÖ Cage
        else if (building.buildingType == BuildingCategory.Cage)
        {
            building.assignedFish = fish;
            fish.MarkInRAS(false);
            fish.currentBuilding = building;
        }

        // The state is set to InCage only once the pack has passed the checks above, so a pack
        // turned away stays in storage.
        fish.fishState = FishState.InCage;

        // Quitar del storage
        foreach (var b in BuildingManager.Instance.GetStorageBuildings())
        {
            // Only the first storage that lists the pack loses it; the loop stops there.
            if (b.storedFish.Contains(fish))
            {
                b.storedFish.Remove(fish);
                break;
            }
        }

        // Runs once the pack is in place, so its losses count against the assigned pack.
        ApplyAssignmentImpact(fish);

        // RefreshStorageUI comes first because it can reopen a selected storage. The final
        // OpenBuilding then leaves the target building on screen.
        RefreshStorageUI();
        OpenBuilding(building);
    }

    /// <summary>
    /// Same list as for cages but without the logo. Its buttons open the assign panel with true, so
    /// the pack goes into a RAS tank.
    /// </summary>
    private void PopulateAvailableFishForRAS()
    {
        ClearContainer(availableFishListContainer);

        List<FishPackSimulator> allFish = FishPackManager.Instance.GetAllFish();

        foreach (FishPackSimulator fish in allFish)
        {
            if (!fish.CanBeAssignedToCage())
                continue;

            GameObject buttonObj = Instantiate(availableFishButtonPrefab, availableFishListContainer);
            TextMeshProUGUI nameTMP = buttonObj.transform.Find("Image/FishNameText").GetComponent<TextMeshProUGUI>();
            nameTMP.text = fish.fishName;

            TextMeshProUGUI countTMP = buttonObj.transform.Find("Image/FishCountText").GetComponent<TextMeshProUGUI>();
            countTMP.text = $"{fish.GetAliveFishCount():N0}";

            FishPackSimulator capturedFish = fish;
            Building capturedBuilding = selectedBuilding;

            buttonObj.GetComponent<Button>().onClick.RemoveAllListeners();
            buttonObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (capturedFish == null || capturedBuilding == null)
                {
                    PromptsManager.Instance?.CreateNewPrompt("Fish or target building is no longer available.");
                    return;
                }

                FishAssignPanel assignPanel = ResolveFishAssignPanel();
                if (assignPanel != null)
                {
                    assignPanel.Open(capturedFish, capturedBuilding, true);
                }
                else
                {
                    PromptsManager.Instance?.CreateNewPrompt("Fish assign panel is missing in the scene.");
                }
            });
        }
    }

    /// <summary>
    /// Returns the cached panel, or else searches the scene including inactive objects and caches
    /// the first hit in FishAssignPanel.Instance. Returns null when none exists.
    /// </summary>
    private FishAssignPanel ResolveFishAssignPanel()
    {
        if (FishAssignPanel.Instance != null)
            return FishAssignPanel.Instance;

        FishAssignPanel foundPanel = FindObjectOfType<FishAssignPanel>(true);
        if (foundPanel != null)
            FishAssignPanel.Instance = foundPanel;

        return foundPanel;
    }

    /// <summary>
    /// Moves countToMove fish from sourcePack into a new pack and assigns that pack. The count must
    /// be between 1 and the live count: with 500 alive, 0 or 501 returns at once. Checks run before
    /// SplitPack so that a refused move leaves the source untouched. A source left with no live
    /// fish is removed from storage, from FishPackManager and from the scene.
    /// </summary>
    public void AssignFishWithSplit(FishPackSimulator sourcePack, Building building, int countToMove, bool isRAS)
    {
        if (sourcePack == null || building == null) return;

        int totalCount = sourcePack.GetAliveFishCount();
        if (countToMove <= 0 || countToMove > totalCount) return;

        // Cage guards only
        if (!isRAS && building.buildingType == BuildingCategory.Cage)
        {
            if (!ItemManager.Instance.HasAssignedFishnet(building))
            {
                PromptsManager.Instance.CreateNewPrompt("Cannot assign fish without a fishnet on the cage.");
                return;
            }
            if (building.assignedFish != null)
            {
                PromptsManager.Instance.CreateNewPrompt($"{building.buildingName} already has fish assigned.");
                return;
            }
        }

        // RAS guards + verificaci√≥n de sub-cage libre (solo RAS)
        if (isRAS && building.buildingType == BuildingCategory.RAS)
        {
            if (!building.HasAllRASItems())
            {
                PromptsManager.Instance.CreateNewPrompt("‚ùå RAS is incomplete. Install all required RAS components first!");
                return;
            }

            // ‚úÖ Verificar antes de hacer el split para no destruir el pack si no hay espacio
            RASSubCage preSlot;
            int preSlotIndex;
            if (!TryGetRasTargetSlot(building, true, out preSlot, out preSlotIndex))
            {
                // hasFree separates the two refusal messages: a RAS with no tanks at all versus
                // one whose tanks are all taken.
                bool hasFree = building.rasSubCages != null && building.rasSubCages.Exists(s => s != null && s.assignedFish == null);
                if (building.rasSubCages == null || building.rasSubCages.Count == 0)
                    PromptsManager.Instance.CreateNewPrompt("RAS has no available tanks.");
                else if (!hasFree)
                    PromptsManager.Instance.CreateNewPrompt("No free RAS sub-cage available.");
                return;
            }
        }

        // Split
        FishPackSimulator splitPack = sourcePack.SplitPack(countToMove);
        if (splitPack == null)
        {
            PromptsManager.Instance?.CreateNewPrompt("Could not split fish pack.");
            return;
        }

        sourcePack.TrimToCount(sourcePack.GetAliveFishCount());
        splitPack.TrimToCount(splitPack.GetAliveFishCount());

        // Renames the split pack's GameObject after the source's fishName with a _Split suffix.
        // The split pack's fishName is not changed here.
        splitPack.name = sourcePack.fishName + "_Split";
        splitPack.fishState = FishState.InCage;
        splitPack.inRAS = isRAS;

        // Asignar
        if (isRAS && building.buildingType == BuildingCategory.RAS)
        {
            RASSubCage targetSlot;
            int targetSlotIndex;
            // This second lookup picks the actual tank. If it fails, the new pack is destroyed
            // because it has nowhere to go.
            if (TryGetRasTargetSlot(building, true, out targetSlot, out targetSlotIndex))
            {
                targetSlot.assignedFish = splitPack;
                currentRASIndex = targetSlotIndex;

                splitPack.MarkInRAS(true);
                splitPack.currentBuilding = building;

                // siempre DEBE estar en cage.
                splitPack.fishState = FishState.InCage;

                PromptsManager.Instance.CreateNewPrompt($"Assigned {splitPack.fishName} to RAS sub-cage {targetSlotIndex + 1}.");
            }
            else
            {
                if (building.rasSubCages == null || !building.rasSubCages.Exists(s => s != null && s.assignedFish == null))
                    PromptsManager.Instance.CreateNewPrompt("No free RAS sub-cage available.");
                Destroy(splitPack.gameObject); // limpieza si no cabe
                return;
            }
        }
        else if (!isRAS && building.buildingType == BuildingCategory.Cage)
        {
            building.assignedFish = splitPack;
            splitPack.MarkInRAS(false);
            splitPack.currentBuilding = building;

            // siempre DEBE estar en cage.
            splitPack.fishState = FishState.InCage;
        }

        // Limpieza de storage
        foreach (var b in BuildingManager.Instance.GetStorageBuildings())
        {
            // Runs over every storage. The new pack is removed wherever it is listed, and the
            // source is removed only when it has no live fish left.
            b.storedFish.Remove(splitPack);

            if (sourcePack.GetAliveFishCount() <= 0)
                b.storedFish.Remove(sourcePack);
        }

        ApplyAssignmentImpact(splitPack);

        // An empty source is unregistered from FishPackManager before its GameObject is destroyed.
        if (sourcePack.GetAliveFishCount() <= 0)
        {
            FishPackManager.Instance.RemoveFishPack(sourcePack);
            Destroy(sourcePack.gameObject);
        }

        PlayerManager.Instance?.UpdateUI();

        // UI refresh
        if (isRAS)
        {
            // A RAS move redraws only the shown tank, which the assignment above set to the target
            // tank. A cage move reopens the whole building.
            RefreshRASCurrentSlotUI();
        }
        else
        {
            OpenBuilding(building);
        }

        RefreshStorageUI();
    }

    /// <summary>
    /// Drops null packs, and packs whose state is no longer InStorage, from every storage list. It
    /// then reopens the storage on screen so its rows match.
    /// </summary>
    public void RefreshStorageUI()
    {
        foreach (Building storage in BuildingManager.Instance.GetStorageBuildings())
        {
            // Limpieza cr√≠tica
            storage.storedFish.RemoveAll(f => f == null || f.fishState != FishState.InStorage);

            if (selectedBuilding == storage)
            {
                OpenBuilding(storage);  // Refresca la UI
            }
        }
    }

    /// <summary>
    /// Assigns a whole pack to the selected cage after the fishnet check and appends its row in
    /// place, without reopening the building. The row is limited unless the cage has a
    /// BuildingCapabilities with hasCamera set.
    /// </summary>
    private void AssignFishToCage(FishPackSimulator fish)
    {
        if (selectedBuilding == null || selectedBuilding.buildingType != BuildingCategory.Cage)
        {
            return;
        }

        if (!ItemManager.Instance.HasAssignedFishnet(selectedBuilding))
        {
            PromptsManager.Instance.CreateNewPrompt("Cannot assign fish without a fishnet on the cage.");
            return;
        }

        // Antes de asignar
        fish.fishState = FishState.InCage;


        // Asignar fish a la cage
        selectedBuilding.assignedFish = fish;
        fish.MarkInRAS(false);
        fish.currentBuilding = selectedBuilding;



        // ‚úÖ quitar el pack del storage aunque el bot√≥n no est√© en Assigned
        foreach (Building storage in BuildingManager.Instance.GetStorageBuildings())
        {
            if (storage.storedFish.Contains(fish))
            {
                storage.storedFish.Remove(fish);
                break;
            }
        }

        ApplyAssignmentImpact(fish);

        // Update UI
        if (addFishPanel) addFishPanel.SetActive(false);
        if (availableFishPanel) availableFishPanel.SetActive(false);
        if (fishInfoPanel) fishInfoPanel.SetActive(true);

        GameObject entryObj = Instantiate(cageFishInfoPrefab, fishInfoContainer);
        var entry = entryObj.GetComponent<FishUIEntry>();
        entry.Setup(fish);
        BuildingCapabilities capabilities = selectedBuilding.GetComponent<BuildingCapabilities>();
        bool limitedMode = capabilities == null || !capabilities.hasCamera;
        entry.SetLimitedInfoMode(limitedMode);
        activeFishEntries.Add(entry);

        PlayerManager.Instance?.UpdateUI();
    }

    /// <summary>
    /// Puts a whole pack into the shown tank, removes it from the first storage that lists it, and
    /// replaces the fish row with one for this pack in full-info mode.
    /// </summary>
    private void AssignFishToRasSubCage(FishPackSimulator fish)
    {
        if (!IsRASSelected()) return;

        var slot = CurrentRAS();
        if (slot == null) return;

        currentRASIndex = Mathf.Clamp(currentRASIndex, 0, Mathf.Max(0, RASCount() - 1));

        fish.fishState = FishState.InCage;

        slot.assignedFish = fish;
        fish.MarkInRAS(true);
        fish.currentBuilding = selectedBuilding;


        // ‚úÖ IMPORTANTE: quitar el pack del Storage ANTES de OpenBuilding()
        foreach (Building storage in BuildingManager.Instance.GetStorageBuildings())
        {
            if (storage.storedFish.Contains(fish))
            {
                storage.storedFish.Remove(fish);
                break;
            }
        }

        ApplyAssignmentImpact(fish);

        // refrescar SOLO el indicador del tanque actual
        HideAllFishPanels();
        ClearContainer(fishInfoContainer);
        activeFishEntries.Clear();

        if (fishInfoPanel) fishInfoPanel.SetActive(true);

        GameObject entryObj = Instantiate(cageFishInfoPrefab, fishInfoContainer);
        var entry = entryObj.GetComponent<FishUIEntry>();
        entry.Setup(fish);
        entry.SetLimitedInfoMode(false); // RAS siempre muestra info completa
        activeFishEntries.Add(entry);


        PlayerManager.Instance?.UpdateUI();
    }

    /// <summary>
    /// Turns off every section, the office and cage buttons and the RAS navigator, and destroys the
    /// fish rows. Each OpenBuilding branch therefore starts from a blank panel and turns on only
    /// what it needs.
    /// </summary>
    private void HideAllSubPanels()
    {
        if (addFishPanel) addFishPanel.SetActive(false);
        if (availableFishPanel) availableFishPanel.SetActive(false);
        if (fishInfoPanel) fishInfoPanel.SetActive(false);
        if (workerPanel) workerPanel.SetActive(false);
        if (noPersonnelPanel) noPersonnelPanel.SetActive(false);
        if (personnelListPanel) personnelListPanel.SetActive(false);
        if (assignedPersonnelPanel) assignedPersonnelPanel.SetActive(false);
        if (feedPanel) feedPanel.SetActive(false);
        if (noFeedPanel) noFeedPanel.SetActive(false);
        if (feedListPanel) feedListPanel.SetActive(false);
        if (assignedFeedPanel) assignedFeedPanel.SetActive(false);
        if (ItemsPanel) ItemsPanel.SetActive(false);
        if (noItemPanel) noItemPanel.SetActive(false);
        if (itemListPanel) itemListPanel.SetActive(false);
        if (assignedItemPanel) assignedItemPanel.SetActive(false);
        if (checkTemperatureButton) checkTemperatureButton.gameObject.SetActive(false);
        if (deployOilBoomButton) deployOilBoomButton.gameObject.SetActive(false);
        if (checkCageWaterTemperatureButton) checkCageWaterTemperatureButton.gameObject.SetActive(false);
        HideRASNavUI();
        ClearContainer(fishInfoContainer);
    }
    /// <summary>
    /// Lab layout: the tab menu is reset with only Button2, Button5 and Button6 visible, and the
    /// diagnosis and report views are refreshed for this lab. The staff panel is forced on. The
    /// scientist card is built before Panel2 is activated, and the staff rows come last.
    /// </summary>
    private void SetupLabUI(Building building)
    {
        HideAllSubPanels();
        HideRASNavUI();
        
        // Ocultar TODOS los paneles del tap menu
        tapMenuManager.DeactivateAllPanels();
        tapMenuManager.DeactivateAlButtons();
        
        // Activar solo Button2 (Staff)
        tapMenuManager.Button2.SetActive(true);

        
        tapMenuManager.Button5.SetActive(true);
        tapMenuManager.Button6.SetActive(true);
        
        // Mostrar tarjetas de diagn√≥stico del DiagnosisManager
        DiagnosisReportCardUI.RefreshAll();
        DiagnosisQueuePanelUI.Instance?.RefreshForLab(building);
        ReportsPanelUI.Instance?.RefreshForLab(building);


        // Mostrar personal (SIEMPRE en Lab)
        workerPanel.SetActive(true);
        
        // Mostrar los dos paneles de Lab (Diagnosis + Reports)
        labDiagnosisPanel.SetActive(true);
        labReportsPanel.SetActive(true);
        
        // Poblar panel de Diagnosis
        PopulateDiagnosisPersonnel(building);
        
        // ‚úÖ Sincronizar tap menu para que coincida con el panel activo
        tapMenuManager.ActivatePanels(tapMenuManager.Panel2.name);  // Staff panel
        
        ShowPersonnelPanel();
    }
    
    /// <summary>
    /// Shows at most one card, for the lab's single assignedPersonnel. The container stays empty
    /// when nobody is assigned.
    /// </summary>
    private void PopulateDiagnosisPersonnel(Building labBuilding)
    {
        ClearContainer(diagnosisContentParent);
        
        PersonnelData assignedPersonnel = labBuilding.assignedPersonnel;
        if (assignedPersonnel == null) return;
        
        GameObject cardObj = Instantiate(scientistCardPrefab, diagnosisContentParent);
        DiagnosisPersonnelCardUI card = cardObj.GetComponent<DiagnosisPersonnelCardUI>();
        card.Setup(labBuilding, assignedPersonnel);
    }



    /// <summary>
    /// Main entry point. It stores the selection, clears every section, fills the header and then
    /// shows the sections for the building's category; generator hubs leave early with their own
    /// UI. Handlers reopen the same building after a change, and that rebuilds the panel while
    /// keeping the shown RAS tank.
    /// </summary>
    public void OpenBuilding(Building building)
    {
        // Guardar si cambiamos de RAS ‚Üí otro RAS (para NO resetear a 0 cuando refrescas UI por feed/items)
        Building prevSelected = selectedBuilding;

        selectedBuilding = building;
        UpdateAddFishButtonInteractable();
        // Any open generator UI is hidden first; the hub branch below reopens it for hubs.
        if (GeneratorHubUI.Instance != null)
            GeneratorHubUI.Instance.Hide();
        HideAllSubPanels();

        // ‚úÖ RESETEAR SINCRONIZACI√ìN DEL TAP MENU
        tapMenuManager.DeactivateAllPanels();     // Desactiva Panel1..7
        tapMenuManager.DeactivateAlButtons();     // Apaga visual de botones
        // The generator hub is looked for on the building itself, then on its children including
        // inactive ones, then on its parents. The == null checks stop at the first hit (?? would
        // not see the engine's fake null for a missing component).
        GeneratorHub genHub = building.GetComponent<GeneratorHub>();
        if (genHub == null) genHub = building.GetComponentInChildren<GeneratorHub>(true);
        if (genHub == null) genHub = building.GetComponentInParent<GeneratorHub>();
        if (genHub != null)
        {
            // Generators should not show the generic building actions UI.
            if (generalPanel != null) generalPanel.SetActive(true);
            if (buildingNameText) buildingNameText.text = building.buildingName;
            if (buildingInfoText) buildingInfoText.text = $"Generator Hub — capacity {genHub.capacity}";
            if (buildingImage && building.buildingIcon) buildingImage.sprite = building.buildingIcon;

            // Upgrade, cost and fishnet widgets are hidden so nothing from the previous building
            // stays visible beside the hub UI.
            if (upgradeButton != null)
            {
                upgradeButton.interactable = false;
                upgradeButton.gameObject.SetActive(false);
            }

            if (upgradeCostText != null)
                upgradeCostText.gameObject.SetActive(false);

            if (repairFishnetButton != null)
                repairFishnetButton.gameObject.SetActive(false);
            SetFishnetHealthUIVisibility(false);

            if (GeneratorHubUI.Instance != null)
            {
                GeneratorHubUI.Instance.Open(genHub);
            }
            else
            {
                PromptsManager.Instance?.CreateNewPrompt("‚ö†Ô∏è Generator UI not found in scene.");
            }
            return;
        }
        // Cage and office widgets are hidden for every non-hub building here. The category
        // branches below turn back on the ones they need.
        if (deployOilBoomButton != null) deployOilBoomButton.gameObject.SetActive(false);
        if (checkCageWaterTemperatureButton != null) checkCageWaterTemperatureButton.gameObject.SetActive(false);
        if (repairFishnetButton != null) repairFishnetButton.gameObject.SetActive(false);
        SetFishnetHealthUIVisibility(false);

        if (buildingNameText != null)
            buildingNameText.text = building.buildingName;

        SetBuildingInfoText(building);
        if (buildingImage != null && building.buildingIcon != null)
            buildingImage.sprite = building.buildingIcon;

        // Health widgets follow the new selection. For a cage this also rewrites the info text
        // with the same values.
        RefreshBuildingHealthUI();

        generalPanel.SetActive(true);

        ClearContainer(fishInfoContainer);
        activeFishEntries.Clear();

        // assignedPersonnelPanel and assignedItemPanel are themselves the row containers, so their
        // children are the previous building's rows.
        ClearContainer(assignedPersonnelPanel.transform);
        activePersonnelEntries.Clear();

        ClearContainer(assignedItemPanel.transform);
        activeItemEntries.Clear();

        if (addFishPanel) addFishPanel.SetActive(false);
        if (availableFishPanel) availableFishPanel.SetActive(false);
        if (fishInfoPanel) fishInfoPanel.SetActive(false);
        if (workerPanel) workerPanel.SetActive(false);
        if (feedPanel) feedPanel.SetActive(false);
        if (noItemPanel) noItemPanel.SetActive(false);
        if (itemListPanel) itemListPanel.SetActive(false);
        if (assignedItemPanel) assignedItemPanel.SetActive(false);
        if (checkTemperatureButton) checkTemperatureButton.gameObject.SetActive(false);
        if (checkCageWaterTemperatureButton) checkCageWaterTemperatureButton.gameObject.SetActive(false);
        if (repairFishnetButton) repairFishnetButton.gameObject.SetActive(false);
        SetFishnetHealthUIVisibility(false);
        HideRASNavUI();

        if (upgradeButton != null)
        {
            // Cage and RAS buildings never show upgrade controls. For other buildings the cost
            // text explains a blocked upgrade, tested in this order: max level, next level locked,
            // then not enough coins as the remaining case.
            bool isStaticBuilding = building.buildingType == BuildingCategory.Cage || building.buildingType == BuildingCategory.RAS;
            upgradeButton.gameObject.SetActive(!isStaticBuilding);
            if (upgradeCostText != null)
                upgradeCostText.gameObject.SetActive(!isStaticBuilding);

            if (!isStaticBuilding)
            {
                bool canUpgrade = building.CanUpgrade();
                upgradeButton.interactable = canUpgrade;

                if (upgradeCostText != null && canUpgrade)
                {
                    int upgradeCost = building.GetUpgradeCostForNextLevel();
                    upgradeCostText.text = $"Upgrade Cost: {upgradeCost:N0} coins";
                }
                else if (upgradeCostText != null)
                {
                    if (building.level >= building.maxLevel)
                        upgradeCostText.text = "Max Level Reached";
                    else if (!BuildingUnlockManager.Instance.IsUnlocked(building.buildingType, building.level + 1))
                        upgradeCostText.text = "Upgrade Locked (Check Quide)";
                    else
                        upgradeCostText.text = $"Not enough coins ({building.GetUpgradeCostForNextLevel():N0} needed)";
                }
            }
        }

        // ‚û°Ô∏è Populate contents
        if (building.buildingType == BuildingCategory.Laboratory)
        {
            SetupLabUI(building);
        }
        else if (building.buildingType == BuildingCategory.Storage)
        {
            // Storage shows its stored packs, every item not assigned to a building plus treatment
            // stock, and a read-only feed list. Staff is hidden.
            workerPanel.SetActive(false);
            ItemsPanel.SetActive(true);
            feedPanel.SetActive(true);
            fishPanel.SetActive(true);
            fishInfoPanel.SetActive(true);
            assignedItemPanel.SetActive(true);

            // Iterates over a copy of storedFish, so the loop is unaffected if a row's Setup
            // changes the list.
            foreach (var fish in new List<FishPackSimulator>(building.storedFish))
            {
                GameObject obj = Instantiate(storageFishInfoPrefab, fishInfoContainer);
                var entry = obj.GetComponent<StorageFishUIEntry>();
                entry.Setup(fish);
            }

            foreach (var item in ItemManager.Instance.GetAvailableItems())
            {
                if (item.assignedBuilding == null)
                {
                    GameObject obj = Instantiate(storageItemInfoPrefab, assignedItemPanel.transform);
                    obj.GetComponent<StorageItemUIEntry>().Setup(item);
                }
            }

            PopulateStorageTreatmentItems(assignedItemPanel.transform);

            ShowStorageFeedPanel();
            tapMenuManager.ActivatePanels(tapMenuManager.Panel1.name);
            ForceOpenFishTab();
        }
        else if (building.buildingType == BuildingCategory.Office)
        {
            // Offices show staff only. The temperature button appears only when the office is
            // staffed.
            workerPanel.SetActive(true);
            ItemsPanel.SetActive(false);
            feedPanel.SetActive(false);
            fishPanel.SetActive(false);

            if (checkTemperatureButton != null)
            {
                bool show = building.IsOfficeAndStaffed();
                checkTemperatureButton.gameObject.SetActive(show);
            }

            UpdateOfficeTemperatureButton();

            UpdateOilBoomButton();
            tapMenuManager.ActivatePanels(tapMenuManager.Panel2.name);
            ShowPersonnelPanel();
        }
        else if (building.buildingType == BuildingCategory.PackagingUnit)
        {
            // The tutorial flag is cleared and set again on each open, and CloseBuilding clears
            // it.
            TutorialFlags.Clear("OpenPackage");
            TutorialFlags.Set("OpenPackage");
            workerPanel.SetActive(true);
            ItemsPanel.SetActive(false);
            feedPanel.SetActive(false);
            fishPanel.SetActive(true);
            fishInfoPanel.SetActive(true);

            // Packaging and fridge rows are given the building as well, unlike storage rows.
            foreach (var fish in building.storedFish)
            {
                GameObject obj = Instantiate(packagingFishInfoPrefab, fishInfoContainer);
                var entry = obj.GetComponent<PackagingFishUIEntry>();
                entry.Setup(fish, building);
            }

            ShowPersonnelPanel();
            tapMenuManager.ActivatePanels(tapMenuManager.Panel1.name);
            ForceOpenFishTab();
        }
        else if (building.buildingType == BuildingCategory.Fridge)
        {
            TutorialFlags.Clear("OpenFridge");
            TutorialFlags.Set("OpenFridge");
            // Fridges show only their stored packs; staff, items and feed stay hidden.
            workerPanel.SetActive(false);
            ItemsPanel.SetActive(false);
            feedPanel.SetActive(false);
            fishPanel.SetActive(true);
            fishInfoPanel.SetActive(true);

            foreach (var fish in building.storedFish)
            {
                GameObject obj = Instantiate(fridgeFishInfoPrefab, fishInfoContainer);
                var entry = obj.GetComponent<FridgeFishUIEntry>();
                entry.Setup(fish, building);
            }

            tapMenuManager.ActivatePanels(tapMenuManager.Panel1.name);

        }
        // --- RAS UI ---
        else if (building.buildingType == BuildingCategory.RAS)
        {
            // Si cambiamos de un RAS a OTRO RAS, arrancamos en el primero.
            // Si es el mismo RAS, mantenemos el √≠ndice actual (NO se resetea al click de feed).
            if (!ReferenceEquals(prevSelected, building))
                currentRASIndex = 0;
            else
                currentRASIndex = Mathf.Clamp(currentRASIndex, 0, Mathf.Max(0, RASCount() - 1));

            // Nav siempre visible si hay RAS
            UpdateRASNavUI();

            // Cage-like sections. The fish row built below is built again by
            // RefreshRASCurrentSlotUI at the end of this branch.
            workerPanel.SetActive(true);
            ItemsPanel.SetActive(true);
            feedPanel.SetActive(true);
            fishPanel.SetActive(true);

            // mostrar el tanque actual
            RASSubCage slot = CurrentRAS();
            if (slot != null && slot.assignedFish != null)
            {
                fishInfoPanel.SetActive(true);

                GameObject entryObj = Instantiate(cageFishInfoPrefab, fishInfoContainer);
                var entry = entryObj.GetComponent<FishUIEntry>();
                entry.Setup(slot.assignedFish);
                entry.SetLimitedInfoMode(false);
                activeFishEntries.Add(entry);
            }
            else
            {
                ShowAddFishPanel();
            }

            ShowPersonnelPanel();
            ShowFeedPanel();
            ShowItemPanel();


            tapMenuManager.ActivatePanels(tapMenuManager.Panel1.name);
            // The tab selection runs before the final refresh, so the fish, feed and navigator
            // views end up showing the current tank.
            AutoSelectFishTabIfPresent(building.buildingType);
            
            // Refrescar el tanque actual usando el sistema normal
            RefreshRASCurrentSlotUI();
        }
        else if (building.buildingType == BuildingCategory.Cage)
        {
            TutorialFlags.Clear("OpenCage");
            TutorialFlags.Set("OpenCage");
            // Cages show staff, feed, items and the fish row. The row is limited unless the cage's
            // BuildingCapabilities has hasCamera set.
            workerPanel.SetActive(true);
            ItemsPanel.SetActive(true);
            feedPanel.SetActive(true);
            fishPanel.SetActive(true);

            if (building.assignedFish != null)
            {
                fishInfoPanel.SetActive(true);
                GameObject entryObj = Instantiate(cageFishInfoPrefab, fishInfoContainer);
                var entry = entryObj.GetComponent<FishUIEntry>();
                entry.Setup(building.assignedFish);
                BuildingCapabilities capabilities = selectedBuilding.GetComponent<BuildingCapabilities>();
                bool limitedMode = capabilities == null || !capabilities.hasCamera;
                entry.SetLimitedInfoMode(limitedMode);
                activeFishEntries.Add(entry);
            }
            else
            {
                ShowAddFishPanel();
            }

            ShowPersonnelPanel();
            ShowFeedPanel();
            ShowItemPanel();

            UpdateCageTemperatureButton();
            UpdateRepairFishnetButton();

            AutoSelectFishTabIfPresent(building.buildingType);


        }
        else
        {
            // Any other category shows staff and items, and each of those panels hides itself when
            // the building cannot take them.
            ShowPersonnelPanel();
            ShowItemPanel();
        }

    }


    /// <summary>
    /// Opens the fish tab by invoking the configured tab button as if it were clicked. Without a
    /// usable button it shows the fish panel itself: for RAS with the tank's info or add state,
    /// otherwise with the info panel.
    /// </summary>
    private void AutoSelectFishTabIfPresent(BuildingCategory cat)
    {
        Button target =
              (cat == BuildingCategory.RAS) ? rasFishTabButton :
              (cat == BuildingCategory.Cage) ? cageFishTabButton :
              null;

        if (target != null && target.gameObject.activeInHierarchy && target.interactable)
        {
            target.onClick.Invoke();
        }
        else
        {
            if (fishPanel) fishPanel.SetActive(true);

            if (cat == BuildingCategory.RAS && IsRASSelected())
            {
                var slot = CurrentRAS();
                if (slot != null && slot.assignedFish != null)
                {
                    if (fishInfoPanel) fishInfoPanel.SetActive(true);
                }
                else
                {
                    ShowAddFishPanel();
                }
            }
            else
            {
                if (fishInfoPanel) fishInfoPanel.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Used by storage and packaging, which AutoSelectFishTabIfPresent does not cover. It activates
    /// Panel1 and shows the fish rows directly.
    /// </summary>
    private void ForceOpenFishTab()
    {
        if (tapMenuManager != null)
        {
            tapMenuManager.ActivatePanels(tapMenuManager.Panel1.name);
        }

        if (fishPanel != null)
            fishPanel.SetActive(true);

        if (fishInfoPanel != null)
            fishInfoPanel.SetActive(true);
    }

    /// <summary>
    /// Hides the staff section for buildings that cannot take staff; otherwise it rebuilds the
    /// rows.
    /// </summary>
    private void ShowPersonnelPanel()
    {
        if (selectedBuilding == null || !selectedBuilding.CanAssignPersonnel())
        {
            workerPanel.SetActive(false);
            return;
        }

        workerPanel.SetActive(true);
        ShowAssignedPersonnelInfo();
    }

    /// <summary>
    /// Rebuilds staff rows. In shift-based buildings each worker counts once, through their first
    /// slot. Packaging shows one worker: the first on duty now, else the first listed. Other
    /// buildings show only on-duty workers when anyone is on duty, and everyone otherwise; shifts
    /// 6-14 and 14-22 at hour 15 show the second worker only.
    /// </summary>
    private void ShowAssignedPersonnelInfo()
    {
        if (selectedBuilding == null)
            return;

        HideAssignedPersonnelTemplateIfNeeded();
        ClearContainer(assignedPersonnelPanel.transform);
        activePersonnelEntries.Clear();

        bool rendered = false;
        if (selectedBuilding.personnelShifts != null && selectedBuilding.SupportsShifts())
        {
            // -1 when there is no clock. Then no shift counts as active, so the non-packaging list
            // shows every worker.
            int currentHour = GameTimeManager.Instance != null ? GameTimeManager.Instance.Hour : -1;
            bool hasActiveNow = false;
            HashSet<PersonnelData> uniqueWorkers = new HashSet<PersonnelData>();
            List<Building.PersonnelShiftSlot> uniqueShiftSlots = new List<Building.PersonnelShiftSlot>();

            foreach (var shift in selectedBuilding.personnelShifts)
            {
                // HashSet.Add returns false for a worker already seen, which skips that worker's
                // later slots.
                if (shift.worker == null || !uniqueWorkers.Add(shift.worker))
                    continue;
                uniqueShiftSlots.Add(shift);

                if (currentHour >= 0 && IsShiftActiveAtHour(shift, currentHour))
                    hasActiveNow = true;
            }

            // Packaging UI must represent the staff currently at the machine:
            // no overlap between Worker 1 and Worker 2 in the same entry.
            if (selectedBuilding.buildingType == BuildingCategory.PackagingUnit)
            {
                Building.PersonnelShiftSlot packagingSlot = null;

                if (currentHour >= 0)
                {
                    foreach (var shift in uniqueShiftSlots)
                    {
                        if (IsShiftActiveAtHour(shift, currentHour))
                        {
                            packagingSlot = shift;
                            break;
                        }
                    }
                }

                if (packagingSlot == null && uniqueShiftSlots.Count > 0)
                    packagingSlot = uniqueShiftSlots[0];

                if (packagingSlot != null && packagingSlot.worker != null)
                {
                    GameObject obj = Instantiate(assignedPersonnelInfoPrefab, assignedPersonnelPanel.transform);
                    var entry = obj.GetComponent<PersonnelUIEntry>();
                    entry.Setup(packagingSlot.worker, selectedBuilding);
                    activePersonnelEntries.Add(entry);
                    rendered = true;
                }
            }
            else
            {
                foreach (var shift in uniqueShiftSlots)
                {
                    if (hasActiveNow && currentHour >= 0 && !IsShiftActiveAtHour(shift, currentHour))
                        continue;

                    GameObject obj = Instantiate(assignedPersonnelInfoPrefab, assignedPersonnelPanel.transform);
                    var entry = obj.GetComponent<PersonnelUIEntry>();
                    entry.Setup(shift.worker, selectedBuilding);
                    activePersonnelEntries.Add(entry);
                    rendered = true;
                }
            }
        }
        else if (selectedBuilding.assignedPersonnel != null)
        {
            // Backward compatible single staffing UI.
            GameObject obj = Instantiate(assignedPersonnelInfoPrefab, assignedPersonnelPanel.transform);
            var entry = obj.GetComponent<PersonnelUIEntry>();
            entry.Setup(selectedBuilding.assignedPersonnel, selectedBuilding);
            activePersonnelEntries.Add(entry);
            rendered = true;
        }

        // The empty panel also covers shift-based buildings whose slots have no workers.
        if (!rendered)
        {
            noPersonnelPanel.SetActive(true);
            personnelListPanel.SetActive(false);
            assignedPersonnelPanel.SetActive(false);
            return;
        }

        noPersonnelPanel.SetActive(false);
        personnelListPanel.SetActive(false);
        assignedPersonnelPanel.SetActive(true);
    }

    /// <summary>
    /// Opens the feed picker. Both lists show the same feeds, but RAS buttons assign to the shown
    /// tank and the others to the selected cage.
    /// </summary>
    public void OnAddFeedButtonPressed()
    {
        if (IsRASSelected())
        {
            noFeedPanel.SetActive(false);
            feedListPanel.SetActive(true);
            assignedFeedPanel.SetActive(false);

            PopulateAvailableFeedListRAS();
            return;
        }
        noFeedPanel.SetActive(false);
        feedListPanel.SetActive(true);
        assignedFeedPanel.SetActive(false);

        PopulateAvailableFeedList();
    }

    /// <summary>
    /// One button per non-null feed from FeedManager, showing name and quantity in kg. A click
    /// assigns that feed to the selected cage.
    /// </summary>
    private void PopulateAvailableFeedList()
    {
        ClearContainer(availableFeedListContainer);

        List<FeedData> feedList = FeedManager.Instance.GetAvailableFeed();

        foreach (FeedData feed in feedList)
        {
            if (feed == null) continue;

            GameObject buttonObj = Instantiate(availableFeedButtonPrefab, availableFeedListContainer);

            TextMeshProUGUI nameTMP = buttonObj.transform.Find("Image/FeedNameText").GetComponent<TextMeshProUGUI>();
            nameTMP.text = feed.feedName;

            TextMeshProUGUI quantityTMP = buttonObj.transform.Find("Image/QuantityText").GetComponent<TextMeshProUGUI>();
            quantityTMP.text = $"{feed.currentQuantity:N0} kg";

            FeedData capturedFeed = feed;
            Button button = buttonObj.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                AssignFeedToCage(capturedFeed);
            });
        }
    }

    private void PopulateAvailableFeedListRAS()
    {
        ClearContainer(availableFeedListContainer);

        List<FeedData> feedList = FeedManager.Instance.GetAvailableFeed();

        foreach (FeedData feed in feedList)
        {
            if (feed == null) continue;

            GameObject buttonObj = Instantiate(availableFeedButtonPrefab, availableFeedListContainer);

            TextMeshProUGUI nameTMP = buttonObj.transform.Find("Image/FeedNameText").GetComponent<TextMeshProUGUI>();
            nameTMP.text = feed.feedName;

            TextMeshProUGUI quantityTMP = buttonObj.transform.Find("Image/QuantityText").GetComponent<TextMeshProUGUI>();
            quantityTMP.text = $"{feed.currentQuantity:N0} kg";

            FeedData capturedFeed = feed;
            Button button = buttonObj.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                AssignFeedToRasSubCage(capturedFeed);
            });
        }
    }

    /// <summary>
    /// Replaces any existing feed assignment on the selected cage with a new one at dailyFeedAmount
    /// 0, then shows it. Ignored for anything but a cage.
    /// </summary>
    private void AssignFeedToCage(FeedData feed)
    {
        if (selectedBuilding == null || selectedBuilding.buildingType != BuildingCategory.Cage)
        {
            return;
        }

        selectedBuilding.feedAssignment = new FeedAssignment
        {
            feedReference = feed,
            dailyFeedAmount = 0
        };

        ShowAssignedFeedInfo();
    }

    /// <summary>
    /// RAS counterpart: the assignment is stored on the shown tank, so each tank keeps its own
    /// feed.
    /// </summary>
    private void AssignFeedToRasSubCage(FeedData feed)
    {
        if (!IsRASSelected()) return;

        var slot = CurrentRAS();
        if (slot == null) return;

        slot.feedAssignment = new FeedAssignment
        {
            feedReference = feed,
            dailyFeedAmount = 0
        };

        ShowAssignedFeedInfoRAS();
    }

    /// <summary>
    /// Shows a single row for the cage's feed, or the add state when there is no assignment or no
    /// feed reference. A prefab without FeedUIEntry logs an error, and the instantiated object is
    /// left without Setup and unlisted.
    /// </summary>
    private void ShowAssignedFeedInfo()
    {
        if (selectedBuilding.feedAssignment == null ||
            selectedBuilding.feedAssignment.feedReference == null)
        {
            // No hay feed asignado, mostrar panel de add
            ShowAddFeedPanel();
            return;
        }

        noFeedPanel.SetActive(false);
        feedListPanel.SetActive(false);
        assignedFeedPanel.SetActive(true);

        ClearContainer(assignedFeedPanel.transform);
        activeFeedEntries.Clear();

        GameObject obj = Instantiate(assignedFeedInfoPrefab, assignedFeedPanel.transform);
        FeedUIEntry entry = obj.GetComponent<FeedUIEntry>();

        if (entry == null)
        {
            Debug.LogError("FeedUIEntry script not found on assignedFeedInfoPrefab!");
            return;
        }

        entry.Setup(selectedBuilding.feedAssignment, selectedBuilding);
        activeFeedEntries.Add(entry);
    }

    /// <summary>
    /// Same as ShowAssignedFeedInfo but for the shown tank. A missing tank is treated as having no
    /// feed.
    /// </summary>
    private void ShowAssignedFeedInfoRAS()
    {
        var slot = CurrentRAS();
        if (slot == null || slot.feedAssignment == null || slot.feedAssignment.feedReference == null)
        {
            // No hay feed asignado, mostrar panel de add
            ShowAddFeedPanelRAS();
            return;
        }

        noFeedPanel.SetActive(false);
        feedListPanel.SetActive(false);
        assignedFeedPanel.SetActive(true);

        ClearContainer(assignedFeedPanel.transform);
        activeFeedEntries.Clear();

        GameObject obj = Instantiate(assignedFeedInfoPrefab, assignedFeedPanel.transform);
        FeedUIEntry entry = obj.GetComponent<FeedUIEntry>();

        if (entry == null)
        {
            Debug.LogError("FeedUIEntry script not found on assignedFeedInfoPrefab!");
            return;
        }

        // Se pasa el assignment del slot, pero selectedBuilding sigue siendo RAS
        entry.Setup(slot.feedAssignment, selectedBuilding);
        activeFeedEntries.Add(entry);
    }

    private void ShowAddFeedPanel()
    {
        noFeedPanel.SetActive(true);
        feedListPanel.SetActive(false);
        assignedFeedPanel.SetActive(false);
    }

    private void ShowAddFeedPanelRAS()
    {
        noFeedPanel.SetActive(true);
        feedListPanel.SetActive(false);
        assignedFeedPanel.SetActive(false);
    }

    /// <summary>
    /// Sends RAS to the tank view. Among other categories only cages show feed, with the assigned
    /// row when HasAssignedFeed is true.
    /// </summary>
    private void ShowFeedPanel()
    {
        if (IsRASSelected())
        {
            ShowFeedPanelRAS();
            return;
        }

        if (selectedBuilding == null || selectedBuilding.buildingType != BuildingCategory.Cage)
        {
            feedPanel.SetActive(false);
            return;
        }

        feedPanel.SetActive(true);

        // Verificar si ya tiene feed asignado
        if (selectedBuilding.HasAssignedFeed())
        {
            // Mostrar feed asignado
            ShowAssignedFeedInfo();
        }
        else
        {
            // Mostrar panel para agregar feed
            ShowAddFeedPanel();
        }
    }

    /// <summary>
    /// Public hook that redraws the feed section for the current selection.
    /// </summary>
    public void RefreshFeedPanelForSelectedBuilding()
    {
        ShowFeedPanel();
    }

    private void ShowFeedPanelRAS()
    {
        if (!IsRASSelected())
        {
            feedPanel.SetActive(false);
            return;
        }

        feedPanel.SetActive(true);

        var slot = CurrentRAS();
        if (slot != null && slot.feedAssignment != null && slot.feedAssignment.feedReference != null)
        {
            ShowAssignedFeedInfoRAS();
        }
        else
        {
            ShowAddFeedPanelRAS();
        }
    }

    /// <summary>
    /// Only a RAS can disable the button, when HasAllRASItems is false. In every other case,
    /// including no selection, it stays enabled.
    /// </summary>
    private void UpdateAddFishButtonInteractable()
    {
        if (addFishButton == null) return;

        bool canAdd = true;

        if (selectedBuilding != null && selectedBuilding.buildingType == BuildingCategory.RAS)
        {
            canAdd = selectedBuilding.HasAllRASItems();
        }

        addFishButton.interactable = canAdd;
    }

    /// <summary>
    /// Storage lists its feed stock read-only: the buttons lose their listeners and are disabled.
    /// The list panel is shown only when FeedManager exists and reports at least one feed, and the
    /// add and assigned panels stay off.
    /// </summary>
    private void ShowStorageFeedPanel()
    {
        if (selectedBuilding == null || selectedBuilding.buildingType != BuildingCategory.Storage)
        {
            feedPanel.SetActive(false);
            return;
        }

        feedPanel.SetActive(true);
        ClearContainer(availableFeedListContainer);
        activeFeedEntries.Clear();

        List<FeedData> storedFeeds =
            FeedManager.Instance != null ? FeedManager.Instance.GetAvailableFeed() : null;

        bool hasFeed = storedFeeds != null && storedFeeds.Count > 0;

        noFeedPanel.SetActive(false);
        feedListPanel.SetActive(hasFeed);
        assignedFeedPanel.SetActive(false);

        if (!hasFeed)
            return;

        foreach (FeedData feed in storedFeeds)
        {
            if (feed == null) continue;

            GameObject buttonObj = Instantiate(availableFeedButtonPrefab, availableFeedListContainer);

            TextMeshProUGUI nameTMP = buttonObj.transform.Find("Image/FeedNameText").GetComponent<TextMeshProUGUI>();
            nameTMP.text = feed.feedName;

            TextMeshProUGUI quantityTMP = buttonObj.transform.Find("Image/QuantityText").GetComponent<TextMeshProUGUI>();
            quantityTMP.text = $"{feed.currentQuantity:N0} kg";

            Button button = buttonObj.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
                button.interactable = false;
            }
        }
    }

    /// <summary>
    /// Refreshes the cage buttons first, then picks the item view. Storage lists free items and
    /// treatment stock, buildings that cannot take items hide all three panels, and others show
    /// their installed items or the add state.
    /// </summary>
    public void ShowItemPanel()
    {
        UpdateCageTemperatureButton();
        UpdateRepairFishnetButton();
        if (selectedBuilding == null)
        {
            itemListPanel.SetActive(false);
            assignedItemPanel.SetActive(false);
            noItemPanel.SetActive(false);
            return;
        }

        if (selectedBuilding.buildingType == BuildingCategory.Storage)
        {
            noItemPanel.SetActive(false);
            itemListPanel.SetActive(false);
            assignedItemPanel.SetActive(true);

            ClearContainer(assignedItemPanel.transform);
            activeItemEntries.Clear();

            foreach (var item in ItemManager.Instance.GetAvailableItems())
            {
                if (item.assignedBuilding == null)
                {
                    GameObject obj = Instantiate(storageItemInfoPrefab, assignedItemPanel.transform);
                    obj.GetComponent<StorageItemUIEntry>().Setup(item);
                }
            }
            PopulateStorageTreatmentItems(assignedItemPanel.transform);
            return;
        }

        if (!selectedBuilding.CanAssignItem())
        {
            noItemPanel.SetActive(false);
            itemListPanel.SetActive(false);
            assignedItemPanel.SetActive(false);
            return;
        }

        if (selectedBuilding.assignedItems.Count > 0)
        {
            ShowAssignedItemInfo();
        }
        else
        {
            ShowAddItemPanel();
        }
    }

    private void ShowAddItemPanel()
    {
        noItemPanel.SetActive(true);
        itemListPanel.SetActive(false);
        assignedItemPanel.SetActive(false);
    }

    public void OnAddItemButtonPressed()
    {
        noItemPanel.SetActive(false);
        itemListPanel.SetActive(true);
        assignedItemPanel.SetActive(false);

        PopulateAvailableItemList();
    }

    /// <summary>
    /// Offers only kinds that fit the building: eight cage kinds or the five RAS components, minus
    /// kinds already installed, so a cage with a Camera gets no Camera buttons. Other categories
    /// get an empty list.
    /// </summary>
    private void PopulateAvailableItemList()
    {
        ClearContainer(availableItemListContainer);
        List<ItemData> availableItems = new List<ItemData>();

        if (selectedBuilding.buildingType == BuildingCategory.Cage)
        {
            availableItems = ItemManager.Instance.GetAvailableItemsByKind(ItemKind.Fishnet);
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.DeceasedFishNet));
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.CollectionNet));
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.AutoFeeder));
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.Camera));
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.Thermometer));            
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.OxiGuard));            
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.AntiPredator));
        }
        else if (selectedBuilding.buildingType == BuildingCategory.RAS)
        {
            availableItems = ItemManager.Instance.GetAvailableItemsByKind(ItemKind.RAS_DrumFilter);
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.RAS_BeadFilter));
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.RAS_MBBR));
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.RAS_Ozone));
            availableItems.AddRange(ItemManager.Instance.GetAvailableItemsByKind(ItemKind.RAS_OxygenSystem));
        }

        // Filtrar los que ya tiene asignados
        if (selectedBuilding != null && (selectedBuilding.buildingType == BuildingCategory.Cage || selectedBuilding.buildingType == BuildingCategory.RAS))
        {
            availableItems = availableItems.FindAll(item =>
                !selectedBuilding.HasItem(item.kind));
        }

        foreach (ItemData item in availableItems)
        {
            GameObject buttonObj = Instantiate(availableItemButtonPrefab, availableItemListContainer);
            TextMeshProUGUI nameTMP = buttonObj.transform.Find("Image/ItemNameText").GetComponent<TextMeshProUGUI>();
            nameTMP.text = item.itemName;

            // The icon child is optional. ?. yields null when it is missing, and the prefab's own
            // sprite stays.
            Image iconImage = buttonObj.transform.Find("Image/Icon")?.GetComponent<Image>();
            if (iconImage != null && item.icon != null)
                iconImage.sprite = item.icon;

            ItemData captured = item;
            buttonObj.GetComponent<Button>().onClick.RemoveAllListeners();
            buttonObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                AssignItemToBuilding(captured);
            });
        }
    }
     /// <summary>
     /// Installs an item. Cage and RAS refuse a second item of the same kind, ItemManager records
     /// the assignment, and the building's list gains the item only if it is not already there. The
     /// item is therefore not listed twice even if the manager call has already added it.
     /// </summary>
     private void AssignItemToBuilding(ItemData item)
    {
        if (selectedBuilding == null || !selectedBuilding.CanAssignItem())
            return;

        if (selectedBuilding.buildingType == BuildingCategory.Cage || selectedBuilding.buildingType == BuildingCategory.RAS)
        {
            if (selectedBuilding.HasItem(item.kind))
            {
                PromptsManager.Instance.CreateNewPrompt($"{selectedBuilding.buildingName} already has this item type assigned.");
                return;
            }
        }

        ItemManager.Instance.AssignItemToBuilding(item, selectedBuilding);
        if (!selectedBuilding.assignedItems.Contains(item))
            selectedBuilding.assignedItems.Add(item);

        PromptsManager.Instance.CreateNewPrompt($"{item.itemName} installed on {selectedBuilding.buildingName}.");

        Helper.Instance?.CheckCageItemsAssigned(selectedBuilding);

        ShowAssignedItemInfo();
        UpdateCageTemperatureButton();
        UpdateRepairFishnetButton();
    }

    /// <summary>
    /// Appends read-only rows for six treatment kinds with their units. A kind whose amount is 0 or
    /// less gets no row.
    /// </summary>
    private void PopulateStorageTreatmentItems(Transform container)
    {
        if (container == null || storageItemInfoPrefab == null || TreatmentInventory.Instance == null)
            return;

        AddStorageTreatmentItemEntry(container, ItemKind.Vaccines, TreatmentInventory.Instance.GetAmount(ItemKind.Vaccines), "doses");
        AddStorageTreatmentItemEntry(container, ItemKind.Treatment_Tarpaulin, TreatmentInventory.Instance.GetAmount(ItemKind.Treatment_Tarpaulin), "units");
        AddStorageTreatmentItemEntry(container, ItemKind.Hydrogen_Peroxide_Bath, TreatmentInventory.Instance.GetAmount(ItemKind.Hydrogen_Peroxide_Bath), "ml");
        AddStorageTreatmentItemEntry(container, ItemKind.Formalin_Bath, TreatmentInventory.Instance.GetAmount(ItemKind.Formalin_Bath), "ml");
        AddStorageTreatmentItemEntry(container, ItemKind.Vaccination_Machine, TreatmentInventory.Instance.GetAmount(ItemKind.Vaccination_Machine), "units");
        AddStorageTreatmentItemEntry(container, ItemKind.Vaccination_Crew, TreatmentInventory.Instance.GetAmount(ItemKind.Vaccination_Crew), "units");
    }

    /// <summary>
    /// Builds a row titled with the kind's display name and a subtitle such as "In storage: 1,200
    /// ml" for 1200 ml. N0 adds group separators according to the current culture.
    /// </summary>
    private void AddStorageTreatmentItemEntry(Transform container, ItemKind kind, int amount, string unit)
    {
        if (amount <= 0)
            return;

        GameObject obj = Instantiate(storageItemInfoPrefab, container);
        StorageItemUIEntry entry = obj.GetComponent<StorageItemUIEntry>();
        if (entry == null)
            return;

        Sprite icon = ResolveTreatmentStockIcon(kind);
        string name = EnumDisplayUtils.ToDisplayName(kind);
        string subtitle = $"In storage: {amount:N0} {unit}";
        entry.SetupReadOnly(name, subtitle, icon);
    }

    /// <summary>
    /// Looks for an icon in TreatmentIconDatabase, then ItemIconLibrary, then the serialized
    /// fallback sprites. Kinds outside the six treatment kinds end with null.
    /// </summary>
    private Sprite ResolveTreatmentStockIcon(ItemKind kind)
    {
        Sprite icon = null;

        if (TreatmentIconDatabase.Instance != null)
            icon = TreatmentIconDatabase.Instance.GetIcon(kind);

        if (icon == null && ItemIconLibrary.Instance != null)
            icon = ItemIconLibrary.Instance.GetIcon(kind);

        if (icon != null)
            return icon;

        switch (kind)
        {
            case ItemKind.Vaccines: return vaccinesStockIcon;
            case ItemKind.Treatment_Tarpaulin: return tarpaulinStockIcon;
            case ItemKind.Hydrogen_Peroxide_Bath: return hydrogenStockIcon;
            case ItemKind.Formalin_Bath: return formalinStockIcon;
            case ItemKind.Vaccination_Machine: return vaccinationMachineStockIcon;
            case ItemKind.Vaccination_Crew: return vaccinationCrewStockIcon;
            default: return null;
        }
    }

    /// <summary>
    /// Lists installed items and, when addItemCardPrefab is set, ends with a card whose button
    /// opens the item picker. More items can then be added straight from this list.
    /// </summary>
    private void ShowAssignedItemInfo()
    {
        noItemPanel.SetActive(false);
        itemListPanel.SetActive(false);
        assignedItemPanel.SetActive(true);

        ClearContainer(assignedItemPanel.transform);
        activeItemEntries.Clear();

        foreach (ItemData item in selectedBuilding.assignedItems)
        {
            GameObject obj = Instantiate(assignedItemInfoPrefab, assignedItemPanel.transform);
            ItemUIEntry entry = obj.GetComponent<ItemUIEntry>();
            entry.Setup(item);
            activeItemEntries.Add(entry);
        }

        if (addItemCardPrefab != null)
        {
            GameObject addCard = Instantiate(addItemCardPrefab, assignedItemPanel.transform);
            Button addBtn = addCard.GetComponentInChildren<Button>();

            if (addBtn != null)
            {
                addBtn.onClick.RemoveAllListeners();
                addBtn.onClick.AddListener(OnAddItemButtonPressed);
            }
        }
    }

    /// <summary>
    /// Upgrades, rebuilds the panel and then closes it, so the selection ends up cleared and the
    /// player UI updated.
    /// </summary>
    public void OnUpgradeButtonPressed()
    {
        if (selectedBuilding == null) return;

        if (selectedBuilding.CanUpgrade())
        {
            selectedBuilding.Upgrade();
            SetBuildingInfoText(selectedBuilding);
            OpenBuilding(selectedBuilding);
            CloseBuilding();
            PlayerManager.Instance?.UpdateUI();
        }
        else
        {
            Debug.Log("Cannot upgrade: Conditions not met.");
        }
    }


    /// <summary>
    /// Offered only in an office that has a boom in storage and none active. A click deploys with
    /// an argument of 5 and re-evaluates, so the button follows the manager's new state.
    /// </summary>
    private void UpdateOilBoomButton()
    {
        if (deployOilBoomButton == null)
            return;

        if (selectedBuilding == null || selectedBuilding.buildingType != BuildingCategory.Office)
        {
            deployOilBoomButton.gameObject.SetActive(false);
            return;
        }

        OilBoomManager inventory = OilBoomManager.Instance;
        bool shouldShow = inventory != null && inventory.HasBoomInStorage() && !inventory.IsActive();
        deployOilBoomButton.gameObject.SetActive(shouldShow);
        deployOilBoomButton.interactable = shouldShow;
        deployOilBoomButton.onClick.RemoveAllListeners();
        if (shouldShow)
        {
            deployOilBoomButton.onClick.AddListener(() =>
            {
                OilBoomManager.Instance.Deploy(5);
                UpdateOilBoomButton();
            });
        }
    }

    /// <summary>
    /// Visible for any cage but clickable only with a thermometer. Without one, the label invites
    /// installing it instead.
    /// </summary>
    private void UpdateCageTemperatureButton()
    {
        if (checkCageWaterTemperatureButton == null)
            return;

        bool isCageSelection = selectedBuilding != null && selectedBuilding.buildingType == BuildingCategory.Cage;
        bool hasThermometer = isCageSelection && SelectedCageHasThermometer();

        checkCageWaterTemperatureButton.gameObject.SetActive(isCageSelection);
        checkCageWaterTemperatureButton.interactable = hasThermometer;

        TextMeshProUGUI label = checkCageWaterTemperatureButtonLabel;
        if (label == null)
            label = checkCageWaterTemperatureButton.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label != null)
            label.text = hasThermometer ? "Check Water Temp" : "Install Thermometer";
    }

    /// <summary>
    /// Only resets the office button label. Its visibility is set in OpenBuilding.
    /// </summary>
    private void UpdateOfficeTemperatureButton()
    {
        if (checkTemperatureButton == null)
            return;

        TextMeshProUGUI label = checkTemperatureButtonLabel;
        if (label == null)
            label = checkTemperatureButton.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label != null)
            label.text = "Check Temperature";
    }

    /// <summary>
    /// Counts fishnets that are destroyed or below 100 percent. Two damaged nets give the label
    /// Repair Fishnets (2), and one gives Repair Fishnet. Also updates the net health bar.
    /// </summary>
    private void UpdateRepairFishnetButton()
    {
        bool isCage = selectedBuilding != null && selectedBuilding.buildingType == BuildingCategory.Cage;
        int damagedOrHoles = 0;
        if (isCage && selectedBuilding.assignedItems != null)
        {
            foreach (ItemData item in selectedBuilding.assignedItems)
            {
                if (item == null || !item.IsFishnet)
                    continue;

                if (item.netDestroyed || item.netHealthPercent < 100f)
                    damagedOrHoles++;
            }
        }
        bool shouldShow = isCage && damagedOrHoles > 0;

        if (repairFishnetButton != null)
        {
            repairFishnetButton.gameObject.SetActive(shouldShow);
            repairFishnetButton.interactable = shouldShow;

            TextMeshProUGUI label = repairFishnetButtonLabel;
            if (label == null)
                label = repairFishnetButton.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null)
                label.text = damagedOrHoles > 1 ? $"Repair Fishnets ({damagedOrHoles})" : "Repair Fishnet";
        }

        UpdateFishnetHealthUI(isCage);
    }

    /// <summary>
    /// Repairs each damaged or destroyed fishnet on the selected cage and prompts with the count.
    /// It then refreshes the button, info text, health bar and item rows.
    /// </summary>
    private void OnRepairFishnetPressed()
    {
        if (selectedBuilding == null || selectedBuilding.buildingType != BuildingCategory.Cage)
            return;

        int repairedCount = 0;
        if (selectedBuilding.assignedItems != null)
        {
            foreach (ItemData item in selectedBuilding.assignedItems)
            {
                if (item == null || !item.IsFishnet)
                    continue;
                if (item.netDestroyed || item.netHealthPercent < 100f)
                {
                    item.RepairNet();
                    repairedCount++;
                }
            }
        }

        if (repairedCount > 0)
        {
            string suffix = repairedCount == 1 ? string.Empty : "s";
            PromptsManager.Instance?.CreateNewPrompt($"Repaired {repairedCount} fishnet{suffix} on {selectedBuilding.buildingName}.");
        }

        UpdateRepairFishnetButton();
        SetBuildingInfoText(selectedBuilding);
        UpdateFishnetHealthUI(true);
        ShowItemPanel();
    }

    /// <summary>
    /// When the personnel row field points at a scene object placed directly in the assigned panel,
    /// that object is deactivated so it does not show as a real worker row. ClearContainer keeps it
    /// as a protected template.
    /// </summary>
    private void HideAssignedPersonnelTemplateIfNeeded()
    {
        if (assignedPersonnelInfoPrefab == null || assignedPersonnelPanel == null)
            return;

        // Prefab asset instances are not scene objects; skip scene-only guard.
        if (!assignedPersonnelInfoPrefab.scene.IsValid())
            return;

        Transform prefabParent = assignedPersonnelInfoPrefab.transform.parent;
        Transform panelParent = assignedPersonnelPanel.transform;
        // If the prefab is the same object being cleared as template, keep it inactive.
        if (prefabParent == panelParent)
            assignedPersonnelInfoPrefab.SetActive(false);
    }

    /// <summary>
    /// Tests a shift window that may cross midnight. The length is endHour minus startHour before
    /// normalising: 0 or less is never active, 24 or more is always active. Start 22, end 30 gives
    /// length 8 and end 6, so hours 22-23 and 0-5 are active and 6 is not. Start 8, end 16 covers 8
    /// through 15.
    /// </summary>
    private static bool IsShiftActiveAtHour(Building.PersonnelShiftSlot shift, int hour)
    {
        if (shift == null || shift.worker == null)
            return false;

        // Adding 24 before the second modulo maps negative hours into 0..23, so -1 becomes 23.
        int normalizedHour = ((hour % 24) + 24) % 24;
        int start = ((shift.startHour % 24) + 24) % 24;
        int end = shift.endHour;
        int size = Mathf.Max(0, end - shift.startHour);
        if (size <= 0)
            return false;
        if (size >= 24)
            return true;

        int normalizedEnd = (start + size) % 24;
        if (start < normalizedEnd)
            return normalizedHour >= start && normalizedHour < normalizedEnd;

        return normalizedHour >= start || normalizedHour < normalizedEnd;
    }

    /// <summary>
    /// Shows the weakest fishnet's health, with a destroyed net counting as 0. Nets at 80 and 45
    /// give 45%, slider 0.45 and orange text. 30 or below is red and above 60 is white. Without a
    /// fishnet the widgets are hidden.
    /// </summary>
    private void UpdateFishnetHealthUI(bool isCage)
    {
        if (fishnetHealthSlider == null && fishnetHealthText == null)
            return;

        bool hasFishnet = false;
        float minHealth = 100f;

        if (isCage && selectedBuilding != null && selectedBuilding.assignedItems != null)
        {
            foreach (ItemData item in selectedBuilding.assignedItems)
            {
                if (item == null || !item.IsFishnet)
                    continue;

                hasFishnet = true;
                float value = item.netDestroyed ? 0f : Mathf.Clamp(item.netHealthPercent, 0f, 100f);
                if (value < minHealth)
                    minHealth = value;
            }
        }

        if (!hasFishnet)
        {
            SetFishnetHealthUIVisibility(false);
            return;
        }

        SetFishnetHealthUIVisibility(true);

        if (fishnetHealthSlider != null)
            fishnetHealthSlider.value = minHealth / 100f;

        if (fishnetHealthText != null)
        {
            fishnetHealthText.text = $"{minHealth:F0}%";
            fishnetHealthText.color = minHealth <= 30f
                ? Color.red
                : (minHealth <= 60f ? new Color(1f, 0.5f, 0f) : Color.white);
        }
    }

    /// <summary>
    /// Any one of three checks is enough. The building reports a Thermometer or OxiGuard item,
    /// ItemManager reports one, or an item assigned to this cage in the Assigned state has a name
    /// containing thermo in any case.
    /// </summary>
    private bool SelectedCageHasThermometer()
    {
        if (selectedBuilding == null || selectedBuilding.buildingType != BuildingCategory.Cage)
            return false;

        bool hasThermoByBuilding = selectedBuilding.HasItem(ItemKind.Thermometer) || selectedBuilding.HasItem(ItemKind.OxiGuard);
        bool hasThermoByManager = ItemManager.Instance != null
                                  && (ItemManager.Instance.BuildingHasItem(selectedBuilding, ItemKind.Thermometer)
                                      || ItemManager.Instance.BuildingHasItem(selectedBuilding, ItemKind.OxiGuard));
        bool hasThermoByName = selectedBuilding.assignedItems != null && selectedBuilding.assignedItems.Exists(i =>
            i != null
            && i.assignedBuilding == selectedBuilding
            && i.state == ItemState.Assigned
            && !string.IsNullOrWhiteSpace(i.itemName)
            && i.itemName.ToLowerInvariant().Contains("thermo"));
        return hasThermoByBuilding || hasThermoByManager || hasThermoByName;
    }

    /// <summary>
    /// Cages get a two-line summary of building health and weakest fishnet health; other buildings
    /// show GetDetailedInfo. A cage without BuildingHealth reads 100%, and one without fishnets
    /// reads N/A.
    /// </summary>
    private void SetBuildingInfoText(Building building)
    {
        if (buildingInfoText == null || building == null)
            return;

        string details;
        if (building.buildingType == BuildingCategory.Cage)
        {
            float buildingHealth = 100f;
            BuildingHealth buildingHealthComp = building.GetComponent<BuildingHealth>();
            if (buildingHealthComp != null)
                buildingHealth = Mathf.Clamp(buildingHealthComp.healthPercent, 0f, 100f);

            float fishnetHealth = 0f;
            bool hasFishnetHealth = TryGetCageFishnetHealth(building, out fishnetHealth);
            string fishnetLine = hasFishnetHealth
                ? $"Fishnet Health: {fishnetHealth:F0}%"
                : "Fishnet Health: N/A";

            // Health 87.6 and a weakest net at 40 give Building Health: 88% and Fishnet Health:
            // 40%, since F0 rounds.
            buildingInfoText.text = $"Building Health: {buildingHealth:F0}%\n{fishnetLine}";
            return;
        }

        details = building.GetDetailedInfo();

        if (building.buildingType == BuildingCategory.Cage)
            details = RemoveLevelAndUpgradeLines(details);

        buildingInfoText.text = details;
    }

    /// <summary>
    /// Same minimum as UpdateFishnetHealthUI, but for any building passed in. Returns false with
    /// minHealth 100 when no fishnet is installed.
    /// </summary>
    private bool TryGetCageFishnetHealth(Building building, out float minHealth)
    {
        minHealth = 100f;
        if (building == null || building.assignedItems == null)
            return false;

        bool hasFishnet = false;
        foreach (ItemData item in building.assignedItems)
        {
            if (item == null || !item.IsFishnet)
                continue;

            hasFishnet = true;
            float value = item.netDestroyed ? 0f : Mathf.Clamp(item.netHealthPercent, 0f, 100f);
            if (value < minHealth)
                minHealth = value;
        }

        return hasFishnet;
    }

    private void SetFishnetHealthUIVisibility(bool visible)
    {
        if (fishnetHealthPanelRoot != null)
        {
            fishnetHealthPanelRoot.SetActive(visible);
            return;
        }

        if (fishnetHealthSlider != null)
            fishnetHealthSlider.gameObject.SetActive(visible);
        if (fishnetHealthText != null)
            fishnetHealthText.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Splits on CR and LF, trims each line, and drops empty lines and any whose lowercase form
    /// contains level, such as Level 2. The rest is rejoined with LF, or an empty string is
    /// returned when nothing is left.
    /// </summary>
    private string RemoveLevelAndUpgradeLines(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;

        string[] lines = input.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        List<string> filtered = new List<string>();

        foreach (var raw in lines)
        {
            string line = raw.Trim();
            if (line.Length == 0)
                continue;

            string lower = line.ToLowerInvariant();
            if (lower.Contains("level"))
                continue;

            filtered.Add(line);
        }

        if (filtered.Count == 0)
            return string.Empty;

        return string.Join("\n", filtered);
    }

    /// <summary>
    /// Hides the panel, lifts the UI blocker and resets the grid selector to its default mode. It
    /// then clears the selection and the three tutorial flags. Rows and listeners stay until the
    /// next OpenBuilding rebuilds them.
    /// </summary>
    public void CloseBuilding()
    {
        if (generalPanel != null)
            generalPanel.SetActive(false);

        UIBlockerManager.Instance?.Unblock();



        if (gridObjectSelector == null)
            gridObjectSelector = FindObjectOfType<SoulGames.EasyGridBuilderPro.GridObjectSelector>();

        gridObjectSelector?.SetGridModeReset();
        if (GeneratorHubUI.Instance != null)
            GeneratorHubUI.Instance.Hide();
        selectedBuilding = null;
        UpdateAddFishButtonInteractable();
        TutorialFlags.Clear("OpenPackage");
        TutorialFlags.Clear("OpenFridge");
        TutorialFlags.Clear("OpenCage");
    }

    /// <summary>
    /// Called once per simulated day through ISimulatable. It refreshes every live fish, staff and
    /// feed row, re-checks the oil boom and fishnet buttons, and then releases dead or moved packs.
    /// </summary>
    public void SimulateDay()
    {
        foreach (var entry in activeFishEntries)
        {
            entry.Refresh();
        }

        foreach (var p in activePersonnelEntries)
        {
            p.Refresh();
        }

        foreach (var feed in activeFeedEntries)
        {
            feed.Refresh();
        }

        UpdateOilBoomButton();
        UpdateRepairFishnetButton();

        CleanupFishAssignments();
    }

    /// <summary>
    /// Frees a cage or tank whose pack has no live fish or now names another building as its home.
    /// The pack's currentBuilding is cleared only if it still points here, so a moved pack keeps
    /// its new home. An open cage drops to its add state, and an open RAS is redrawn once after all
    /// its tanks.
    /// </summary>
    private void CleanupFishAssignments()
    {

        // --- Cages
        foreach (Building building in BuildingManager.Instance.GetCageBuildings())
        {
            FishPackSimulator fish = building.assignedFish;
            if (fish == null) continue;

            if (fish.GetAliveFishCount() <= 0 || (fish.currentBuilding != null && fish.currentBuilding != building))
            {
                building.assignedFish = null;

                if (fish.currentBuilding == building)
                    fish.currentBuilding = null;

                if (selectedBuilding == building)
                {
                    HideAllFishPanels();
                    ShowAddFishPanel();
                }
            }
        }

        // --- RAS
        foreach (Building building in BuildingManager.Instance.GetRASBuildings())
        {
            if (building.rasSubCages == null) continue;

            bool cleared = false;

            for (int i = 0; i < building.rasSubCages.Count; i++)
            {
                var slot = building.rasSubCages[i];
                if (slot == null) continue;
                if (slot.assignedFish == null) continue;

                FishPackSimulator fish = slot.assignedFish;

                if (fish.GetAliveFishCount() <= 0 || (fish.currentBuilding != null && fish.currentBuilding != building))
                {
                    slot.assignedFish = null;

                    if (fish.currentBuilding == building)
                        fish.currentBuilding = null;

                    if (selectedBuilding == building)
                        cleared = true;
                }
            }

            if (cleared && selectedBuilding == building)
            {
                RefreshRASCurrentSlotUI();
            }
        }
    }

    /// <summary>
    /// Destroys the container's children except scene templates. Destroy takes effect at the end of
    /// the frame, so the children stay in the transform while the loop runs and the old rows exist
    /// for the rest of this frame.
    /// </summary>
    private void ClearContainer(Transform container)
    {
        if (container == null)
            return;

        List<GameObject> protectedTemplates = GetProtectedTemplateObjects();

        foreach (Transform child in container)
        {
            if (child == null) continue;

            if (!protectedTemplates.Contains(child.gameObject))
                Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Collects each row prefab field that refers to a scene object rather than an asset, without
    /// duplicates. ClearContainer therefore never destroys a template that is later instantiated
    /// from.
    /// </summary>
    private List<GameObject> GetProtectedTemplateObjects()
    {
        List<GameObject> protectedObjects = new List<GameObject>(16);

        void AddIfSceneObject(GameObject go)
        {
            if (go == null)
                return;

            // Prefab assets are not scene objects and less destructive paths should ignore them.
            if (!go.scene.IsValid())
                return;

            if (!protectedObjects.Contains(go))
                protectedObjects.Add(go);
        }

        AddIfSceneObject(availableFishButtonPrefab);
        AddIfSceneObject(cageFishInfoPrefab);
        AddIfSceneObject(storageFishInfoPrefab);
        AddIfSceneObject(fridgeFishInfoPrefab);
        AddIfSceneObject(packagingFishInfoPrefab);

        AddIfSceneObject(availablePersonnelButtonPrefab);
        AddIfSceneObject(assignedPersonnelInfoPrefab);

        AddIfSceneObject(availableFeedButtonPrefab);
        AddIfSceneObject(assignedFeedInfoPrefab);

        AddIfSceneObject(availableItemButtonPrefab);
        AddIfSceneObject(storageItemInfoPrefab);
        AddIfSceneObject(assignedItemInfoPrefab);
        AddIfSceneObject(addItemCardPrefab);

        return protectedObjects;
    }

    /// <summary>
    /// Returns null while no building is open.
    /// </summary>
    public Building GetSelectedBuilding()
    {
        return selectedBuilding;
    }

    /// <summary>
    /// Turns off all three fish states; callers then show the one they need.
    /// </summary>
    public void HideAllFishPanels()
    {
        if (addFishPanel != null) addFishPanel.SetActive(false);
        if (availableFishPanel != null) availableFishPanel.SetActive(false);
        if (fishInfoPanel != null) fishInfoPanel.SetActive(false);
    }

    /// <summary>
    /// Each assignment draws one random value between 0.02 and 0.030001, and the float overload can
    /// return either end. The same value goes to both KillPercentage and AddStressPercent, so
    /// deaths and stress come from one draw.
    /// </summary>
    private void ApplyAssignmentImpact(FishPackSimulator fish)
    {
        if (fish == null)
            return;

        float impactPercent = Random.Range(0.02f, 0.030001f);
        fish.KillPercentage(impactPercent);
        fish.AddStressPercent(impactPercent);
    }
}
