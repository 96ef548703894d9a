/*
 * Lets the player step through an inspector-set array of avatar sprites with previous and next
 * buttons, showing the chosen sprite and an "Avatar n/total" label. Every change of selection,
 * whether from the buttons or from other code, passes through SetAvatarId. SetAvatarId wraps the
 * id into range before RefreshUI redraws, so while sprites exist the stored id is always a valid
 * array index.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AvatarPickerUI : MonoBehaviour
{
    [SerializeField] private Sprite[] avatarSprites;
    [SerializeField] private Image avatarPreviewImage;
    [SerializeField] private TMP_Text avatarIndexLabel;
    [SerializeField] private Button previousButton;
    [SerializeField] private Button nextButton;

    private int currentAvatarId;

    public int CurrentAvatarId => currentAvatarId;
    public int AvatarCount => avatarSprites != null ? avatarSprites.Length : 0;

    /// <summary>
    /// Because the listeners are added in Awake and removed in OnDestroy, they stay attached while
    /// the object is disabled.
    /// </summary>
    private void Awake()
    {
        if (previousButton != null)
        {
            previousButton.onClick.AddListener(SelectPrevious);
        }

        if (nextButton != null)
        {
            nextButton.onClick.AddListener(SelectNext);
        }
    }

    private void OnDestroy()
    {
        if (previousButton != null)
        {
            previousButton.onClick.RemoveListener(SelectPrevious);
        }

        if (nextButton != null)
        {
            nextButton.onClick.RemoveListener(SelectNext);
        }
    }

    public void SetAvatarId(int avatarId)
    {
        // With no sprites, the id is forced to 0 and RefreshUI shows the empty state instead of
        // indexing the array.
        if (AvatarCount <= 0)
        {
            currentAvatarId = 0;
            RefreshUI();
            return;
        }

        currentAvatarId = WrapIndex(avatarId, AvatarCount);
        RefreshUI();
    }

    public void SelectPrevious()
    {
        SetAvatarId(currentAvatarId - 1);
    }

    public void SelectNext()
    {
        SetAvatarId(currentAvatarId + 1);
    }

    private void RefreshUI()
    {
        if (avatarPreviewImage != null)
        {
            if (AvatarCount > 0)
            {
                avatarPreviewImage.sprite = avatarSprites[currentAvatarId];
                avatarPreviewImage.enabled = true;
            }
            else
            {
                avatarPreviewImage.sprite = null;
                avatarPreviewImage.enabled = false;
            }
        }

        if (avatarIndexLabel != null)
        {
            if (AvatarCount > 0)
            {
                avatarIndexLabel.text = $"Avatar {currentAvatarId + 1}/{AvatarCount}";
            }
            else
            {
                avatarIndexLabel.text = "No avatars";
            }
        }
    }

    private static int WrapIndex(int value, int length)
    {
        if (length <= 0) return 0;
        // C# % keeps the dividend's sign, so a negative remainder is shifted up. With 5 avatars,
        // -1 becomes 4 and 5 becomes 0, so previous from the first avatar and next from the last
        // both wrap around.
        int normalized = value % length;
        if (normalized < 0) normalized += length;
        return normalized;
    }
}
