/*
 * Shows one queued diagnosis job with a day-based progress bar. Setup stores the job and its
 * starting day count. The panel then calls UpdateProgress as the days go down, and uses IsForLab
 * to decide whether the card is shown for the selected lab.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DiagnosisQueueCardUI : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text descriptionText;
    public Slider progressSlider;
    public Button discardButton;

    private LabController.DiagnosisJob job;
    private int totalDays;

    public void Setup(LabController.DiagnosisJob j)
    {
        job = j;
        // The slider's full range is the days remaining when the card is created. Later updates
        // are measured against this value.
        totalDays = j.daysRemaining;

        string scientistName = j.scientist != null ? j.scientist.name : "A scientist";
        string cageName = j.cage != null ? j.cage.buildingName : "Unknown cage";
        descriptionText.text = scientistName + " is diagnosing " + cageName;

        progressSlider.minValue = 0f;
        progressSlider.maxValue = totalDays;
        progressSlider.wholeNumbers = true;
        progressSlider.value = 0f;

        discardButton.onClick.RemoveAllListeners();
        discardButton.onClick.AddListener(Discard);
    }

    public void UpdateProgress(int daysRemaining)
    {
        // Example: with 5 total days and 2 remaining, the slider shows 3 of 5.
        int elapsed = totalDays - daysRemaining;
        progressSlider.value = elapsed;
    }

    /// <summary>
    /// Only this card's GameObject is destroyed. The job object is not changed here.
    /// </summary>
    private void Discard()
    {
        Destroy(gameObject);
    }

    public bool IsForLab(Building lab)
    {
        if (job == null) return false;
        return job.lab == lab;
    }
}
