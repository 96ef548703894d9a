/*
 * Runs the in-game clock and calendar from the first instance to wake, turning real frame time
 * into hours and days. Update gathers Time.deltaTime into hours, and hour 24 rolls into
 * AdvanceOneDay. That method moves the date, runs each registered ISimulatable and rolls a bounded
 * temperature step from the current month's range. It then raises OnDayChanged, refreshes the date
 * text and calls the oil boom and billing managers, plus monthly bill and challenge set-up when
 * the month changes. Month ranges come from a location profile picked through GameSession; until
 * ApplyLocationFromSession copies one in, the serialized temperatureRanges list is used.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;


/// <summary>
/// One named location's month-by-month temperature ranges; ApplyLocationFromSession matches id
/// against the session's selected location and copies ranges into temperatureRanges.
/// </summary>
[System.Serializable]
public class LocationProfile
{
    public string id; // "Reno", "LA", etc
    public List<MonthTemperatureRange> ranges = new List<MonthTemperatureRange>();
}
public class GameTimeManager : MonoBehaviour
{
    public static GameTimeManager Instance;

    public bool isPaused = false;

    [Header("🌍 Location Temperature Profiles")]
    public List<LocationProfile> locationProfiles = new List<LocationProfile>();

    [Header("⏱️ Time Settings")]
    [Tooltip("How many real seconds equal one in-game day")]
    [Range(5f, 600f)]
    public float secondsPerDay = 60f;

    [Header("🧾 New Game Defaults")]
    [SerializeField] private int newGameStartDay = 1;
    [SerializeField] private int newGameStartMonth = 1;
    [SerializeField] private int newGameStartYear = 2025;
    [SerializeField] private int newGameStartHour = 0;

    [Header("📆 Current Date")]
    [SerializeField] private int day = 1;
    [SerializeField] private int month = 1;
    [SerializeField] private int year = 2025;
    [SerializeField] private int hour = 0;
    /// <summary>
    /// Days advanced since the last reset; it keeps growing while day, month and year roll over.
    /// </summary>
    [SerializeField] private int absoluteDay = 0;

    [Header("🖥️ UI References")]
    public TMP_Text dateText;
    public TMP_Text dayText;

    [Header("🧠 Simulation Systems")]
    private List<ISimulatable> simulatableSystems = new();

    [Header("🌡️ Temperature System")]
    public List<MonthTemperatureRange> temperatureRanges;
    [SerializeField] private float currentTemperature = 20f;
    public Slider temperatureSlider;
    public TMP_Text temperatureLabel;
    /// <summary>
    /// Value shown on the slider; it eases toward currentTemperature each frame instead of jumping
    /// when a new day rolls a temperature.
    /// </summary>
    private float displayedTemperature = 20f;

    public event System.Action OnDayChanged;
    public event System.Action OnHourChanged;

    private float currentTime = 0f;
    static readonly string[] monthNames = {
        "January", "February", "March", "April", "May", "June",
        "July", "August", "September", "October", "November", "December"
    };
    public void ApplyLocationFromSession()
    {
        string id = GameSession.Instance ? GameSession.Instance.selectedLocationId : null;
        // Fallback for direct Play: startup first usable profile if session is empty.
        if (string.IsNullOrEmpty(id))
        {
            LocationProfile fallback = null;
            if (locationProfiles != null)
            {
                // Only a profile with a non-blank id and at least one range qualifies, so the
                // chosen fallback also passes the lookup below.
                fallback = locationProfiles.Find(p =>
                    p != null &&
                    !string.IsNullOrWhiteSpace(p.id) &&
                    p.ranges != null &&
                    p.ranges.Count > 0);
            }

            if (fallback == null)
            {
                Debug.LogWarning("[GameTimeManager] No selectedLocationId in GameSession and no fallback profile available.");
                return;
            }

            id = fallback.id;
            if (GameSession.Instance != null)
            {
                GameSession.Instance.selectedLocationId = id;
            }
        }

        // Ids match by exact, case-sensitive equality, and a profile with no ranges is treated
        // like a missing one.
        var p = locationProfiles.Find(x => x != null && x.id == id);
        if (p == null || p.ranges == null || p.ranges.Count == 0)
        {
            Debug.LogWarning($"[GameTimeManager] No profile found for '{id}'.");
            return;
        }
        // A new list, so later additions or removals on temperatureRanges leave the profile's own
        // list unchanged.
        temperatureRanges = new List<MonthTemperatureRange>(p.ranges);
        UpdateTemperature();   // set currentTemperature from new ranges
        UpdateTemperatureUI(); // refresh label/slider
    }

    // optional: make it reapply in play if you change session at runtime
    [ContextMenu("Apply Location From Session")]
    void ContextApply() => ApplyLocationFromSession();


    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    void Start()
    {
        ApplyLocationFromSession();
        UpdateTemperature();
        UpdateDateUI();
        OnDayChanged?.Invoke(); // ensures systems initialize their charges
    }
    public int AbsoluteDay => absoluteDay;
    public int Day
    {
        get => day; set => day = value;
    }
    public int Month
    {
        get => month; set => month = value;
    }
    public int Year
    {
        get => year; set => year = value;
    }
    public int Hour
    {
        get => hour; set => hour = value;
    }
    public float CurrentTemperature => currentTemperature;
    // 🧩 INTERFACES

    public void RegisterSimulatable(ISimulatable system) 
    {
        // Duplicate registrations are ignored, so each system's SimulateDay runs at most once per
        // day.
        if (!simulatableSystems.Contains(system))
            simulatableSystems.Add(system);
    }
    public void UnregisterSimulatable(ISimulatable system) 
    {
        if (simulatableSystems.Contains(system))
            simulatableSystems.Remove(system);
    }

    // 🔄 MAIN TIME LOOP

    void Update()
    {
        if (isPaused)
            return;

        currentTime += Time.deltaTime;

        // Example: secondsPerDay 60 gives 2.5 real seconds per hour. At most one hour is added per
        // frame and the excess stays in currentTime, so a 6-second frame is caught up over the
        // following frames.
        float secondsPerHour = secondsPerDay / 24f;

        if (currentTime >= secondsPerHour)
        {
            currentTime -= secondsPerHour;
            Hour++;

            if (Hour >= 24)
            {
                Hour = 0;
                AdvanceOneDay();
            }
            // Raised after the rollover, so listeners never see hour 24.
            OnHourChanged?.Invoke();
        }
        //Normal gameplay: update sliders based on current temp
        if (temperatureSlider != null)
        {
            // Each frame closes a fraction deltaTime × 2 of the gap; at 60 fps that is about 3%,
            // so the slider settles over a few seconds.
            displayedTemperature = Mathf.Lerp(displayedTemperature, currentTemperature, Time.deltaTime * 2f);
            temperatureSlider.value = displayedTemperature;
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            UpdateTemperature();
        }
    }

    // 🎮 PUBLIC API

    public void PauseTime() 
    {
        isPaused = true;
    }

    public void ResumeTime() 
    {
        isPaused = false;
    }

    public void ResetToNewGameDefaults()
    {
        Day = Mathf.Max(1, newGameStartDay);
        Month = Mathf.Clamp(newGameStartMonth, 1, 12);
        Year = Mathf.Max(1, newGameStartYear);
        Hour = Mathf.Clamp(newGameStartHour, 0, 23);
        absoluteDay = 0;
        currentTime = 0f;
        isPaused = false;

        UpdateTemperature();
        UpdateTemperatureUI();
        UpdateDateUI();
    }

    public void AdvanceOneDay()
    {
        absoluteDay++;

        Day++;
        bool monthChanged = false;
        // Example: on 28 February 2023 (not a leap year) day 29 exceeds 28 and becomes 1 March; 31
        // December becomes 1 January of the next year.
        if (Day > GetDaysInMonth(Month, Year))
        {
            Day = 1;
            Month++;
            monthChanged = true;
            if (Month > 12)
            {
                Month = 1;
                Year++;
            }
        }
        // Iterates over a copy, so systems that register or unregister inside SimulateDay do not
        // change the list being enumerated, which would throw.
        var currentSystems = new List<ISimulatable>(simulatableSystems);
        foreach (var system in currentSystems)
        {
            system.SimulateDay();
        }

        // Temperature is set before OnDayChanged, so listeners read the new day's value through
        // CurrentTemperature.
        UpdateTemperature();
        UpdateTemperatureUI();
        OnDayChanged?.Invoke();
        UpdateDateUI();


        //OIL BOOM UPDATE HERE
        OilBoomManager.Instance?.OnNewDay();

        // On the first day of a month these run before the daily bill check below.
        if (monthChanged)
        {
            BillingManager.Instance.CreateMonthlyBills();
            ChallengeManager.Instance.PickMonthlyChallenges();
        }

        BillingManager.Instance.CheckBillsDaily();


    }

    /// <summary>
    /// Steps one full day at a time, with all systems, events and bill calls, until day, month and
    /// year all match; a matching date runs nothing.
    /// </summary>
    public void SimulateUntil(int targetDay, int targetMonth, int targetYear)
    {
        while (Day != targetDay || Month != targetMonth || Year != targetYear)
        {
            AdvanceOneDay();
        }
    }

    // 🪙 UI UPDATES

    void UpdateDateUI()
    {
        if (dateText != null)
            dateText.text = $"{monthNames[Month - 1]} {Year}";
        if (dayText != null)
            dayText.text = $"Day {Day}";
    }

    int GetDaysInMonth(int month, int year)
    {
        // Example: 2024 and 2000 give February 29 days; 1900 gives 28, as it divides by 100 but
        // not by 400.
        return month switch
        {
            2 => IsLeapYear(year) ? 29 : 28,
            4 or 6 or 9 or 11 => 30,
            _ => 31,
        };
    }

    bool IsLeapYear(int year) 
    {
        return (year % 4 == 0 && year % 100 != 0) || (year % 400 == 0);
    }

    public string GetSeason()
    {
        if (Month >= 3 && Month <= 5) return "Spring";
        if (Month >= 6 && Month <= 8) return "Summer";
        if (Month >= 9 && Month <= 11) return "Fall";
        return "Winter";
    }

    void UpdateTemperature()
    {
        // If no entry has this month, a month of 0 in the result is taken as no range and the
        // temperature stays as it was.
        MonthTemperatureRange range = temperatureRanges.Find(r => r.month == Month);
        if (range.month == 0)
            return;

        float minTemp = range.minTemp;
        float maxTemp = range.maxTemp;

        float oldTemp = currentTemperature;
        // Example: old 20, range 10–15, roll 12: the gap of -8 is limited to -3, giving 17, and
        // the final clamp brings it to 15, so the range bound overrides the step limit.
        float targetTemp = UnityEngine.Random.Range(minTemp, maxTemp);

        float maxChange = 3f; // 🔒 Limit day-to-day change
        float delta = Mathf.Clamp(targetTemp - oldTemp, -maxChange, maxChange);
        currentTemperature = Mathf.Clamp(oldTemp + delta, minTemp, maxTemp);
    }

    public void UpdateTemperatureUI()
    {

        if (temperatureLabel != null)
        {
            temperatureLabel.text = $"{currentTemperature:F1}°C";
        }
    }
}
