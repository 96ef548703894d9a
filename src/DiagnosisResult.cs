/*
 * Turns the disease state of a cage's fish into a DiagnosisResult for display. Generate scans each
 * non-null DiseaseTracker once. It records whether any are unvaccinated, whether any are
 * nutritional, the last active disease and the highest severity. It then maps these through
 * ConvertDisease, ConvertSeverity and GetRecommendation. DiagnosisResult only holds data, and
 * Generate sets its cage and targets but not its lab.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DiagnosisResolver
{
    public static DiagnosisResult Generate(
        Building cage,
        List<DiseaseTracker> targets
    )
    {
        DiagnosisResult result = new DiagnosisResult
        {
            cage = cage,
            targets = targets
        };

        if (targets == null || targets.Count == 0)
        {
            // Severity is not assigned on this path, so it keeps the enum's default value.
            result.type = DiagnosisType.AllOk;
            result.recommendation = "No fish available for diagnosis.";
            return result;
        }

        DiseaseType selectedDisease = DiseaseType.None;
        // Starting at Mild means the running maximum can only rise from the lowest level.
        DiseaseSeverity maxSeverity = DiseaseSeverity.Mild;

        bool hasNutritional = false;
        bool needsVaccination = false;

        foreach (DiseaseTracker tracker in targets)
        {
            if (tracker == null) continue;

            // Check if any fish needs vaccination
            if (!tracker.isVaccinated)
            {
                needsVaccination = true;
            }

            if (tracker.activeDisease == DiseaseType.Nutritional)
            {
                hasNutritional = true;
            }

            // The last disease found becomes the main diagnosis label
            if (tracker.activeDisease != DiseaseType.None)
            {
                selectedDisease = tracker.activeDisease;
                // Example: a Bacterial Severe pack followed by a Viral Mild pack gives the label
                // Viral with severity Severe.
                maxSeverity = MaxSeverity(maxSeverity, tracker.severity);
            }
        }

        // All fish vaccinated and none sick: fish are protected (a vaccine does not cure a disease)
        if (!needsVaccination && !hasNutritional && selectedDisease == DiseaseType.None)
        {
            result.type = DiagnosisType.AllOk;
            result.severity = DiagnosisSeverity.Mild;
            result.recommendation = "Fish are vaccinated and protected against diseases.";
            return result;
        }

        // Reached when no fish are sick but at least one tracker is unvaccinated.
        if (selectedDisease == DiseaseType.None)
        {
            result.type = DiagnosisType.AllOk;
            result.severity = DiagnosisSeverity.Mild;
            result.recommendation = "No issues detected. Fish are healthy.";
            return result;
        }

        result.type = ConvertDisease(selectedDisease);
        result.severity = ConvertSeverity(maxSeverity);
        result.recommendation = GetRecommendation(result.type);

        return result;
    }

    static DiseaseSeverity MaxSeverity(
        DiseaseSeverity a,
        DiseaseSeverity b
    )
    {
        // This compares by the enum's underlying integers, so it depends on the severities being
        // declared in rising order.
        return (DiseaseSeverity)Mathf.Max((int)a, (int)b);
    }

    static DiagnosisType ConvertDisease(DiseaseType disease)
    {
        switch (disease)
        {
            case DiseaseType.Bacterial:
                return DiagnosisType.Bacterial;
            case DiseaseType.Parasitic:
                return DiagnosisType.Parasitic;
            case DiseaseType.Viral:
                return DiagnosisType.Viral;
            case DiseaseType.Nutritional:
                return DiagnosisType.Nutritional;
            default:
                // None and any values not listed above map to AllOk.
                return DiagnosisType.AllOk;
        }
    }

    static DiagnosisSeverity ConvertSeverity(
        DiseaseSeverity severity
    )
    {
        switch (severity)
        {
            case DiseaseSeverity.Mild:
                return DiagnosisSeverity.Mild;
            case DiseaseSeverity.Moderate:
                return DiagnosisSeverity.Moderate;
            case DiseaseSeverity.Severe:
                return DiagnosisSeverity.Severe;
            default:
                return DiagnosisSeverity.Mild;
        }
    }

    static string GetRecommendation(DiagnosisType type)
    {
        // Bacterial and Parasitic share the same text. Any value not listed falls through to the
        // fallback message.
        switch (type)
        {
            case DiagnosisType.Bacterial:
                return
                    "Recommended treatment:\n" +
                    "• Install Tarpaulin\n" +
                    "• Hydrogen Peroxide Bath";

            case DiagnosisType.Parasitic:
                return
                    "Recommended treatment:\n" +
                    "• Install Tarpaulin\n" +
                    "• Hydrogen Peroxide Bath";

            case DiagnosisType.Viral:
                return
                    "Recommended treatment:\n" +
                    "• Install Tarpaulin\n" +
                    "• Formalin Bath";

            case DiagnosisType.Nutritional:
                return
                    "Recommended action:\n" +
                    "• Improve feed quality\n" +
                    "• Increase feeding consistency";

            case DiagnosisType.AllOk:
                return "No action required.\nFish health is normal.";
        }

        return "No recommendation available.";
    }
}

public class DiagnosisResult
{
    public Building lab;
    public Building cage;
    public DiagnosisType type;
    public DiagnosisSeverity severity;
    public string recommendation;
    public List<DiseaseTracker> targets;
}
