/*
 * Makes the buy button non-interactable, doing nothing if none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableAfterHire : MonoBehaviour
{
    public Button buyButton;

    public void Disable()
    {
        if (buyButton != null)
        {
            buyButton.interactable = false;
        }
    }
}
