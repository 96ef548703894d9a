/// <summary>
/// Kinds of game event; OilSpill, value 0, is the default.
/// </summary>
public enum GameEventType
{
    OilSpill,
    PredatorAttack,
    Storm,
    PowerShortage
}
