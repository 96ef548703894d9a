/*
 * Tutorial condition that is met once the flag named by flagKey is set in TutorialFlags.
 */
using UnityEngine;

[CreateAssetMenu(menuName="BAE/Tutorial/Conditions/Bool Flag")]
public class BoolFlagCondition : TutorialCondition
{
    public string flagKey;
    public override bool IsMet() => TutorialFlags.Get(flagKey);
}
