using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScheduledEvent
{
    public GameEventType type;
    /// <summary>
    /// Compared against GameTimeManager.AbsoluteDay, not a day-of-month.
    /// </summary>
    public int triggerDay;        // absolute day when the event should resolve
    /// <summary>
    /// Example: triggerDay 40 with warnDaysBefore 2 warns on day 38 or the first processed day
    /// after.
    /// </summary>
    public int warnDaysBefore;    // if > 0, warn at triggerDay - warnDaysBefore
    public bool warned;
    public bool mitigated;        // e.g., oil boom deployed during warn window
}

public class RandomEventManager : MonoBehaviour
{
    public static RandomEventManager Instance;

    [Header("â\u008F³ Global Event Start Delay")]
    // Events will not begin until this many in-game days have elapsed since start
    public int eventsStartDelayDays = 60;
    // If true, delay until 2 calendar months elapse at the same day-of-month (e.g., Jun 16 → Aug 16)
    public bool calendarAccurateTwoMonths = false;

    [Header("ðŸ›¢ Oil Spill")]
    public int oilSpillMeanDays = 15;      // ~ every 15 in-game days
    public int oilSpillJitter = 3;         // +/- jitter
    public int oilSpillWarnDays = 2;       // warning 2 days before

    [Header("ðŸ¦ˆ Predator")]
    public int predatorMeanDays = 90;      // ~ every 90 in-game days
    public int predatorJitter = 15;

    [Header("ðŸŒª Storms (Winter Only)")]
    public int winterStormGapMinDays = 8;  // spacing between random winter storms
    public int winterStormGapMaxDays = 20;

    [Header("âš¡ Power")]
    public int powerMeanDays = 365;        // ~ every 365 in-game days
    public int powerJitter = 40;

    private List<ScheduledEvent> queue = new List<ScheduledEvent>();
    // Day-based interval tracking
    private int eventsStartDay = 0;          // absolute day after which events can start
    private bool schedulesInitialized = false;

    private int nextOilSpillDueDay = -1;
    private int nextPredatorDueDay = -1;
    private int nextPowerDueDay = -1;

    // Winter storm control
    private int lastWinterId = int.MinValue; // encodes a specific Dec-Feb block
    private int winterTargetStorms = 0;
    private int winterStormsScheduled = 0;
    private int nextStormDueDay = -1;

    void Awake()
    {
        if (Instance == null) Instance = this; else { Destroy(gameObject); return; }
    }

    private void Start()
    {
        GameTimeManager.Instance.OnDayChanged += OnNewDay;
        if (calendarAccurateTwoMonths)
        {
            // Start day is fixed once here; changing the delay settings later has no effect.
            eventsStartDay = GameTimeManager.Instance.AbsoluteDay + ComputeTwoCalendarMonthsFromToday();
        }
        else
        {
            eventsStartDay = GameTimeManager.Instance.AbsoluteDay + eventsStartDelayDays;
        }
        schedulesInitialized = false;
    }

    private void OnDestroy()
    {
        if (GameTimeManager.Instance != null)
            GameTimeManager.Instance.OnDayChanged -= OnNewDay;
    }

    private void OnNewDay()
    {
        // Advance power simulations
        PowerManager.Instance?.OnNewDay();
        int today = GameTimeManager.Instance.AbsoluteDay;

        // First day when events are allowed: seed schedules and notify once
        if (!schedulesInitialized && today >= eventsStartDay)
        {
            SeedDueDaysFrom(today);
            schedulesInitialized = true;
            InitWinterPlan(today);
            PromptsManager.Instance.CreateNewPrompt("Random events are now enabled. Stay alert!");
        }

        // Until initialized, do nothing this day
        if (!schedulesInitialized) return;
        InitWinterPlan(today);

        // Generate warnings and triggers based on fixed day intervals
        ScheduleIntervalsIfDue(today);
        ProcessWarnings(today);
        ProcessTriggers(today);

        // Gentle predator bleed each day while active
        ApplyDailyPredatorBleed();
    }

    private void SeedDueDaysFrom(int day)
    {
        nextOilSpillDueDay = day + Jitter(oilSpillMeanDays, oilSpillJitter);
        nextPredatorDueDay = day + Jitter(predatorMeanDays, predatorJitter);
        nextPowerDueDay = day + Jitter(powerMeanDays, powerJitter);
    }

