/*
 * Singleton for the build-confirmation buttons. Build asks the grid currently active in
 * MultiGridManager to open its placement UI and hides the button canvas. Cancel resets all grids
 * after building and resets the active grid's mode.
 */
using SoulGames.EasyGridBuilderPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationBuildingButtons : MonoBehaviour
{
    public static ConfirmationBuildingButtons Instance;
    public MultiGridManager multiGridManager;
    public EasyGridBuilderPro activeGridSystem;

    public GameObject ParentCanvas;



    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        
    }
    void Start()
    {
       multiGridManager = FindFirstObjectByType<MultiGridManager>();
    }


    public void OnBuildButtonPressed()
    {
        // The active grid is read at press time, so a switch of grids between presses is followed.
        activeGridSystem = multiGridManager.activeGridSystem;
        activeGridSystem.GetComponent<EasyGridBuilderPro>().TriggerBuildablePlacementUI();
        ParentCanvas.SetActive(false);

    }

    public void OnCancelButtonPressed()
    {
        activeGridSystem = multiGridManager.activeGridSystem;
        MultiGridInputManager.Instance.ResetGridsAfterBuilding();
        activeGridSystem.GetComponent<EasyGridBuilderPro>().SetGridModeReset();

    }


    public void ActivateConfirmationButtons(bool isActivate)
    {
        ParentCanvas.SetActive(isActivate);
    }



}
