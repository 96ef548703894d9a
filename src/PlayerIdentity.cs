using System;
using UnityEngine;

/// <summary>
/// This device's player: a device id made once, the username and the avatar id, all kept in
/// PlayerPrefs and read from there each time.
/// </summary>
public static class PlayerIdentity
{
    private const string DeviceIdKey = "PlayerIdentity.DeviceId";
    private const string UsernameKey = "PlayerIdentity.Username";
    private const string AvatarIdKey = "PlayerIdentity.AvatarId";

    public static string DeviceId => PlayerPrefs.GetString(DeviceIdKey, string.Empty);
    public static string Username => PlayerPrefs.GetString(UsernameKey, string.Empty);
    public static int AvatarId => PlayerPrefs.GetInt(AvatarIdKey, 0);
    public static bool HasUsername => !string.IsNullOrWhiteSpace(Username);

    public static void Initialize()
    {
        // The id is made on first use, and again after IdClearTest has deleted it.
        if (string.IsNullOrEmpty(DeviceId))
        {
            PlayerPrefs.SetString(DeviceIdKey, Guid.NewGuid().ToString("N"));
            PlayerPrefs.Save();
        }
    }

    public static void SetAvatarId(int avatarId)
    {
        PlayerPrefs.SetInt(AvatarIdKey, Mathf.Max(0, avatarId));
        PlayerPrefs.Save();
    }

    public static bool TrySetUsername(string raw, out string normalized, out string error)
    {
        normalized = raw != null ? raw.Trim() : string.Empty;
        if (!IsValidUsername(normalized, out error))
        {
            return false;
        }

        PlayerPrefs.SetString(UsernameKey, normalized);
        PlayerPrefs.Save();
        return true;
    }

    public static bool IsValidUsername(string name, out string message)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            message = "Username cannot be empty.";
            return false;
        }

        message = string.Empty;
        return true;
    }
}