    private int Jitter(int mean, int jitter)
    {
        if (jitter <= 0) return mean;
        // Range is inclusive of both ends because the int upper bound is exclusive; mean 15,
        // jitter 3 gives 12 to 18.
        int offset = Random.Range(-jitter, jitter + 1);
        return mean + offset;
    }

    private void InitWinterPlan(int today)
    {
        if (GameTimeManager.Instance.GetSeason() != "Winter") return;
        int id = ComputeWinterId(GameTimeManager.Instance.Month, GameTimeManager.Instance.Year);
        if (id != lastWinterId)
        {
            lastWinterId = id;
            // Integer Random.Range excludes the upper bound, so this yields 2 or 3.
            winterTargetStorms = Random.Range(2, 4); // 2–3 storms this winter
            winterStormsScheduled = 0;
            nextStormDueDay = today + Random.Range(winterStormGapMinDays, winterStormGapMaxDays + 1);
        }
    }

    private void ScheduleIntervalsIfDue(int day)
    {
        // Oil Spill: warn 2 days before
        if (day >= nextOilSpillDueDay)
        {
            // Example: detected on day 100 with 2 warn days, the spill resolves on day 102 and
            // warns on day 100.
            Schedule(GameEventType.OilSpill, day + oilSpillWarnDays, oilSpillWarnDays);
            // Next interval counts from today, not from the old due day, so late days do not stack
            // up spills.
            nextOilSpillDueDay = day + Jitter(oilSpillMeanDays, oilSpillJitter);
        }

        // Predator: no warning; immediate impact
        if (day >= nextPredatorDueDay)
        {
            Schedule(GameEventType.PredatorAttack, day, 0);
            nextPredatorDueDay = day + Jitter(predatorMeanDays, predatorJitter);
        }

        // Power: no warning; immediate outage
        if (day >= nextPowerDueDay)
        {
            Schedule(GameEventType.PowerShortage, day, 0);
            nextPowerDueDay = day + Jitter(powerMeanDays, powerJitter);
        }

        // Winter storms: 2–3 random storms across Dec–Feb
        if (GameTimeManager.Instance.GetSeason() == "Winter" && winterStormsScheduled < winterTargetStorms && day >= nextStormDueDay)
        {
            int warnDays = GetStormWarningDaysByOfficeLevel();
            // With no office the warn days are 0, so the storm hits the same day with no warning
            // popup.
            Schedule(GameEventType.Storm, day + warnDays, warnDays);
            winterStormsScheduled++;
            // After the last storm of the target, the due day is left as is; the count alone stops
            // more storms.
            if (winterStormsScheduled < winterTargetStorms)
            {
                nextStormDueDay = day + Random.Range(winterStormGapMinDays, winterStormGapMaxDays + 1);
            }
        }
    }

    private int GetStormWarningDaysByOfficeLevel()
    {
        int maxOfficeLevel = 0;
        var offices = BuildingManager.Instance.GetBuildingsByType(BuildingCategory.Office);
        foreach (var o in offices)
        {
            if (o != null) maxOfficeLevel = Mathf.Max(maxOfficeLevel, o.level);
        }

        // L1: 1 day, L2: 3 days, L3: 5 days; no office: 0 days
        switch (maxOfficeLevel)
        {
            case 1: return 1;
            case 2: return 3;
            case 3: return 5;
            default: return 0;
        }
    }

    private void Schedule(GameEventType type, int triggerDay, int warn)
    {
        queue.Add(new ScheduledEvent
        {
            type = type,
            triggerDay = triggerDay,
            warnDaysBefore = warn,
            warned = false,
            mitigated = false
        });
    }

    private void ProcessWarnings(int day)
    {
        foreach (var ev in queue)
        {
            // Catches up missed days: a warning whose day has passed still fires once.
            if (!ev.warned && ev.warnDaysBefore > 0 && day >= ev.triggerDay - ev.warnDaysBefore)
            {
                ev.warned = true;
                ShowWarning(ev);
            }
        }
    }

    private void ProcessTriggers(int day)
    {
        // Iterates backwards so RemoveAt does not skip the next event.
        for (int i = queue.Count - 1; i >= 0; i--)
        {
            var ev = queue[i];
            if (day >= ev.triggerDay)
            {
                ApplyEvent(ev);
                queue.RemoveAt(i);
            }
        }
    }

