/// <summary>
/// How a run ends; Win, value 0, is the default.
/// </summary>
public enum GameEndType
{
    Win,
    Lose,
    Quit
}
