/*
 * Fills one slot row with an icon, a name and an amount, colored green when there is enough and
 * red otherwise. Setup builds the "owned / required" text itself, while SetupFormatted takes
 * ready-made text and an enough flag from the caller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TreatmentSlotUI : MonoBehaviour
{
    public Image icon;
    public TMP_Text nameText;
    public TMP_Text amountText;

    public void Setup(Sprite sprite, string displayName, int owned, int required)
    {
        icon.sprite = sprite;
        nameText.text = displayName;
        amountText.text = $"{owned} / {required}";
        // Green includes the exact match, so 3 / 3 shows green and 2 / 3 red.
        amountText.color = owned >= required ? Color.green : Color.red;
    }

    public void SetupFormatted(Sprite sprite, string displayName, string amountDisplay, bool hasEnough)
    {
        icon.sprite = sprite;
        nameText.text = displayName;
        amountText.text = amountDisplay;
        amountText.color = hasEnough ? Color.green : Color.red;
    }
}
