/// <summary>
/// Staff states; Assigned, value 0, is the default, not Available.
/// </summary>
public enum PersonnelState
{
    Assigned,
    Available
}
