/*
 * Spawns one report card per diagnosis result under the container and shows only cards for the
 * selected lab, or every card when no lab is selected; new cards get the current filter at once.
 */
using UnityEngine;

public class ReportsPanelUI : MonoBehaviour
{
    public static ReportsPanelUI Instance;

    public Transform reportsContainer;
    public GameObject reportCardPrefab;

    private Building currentLabFilter;
    
    void Awake()
    {
        Instance = this;
    }

    public void CreateReport(DiagnosisResult result)
    {
        var go = Instantiate(reportCardPrefab, reportsContainer);
        var card = go.GetComponent<DiagnosisReportCardUI>();

        card.Setup(result);
        ApplyFilter(card);
    }
    
    public void RefreshForLab(Building lab)
    {
        // Stored before the container check so that cards created later are still filtered.
        currentLabFilter = lab;

        if (reportsContainer == null)
            return;

        foreach (Transform child in reportsContainer)
        {
            if (child == null)
                continue;

            var card = child.GetComponent<DiagnosisReportCardUI>();

            ApplyFilter(card);
        }
    }

    private void ApplyFilter(DiagnosisReportCardUI report)
    {
        if (report == null)
            return;

        // No lab selected:
        // show everything
        if (currentLabFilter == null)
        {
            report.gameObject.SetActive(true);
            return;
        }

        bool matches =
            report.IsForLab(currentLabFilter);

        report.gameObject.SetActive(matches);
    }
}