    // -------------------- Warning UIs --------------------
    private void ShowWarning(ScheduledEvent ev)
    {
        switch (ev.type)
        {
            case GameEventType.OilSpill:
                EventPopupUI.Instance.ShowForEvent(
                    GameEventType.OilSpill,
                    title: "Oil spill incoming",
                    description: "Forecast: Oil spill within 2 days. Deploy an oil boom to protect cages.",
                    overrideIcon: null,
                    confirmCallback: null,
                    actionLabel: "Deploy Oil Boom",
                    actionCallback: () =>
                    {
                        if (OilBoomManager.Instance != null && OilBoomManager.Instance.CanDeploy())
                        {
                            // Deploy immediately
                            OilBoomManager.Instance.Deploy(5);
                            // Captures the queued event, so the flag reaches ApplyEvent only if
                            // the button is pressed before the trigger day.
                            ev.mitigated = true; // mark spill as mitigated
                        }
                    }
                );
                break;
            case GameEventType.Storm:
                EventPopupUI.Instance.ShowForEvent(GameEventType.Storm, title: "Storm Incoming", description: "A storm is approaching. Ensure your cages are repaired.");
                break;
        }
    }

    // -------------------- Event Application --------------------
    private void ApplyEvent(ScheduledEvent ev)
    {
        switch (ev.type)
        {
            case GameEventType.OilSpill:
                EventPopupUI.Instance.ShowForEvent(GameEventType.OilSpill, title: "Oil Spill", description: "An oil spill hit nearby waters.");
                ApplyOilSpill(ev.mitigated);
                break;
            case GameEventType.PredatorAttack:
                ApplyPredatorAttack();
                break;
            case GameEventType.Storm:
                EventPopupUI.Instance.ShowForEvent(GameEventType.Storm, title: "Storm", description: "A storm rolled through the area.");
                ApplyStorm();
                break;
            case GameEventType.PowerShortage:
                EventPopupUI.Instance.ShowForEvent(GameEventType.PowerShortage, title: "Power Shortage", description: "Power is out today.");
                ApplyPowerShortage();
                break;
        }
    }

    private void ApplyOilSpill(bool mitigated)
    {
        bool boomActive = OilBoomManager.Instance != null && OilBoomManager.Instance.IsActive();
        // Any of a warning-time deploy, a boom still active, or an oil dam anywhere on the farm
        // prevents the kill.
        bool mitigatedFinal = mitigated || boomActive || FarmHasOilDam();
        var cages = BuildingManager.Instance.GetCageBuildings();
        if (!mitigatedFinal)
        {
            // Kill all fish in SEA cages only
            foreach (var cage in cages)
            {
                if (cage.assignedFish != null)
                {
                    cage.assignedFish.KillAll();
                }
            }
            PromptsManager.Instance.CreateNewPrompt("Oil spill contaminated the cages â€” all fish in sea cages were lost!");
        }
        else
        {
            // Reduced stress if mitigated
            foreach (var cage in cages)
            {
                if (cage.assignedFish != null)
                {
                    cage.assignedFish.AddStressPercent(0.1f);
                }
            }
            PromptsManager.Instance.CreateNewPrompt("Oil boom or mitigation protected your fish. Only mild stress applied.");
        }
    }

    private bool FarmHasOilDam()
    {
        foreach (var b in BuildingManager.Instance.allBuildings)
        {
            var caps = b.GetComponent<BuildingCapabilities>();
            if (caps != null && caps.hasOilDam) return true;
        }
        return false;
    }

    private void ApplyPredatorAttack()
    {
        var cages = BuildingManager.Instance.GetCageBuildings();
        List<Building> candidates = new List<Building>();
        foreach (var cage in cages)
        {
            if (cage.assignedFish != null && cage.assignedFish.GetAliveFishCount() > 0)
            {
                candidates.Add(cage);
            }
        }

        if (candidates.Count == 0)
        {
            PromptsManager.Instance.CreateNewPrompt("A predator approached, but your cages were empty - no damage this time.");
            return;
        }

        Building target = candidates[Random.Range(0, candidates.Count)];
        bool antiPredatorPresent = false;
        var caps = target.GetComponent<BuildingCapabilities>();
        if (caps != null && caps.hasAntiPredator) antiPredatorPresent = true;
        // Anti-predator gear cuts the kill from 2% to 0.5% and net damage from 20 to 10.
        float killPct = antiPredatorPresent ? 0.005f : 0.02f;
        float netDamage = antiPredatorPresent ? 10f : 20f;

        target.assignedFish.KillPercentage(killPct);

        // Damage net if present
        var net = target.assignedItems.Find(i => i.kind == ItemKind.Fishnet);
        bool netBroke = false;
        if (net != null)
        {
            net.DamageNet(netDamage);
            if (net.netDestroyed)
            {
                netBroke = true;
                // Prompt suppressed here because the attack message already reports the break.
                HandleNetBreak(target, net, false);
            }
        }

        string msg = "Predator attacks on cage " + target.buildingName + ".";
        if (netBroke)
        {
            msg += " Fishnet broke and fish were lost.";
        }
        PromptsManager.Instance.CreateNewPrompt(msg);
    }

