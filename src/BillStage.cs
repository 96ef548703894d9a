/// <summary>
/// Declared order gives Normal 0, Increased 1 and FinalWarning 2.
/// </summary>
public enum BillStage
{
    Normal,
    Increased,
    FinalWarning
}
