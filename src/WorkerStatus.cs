/// <summary>
/// A worker's status; Working, value 0, is the default.
/// </summary>
public enum WorkerStatus
{
    Working,
    Resting
}