    private void ApplyDailyPredatorBleed()
    {
        // While a predator episode is active (net damaged but not destroyed), nibble daily
        var cages = BuildingManager.Instance.GetCageBuildings();
        int today = GameTimeManager.Instance.AbsoluteDay;
        foreach (var cage in cages)
        {
            if (cage.assignedFish == null) continue;
            var net = cage.assignedItems.Find(i => i.kind == ItemKind.Fishnet);
            if (net == null) continue;
            // Only evaluate while the net is damaged but still intact
            if (!net.netDestroyed && net.netHealthPercent < 100f)
            {
                // Base daily kill, reduced by anti-predator
                float baseDailyKill = 0.005f;
                float predScale = 1.0f;
                var caps = cage.GetComponent<BuildingCapabilities>();
                if (caps != null && caps.hasAntiPredator) predScale = 0.25f;
                float killPct = baseDailyKill * predScale;
                cage.assignedFish.KillPercentage(killPct);

                // Sync net durability with decay: ~2%/day unprotected, reduced to ~1%/day with anti-predator
                float dailyDecay = 2f * (predScale < 1f ? 0.5f : 1f);
                net.DamageNet(dailyDecay);
                if (net.netDestroyed)
                {
                    HandleNetBreak(cage, net);
                }

                // Light prompt every ~3 days to keep pressure
                if (today % 3 == 0)
                {
                    string pressureMessage = (predScale < 1f) ? "Ongoing predator pressure at " + cage.buildingName + ", reduced by your deterrents. Repair the net." : "Ongoing predator pressure at " + cage.buildingName + ". Repair the net to stop losses.";
                    PromptsManager.Instance.CreateNewPrompt(pressureMessage);
                }
            }
        }
    }

    private void ApplyStorm()
    {
        // Damage cages using BuildingHealth
        var cages = BuildingManager.Instance.GetCageBuildings();
        foreach (var cage in cages)
        {
            var bh = cage.GetComponent<BuildingHealth>();
            // Adds a health component on demand so every cage and building can be damaged.
            if (bh == null) bh = cage.gameObject.AddComponent<BuildingHealth>();

            // A fully repaired cage takes no structural damage; otherwise above 59 loses 40,
            // 59 or less is destroyed outright.
            if (!bh.IsFullyRepaired())
            {
                if (bh.healthPercent > 59f)
                {
                    bh.DamagePercent(40f);
                }
                else
                {
                    bh.healthPercent = 0f;
                    bh.destroyed = true;
                    // Kill all fish in destroyed cage
                    if (cage.assignedFish != null)
                    {
                        cage.assignedFish.KillAll();
                    }
                }
            }
            // Storm outages, stress, and disease risk
            bool powered = PowerManager.Instance.AreLightsPowered(cage);
            // Stress
            if (cage.assignedFish != null)
            {
                float stress = powered ? 0.1f : 0.6f;
                cage.assignedFish.AddStressPercent(stress);
            }
            // Viral disease risk during storm (25%)
            if (cage.assignedFish != null)
            {
                var tracker = cage.assignedFish.GetComponent<DiseaseTracker>();
                if (tracker != null && Random.value <= 0.25f)
                {
                    tracker.TryStartDiseaseFromEvent(DiseaseType.Viral);
                }
            }

            // Storm impact on nets: damage/tear
            foreach (var item in cage.assignedItems)
            {
                if (item.kind == ItemKind.Fishnet)
                {
                    // Float Random.Range includes both ends: 20 to 45 damage per net.
                    float netDamage = Random.Range(20f, 45f);
                    item.DamageNet(netDamage);
                    if (item.netDestroyed)
                    {
                        HandleNetBreak(cage, item);
                    }
                }
            }
        }

        // Damage other buildings slightly
        foreach (var b in BuildingManager.Instance.allBuildings)
        {
            // Sea cages are skipped here since they were handled above.
            if (b.buildingType != BuildingCategory.Cage)
            {
                var bh = b.GetComponent<BuildingHealth>();
                if (bh == null) bh = b.gameObject.AddComponent<BuildingHealth>();
                bh.DamagePercent(2f);
            }
        }

        PromptsManager.Instance.CreateNewPrompt("A storm struck the farm. Check cages and nets â€” some may need repairs.");
    }

