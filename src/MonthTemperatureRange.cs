/// <summary>
/// A struct, so a failed List.Find returns month 0, which GameTimeManager reads as not found.
/// </summary>
[System.Serializable]
public struct MonthTemperatureRange
{
    public int month;
    public float minTemp;
    public float maxTemp;
}
