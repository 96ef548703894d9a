/*
 * Wraps a REST backend for player profiles and a global scoreboard in Unity coroutines, and
 * mirrors profile statistics into local PlayerPrefs. Each public method clamps or normalizes its
 * inputs, serializes a private request class with JsonUtility and sends it. All four
 * profile-changing calls share SendJsonRequest, while the two GET calls handle their own
 * responses. Every outcome reaches the caller through one onComplete callback carrying a success
 * flag, data and a message. The base URL is read from PlayerPrefs when each request is built. The
 * methods return IEnumerator, so the request only runs and the callback only fires when the caller
 * iterates it, for example with StartCoroutine.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class PlayerProfileApiClient
{
    /// <summary>
    /// JsonUtility uses the public field names of these request classes as JSON keys, so renaming a
    /// field changes what the server receives.
    /// </summary>
    [Serializable]
    private class RegisterRequest
    {
        public string deviceId;
        public string username;
        public int avatarId;
    }

    [Serializable]
    private class UpdateUsernameRequest
    {
        public string username;
    }

    [Serializable]
    private class UpdateAvatarRequest
    {
        public int avatarId;
    }

    [Serializable]
    private class SubmitScoreboardRequest
    {
        public int score;
        public string result;
        public string speciesTab;
        public string reason;
        public int runPlayTimeSeconds;
        public int runSimDays;
        public float runTotalGhg;
    }

    /// <summary>
    /// Filled by JsonUtility.FromJson from the "player" object, so field names must match the
    /// server's keys, and any key the response omits leaves the field at 0, false or null.
    /// </summary>
    [Serializable]
    public class PlayerProfileData
    {
        public string deviceId;
        public string username;
        public int score;
        public int bestScore;
        public int totalWins;
        public int totalLosses;
        public bool manualRewardsEnabled;
        public int rewardCategory;
        public int rewardTier;
        public int rewardRank;
        public bool rewardsProgramEnabled;
        public int avatarId;
        public int totalPlayTimeSeconds;
        public int totalRuns;
        public float avgGhgPerRun;
        public float totalRunDailyAvgGhg;
        public string createdAt;
        public string updatedAt;
    }

    [Serializable]
    public class ScoreboardEntryData
    {
        public string deviceId;
        public string username;
        public int score;
        public string speciesTab;
        public string updatedAt;
    }

    /// <summary>
    /// Expected response shape for profile calls: a success flag, a message, and the player when
    /// success is true.
    /// </summary>
    [Serializable]
    private class PlayerProfileEnvelope
    {
        public bool success;
        public string message;
        public PlayerProfileData player;
    }

    [Serializable]
    private class GlobalScoreboardEnvelope
    {
        public bool success;
        public string message;
        public ScoreboardEntryData[] entries;
    }

    private const string ApiBaseUrlKey = "Backend.ApiBaseUrl";
    private const string DefaultApiBaseUrl = "http://localhost:4000/api";
    /// <summary>
    /// Applied to every request as UnityWebRequest.timeout, in seconds.
    /// </summary>
    private const int TimeoutSeconds = 10;

    public static string ApiBaseUrl
    {
        get => PlayerPrefs.GetString(ApiBaseUrlKey, DefaultApiBaseUrl);
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            PlayerPrefs.SetString(ApiBaseUrlKey, value.TrimEnd('/'));
            // Flushes PlayerPrefs to disk at once, so the URL survives a crash before the next
            // save.
            PlayerPrefs.Save();
        }
    }

    public static IEnumerator RegisterOrUpdateProfile(
        string deviceId,
        string username,
        Action<bool, PlayerProfileData, string> onComplete)
    {
        // Reads PlayerIdentity.AvatarId when this overload runs, then yields the full overload so
        // the request completes inside this coroutine.
        yield return RegisterOrUpdateProfile(deviceId, username, PlayerIdentity.AvatarId, onComplete);
    }

    public static IEnumerator RegisterOrUpdateProfile(
        string deviceId,
        string username,
        int avatarId,
        Action<bool, PlayerProfileData, string> onComplete)
    {
        // Negative avatar ids are sent as 0; for example, -3 becomes 0.
        RegisterRequest request = new RegisterRequest
        {
            deviceId = deviceId,
            username = username,
            avatarId = Mathf.Max(0, avatarId)
        };

        string jsonBody = JsonUtility.ToJson(request);
        // The device id travels in the JSON body here, not the path, so it is not URL-escaped.
        yield return SendJsonRequest("POST", $"{ApiBaseUrl}/players/register", jsonBody, onComplete);
    }

    public static IEnumerator UpdateUsername(
        string deviceId,
        string username,
        Action<bool, PlayerProfileData, string> onComplete)
    {
        UpdateUsernameRequest request = new UpdateUsernameRequest
        {
            username = username
        };

        // Escaping keeps a device id containing reserved characters such as '/' inside a single
        // path segment.
        string encodedId = UnityWebRequest.EscapeURL(deviceId);
        string jsonBody = JsonUtility.ToJson(request);
        yield return SendJsonRequest("PATCH", $"{ApiBaseUrl}/players/{encodedId}/username", jsonBody, onComplete);
    }

    public static IEnumerator UpdateAvatar(
        string deviceId,
        int avatarId,
        Action<bool, PlayerProfileData, string> onComplete)
    {
        UpdateAvatarRequest request = new UpdateAvatarRequest
        {
            avatarId = Mathf.Max(0, avatarId)
        };

        string encodedId = UnityWebRequest.EscapeURL(deviceId);
        string jsonBody = JsonUtility.ToJson(request);
        yield return SendJsonRequest("PATCH", $"{ApiBaseUrl}/players/{encodedId}/avatar", jsonBody, onComplete);
    }

    public static IEnumerator GetProfile(
        string deviceId,
        Action<bool, PlayerProfileData, string> onComplete)
    {
        string encodedId = UnityWebRequest.EscapeURL(deviceId);

        // The using block disposes the request only after the callback has run.
        using (UnityWebRequest request = UnityWebRequest.Get($"{ApiBaseUrl}/players/{encodedId}"))
        {
            request.timeout = TimeoutSeconds;
            yield return request.SendWebRequest();

            // HTTP error statuses, timeouts and connection failures do not yield Success and fall
            // to BuildRequestError, which keeps any error body the server sent.
            if (request.result == UnityWebRequest.Result.Success)
            {
                PlayerProfileEnvelope response = ParseEnvelope(request.downloadHandler != null
                    ? request.downloadHandler.text
                    : string.Empty);

                // A 2xx reply can still report success false; its message is passed through. A
                // null envelope means an empty or unparsable body.
                if (response != null && response.success)
                {
                    onComplete?.Invoke(true, response.player, response.message);
                }
                else
                {
                    onComplete?.Invoke(
                        false,
                        null,
                        response != null ? response.message : "Invalid server response."
                        );
                }
            }
            else
            {
                onComplete?.Invoke(false, null, BuildRequestError(request));
            }
        }
    }

    public static IEnumerator SubmitScoreboard(
        string deviceId,
        int score,
        string result,
        string speciesTab,
        string reason,
        int runPlayTimeSeconds,
        int runSimDays,
        float runTotalGhg,
        Action<bool, PlayerProfileData, string> onComplete)
    {
        // Normalization example: result "  WIN " becomes "win", a blank result becomes "quit", a
        // blank species tab becomes "all", runSimDays 0 becomes 1, and negative score, play time
        // or GHG become 0.
        SubmitScoreboardRequest request = new SubmitScoreboardRequest
        {
            score = Mathf.Max(0, score),
            result = string.IsNullOrWhiteSpace(result) ? "quit" : result.Trim().ToLowerInvariant(),
            speciesTab = string.IsNullOrWhiteSpace(speciesTab) ? "all" : speciesTab.Trim(),
            reason = string.IsNullOrWhiteSpace(reason) ? string.Empty : reason.Trim(),
            runPlayTimeSeconds = Mathf.Max(0, runPlayTimeSeconds),
            runSimDays = Mathf.Max(1, runSimDays),
            runTotalGhg = Mathf.Max(0f, runTotalGhg)
        };

        string encodedId = UnityWebRequest.EscapeURL(deviceId);
        string jsonBody = JsonUtility.ToJson(request);
        yield return SendJsonRequest(
            "PATCH",
            $"{ApiBaseUrl}/players/{encodedId}/scoreboard",
            jsonBody,
            onComplete);
    }

    public static IEnumerator GetGlobalScoreboard(
        string speciesTab,
        int limit,
        Action<bool, ScoreboardEntryData[], string> onComplete)
    {
        string normalizedSpeciesTab = string.IsNullOrWhiteSpace(speciesTab) ? "all" : speciesTab.Trim();
        // Keeps the requested page size between 1 and 200; for example, 0 becomes 1 and 500
        // becomes 200.
        int clampedLimit = Mathf.Clamp(limit, 1, 200);
        // Only the species tab needs escaping, since the limit is an integer.
        string url = $"{ApiBaseUrl}/players/scoreboard/global?speciesTab={UnityWebRequest.EscapeURL(normalizedSpeciesTab)}&limit={clampedLimit}";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.timeout = TimeoutSeconds;
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                GlobalScoreboardEnvelope response = ParseGlobalScoreboardEnvelope(
                    request.downloadHandler != null ? request.downloadHandler.text : string.Empty);

                if (response != null && response.success)
                {
                    // A missing entries array is replaced with an empty one, and the failure paths
                    // pass an empty array too, so callers can iterate without a null check.
                    onComplete?.Invoke(true, response.entries ?? Array.Empty<ScoreboardEntryData>(), response.message);
                }
                else
                {
                    onComplete?.Invoke(
                        false,
                        Array.Empty<ScoreboardEntryData>(),
                        response != null ? response.message : "Invalid server response.");
                }
            }
            else
            {
                onComplete?.Invoke(false, Array.Empty<ScoreboardEntryData>(), BuildRequestError(request));
            }
        }
    }

    /// <summary>
    /// Used by the register, username, avatar and scoreboard calls, which all expect a player
    /// envelope back and report through the same callback shape.
    /// </summary>
    private static IEnumerator SendJsonRequest(
        string method,
        string url,
        string jsonBody,
        Action<bool, PlayerProfileData, string> onComplete)
    {
        // A null body is sent as an empty JSON object rather than failing in GetBytes.
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody ?? "{}");

        using UnityWebRequest request = new UnityWebRequest(url, method);
        // A UnityWebRequest built from a URL and method has no handlers, so both are attached
        // here. Without the download handler the response text could not be read for parsing or
        // error messages.
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.timeout = TimeoutSeconds;
        // Tells the server the body is JSON. Without it a JSON body parser may not read the body.
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            PlayerProfileEnvelope response = ParseEnvelope(request.downloadHandler != null
                ? request.downloadHandler.text
                : string.Empty);

            if (response != null && response.success)
            {
                onComplete?.Invoke(true, response.player, response.message);
            }
            else
            {
                onComplete?.Invoke(
                    false,
                    null,
                    response != null ? response.message : "Invalid server response."
                    );
            }
        }
        else
        {
            onComplete?.Invoke(false, null, BuildRequestError(request));
        }
    }

    public static IEnumerator SubmitScoreboard(
        string deviceId,
        int score,
        string result,
        string speciesTab,
        string reason,
        Action<bool, PlayerProfileData, string> onComplete)
    {
        // Defaults the run statistics to 0 seconds, 1 simulated day and 0 GHG, matching the lower
        // bounds the full overload enforces.
        yield return SubmitScoreboard(deviceId, score, result, speciesTab, reason, 0, 1, 0f, onComplete);
    }

    /// <summary>
    /// Returns null for a blank body or malformed JSON, which JsonUtility reports by throwing.
    /// Callers turn null into "Invalid server response."
    /// </summary>
    private static PlayerProfileEnvelope ParseEnvelope(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            return JsonUtility.FromJson<PlayerProfileEnvelope>(json);
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[PlayerProfileApiClient] Failed to parse response JSON: {ex.Message}");
            return null;
        }
    }

    private static GlobalScoreboardEnvelope ParseGlobalScoreboardEnvelope(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            return JsonUtility.FromJson<GlobalScoreboardEnvelope>(json);
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[PlayerProfileApiClient] Failed to parse scoreboard JSON: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Combines the transport error with the response body when one exists, giving "&lt;error&gt;.
    /// Server: &lt;body&gt;". Otherwise it returns the error text alone.
    /// </summary>
    private static string BuildRequestError(UnityWebRequest request)
    {
        if (request == null)
        {
            return "Unknown network error.";
        }

        string responseBody = request.downloadHandler != null ? request.downloadHandler.text : string.Empty;
        if (!string.IsNullOrWhiteSpace(responseBody))
        {
            return $"{request.error}. Server: {responseBody}";
        }

        return request.error;
    }
}

/// <summary>
/// Caches the most recent profile statistics in PlayerPrefs so they can be read without a network
/// call. The keys are public constants so other code can address the same entries.
/// </summary>
public static class PlayerRunStatsCache
{
    public const string ScoreKey = "PlayerStats.Score";
    public const string AvgGhgKey = "PlayerStats.AvgGhgPerRun";
    public const string TotalRunDailyAvgGhgKey = "PlayerStats.TotalRunDailyAvgGhg";
    public const string TotalPlaySecondsKey = "PlayerStats.TotalPlayTimeSeconds";
    public const string TotalRunsKey = "PlayerStats.TotalRuns";

    /// <summary>
    /// A negative stored score still reads as 0.
    /// </summary>
    public static int Score => Mathf.Max(0, PlayerPrefs.GetInt(ScoreKey, 0));
    public static float AvgGhgPerRun => PlayerPrefs.GetFloat(AvgGhgKey, 0f);
    public static float TotalRunDailyAvgGhg => PlayerPrefs.GetFloat(TotalRunDailyAvgGhgKey, 0f);
    public static int TotalPlayTimeSeconds => PlayerPrefs.GetInt(TotalPlaySecondsKey, 0);
    public static int TotalRuns => PlayerPrefs.GetInt(TotalRunsKey, 0);

    /// <summary>
    /// A null profile changes nothing. The score is always written, clamped to at least 0. Each
    /// other statistic is written only when it is non-negative, so a profile with totalRuns of -1
    /// leaves the previously cached run count in place.
    /// </summary>
    public static void UpdateFromProfile(PlayerProfileApiClient.PlayerProfileData profile)
    {
        if (profile == null)
        {
            return;
        }

        int normalizedScore = Mathf.Max(0, profile.score);
        PlayerPrefs.SetInt(ScoreKey, normalizedScore);

        if (profile.avgGhgPerRun >= 0f)
        {
            PlayerPrefs.SetFloat(AvgGhgKey, profile.avgGhgPerRun);
        }

        if (profile.totalRunDailyAvgGhg >= 0f)
        {
            PlayerPrefs.SetFloat(TotalRunDailyAvgGhgKey, profile.totalRunDailyAvgGhg);
        }

        if (profile.totalPlayTimeSeconds >= 0)
        {
            PlayerPrefs.SetInt(TotalPlaySecondsKey, profile.totalPlayTimeSeconds);
        }

        if (profile.totalRuns >= 0)
        {
            PlayerPrefs.SetInt(TotalRunsKey, profile.totalRuns);
        }

        // A single save after all the updates writes them to disk together.
        PlayerPrefs.Save();
    }
}
