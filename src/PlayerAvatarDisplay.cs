using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the player's current avatar and username; refreshed on enable and after a profile change.
/// </summary>
public class PlayerAvatarDisplay : MonoBehaviour
{
    [Header("Avatar")]
    // The same sprites, in the same order, as the AvatarPickerUI, so an avatar id picks the same one.
    [SerializeField] private Sprite[] avatarSprites;
    [SerializeField] private Image avatarImage;

    [Header("Name")]
    [SerializeField] private TMP_Text usernameText;

    private void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        PlayerIdentity.Initialize();

        if (avatarImage != null && avatarSprites != null && avatarSprites.Length > 0)
        {
            // The id wraps like the picker's, so an id beyond the list still shows a sprite.
            avatarImage.sprite = avatarSprites[PlayerIdentity.AvatarId % avatarSprites.Length];
        }

        if (usernameText != null)
        {
            usernameText.text = PlayerIdentity.Username;
        }
    }
}
