/// <summary>
/// Building kinds; the default value 0 is Cage, not NoAssigned.
/// </summary>
public enum BuildingCategory
{
    Cage,
    RAS,
    Office,
    PackagingUnit,
    Fridge,
    Storage,
    Laboratory,
    Other,
    NoAssigned,
    PrivateDock
}
