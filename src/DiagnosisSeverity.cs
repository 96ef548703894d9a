/// <summary>
/// Three diagnosis severity levels; Mild, value 0, is the default.
/// </summary>
public enum DiagnosisSeverity
{
    Mild,
    Moderate,
    Severe
}
