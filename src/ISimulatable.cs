/// <summary>
/// A system that GameTimeManager advances once per in-game day.
/// </summary>
public interface ISimulatable
{
    void SimulateDay();
}
