/*
 * Serializable group of guide task cards that forwards initialization and completion checks to
 * each non-null task in list order; a null task list makes both calls do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

[System.Serializable]
public class GuideStage
{
    public string stageName;
    public List<GuideTaskCard> tasks;

    public void Initialize()
    {
        if (tasks == null) return;

        foreach (var task in tasks)
        {
            if (task != null)
                task.Init();
        }
    }

    public void CheckCompletion()
    {
        if (tasks == null) return;

        foreach (var task in tasks)
        {
            if (task != null)
                task.CheckIfCompleted();
        }
    }
}
