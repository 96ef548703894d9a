/*
 * Opens the player's profile or username popup from the lobby. It prefers a
 * FirstLaunchUsernamePanel and falls back to a plain panel GameObject. A missing reference is
 * looked up on demand and cached in its serialized field, so later calls reuse it.
 */
using UnityEngine;

public class LobbyUserPopupOpener : MonoBehaviour
{
    [Header("Optional direct refs")]
    [SerializeField] private FirstLaunchUsernamePanel firstLaunchUsernamePanel;
    [SerializeField] private GameObject popupPanelFallback;

    public void OpenUserPopup()
    {
        if (firstLaunchUsernamePanel == null)
        {
            // Inactive objects are included, so a panel that is currently hidden is still found.
            firstLaunchUsernamePanel = FindFirstObjectByType<FirstLaunchUsernamePanel>(FindObjectsInactive.Include);
        }

        if (firstLaunchUsernamePanel != null)
        {
            firstLaunchUsernamePanel.OpenPanelForEdit();
            return;
        }

        if (popupPanelFallback == null)
        {
            popupPanelFallback = FindPopupPanelByName();
        }

        if (popupPanelFallback != null)
        {
            popupPanelFallback.SetActive(true);
            Debug.Log("[LobbyUserPopupOpener] Opened popup fallback panel.");
            return;
        }

        Debug.LogWarning("[LobbyUserPopupOpener] Could not find profile popup panel.");
    }

    public void CloseUserPopup()
    {
        if (popupPanelFallback != null)
        {
            // Only the fallback panel is closed here; a FirstLaunchUsernamePanel opened by
            // OpenUserPopup is left as it is.
            popupPanelFallback.SetActive(false);
        }
    }

    private static GameObject FindPopupPanelByName()
    {
        // Fallback searches scene objects by common naming used for profile/username overlays.
        var all = Resources.FindObjectsOfTypeAll<Transform>();
        foreach (var t in all)
        {
            // FindObjectsOfTypeAll also returns prefab and asset objects; the valid-scene check
            // limits the search to objects in loaded scenes, inactive ones included.
            if (t == null || !t.gameObject.scene.IsValid()) continue;
            var n = t.name.ToLowerInvariant();
            // Matching is by case-insensitive substring and the first hit wins, so an object named
            // "ProfileButton" becomes "profilebutton" and would match too.
            if (n.Contains("username") || n.Contains("profile") || n.Contains("avatar"))
            {
                return t.gameObject;
            }
        }

        return null;
    }
}
