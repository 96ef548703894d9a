/// <summary>
/// Its only member is the default of TutorialStep.lockMode.
/// </summary>
public enum TutorialLockMode
{
    BlockAllUIExceptHole
}
