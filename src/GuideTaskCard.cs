/*
 * Task card whose completion is recomputed from BuildingManager on every check, so it turns back
 * to not completed when its condition stops holding. It tests either a cage count or whether any
 * building of requiredCategory has reached requiredLevel, and shows the result as a green or gray
 * image with matching text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GuideTaskCard : MonoBehaviour
{
    [Header("Task Requirements")]
    public BuildingCategory requiredCategory;
    public int requiredLevel = 1;

    /// <summary>
    /// When true, requiredCategory and requiredLevel are ignored and only the cage count is
    /// compared; a required count of 0 is met by any count of zero or more.
    /// </summary>
    public bool checkForCageCount = false;
    public int requiredCageCount = 0;

    [Header("Visual Feedback")]
    public Image statusImage;
    public TextMeshProUGUI statusText;

    [HideInInspector] public bool isCompleted = false;

    private Color greenColor = new Color(0.2f, 0.8f, 0.2f);
    private Color grayColor = new Color(0.5f, 0.5f, 0.5f);

    public void Init()
    {
        if (statusImage != null)
        {
            statusImage.color = grayColor;
        }
        isCompleted = false;

        if (statusText != null)
        {
            statusText.text = "Not Completed";
        }
    }

    public void CheckIfCompleted()
    {
        // Without a building manager the card keeps its previous state and visuals.
        if (BuildingManager.Instance == null) return;

        bool completed = false;

        Debug.Log($"🔍 Checking task for {requiredCategory} level {requiredLevel}");

        if (checkForCageCount)
        {
            int cageCount = BuildingManager.Instance.GetCageCount(true);
            if (cageCount >= requiredCageCount)
                completed = true;
        }
        else
        {
            var buildings = BuildingManager.Instance.GetBuildingsOfType(requiredCategory);
            foreach (var b in buildings)
            {
                // One building at or above the level is enough; e.g. requiredLevel 2 is met by a
                // single level-3 building among level-1 ones.
                if (b.level >= requiredLevel)
                {
                    completed = true;
                    break;
                }
            }
        }

        isCompleted = completed;

        if (statusImage != null)
        {
            statusImage.color = completed ? greenColor : grayColor;
        }

        if (statusText != null)
        {
            statusText.text = completed ? "Completed" : "Not Completed";
        }

        Debug.Log($"✅ Completed: {completed}");
    }
}
