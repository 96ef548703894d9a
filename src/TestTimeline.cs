using UnityEngine;

public class TestTimeline : MonoBehaviour
{
    private int keyPresses = 0;

    void Start()
    {
        // The lambda is never unsubscribed, so it keeps logging after this object is destroyed.
        GameTimeManager.Instance.OnDayChanged += () =>
        {
            Debug.Log($"Day {GameTimeManager.Instance.Day}/{GameTimeManager.Instance.Month}/{GameTimeManager.Instance.Year}");
        };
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
        // Example: day 25 of month 12 gives day 35, which becomes day 5 of month 1 of the next
        // year.
        int triggerDay = GameTimeManager.Instance.Day + 10;
        int triggerMonth = GameTimeManager.Instance.Month;
        int triggerYear = GameTimeManager.Instance.Year;

        // Assumes every month has 30 days; a day past 30 rolls into the next month and December
        // rolls into January of the next year.
        if (triggerDay > 30)
        {
            triggerDay -= 30;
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
