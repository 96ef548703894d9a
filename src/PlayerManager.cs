using TMPro;
using UnityEngine;

/// <summary>
/// The player's account for the run: money, the energy used since the last energy bill, and the
/// run's greenhouse-gas total. Callers check currentMoney before they spend.
/// </summary>
public class PlayerManager : MonoBehaviour
{
    public static PlayerManager Instance { get; private set; }

    [Header("Money")]
    public int currentMoney;

    [Header("Environment")]
    // Reset by BillingManager each time the monthly energy bill is made.
    public float totalEnergyConsumed;

    [Header("HUD")]
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private TMP_Text energyText;
    [SerializeField] private TMP_Text ghgText;
    [SerializeField] private TMP_Text todayEnergyText;
    [SerializeField] private TMP_Text todayGhgText;

    // Read and written by name by MainGameSaveSystem.
    private float totalGHGEmissions;
    private int totalPackagedFish;
    private int totalPrePackagedFish;

    private float todayEnergy;
    private float todayGHG;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        UpdateUI();
    }

    public void SpendMoney(int amount)
    {
        currentMoney -= amount;
        UpdateUI();
    }

    public void AddMoney(int amount)
    {
        currentMoney += amount;
        UpdateUI();
    }

    public void SetMoney(int amount)
    {
        currentMoney = amount;
        UpdateUI();
    }

    public void AddEnergy(float amount)
    {
        totalEnergyConsumed += amount;
        UpdateUI();
    }

    public void AddGHG(float amount)
    {
        totalGHGEmissions += amount;
        UpdateUI();
    }

    // Feed emissions count into the same run total as the buildings' and treatments'.
    public void AddFeedGHG(float amount)
    {
        totalGHGEmissions += amount;
        UpdateUI();
    }

    public float GetTotalGHGEmissions()
    {
        return totalGHGEmissions;
    }

    public void SetTodayEnvironment(float energy, float ghg)
    {
        todayEnergy = energy;
        todayGHG = ghg;
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (moneyText != null) moneyText.text = $"{currentMoney:N0} coins";
        if (energyText != null) energyText.text = $"Energy: {totalEnergyConsumed:N0}";
        if (ghgText != null) ghgText.text = $"GHG: {totalGHGEmissions:N1} kg CO2e";
        if (todayEnergyText != null) todayEnergyText.text = $"Today energy: {todayEnergy:N0}";
        if (todayGhgText != null) todayGhgText.text = $"Today GHG: {todayGHG:N1} kg CO2e";
    }
}
