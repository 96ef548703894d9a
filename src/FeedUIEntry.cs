/*
 * Drives one row of the feed-assignment UI. Setup binds a FeedAssignment and its Building, and
 * then Refresh shows the stock, derives the daily slider range from the target fish's optimal
 * ration, and writes a corrected daily amount back into the assignment. Player moves of the slider
 * go through SetDailyFeedAmount, which accepts them only when the building has personnel and no
 * auto feeder. The row re-runs Refresh on each day change through a flag-guarded GameTimeManager
 * subscription, and the remove button detaches the assignment from the building or RAS sub-cage
 * before asking FishUIPanelController to rebuild the feed panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// FeedUIEntry controls a single feed assignment inside the Assign Feed UI.
/// Handles:
/// - Feed type name
/// - Feed description
/// - Feed remaining quantity
/// - Daily feed amount slider
/// - Optimal feed range display
/// - Optimal pin marker on the slider
/// - Removing the feed assignment
/// </summary>
public class FeedUIEntry : MonoBehaviour
{
    [Header("📝 UI Elements")]
    public TextMeshProUGUI feedNameText;
    public TextMeshProUGUI feedInfoText;
    public TextMeshProUGUI totalAmountText;
    public TextMeshProUGUI dailyAmountText;
    public TextMeshProUGUI optimalRangeText; // Displays optimal daily feed amount
    public Slider remainingQuantitySlider;
    public Slider dailyAmountSlider;
    /// <summary>
    /// Small UI image that visually marks the optimal daily feed amount
    /// on the dailyAmountSlider.
    /// </summary>
    [Header("📍 Optimal Marker")]
    public Image optimalPinImage;

    public Button removeFeedButton;

    private FeedAssignment feedAssignment;
    private Building targetBuilding;
    /// <summary>
    /// Tracks the OnDayChanged subscription so that Setup and OnEnable, which both subscribe, never
    /// add the handler twice.
    /// </summary>
    private bool dayEventSubscribed;

    /// <summary>
    /// Called when a feed assignment UI entry is created.
    /// </summary>
    public void Setup(FeedAssignment assignment, Building building)
    {
        // Without a feed reference the row stays unbound, and every later callback returns early
        // on the null assignment.
        if (assignment == null || assignment.feedReference == null)
            return;

        feedAssignment = assignment;
        targetBuilding = building;

        // Basic feed info
        feedNameText.text = feedAssignment.feedReference.feedName;
        feedInfoText.text = feedAssignment.feedReference.description;

        // Slider listeners
        dailyAmountSlider.onValueChanged.RemoveAllListeners();
        // Clearing the listeners first keeps a reused entry from also calling an older handler.
        dailyAmountSlider.onValueChanged.AddListener(SetDailyFeedAmount);
        if (removeFeedButton != null)
        {
            removeFeedButton.onClick.RemoveAllListeners();
            removeFeedButton.onClick.AddListener(RemoveAssignedFeed);
        }

        SubscribeDayChanged();

        // First refresh after setup
        Refresh();
    }

    private void OnEnable()
    {
        SubscribeDayChanged();
    }

    private void OnDisable()
    {
        UnsubscribeDayChanged();
    }

    private void OnDestroy()
    {
        UnsubscribeDayChanged();
    }

    /// <summary>
    /// Updates displayed feed info and slider ranges based on the current assignment.
    /// </summary>
    public void Refresh()
    {
        if (feedAssignment == null || feedAssignment.feedReference == null)
            return;

        // Missing sliders leave the row unusable, so it also stops listening for day changes.
        if (remainingQuantitySlider == null || dailyAmountSlider == null)
        {
            UnsubscribeDayChanged();
            return;
        }

        // Remaining quantity slider
        FeedData feed = feedAssignment.feedReference;
        // The max is floored at 1 so that a zero total still gives the slider a valid range.
        remainingQuantitySlider.maxValue = Mathf.Max(1, feed.totalQuantity);
        remainingQuantitySlider.value = feed.currentQuantity;

        // Optimal feed
        float optimalFeed = 0f;
        FishPackSimulator targetFish = ResolveTargetFish();
        if (targetFish != null)
        {
            optimalFeed = targetFish.GetOptimalDailyFeedKg();
        }
        // The daily range goes up to three times the optimal ration but never above the stock.
        // With 500 kg left and an optimal 200 kg, the max is min(500, 600) = 500. With no fish
        // found, the optimal is 0 and the max falls back to 1.
        float sliderMax = Mathf.Min(feed.currentQuantity, optimalFeed * 3f);
        sliderMax = Mathf.Max(1f, sliderMax);                   // prevent 0 max
        dailyAmountSlider.maxValue = sliderMax;

        bool hasAssignedWorker = targetBuilding != null && targetBuilding.HasAssignedPersonnel();
        bool autoFeederInstalled = HasAutoFeeder();

        // Refresh changes the model, not just the view: an auto feeder forces the daily amount to
        // the rounded optimal. SetValueWithoutNotify keeps these writes from re-entering
        // SetDailyFeedAmount.
        if (autoFeederInstalled)
        {
            feedAssignment.dailyFeedAmount = Mathf.RoundToInt(optimalFeed);
            dailyAmountSlider.SetValueWithoutNotify(feedAssignment.dailyFeedAmount);
            dailyAmountSlider.interactable = false;
            dailyAmountText.text = $"Daily amount: {feedAssignment.dailyFeedAmount:N0} kg (AutoFeeder)";
        }
        else
        {
            dailyAmountSlider.interactable = hasAssignedWorker;
            // Without an auto feeder, the stored amount is clamped into the new range, so 800 with
            // a max of 500 becomes 500. With no worker, it is then reset to 0.
            feedAssignment.dailyFeedAmount = Mathf.RoundToInt(Mathf.Clamp(
                feedAssignment.dailyFeedAmount, 0f, sliderMax));
            dailyAmountSlider.SetValueWithoutNotify(feedAssignment.dailyFeedAmount);

            if (hasAssignedWorker)
            {
                dailyAmountText.text = $"Daily amount: {feedAssignment.dailyFeedAmount:N0} kg";
            }
            else
            {
                feedAssignment.dailyFeedAmount = 0;
                dailyAmountSlider.SetValueWithoutNotify(0f);
                dailyAmountText.text = "Daily amount: 0 kg (No worker)";
            }
        }

        // Total amount label
        if (totalAmountText != null)
        {
            totalAmountText.text = $"Total amount: {feed.currentQuantity:N0} kg";
        }

        UpdateOptimalFeedText(optimalFeed);
        UpdateOptimalPin(optimalFeed, sliderMax);
    }

    private void SetDailyFeedAmount(float value)
    {
        if (feedAssignment == null || feedAssignment.feedReference == null)
            return;

        // Rejected moves re-run Refresh, which snaps the slider back to the amount the rules
        // allow.
        if (HasAutoFeeder())
        {
            Refresh();
            return;
        }

        if (targetBuilding == null || !targetBuilding.HasAssignedPersonnel())
        {
            Refresh();
            return;
        }

        // Unlike Refresh, this path does no clamping, because the slider's own range already
        // bounds the value.
        feedAssignment.dailyFeedAmount = Mathf.RoundToInt(value);

        dailyAmountText.text =
            $"Daily amount: {feedAssignment.dailyFeedAmount:N0} kg";

        // Also update label + optimal text after player changes slider
        float optimalFeed = 0f;
        FishPackSimulator targetFish = ResolveTargetFish();
        if (targetFish != null)
        {
            optimalFeed = targetFish.GetOptimalDailyFeedKg();
        }

        UpdateOptimalFeedText(optimalFeed);
        // Uses the range last set by Refresh rather than working it out again.
        UpdateOptimalPin(optimalFeed, dailyAmountSlider.maxValue);
    }

    private bool HasAutoFeeder()
    {
        if (targetBuilding == null)
            return false;

        // RAS buildings count as auto-fed whatever BuildingCapabilities says.
        if (targetBuilding.buildingType == BuildingCategory.RAS)
            return true; // RAS always has AutoFeeder

        var capabilities = targetBuilding.GetComponent<BuildingCapabilities>();
        return capabilities != null && capabilities.autoFeedersInstalled;
    }

    private FishPackSimulator ResolveTargetFish()
    {
        if (targetBuilding == null)
            return null;

        // In a RAS, the fish is the one in the sub-cage holding this exact assignment object. With
        // no match, it falls back to the building's own fish.
        if (targetBuilding.buildingType == BuildingCategory.RAS && targetBuilding.rasSubCages != null)
        {
            foreach (var subCage in targetBuilding.rasSubCages)
            {
                if (subCage != null && ReferenceEquals(subCage.feedAssignment, feedAssignment))
                {
                    return subCage.assignedFish;
                }
            }
        }

        return targetBuilding.assignedFish;
    }

    private void SubscribeDayChanged()
    {
        if (dayEventSubscribed)
            return;

        // With no GameTimeManager yet, the flag stays false, so a later Setup or OnEnable can try
        // again.
        if (GameTimeManager.Instance == null)
            return;

        GameTimeManager.Instance.OnDayChanged += OnDayChanged;
        dayEventSubscribed = true;
    }

    private void UnsubscribeDayChanged()
    {
        if (!dayEventSubscribed)
            return;

        if (GameTimeManager.Instance != null)
        {
            GameTimeManager.Instance.OnDayChanged -= OnDayChanged;
        }

        // The flag is cleared even when the manager is gone, so a re-enable subscribes afresh.
        dayEventSubscribed = false;
    }

    private void OnDayChanged()
    {
        // Unity's overloaded == makes this true for a destroyed component, so a handler still on
        // the event removes itself instead of touching dead UI.
        if (this == null || !isActiveAndEnabled)
        {
            UnsubscribeDayChanged();
            return;
        }

        Refresh();
    }

    private void UpdateOptimalFeedText(float optimalFeed)
    {
        if (optimalRangeText == null)
            return;

        // Shows a band of ±20%: an optimal 200 kg reads 160 – 240 kg/day.
        float minRange = optimalFeed * 0.8f;
        float maxRange = optimalFeed * 1.2f;
        optimalRangeText.text = $"Optimal: {minRange:N0} – {maxRange:N0} kg/day";
        optimalRangeText.color = new Color(1.0f, 0.85f, 0.4f);
    }

    private void UpdateOptimalPin(float optimalFeed, float sliderMax)
    {
        if (optimalPinImage == null || dailyAmountSlider == null)
            return;

        // Normalized position of the optimal feed amount along the slider range.
        float normalized = Mathf.Clamp01(optimalFeed / Mathf.Max(1f, sliderMax));

        RectTransform sliderRect = dailyAmountSlider.GetComponent<RectTransform>();
        RectTransform handleRect = dailyAmountSlider.handleRect;
        RectTransform pinRect    = optimalPinImage.rectTransform;

        float sliderWidth = sliderRect.rect.width;
        float handleWidth = handleRect != null ? handleRect.rect.width : 0f;

        // Slider fill area width (leaving padding on both sides for the handle)
        float fillableWidth = sliderWidth - handleWidth;

        // Position the pin horizontally along the slider.
        Vector2 pos = pinRect.anchoredPosition;
        // The handle's width is taken off so the pin follows the handle's travel. A 300-wide
        // slider with a 20-wide handle leaves 280, and an optimal 200 on a max of 500 gives 0.4,
        // which puts the pin at -140 + 112 = -28.
        pos.x = -fillableWidth * 0.5f + fillableWidth * normalized;
        pinRect.anchoredPosition = pos;

        // Make the pin sit along the bottom edge of the slider track.
        pinRect.anchorMin = new Vector2(0.5f, 0f);
        // Anchoring to the bottom centre makes the x offset above count from the middle of the
        // parent's width.
        pinRect.anchorMax = new Vector2(0.5f, 0f);
        pinRect.pivot     = new Vector2(0.5f, 0f);

        // Ensure pin is rendered above the track.
        pinRect.SetAsLastSibling();

        // Simple visual treatment for an optimal marker.
        optimalPinImage.color = new Color(1.0f, 0.9f, 0.3f);
    }

    private void RemoveAssignedFeed()
    {
        if (targetBuilding == null || feedAssignment == null)
            return;

        // Only the first sub-cage holding this exact object is cleared. For other buildings, the
        // assignment is dropped only if it is still the building's own.
        if (targetBuilding.buildingType == BuildingCategory.RAS && targetBuilding.rasSubCages != null)
        {
            foreach (var subCage in targetBuilding.rasSubCages)
            {
                if (subCage != null && ReferenceEquals(subCage.feedAssignment, feedAssignment))
                {
                    subCage.feedAssignment = null;
                    break;
                }
            }
        }
        else if (ReferenceEquals(targetBuilding.feedAssignment, feedAssignment))
        {
            targetBuilding.feedAssignment = null;
        }

        // The panel controller is asked to rebuild the feed panel after the change.
        FishUIPanelController.Instance?.RefreshFeedPanelForSelectedBuilding();
    }
}
