/*
 * Shows one selected fish in the shop and points every buy slot of a FishStoreManager at it. Each
 * time the object is enabled, GameSession's selectedFishId picks the fish, falling back to the
 * first entry. SetActiveFish updates the card, refills the store arrays and rewires the info
 * button to that fish's popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopFishBinder : MonoBehaviour
{
    [System.Serializable]
    public class FishDef
    {
        public string id;            // "GuppyFish"
        public string displayName;   // "Harlie"
        public Sprite image;         // thumbnail
        public GameObject prefab;    // real fish prefab
        public GameObject infoPopup; // assign per-fish info popup
    }

    [Header("Data")]
    public FishDef[] fish;

    [Header("Targets")]
    public FishStoreManager store;
    public TMP_Text cardName;
    public Image cardImage;
    public Button infoButton;

    [Header("Options")]
    public bool hideOtherInfoPopups = true;

    private FishDef active;

    void OnEnable() => ApplyFromSession();

    public void ApplyFromSession()
    {
        string id = GameSession.Instance ? GameSession.Instance.selectedFishId : null;
        int idx = FindIndexById(id);
        // An empty, unknown or missing id falls back to index 0.
        if (idx < 0) idx = 0;
        SetActiveFish(fish[idx]);
    }

    int FindIndexById(string id)
    {
        if (string.IsNullOrEmpty(id) || fish == null) return -1;
        for (int i = 0; i < fish.Length; i++) if (fish[i] != null && fish[i].id == id) return i;
        return -1;
    }

    public void SetActiveFish(FishDef def)
    {
        if (def == null) return;
        active = def;

        if (cardName) cardName.text = def.displayName;
        if (cardImage)
        {
            cardImage.sprite = def.image;
            cardImage.preserveAspect = true;
        }

        if (store)
        {
            // One entry per buy button, at least one: three buttons give three slots, all holding
            // the same prefab and name.
            int slots = Mathf.Max(1, store.buyButtons != null ? store.buyButtons.Length : 1);
            store.fishPrefabs = new GameObject[slots];
            store.speciesNames = new string[slots];
            for (int i = 0; i < slots; i++)
            {
                store.fishPrefabs[i] = def.prefab;
                store.speciesNames[i] = def.displayName;
            }
            store.RefreshBuyButtons();
        }

        if (infoButton)
        {
            // Clearing first leaves only the current fish's handler on the button.
            infoButton.onClick.RemoveAllListeners();
            infoButton.onClick.AddListener(() => OpenInfo(def));
        }
    }

    void OpenInfo(FishDef def)
    {
        // With hideOtherInfoPopups set, all popups close before this fish's opens, so at most one
        // shows.
        if (hideOtherInfoPopups && fish != null)
            foreach (var f in fish) if (f != null && f.infoPopup) f.infoPopup.SetActive(false);

        if (def.infoPopup) def.infoPopup.SetActive(true);
        else Debug.LogWarning($"[ShopFishBinder] No infoPopup set for '{def.displayName}'.");
    }
}
