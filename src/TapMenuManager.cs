/*
 * Runs a tab menu of six panels. ActivatePanels shows the panel whose GameObject name equals the
 * given string and hides the rest. It then recolours each menu button's label, toggles its Focus
 * child and restarts the label's Play animation on the selected one. The other helpers hide all
 * six panels or all six button objects without touching the menu button visuals.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TapMenuManager : MonoBehaviour
{
    [Header("Panels")]
    public GameObject Panel1;
    [Header("Panels")]
    public GameObject Panel2;
    [Header("Panels")]
    public GameObject Panel3;
    [Header("Panels")]
    public GameObject Panel4;
    [Header("Panels")]
    public GameObject Panel5;
    [Header("Panels")]
    public GameObject Panel6;

    [Header("Buttons")]
    public GameObject Button1;
    [Header("Buttons")]
    public GameObject Button2;
    [Header("Buttons")]
    public GameObject Button3;
    [Header("Buttons")]
    public GameObject Button4;
    [Header("Buttons")]
    public GameObject Button5;
    [Header("Buttons")]
    public GameObject Button6;

    [Header("Menu Buttons")]
    public Button[] menuButtons;
    public Color normalTextColor;
    public Color selectedTextColor;

    [Header("Sound")]
    public AudioSource buttonClickSound;

    /// <summary>
    /// Opens the Panel
    /// Shuts down all other Panels
    /// </summary>

    public void ActivatePanels(string panelToBeActivated)
    {
        if (buttonClickSound != null)
        {
            buttonClickSound.Play();
        }

        Panel1.SetActive(panelToBeActivated.Equals(Panel1.name));
        Panel2.SetActive(panelToBeActivated.Equals(Panel2.name));
        Panel3.SetActive(panelToBeActivated.Equals(Panel3.name));
        Panel4.SetActive(panelToBeActivated.Equals(Panel4.name));
        Panel5.SetActive(panelToBeActivated.Equals(Panel5.name));
        Panel6.SetActive(panelToBeActivated.Equals(Panel6.name));

        // Update button visuals and restart per-button animations.
        UpdateButtonStates(panelToBeActivated);
    }
    /// <summary>
    /// Ensures all Tools Panel are Closed
    /// </summary>
    public void DeactivateAllPanels()
    {
        Panel1.SetActive(false);
        Panel2.SetActive(false);
        Panel3.SetActive(false);
        Panel4.SetActive(false);
        Panel5.SetActive(false);
        Panel6.SetActive(false);
    }
    /// <summary>
    /// Deactivates all Buttons
    /// </summary>
    public void DeactivateAlButtons()
    {
        // These are the six Button GameObjects, not the menuButtons array, whose visuals stay as
        // they are.
        Button1.SetActive(false);
        Button2.SetActive(false);
        Button3.SetActive(false);
        Button4.SetActive(false);
        Button5.SetActive(false);
        Button6.SetActive(false);
    }

    private void UpdateButtonStates(string activePanelName) //updates button state
    {
        foreach (Button menuButton in menuButtons)
        {
            TMP_Text buttonLabel = menuButton.GetComponentInChildren<TMP_Text>();
            // Transform.Find with a plain name searches only direct children, so a Focus object
            // nested deeper is not found.
            Transform focusObj = menuButton.transform.Find("Focus");
            // Selection is a substring test on the button name: a panel named Shop selects a
            // button named ShopButton, and a panel named Tab1 would also select a button named
            // Tab10.
            bool isSelected = menuButton.name.Contains(activePanelName);

            // Update text color
            if (buttonLabel != null)
            {
                buttonLabel.color = isSelected ? selectedTextColor : normalTextColor;
            }

            if (focusObj != null)
            {
                focusObj.gameObject.SetActive(isSelected);
            }


            // Retrigger the label animation on the selected button so it plays every time
            if (isSelected && buttonLabel != null)
            {
                Animator anim = buttonLabel.GetComponent<Animator>();
                if (anim != null)
                {
                    anim.ResetTrigger("Play");
                    anim.SetTrigger("Play");
                }
            }
        }
    }
}
