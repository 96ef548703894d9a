/// <summary>
/// Each value is the shift's length in hours: PersonnelData adds it to the start hour.
/// </summary>
public enum WorkShiftDuration
{
    None = 0,
    Hours6 = 6,
    Hours8 = 8,
    Hours10 = 10
}
