/*
 * Holds a treatment's disease, length in days, and required items.
 */
using System.Collections.Generic;

public class TreatmentDefinition
{
    public DiagnosisType disease;
    public int durationDays;
    public List<TreatmentRequirement> requirements;
}
