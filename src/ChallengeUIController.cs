/*
 * Rebuilds the on-screen challenge list. Each refresh destroys every child of the content parent,
 * spawns one card from the prefab for each active challenge, and hands that challenge to the
 * card's ChallengeUIItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeUIController : MonoBehaviour
{
    public static ChallengeUIController Instance;

    public Transform contentParent;
    public GameObject challengeCardPrefab;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Refreshes each time the panel is enabled, so it shows current progress.
    /// </summary>
    void OnEnable()
    {
        RefreshUI();
    }

    public void RefreshUI()
    {
        if (contentParent == null || challengeCardPrefab == null) return;
        if (ChallengeManager.Instance == null) return;

        // Clear old
        foreach (Transform t in contentParent)
            Destroy(t.gameObject);

        // Spawn each ongoing challenge
        foreach (var c in ChallengeManager.Instance.activeChallenges)
        {
            GameObject obj = Instantiate(challengeCardPrefab, contentParent);
            var item = obj.GetComponent<ChallengeUIItem>();
            item.Setup(c);
        }
    }
}
