/*
 * Scene singleton that runs the tutorial as a list of stages, each holding ordered steps, and
 * tracks one active step. EnterStep sets up the overlay and calls the step's Begin, Update calls
 * Tick each frame, and ExitStep calls End and clears the hole. Every transition runs ExitStep
 * before the indices change and EnterStep afterwards. The last step of the last stage shows a
 * lobby button in place of Next.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    public static TutorialManager Instance { get; private set; }

    [Header("Stages")]
    public List<TutorialStage> stages = new();

    [Header("UI")]
    public TutorialOverlayUI UI;

    [Header("End Tutorial Action")]
    public string lobbySceneName = "Lobby_Scene";    // Target scene name
  

    public bool IsRunning { get; private set; }
    [SerializeField] public bool autoStartOnPlay = false;

    /// <summary>
    /// Position inside stages; stepIndex indexes the current stage's steps.
    /// </summary>
    int stageIndex = 0;
    int stepIndex = 0;
    TutorialStep currentStep;

    void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
    }

    void Start()
    {
        // 1) Check the GameSession to decide if we actually start the tutorial.
        autoStartOnPlay =
            GameSession.Instance != null &&
            GameSession.Instance.isTutorialRun;

        if (autoStartOnPlay)
        {
            StartTutorial(0, 0);
        }
        else
        {
            // 2) If we do NOT start tutorial in this session,
            // make sure overlay UI is hidden so it doesn't show "Step 1" garbage.
            UI.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // currentStep is null between ExitStep and EnterStep, and after the tutorial stops.
        if (!IsRunning || currentStep == null) return;
        currentStep.Tick(this);
    }

    public void StartTutorial(int startStage = 0, int startStep = 0)
    {
        if (stages == null || stages.Count == 0 || UI == null)
        {
            return;
        }

        IsRunning  = true;

        // The stage is clamped here, but the step is only floored at 0. EnterStep then caps it to
        // the stage's step count. Example: StartTutorial(5, 9) with 3 stages, where the last stage
        // has 4 steps, gives stage 2, step 3.
        stageIndex = Mathf.Clamp(startStage, 0, stages.Count - 1);
        stepIndex  = Mathf.Max(0, startStep);

        EnterStep();
    }

    public void StopTutorial()
    {
        ExitStep();
        IsRunning = false;

        if (UI != null)
        {
            UI.ShowNextButton(true);
            UI.ShowLobbyButton(false);
            UI.SetLobbyAction(null);
            UI.Hide();
        }
    }

    public void NextStep()
    {
        CompleteCurrentStep();
    }
    public void JumpToStage(int newStageIndex, int newStepIndex = 0)
    {
        if (stages == null || stages.Count == 0) return;

        ExitStep();

        // Unlike StartTutorial, this restarts a stopped tutorial without checking UI.
        IsRunning = true;

        stageIndex = Mathf.Clamp(newStageIndex, 0, stages.Count - 1);
        stepIndex  = Mathf.Max(0, newStepIndex);

        EnterStep();
    }
    public void JumpToStep(int newStepIndex)
    {
        // Works only while running, and stays within the current stage.
        if (!IsRunning) return;
        ExitStep();
        stepIndex = Mathf.Max(0, newStepIndex);
        EnterStep();
    }

    public void CompleteCurrentStep()
    {
        if (!IsRunning) return;
        // Example: with stages of 2 and 3 steps, completing stage 0 step 1 moves to stage 1 step
        // 0. Completing stage 1 step 2 stops the tutorial.
        ExitStep();

        // advance step within the stage
        stepIndex++;

        // if we've gone past the end of this stage's steps
        if (stepIndex >= stages[stageIndex].steps.Count)
        {
            stageIndex++;
            stepIndex = 0;

            // If we've gone past the last stage, the tutorial is done
            if (stageIndex >= stages.Count)
            {
                StopTutorial();
                return;
            }
        }

        EnterStep();
    }

    void EnterStep()
    {
        var stage = stages[stageIndex];
        // A missing or empty stage stops the whole tutorial, even if later stages have steps.
        if (stage == null || stage.steps == null || stage.steps.Count == 0)
        {
            // avoid crashing if something's off; just end
            StopTutorial();
            return;
        }

        stepIndex = Mathf.Clamp(stepIndex, 0, stage.steps.Count - 1);
        currentStep = stage.steps[stepIndex];

        bool isLastStage = (stageIndex == stages.Count - 1);
        bool isLastStep  = (stepIndex == stage.steps.Count - 1);
        // True only on the final step overall; that step swaps Next for the lobby button.
        bool isTutorialFinishedStep = isLastStage && isLastStep;

        UI.Show();
        UI.ClearHole();

        // The Next button is rebound on every entry, so it always completes whichever step is
        // current.
        UI.SetNextAction(() => CompleteCurrentStep());
        UI.ShowNextButton(!isTutorialFinishedStep);

        UI.ShowLobbyButton(isTutorialFinishedStep);
        if (isTutorialFinishedStep)
        {
            UI.SetLobbyAction(() => GoToLobby());
        }
        else
        {
            UI.SetLobbyAction(null);
        }

        // Begin runs last, so a step can override the default overlay state set above.
        currentStep.Begin(this);
    }

    void ExitStep()
    {
        if (currentStep != null)
            currentStep.End(this);

        currentStep = null;

        if (UI != null)
        {
            // Click-through is reset before the next step's Begin, so no step inherits another
            // step's hole behaviour.
            UI.SetHoleClickThrough(null, false);
            UI.ClearHole();
        }
    }

    private void GoToLobby()
    {
        // Stop the tutorial & hide UI
        StopTutorial();

        // Load lobby scene
        UnityEngine.SceneManagement.SceneManager.LoadScene(lobbySceneName);
    }
}