    private void ApplyPowerShortage()
    {
        // One-day outage; systems that require power may fail based on type and backups
        PowerManager.Instance.StartOutage(1);

        // RAS fish survivability: without backup O2, kill all fish in RAS sub-cages
        var rasBuildings = BuildingManager.Instance.GetRASBuildings();
        foreach (var cage in rasBuildings)
        {
            if (!PowerManager.Instance.RASSurvivable(cage))
            {
                if (cage.rasSubCages != null)
                {
                    foreach (var sub in cage.rasSubCages)
                    {
                        if (sub.assignedFish != null)
                        {
                            sub.assignedFish.KillAll();
                        }
                    }
                }
            }
        }

        PromptsManager.Instance.CreateNewPrompt("Power outage today â€” auto-feeders offline, RAS requires oxygen and backup to keep fish alive.");
    }

    /// <summary>
    /// Break the net in the given cage: destroy the net item and kill all fish in that cage.
    /// </summary>
    /// <param name="cage">Target cage building</param>
    /// <param name="net">Fishnet item assigned to the cage</param>
    /// <param name="showPrompt">Whether to show a prompt message about net break</param>
    private void HandleNetBreak(Building cage, ItemData net, bool showPrompt = true)
    {
        if (cage == null || net == null) return;
        // Fully destroy the net and unassign it
        net.netDestroyed = true;
        net.netHealthPercent = 0f;
        ItemManager.Instance.UnassignItem(net);

        // Kill all fish in the cage
        if (cage.assignedFish != null)
        {
            cage.assignedFish.KillAll();
        }

        if (showPrompt)
        {
            PromptsManager.Instance.CreateNewPrompt("The fishnet in " + cage.buildingName + " broke completely. All fish were lost.");
        }
    }

    private int ComputeWinterId(int month, int year)
    {
        // Example: Dec 2024, Jan 2025 and Feb 2025 all map to 2025, one winter; other months give
        // -1.
        if (month == 12) return year + 1; // Dec of year X belongs to winter id X+1
        if (month == 1 || month == 2) return year; // Jan–Feb belongs to winter id year
        return -1;
    }

    // Internal logic: compute days until two calendar months elapse at the same day-of-month
    private int ComputeTwoCalendarMonthsFromToday()
    {
        int day = GameTimeManager.Instance.Day;
        int month = GameTimeManager.Instance.Month;
        int year = GameTimeManager.Instance.Year;

        // Days until the 1st of next month, then until the 1st of the month after
        int delta = (DaysInMonth(month, year) - day + 1);
        NextMonth(ref month, ref year);
        delta += DaysInMonth(month, year);
        NextMonth(ref month, ref year);

        // Advance to the same day-of-month; ensure at least 1
        return Mathf.Max(1, delta + day - 1);
    }

    private void NextMonth(ref int m, ref int y)
    {
        m++;
        if (m > 12) { m = 1; y++; }
    }

    private int DaysInMonth(int month, int year)
    {
        switch (month)
        {
            case 1: return 31;
            case 2: return IsLeap(year) ? 29 : 28;
            case 3: return 31;
            case 4: return 30;
            case 5: return 31;
            case 6: return 30;
            case 7: return 31;
            case 8: return 31;
            case 9: return 30;
            case 10: return 31;
            case 11: return 30;
            case 12: return 31;
            // Out-of-range months fall back to 31.
            default: return 31;
        }
    }

    private bool IsLeap(int year)
    {
        return (year % 4 == 0 && year % 100 != 0) || (year % 400 == 0);
    }

    // -------------------- Public helpers --------------------
    /// <summary>
    /// Schedule an event with a warning window (days before trigger). Uses the calendar timers.
    /// </summary>
    public void ScheduleEvent(GameEventType type, int daysFromNow, int warnDaysBefore)
    {
        int today = GameTimeManager.Instance.AbsoluteDay;
        Schedule(type, today + daysFromNow, warnDaysBefore);
    }

    /// <summary>
    /// Trigger an event immediately (useful for testing)
    /// </summary>
    public void TriggerNow(GameEventType type)
    {
        // Marked warned so no warning popup follows; the event is not queued.
        var ev = new ScheduledEvent { type = type, triggerDay = GameTimeManager.Instance.AbsoluteDay, warnDaysBefore = 0, warned = true, mitigated = false };
        ApplyEvent(ev);
    }
}
