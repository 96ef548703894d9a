/// <summary>
/// Item states; Assigned, value 0, is the default, not InStorage.
/// </summary>
public enum ItemState
{
    Assigned,
    InStorage
}
