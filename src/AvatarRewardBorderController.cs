/*
 * Swaps a border graphic between blue, purple and gold to match the reward category held by
 * BackendRewardFlagService. While enabled, it listens to both service events. It also applies the
 * current category as soon as it is enabled, so a border enabled after a change still matches.
 * Every assigned target among the three optional ones receives the same choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarRewardBorderController : MonoBehaviour
{
    [Header("Optional targets (use one or more)")]
    [SerializeField] private RawImage rawImageTarget;
    [SerializeField] private Image imageTarget;
    [SerializeField] private Renderer rendererTarget;

    [Header("Border visuals")]
    [SerializeField] private Texture blueBorderTexture;
    [SerializeField] private Texture purpleBorderTexture;
    [SerializeField] private Texture goldBorderTexture;

    [SerializeField] private Sprite blueBorderSprite;
    [SerializeField] private Sprite purpleBorderSprite;
    [SerializeField] private Sprite goldBorderSprite;

    private void OnEnable()
    {
        BackendRewardFlagService.OnRewardCategoryChanged += HandleRewardChanged;
        BackendRewardFlagService.OnRewardFlagChanged += HandleRewardFlagChanged;
        ApplyBorder(BackendRewardFlagService.CurrentRewardCategory);
    }

    private void OnDisable()
    {
        BackendRewardFlagService.OnRewardCategoryChanged -= HandleRewardChanged;
        BackendRewardFlagService.OnRewardFlagChanged -= HandleRewardFlagChanged;
    }

    private void HandleRewardChanged(RewardCategory category)
    {
        ApplyBorder(category);
    }

    /// <summary>
    /// The flag arguments are ignored; the current category is read again from the service.
    /// </summary>
    private void HandleRewardFlagChanged(bool hasFetched, bool enabled)
    {
        ApplyBorder(BackendRewardFlagService.CurrentRewardCategory);
    }

    private void ApplyBorder(RewardCategory category)
    {
        // Blue is the fallback: a category below Purple, or a missing purple or gold asset, leaves
        // the blue texture or sprite in place. The comparisons use the enum's order, so any value
        // at or above Gold counts as gold.
        Texture targetTexture = blueBorderTexture;
        Sprite targetSprite = blueBorderSprite;

        if (category >= RewardCategory.Gold)
        {
            targetTexture = goldBorderTexture != null ? goldBorderTexture : targetTexture;
            targetSprite = goldBorderSprite != null ? goldBorderSprite : targetSprite;
        }
        else if (category >= RewardCategory.Purple)
        {
            targetTexture = purpleBorderTexture != null ? purpleBorderTexture : targetTexture;
            targetSprite = purpleBorderSprite != null ? purpleBorderSprite : targetSprite;
        }

        if (rawImageTarget != null)
        {
            rawImageTarget.texture = targetTexture;
        }

        // The sprite is written only when one was resolved, so with no blue sprite assigned the
        // Image keeps its current sprite. The RawImage above can receive null.
        if (imageTarget != null && targetSprite != null)
        {
            imageTarget.sprite = targetSprite;
        }

        // Reading Renderer.material gives this renderer its own material instance, so the texture
        // change does not reach other renderers sharing that material.
        if (rendererTarget != null && rendererTarget.material != null)
        {
            rendererTarget.material.mainTexture = targetTexture;
        }
    }
}
