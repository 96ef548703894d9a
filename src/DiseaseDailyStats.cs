/// <summary>
/// Per-day figures for one disease type and severity (see DiseaseBalance).
/// </summary>
public class DiseaseDailyStats
{
    public float mortalityRate;
    public float stressPerDay;
    public float growthLossPerDay;
    public int daysToNextStage;
}
