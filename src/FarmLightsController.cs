using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Boolean spotlight system: once purchased, lights stay on for the rest of the playthrough.
/// Power outages can dim them temporarily.
/// </summary>
public class FarmLightsController : MonoBehaviour
{
    /// <summary>
    /// Lights are a one-time purchase; being on also depends on there being no power outage.
    /// </summary>
    public static FarmLightsController Instance { get; private set; }

    [Header("Scene reference (can be disabled at start)")]
    public GameObject lightsRig;

    /// <summary>
    /// Used only to refund a repeated purchase in Activate; no charge happens here.
    /// </summary>
    [SerializeField] private int purchaseCost = 1800;

    [Header("Optional UI")]
    [SerializeField] private Button[] buyButtons;

    [SerializeField] private bool purchased;

    public bool IsPurchased => purchased;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            // Return so the duplicate does not touch the rig or buttons before it is destroyed.
            Destroy(gameObject);
            return;
        }

        if (lightsRig != null)
            lightsRig.SetActive(purchased);

        RefreshBuyButtonState();
    }

    private void OnEnable()
    {
        RefreshBuyButtonState();
    }

    public void Activate()
    {
        // Refunds purchaseCost when already installed, so a second purchase costs nothing.
        if (purchased)
        {
            RefreshBuyButtonState();
            if (PlayerManager.Instance != null && purchaseCost > 0)
                PlayerManager.Instance.AddMoney(purchaseCost);
            PromptsManager.Instance?.CreateNewPrompt("Farm spotlights are already installed.");
            return;
        }

        purchased = true;

        if (lightsRig != null)
            lightsRig.SetActive(true);

        RefreshBuyButtonState();
        PromptsManager.Instance?.CreateNewPrompt("Farm spotlights installed.");
    }

    /// <summary>
    /// Lights are "visible" when purchased and power is currently on (not in an outage).
    /// </summary>
    public bool IsLightingOn()
    {
        if (!purchased) return false;
        // A missing PowerManager counts as no outage.
        if (PowerManager.Instance != null && PowerManager.Instance.IsOutageActive)
            return false;
        return true;
    }

    private void RefreshBuyButtonState()
    {
        bool shouldBeInteractable = !purchased;

        if (buyButtons != null)
        {
            foreach (var btn in buyButtons)
            {
                if (btn != null)
                    btn.interactable = shouldBeInteractable;
            }
        }

        // Only force-disable if we actually bought it AND there's an active selection
        if (!shouldBeInteractable && EventSystem.current != null)
        {
            var selected = EventSystem.current.currentSelectedGameObject;
            if (selected != null)
            {
                var selectedBtn = selected.GetComponent<Button>();
                if (selectedBtn != null)
                    selectedBtn.interactable = false;
            }
        }
    }
}
