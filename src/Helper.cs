/*
 * Scene singleton that checks whether a cage building holds both a camera and a fishnet, and sets
 * the tutorial flag "hasFishnetCamera" when it does.
 */
using UnityEngine;

public class Helper : MonoBehaviour
{
    public static Helper Instance { get; private set; }

    public GameObject PauseButton;

    void Awake()
    {
        // The first instance wins; any later Helper destroys its whole GameObject.
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }

    public void CheckCageItemsAssigned(Building cage)
    {
        bool hasCamera = cage.HasItem(ItemKind.Camera);
        bool hasFishnet = cage.HasItem(ItemKind.Fishnet);

        Debug.Log($"[Cage Check] Camera: {hasCamera}, Fishnet: {hasFishnet}");

        // Setting the flag again is harmless, because TutorialFlags stores keys in a set.
        if (hasCamera && hasFishnet)
        {
            Debug.Log("📸🪢 Camera + Fishnet assigned → advancing tutorial");
            TutorialFlags.Set("hasFishnetCamera");
        }
    }


}
