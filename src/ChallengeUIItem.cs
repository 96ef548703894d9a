/*
 * Shows one challenge on a card and lets the player claim it. Setup stores the challenge and wires
 * the button, and UpdateState maps its completed and claimed flags to the slider value, the
 * button's interactable state and its label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChallengeUIItem : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text titleText;
    public TMP_Text promptText;
    public Slider progressSlider;
    public TMP_Text rewardText;
    public Button claimButton;
    public TMP_Text claimButtonText;

    private Challenge data;

    public void Setup(Challenge c)
    {
        data = c;

        titleText.text = c.title;
        promptText.text = c.prompt;
        // Shows the amount followed by the enum name, for example "10000 Coins".
        rewardText.text = $"{c.rewardAmount} {c.rewardType}";

        // Clearing first keeps a card that is set up twice from calling ClaimReward twice per
        // click.
        claimButton.onClick.RemoveAllListeners();
        claimButton.onClick.AddListener(() =>
        {
            ChallengeManager.Instance.ClaimReward(c);
            UpdateState();
        });

        UpdateState();
    }

    public void UpdateState()
    {
        progressSlider.value = data.Progress;

        if (data.isClaimed)
        {
            claimButton.interactable = false;
            claimButtonText.text = "Completed";
        }
        else if (data.isCompleted)
        {
            claimButton.interactable = true;
            claimButtonText.text = "Claim Reward";
        }
        else
        {
            claimButton.interactable = false;
            claimButtonText.text = "Incomplete";
        }
    }
}
