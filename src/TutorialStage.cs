using System.Collections.Generic;

/// <summary>
/// An ordered group of tutorial steps; TutorialManager plays the stages one after another.
/// </summary>
[System.Serializable]
public class TutorialStage
{
    public List<TutorialStep> steps = new List<TutorialStep>();
}
