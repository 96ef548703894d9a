/*
 * Holds one shared flag that MobileCameraController checks each frame to stop touch gestures while
 * UI is open. Block and Unblock simply set the flag with no counting, so one Unblock clears any
 * number of Blocks.
 */
using UnityEngine;

public class UIBlockerManager : MonoBehaviour
{
    public static UIBlockerManager Instance { get; private set; }

    [Tooltip("True if UI is blocking camera movement")]
    public bool IsBlocked { get; private set; }

    private void Awake()
    {
        // The first instance keeps the slot; a duplicate destroys its whole GameObject.
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("⚠️ Duplicate UIBlockerManager found. Destroying this one.");
            Destroy(gameObject);
            return;
        }

        Instance = this;
        Debug.Log($"✅ UIBlockerManager initialized on {gameObject.name}");
    }

    //This method blocks the camera unnecessary movements when on top of the UI elements.
    public void Block()
    {
        IsBlocked = true;
        Debug.Log("🛑 UIBlockerManager.Block() called → IsBlocked = true");
    }

    public void Unblock()
    {
        IsBlocked = false;
        Debug.Log("✅ UIBlockerManager.Unblock() called → IsBlocked = false");
    }
}
