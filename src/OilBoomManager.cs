using UnityEngine;

/// <summary>
/// Tracks whether oil booms are currently deployed (timed buff).
/// </summary>
public class OilBoomManager : MonoBehaviour
{
    public static OilBoomManager Instance;

    [SerializeField] private int activeDaysRemaining;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    public bool IsActive() => activeDaysRemaining > 0;

    public bool HasBoomInStorage()
    {
        return ItemManager.Instance.GetAvailableItemsByKind(ItemKind.OilBoom).Count > 0;
    }

    public bool CanDeploy()
    {
        return !IsActive() && HasBoomInStorage();
    }

    /// <summary>Starts the timer when a boom is in storage and none is active.</summary>
    public void Deploy(int days = 5)
    {
        // Does nothing if a boom is active or none is in storage; the stored boom is not used up.
        if (!CanDeploy()) return;

        activeDaysRemaining = days;
        PromptsManager.Instance.CreateNewPrompt($"Oil boom deployed for {days} days.");
    }

    public void OnNewDay()
    {
        if (activeDaysRemaining > 0)
        {
            activeDaysRemaining--;
            // The ended message appears only on the day the count reaches zero.
            if (activeDaysRemaining == 0)
                PromptsManager.Instance.CreateNewPrompt("Oil boom effect ended.");
        }
    }
}
