using UnityEngine;

public class TestTimeline : MonoBehaviour
{
    private int keyPresses = 0;
    private System.Action logDay;

    void Start()
    {
        // Kept in a field so OnDestroy can unsubscribe it.
        logDay = () =>
        {
            Debug.Log($"Day {GameTimeManager.Instance.Day}/{GameTimeManager.Instance.Month}/{GameTimeManager.Instance.Year}");
        };
        GameTimeManager.Instance.OnDayChanged += logDay;
    }

    void OnDestroy()
    {
        if (GameTimeManager.Instance != null)
            GameTimeManager.Instance.OnDayChanged -= logDay;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            keyPresses++;
            Debug.Log($"SPACE pressed {keyPresses} times");

            // Only the first Space press schedules; later presses only log the count.
            if (keyPresses == 1)
            {
                ScheduleDelayedEvent();
            }
        }
    }

    private void ScheduleDelayedEvent()
    {
        // Example: day 25 of month 12 gives day 35, which becomes day 4 of month 1 of the next
        // year.
        int triggerDay = GameTimeManager.Instance.Day + 10;
        int triggerMonth = GameTimeManager.Instance.Month;
        int triggerYear = GameTimeManager.Instance.Year;

        // A day past the month's length rolls into the next month and December rolls into
        // January of the next year.
        int daysInMonth = System.DateTime.DaysInMonth(triggerYear, triggerMonth);
        if (triggerDay > daysInMonth)
        {
            triggerDay -= daysInMonth;
            triggerMonth++;
            if (triggerMonth > 12)
            {
                triggerMonth = 1;
                triggerYear++;
            }
        }

        TimelineEvent delayedEvent = new TimelineEvent(
            "TestEventAfterKeyPress",
            triggerDay,
            triggerMonth,
            triggerYear,
            () => Debug.Log("Delayed Event Triggered!")
        );

        TimelineManager.Instance.ScheduleEvent(delayedEvent);
        Debug.Log($"Scheduled event for Day {triggerDay}/{triggerMonth}/{triggerYear}");
    }
}
