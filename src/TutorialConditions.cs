/*
 * Base type for tutorial conditions polled by steps, plus a condition that needs every listed flag
 * to be set.
 */
using UnityEngine;

public abstract class TutorialCondition : ScriptableObject
{
    public abstract bool IsMet();
}

[CreateAssetMenu(menuName="BAE/Tutorial/Conditions/All Flags")]
public class AllFlagsCondition : TutorialCondition
{
    public string[] flags;
    public override bool IsMet()
    {
        // A null or empty list counts as not met, rather than vacuously true.
        if (flags == null || flags.Length == 0) return false;
        foreach (var f in flags) if (!TutorialFlags.Get(f)) return false;
        return true;
    }
}
