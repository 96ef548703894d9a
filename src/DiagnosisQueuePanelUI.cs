/*
 * Owns the list of diagnosis job cards and filters them by the lab being viewed. AddJob creates a
 * card and stores it on the job so progress updates can reach it. RefreshForLab sets the filter
 * and reapplies it to every existing card. Cards for other labs are hidden rather than destroyed.
 */
using UnityEngine;

public class DiagnosisQueuePanelUI : MonoBehaviour
{
    /// <summary>
    /// This is set in Awake, so if several panels exist, the last one to wake is used.
    /// </summary>
    public static DiagnosisQueuePanelUI Instance;

    public Transform queueContainer;
    public GameObject queueCardPrefab;

    private Building currentLabFilter;

    void Awake()
    {
        Instance = this;
    }

    public void AddJob(LabController.DiagnosisJob job)
    {
        // Always keep job cards so lab switches never lose queued/in-progress diagnoses.
        GameObject cardObject = Instantiate(queueCardPrefab, queueContainer);
        DiagnosisQueueCardUI ui = cardObject.GetComponent<DiagnosisQueueCardUI>();
        ui.Setup(job);
        job.ui = ui;

        // Keep handoff so progress updates work when filtered off-screen.
        ApplyFilter(ui);
    }

    /// <summary>
    /// The card is destroyed only if the job still points to one. A card the player already
    /// discarded is skipped.
    /// </summary>
    public void CompleteJob(LabController.DiagnosisJob job)
    {
        if (job.ui != null)
        {
            Destroy(job.ui.gameObject);
        }
    }

    /// <summary>
    /// The filter is stored before the container check, so cards added later still follow it.
    /// </summary>
    public void RefreshForLab(Building lab)
    {
        currentLabFilter = lab;
        if (queueContainer == null) return;

        foreach (Transform child in queueContainer)
        {
            if (child == null) continue;

            DiagnosisQueueCardUI card = child.GetComponent<DiagnosisQueueCardUI>();
            ApplyFilter(card);
        }
    }

    private void ApplyFilter(DiagnosisQueueCardUI card)
    {
        if (card == null) return;

        // With no lab selected, every card is shown.
        if (currentLabFilter == null)
        {
            card.gameObject.SetActive(true);
            return;
        }

        card.gameObject.SetActive(card.IsForLab(currentLabFilter));
    }
}
