/*
 * Deletes the two saved player identity keys from PlayerPrefs when its object starts, and writes
 * the change to disk at once.
 */
using UnityEngine;

public class IdClearTest : MonoBehaviour
{
    void Start()
    {
        PlayerPrefs.DeleteKey("PlayerIdentity.Username");
        PlayerPrefs.DeleteKey("PlayerIdentity.DeviceId");
        PlayerPrefs.Save();
    }

    void Update() { }
}
