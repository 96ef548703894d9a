/*
 * Singleton owning the guide stages: on Start it resets every non-null stage's task cards to not
 * completed and evaluates them once; CheckProgress re-evaluates all tasks against the current
 * buildings on each call.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuideManager : MonoBehaviour
{
    public static GuideManager Instance;

    [Header("Guide Stages")]
    public List<GuideStage> stages;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    private void Start()
    {
        if (stages == null) return;

        foreach (var stage in stages)
        {
            if (stage != null)
                stage.Initialize();
        }

        CheckProgress();
    }

    public void CheckProgress()
    {
        if (stages == null) return;

        Debug.Log("🔍 GuideManager: Checking progress...");
        foreach (var stage in stages)
        {
            if (stage != null)
                stage.CheckCompletion();
        }
    }


}
