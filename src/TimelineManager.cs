// TimelineManager.cs
using System.Collections.Generic;
using UnityEngine;
using TMPro;


/// <summary>
/// Singleton that fires scheduled calendar events on their date and can fast-forward game time to
/// the next pending one.
/// </summary>
public class TimelineManager : MonoBehaviour
{
    public static TimelineManager Instance;

    private List<TimelineEvent> timelineEvents = new List<TimelineEvent>();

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
        // Subscribe to GameTimeManager’s daily tick
        GameTimeManager.Instance.OnDayChanged += CheckEvents;
    }

    /// <summary>
    /// Runs once per day change; every due event fires, so several sharing a date all trigger in
    /// the same tick in scheduling order.
    /// </summary>
    void CheckEvents()
    {
        int currentDay = GameTimeManager.Instance.Day;
        int currentMonth = GameTimeManager.Instance.Month;
        int currentYear = GameTimeManager.Instance.Year;

        // A copy is iterated so a payload can schedule another event.
        foreach (var ev in new List<TimelineEvent>(timelineEvents))
        {
            // IsTriggered is set after the payload runs, so a payload that throws leaves the event
            // untriggered.
            if (ev.IsDue(currentDay, currentMonth, currentYear))
            {
                ev.OnTrigger?.Invoke();
                ev.IsTriggered = true;
            }
        }
    }

    /// <summary>
    /// Add a new future event (could be from narrative code at runtime).
    /// </summary>
    public void ScheduleEvent(TimelineEvent ev)
    {
        timelineEvents.Add(ev);
    }

    /// <summary>
    /// Returns the next event that has not triggered yet (in the order scheduled).
    /// If there are none remaining, returns null.
    /// </summary>
    public TimelineEvent GetNextEvent()
    {
        int currentDay = GameTimeManager.Instance.Day;
        int currentMonth = GameTimeManager.Instance.Month;
        int currentYear = GameTimeManager.Instance.Year;

        // Picks the first pending event in insertion order, not the earliest date, so schedule
        // events in date order for jumps to land correctly.
        foreach (var ev in timelineEvents)
        {
            // Events already due today are skipped because the daily tick is expected to fire
            // them.
            if (!ev.IsTriggered && !ev.IsDue(currentDay, currentMonth, currentYear))
            {
                return ev;
            }
        }
        return null;
    }

    /// <summary>
    /// Does nothing when no pending event remains.
    /// </summary>
    public void JumpToNextEvent()
    {
        TimelineEvent next = GetNextEvent();
        if (next == null)
            return;

        // 1) Pause the normal timer (so it doesn’t keep ticking in real time)
        GameTimeManager.Instance.PauseTime();

        // 2) Simulate: jump GameTimeManager until the event's date
        GameTimeManager.Instance.SimulateUntil(next.Day, next.Month, next.Year);

        // 3) Now trigger the event’s payload
        if (!next.IsTriggered) next.OnTrigger?.Invoke();
        next.IsTriggered = true;

        // 4) Resume normal timer loop
        GameTimeManager.Instance.ResumeTime();
    }
}
