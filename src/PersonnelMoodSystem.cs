/*
 * Changes personnel mood: a daily rule where resting gives +8 and working shifts gain or lose by
 * length, and unpaid-salary penalties for one person or the whole roster, all kept within 0 to
 * 100.
 */
using UnityEngine;

public class PersonnelMoodSystem : MonoBehaviour
{
    public static PersonnelMoodSystem Instance;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    public void ApplyDailyShiftMood(PersonnelData p)
    {
        if (p == null)
            return;

        if (p.status == WorkerStatus.Resting)
        {
            p.mood = Mathf.Min(100, p.mood + 8f);
            return;
        }

        // Example: mood 99 on Hours6 becomes 100 after the clamp; mood 3 on Hours10 becomes 0.
        switch (p.shiftDuration)
        {
            case WorkShiftDuration.Hours6:
                p.mood += 1;
                break;
            case WorkShiftDuration.Hours8:
                p.mood -= 2;
                break;
            case WorkShiftDuration.Hours10:
                p.mood -= 4;
                break;
            default:
                p.mood -= 2;
                break;
        }

        p.mood = Mathf.Clamp(p.mood, 0, 100);
    }

    public void ApplyUnpaidSalaryToPerson(PersonnelData p, int penalty)
    {
        p.mood -= penalty;
        p.mood = Mathf.Clamp(p.mood, 0, 100);
    }

    public void ApplyUnpaidSalaryPenalty(int penalty)
    {
        foreach (var p in PersonnelManager.Instance.allPersonnel)
        {
            p.mood -= penalty;
            p.mood = Mathf.Clamp(p.mood, 0, 100);
        }
    }
}
