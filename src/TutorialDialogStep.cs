/*
 * Tutorial step that only displays: it forces the speech bubble on and highlights without x-ray.
 */
using UnityEngine;

[CreateAssetMenu(menuName="BAE/Tutorial/Dialog Step")]
public class TutorialDialogStep : TutorialStep
{
    public override void Begin(TutorialManager mgr)
    {
        ApplyStepUI(mgr, robotSpeaks: true);   // force bubble on
        ApplyHighlight(mgr, xRay:false);
    }
}
