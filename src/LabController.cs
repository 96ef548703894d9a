/*
 * Runs a lab's diagnosis jobs one at a time as a daily simulatable registered with
 * GameTimeManager. EnqueueDiagnosis gathers the disease trackers of packs currently in a cage into
 * a job, queues it, adds it to the queue panel and starts it if the lab is idle. Each SimulateDay
 * counts the front job down. At zero it builds a DiagnosisResult, completes the panel entry,
 * creates a report, dequeues the job and moves to the next.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabController : MonoBehaviour, ISimulatable
{
    [System.Serializable]
    public class DiagnosisJob
    {
        public Building lab;
        public Building cage;
        public PersonnelData scientist;

        public int daysRemaining = 3;

        // ✅ UI reference (CRITICAL for progress updates + removal)
        public DiagnosisQueueCardUI ui;

        // Cached targets for this job
        public List<DiseaseTracker> targets;
    }

    private readonly Queue<DiagnosisJob> queue = new Queue<DiagnosisJob>();
    /// <summary>
    /// Always the head of the queue while set; a job leaves the queue only when it is finished.
    /// </summary>
    private DiagnosisJob activeJob;

    void Start()
    {
        GameTimeManager.Instance.RegisterSimulatable(this);
    }

    void OnDestroy()
    {
        GameTimeManager.Instance.UnregisterSimulatable(this);
    }

    // ============================================================
    // ENQUEUE DIAGNOSIS
    // ============================================================
    public DiagnosisJob EnqueueDiagnosis(Building cage, PersonnelData scientist)
    {
        // Input validation
        if (cage == null || scientist == null)
        {
            Debug.LogWarning("Tried to enqueue diagnosis with null cage or scientist");
            // Each rejected case returns null and queues nothing.
            return null;
        }

        // Find all fish packs in this specific cage
        List<FishPackSimulator> packsInCage =
            FishPackManager.Instance.allFishPacks.FindAll(f =>
                f != null &&
                f.fishState == FishState.InCage &&
                f.currentBuilding == cage
            );

        if (packsInCage.Count == 0)
        {
            Debug.LogWarning("No fish packs in cage " + cage.buildingName);
            return null;
        }

        // Once active, a job takes three SimulateDay calls; jobs queued behind it wait.
        var job = new DiagnosisJob
        {
            lab = GetComponent<Building>(),
            cage = cage,
            scientist = scientist,
            daysRemaining = 3,
            targets = new List<DiseaseTracker>()
        };

        // Cache valid diagnosable fish packs
        foreach (var fish in packsInCage)
        {
            // Targets are fixed now, so packs that enter the cage later are not part of this
            // diagnosis.
            var tracker = fish.GetComponent<DiseaseTracker>();
            if (tracker != null)
            {
                job.targets.Add(tracker);
            }
        }

        // Defensive check: nothing to diagnose
        if (job.targets.Count == 0)
        {
            Debug.LogWarning("No diagnosable fish packs found");
            return null;
        }

        queue.Enqueue(job);
        DiagnosisQueuePanelUI.Instance.AddJob(job);   // ✅ REQUIRED
        TryStartNext();
        return job;
    }

    // ============================================================
    // SCHEDULER
    // ============================================================
    void TryStartNext()
    {
        if (activeJob != null) return;
        if (queue.Count == 0) return;

        // Peek, not Dequeue: the job stays queued until SimulateDay finishes it.
        activeJob = queue.Peek();
    }

    // ============================================================
    // DAILY SIMULATION
    // ============================================================
    public void SimulateDay()
    {
        if (activeJob == null) return;

        activeJob.daysRemaining--;

        // Update UI progress (safe-guarded)
        activeJob.ui?.UpdateProgress(activeJob.daysRemaining);

        // Still counting; the report is only made when daysRemaining reaches 0.
        if (activeJob.daysRemaining > 0)
            return;

        // ✅ Diagnosis complete
        DiagnosisResult result = DiagnosisResolver.Generate(
            activeJob.cage,
            activeJob.targets
        );

        result.lab = activeJob.lab;

        DiagnosisQueuePanelUI.Instance.CompleteJob(activeJob);

        ReportsPanelUI.Instance.CreateReport(result);

        queue.Dequeue();
        // Clearing this before TryStartNext lets the next queued job become active the same day;
        // it first counts down on the next SimulateDay.
        activeJob = null;
        TryStartNext();
    }
}
