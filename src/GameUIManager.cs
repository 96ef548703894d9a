/*
 * Switches the game's full-screen menu panels so that each Open call leaves only its own panel
 * showing, and keeps UIBlockerManager in step with them. Each Open method first runs
 * CloseAllPanels, which hides every panel and calls Unblock repeatedly. It then calls Block and
 * shows its panel, while each Close method hides its panel and calls Unblock. Opening the shop
 * also clears grid placement, the confirm/cancel row and the camera's building mode, then
 * refreshes the buy buttons. The bills alert dot is refreshed whenever the bills panel opens or
 * closes.
 */
using System.Linq;
using SoulGames.EasyGridBuilderPro;
using UnityEngine;
using UnityEngine.UI;

public class GameUIManager : MonoBehaviour
{
    /// <summary>
    /// Assigned by the first copy to run Awake; later copies destroy their own GameObject, so other
    /// scripts reach this one through Instance.
    /// </summary>
    public static GameUIManager Instance;

    [Header("?? UI Panels")]
    public GameObject shopPanel;
    public GameObject wikiPanel;
    public GameObject GuidePanel;
    public GameObject marketPanel;
    public GameObject settingsPanel;
    public GameObject personelPanel;
    public GameObject billsPanel;
    public GameObject challengesPanel;
    public Button ItemsTabButtonShop;
    public FishStoreManager fishStoreManager;

    [Header("?? Bills Alert")]
    public GameObject billsAlertDot;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroy targets the whole GameObject, so any other components on a duplicate's
            // object are removed with it.
            Destroy(gameObject);
        }
    }

    public void OpenShopUI()
    {
        // Reset any active grid placement / moving state before opening the shop.
        if (MultiGridInputManager.Instance != null)
        {
            MultiGridInputManager.Instance.ResetGridsAfterBuilding();
        }

        // Close any open confirm/cancel row before entering the shop.
        ConfirmationBuildingButtons.Instance?.ActivateConfirmationButtons(false);

        // Take the camera out of building mode.
        var camCtrl = FindFirstObjectByType<MobileCameraController>();
        camCtrl?.SetBuildingMode(false);

        CloseAllPanels();
        UIBlockerManager.Instance.Block();
        shopPanel?.SetActive(true);

        // Manually refresh buy buttons
        if (fishStoreManager != null)
        {
            // The Items tab is usable only when a Storage building exists; when fishStoreManager
            // is unassigned this whole step is skipped and the tab keeps whatever interactable
            // state it had.
            bool hasStorage = BuildingManager.Instance && BuildingManager.Instance.HasBuildingOfType(BuildingCategory.Storage);
            ItemsTabButtonShop.interactable = hasStorage;

            fishStoreManager.RefreshBuyButtons();
            Debug.Log("?? FishStoreManager manually refreshed from GameUIManager");
        }
        else
        {
            Debug.LogWarning("?? fishStoreManager not assigned.");
        }
    }

    public void CloseShopUI()
    {
        shopPanel?.SetActive(false);
        UIBlockerManager.Instance.Unblock();
    }

    public void OpenWikiUI()
    {
        // Block comes after CloseAllPanels, whose Unblock calls would otherwise release it.
        CloseAllPanels();
        UIBlockerManager.Instance.Block();
        wikiPanel?.SetActive(true);
    }

    public void CloseWikiUI()
    {
        wikiPanel?.SetActive(false);
        UIBlockerManager.Instance.Unblock();
    }

    public void OpenMarketUI()
    {
        CloseAllPanels();
        UIBlockerManager.Instance.Block();
        marketPanel?.SetActive(true);
    }
    public void OpenPersonelUI()
    {
        CloseAllPanels();
        UIBlockerManager.Instance.Block();
        personelPanel?.SetActive(true);
    }

    public void ClosePersonelUI()
    {
        personelPanel?.SetActive(false);
        UIBlockerManager.Instance.Unblock();
    }

    // ???????????????????????? BILLS PANEL ????????????????????????????????

    public void OpenBillslUI()
    {
        CloseAllPanels();
        UIBlockerManager.Instance.Block();
        billsPanel?.SetActive(true);
        RefreshBillsAlert();
    }

    public void CloseBillslUI()
    {
        billsPanel?.SetActive(false);
        UIBlockerManager.Instance.Unblock();
        RefreshBillsAlert();
    }

    // ???????????????????????? CHALLENGES PANEL ?????????????????????????????

    public void OpenChallengeslUI()
    {
        CloseAllPanels();
        UIBlockerManager.Instance.Block();
        challengesPanel?.SetActive(true);
    }

    public void CloseChallengeslUI()
    {
        challengesPanel?.SetActive(false);
        UIBlockerManager.Instance.Unblock();
    }

    public void CloseMarketUI()
    {
        marketPanel?.SetActive(false);
        UIBlockerManager.Instance.Unblock();
    }
    public void OpenGuideUI()
    {
        CloseAllPanels();
        UIBlockerManager.Instance.Block();
        GuidePanel?.SetActive(true);
    }

    public void CloseGuideUI()
    {
        GuidePanel?.SetActive(false);
        UIBlockerManager.Instance.Unblock();
    }

    public void OpenSettingsUI()
    {
        CloseAllPanels();
        UIBlockerManager.Instance.Block();
        settingsPanel?.SetActive(true);
    }

    public void CloseSettingsUI()
    {
        settingsPanel?.SetActive(false);
        UIBlockerManager.Instance.Unblock();
    }

    /// <summary>
    /// Every panel is closed here, so the Open call that follows leaves only its own.
    /// </summary>
    public void CloseAllPanels()
    {
        // Each Close method below also calls Unblock, so one CloseAllPanels issues nine Unblock
        // calls in all, one here and one per panel, whether or not that panel was open.
        UIBlockerManager.Instance.Unblock();
        CloseShopUI();
        CloseWikiUI();
        CloseMarketUI();
        CloseGuideUI();
        CloseSettingsUI();
        ClosePersonelUI();
        // Closing bills also refreshes the alert dot, so every Open method updates it as a side
        // effect.
        CloseBillslUI();
        CloseChallengeslUI();
    }

    // ??????????????? BILLS ALERT HELPER ????????????????????????????????????

    public void RefreshBillsAlert()
    {
        // Without the dot or a BillingManager the method does nothing, leaving the dot in its last
        // state; otherwise the dot shows exactly when HasUnpaidBills is true.
        if (billsAlertDot == null || BillingManager.Instance == null) return;

        bool hasUnpaid = BillingManager.Instance.HasUnpaidBills();
        billsAlertDot.SetActive(hasUnpaid);
    }
}
