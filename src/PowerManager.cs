using UnityEngine;

/// <summary>
/// Singleton holding a day counter of remaining outage; every capability check reads IsOutageActive
/// from it.
/// </summary>
public class PowerManager : MonoBehaviour
{
    public static PowerManager Instance { get; private set; }

    [SerializeField] private int outageDaysRemaining = 0;
    public bool IsOutageActive => outageDaysRemaining > 0;

    void Awake()
    {
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }

    public void StartOutage(int days = 1)
    {
        // Max keeps a longer running outage from being shortened: 3 days left plus StartOutage(1)
        // stays at 3.
        outageDaysRemaining = Mathf.Max(outageDaysRemaining, days);
        PromptsManager.Instance.CreateNewPrompt($"⚡ Power outage started for {outageDaysRemaining} day(s).");
    }

    // Call this once per day tick
    public void OnNewDay()
    {
        // The guard stops the counter going negative, so the restore prompt fires once, on the
        // tick that reaches zero.
        if (outageDaysRemaining > 0)
        {
            outageDaysRemaining--;
            if (outageDaysRemaining == 0)
                PromptsManager.Instance.CreateNewPrompt("⚡ Power restored.");
        }
    }

    // Backup can be supplied by the building itself or by a GeneratorHub.
    private static bool HasLocalBackup(Building b)
    {
        // Unity's bool conversion also treats a destroyed Building as missing.
        var cap = b ? b.GetComponent<BuildingCapabilities>() : null;
        return cap != null && cap.hasBackupGenerator;
    }

    private static bool IsBackedByHub(Building b)
    {
        return GeneratorHub.IsBuildingBackedByAnyHub(b);
    }

    private static bool HasBackup(Building b) => HasLocalBackup(b) || IsBackedByHub(b);

    /// <summary>
    /// Auto feeders work when BuildingCapabilities.autoFeedersInstalled is set, or always for RAS buildings.
    /// When an outage is active, they additionally need backup power.
    /// </summary>
    public bool AreAutoFeedersEnabled(Building b)
    {
        if (b == null) return false;
        var cap = b.GetComponent<BuildingCapabilities>();
        bool isRAS = b.buildingType == BuildingCategory.RAS;
        // RAS counts as installed even with no BuildingCapabilities component.
        bool installed = (cap != null && cap.autoFeedersInstalled) || isRAS;
        if (!installed) return false;
        if (!IsOutageActive) return true;                // no outage → fine
        return HasBackup(b);                             // outage → need backup
    }

    public bool AreLightsPowered(Building b)
    {
        // When a FarmLightsController exists its state decides alone, ignoring the building, its
        // capabilities and any outage.
        if (FarmLightsController.Instance != null)
            return FarmLightsController.Instance.IsLightingOn();

        if (b == null)
        {
            return false;
        }

        var cap = b.GetComponent<BuildingCapabilities>();
        if (cap == null || !cap.hasLights)
        {
            return false;
        }

        if (!IsOutageActive)
        {
            return true;
        }

        return HasBackup(b);
    }

    /// <summary>
    /// Office Sensor System should be disabled during outage, unless a backup is present.
    /// </summary>
    public bool OfficeSensorsEnabled(Building office)
    {
        if (office == null) return false;
        if (!IsOutageActive) return true;
        return HasBackup(office);
    }

    /// <summary>
    /// RAS survives an outage only with an oxygen system and backup power.
    /// </summary>
    public bool RASSurvivable(Building ras)
    {
        if (ras == null) return false;
        var cap = ras.GetComponent<BuildingCapabilities>();
        // Without an oxygen system the RAS survives only while there is no outage; backup power
        // does not help.
        if (cap == null || !cap.hasOxygenSystem) return !IsOutageActive;
        if (!IsOutageActive) return true;
        return HasBackup(ras);
    }
}
