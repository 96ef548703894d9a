/*
 * Holds a one-shot callback for a calendar date. IsDue reports it due on or after that date until
 * IsTriggered is set.
 */
using System;

public class TimelineEvent
{
    public string Name;
    public int Day;
    public int Month;
    public int Year;
    public Action OnTrigger;
    public bool IsTriggered = false;

    public TimelineEvent(string name, int day, int month, int year, Action onTrigger)
    {
        Name = name;
        Day = day;
        Month = month;
        Year = year;
        OnTrigger = onTrigger;
    }

    public bool IsDue(int currentDay, int currentMonth, int currentYear)
    {
        // The year is compared first, then the month, then the day, so day 30 of month 1 is due on
        // day 2 of month 2.
        return !IsTriggered &&
               (Year < currentYear ||
               (Year == currentYear && Month < currentMonth) ||
               (Year == currentYear && Month == currentMonth && Day <= currentDay));
    }
}
