/// <summary>
/// InStorage comes first so that it is the default: a bought pack never has its state set.
/// </summary>
public enum FishState
{
    InStorage,
    InCage,
    Harvested,
    InPackaging,
    InFridge_PrePackaging,
    InFridge_PostPackaging,
    InMarket
}
