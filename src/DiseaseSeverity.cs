/// <summary>
/// Three disease severity levels; Mild, value 0, is the default.
/// </summary>
public enum DiseaseSeverity
{
    Mild,
    Moderate,
    Severe
}
