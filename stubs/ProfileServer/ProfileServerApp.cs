// Stand-in for the game's backend: the profile and scoreboard API under /api that src/PlayerProfileApiClient.cs calls,
// kept in memory. Rank = place by best score among players with a score above 0 (ties: earlier registration first);
// rank 1-3 is reward tier 3 and category 2 (RewardCategory.Top3/Gold), rank 4-10 tier 10 and category 1 (Top10/Purple),
// any other player tier 0 and category 0 (None).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

public static class ProfileServerApp
{
    // Builds the server bound to url (for example "http://127.0.0.1:0" for a free port; after StartAsync
    // app.Urls holds the bound address). Each app keeps its own players.
    public static WebApplication Build(string url)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        WebApplication app = builder.Build();

        ProfileStore store = new ProfileStore();
        RouteGroupBuilder players = app.MapGroup("/api/players");

        players.MapPost("/register", (RegisterRequest body) => store.Register(body));
        players.MapPatch("/{deviceId}/username", (string deviceId, UsernameRequest body) =>
            store.Update(deviceId, "username updated", p => p.Username = body.Username));
        players.MapPatch("/{deviceId}/avatar", (string deviceId, AvatarRequest body) =>
            store.Update(deviceId, "avatar updated", p => p.AvatarId = Math.Max(0, body.AvatarId)));
        players.MapGet("/{deviceId}", (string deviceId) => store.Get(deviceId));
        players.MapPatch("/{deviceId}/scoreboard", (string deviceId, ScoreRequest body) => store.SubmitScore(deviceId, body));
        players.MapGet("/scoreboard/global", (string speciesTab, int? limit) => store.GlobalScoreboard(speciesTab, limit ?? 50));

        return app;
    }
}

internal class ProfileStore
{
    private readonly object gate = new object();
    // In registration order, which breaks ties in the ranking.
    private readonly List<Player> players = new List<Player>();

    public IResult Register(RegisterRequest body)
    {
        lock (gate)
        {
            Player player = Find(body.DeviceId);
            string message = "player updated";
            if (player == null)
            {
                player = new Player { DeviceId = body.DeviceId, RewardsProgramEnabled = true, CreatedAt = Now() };
                players.Add(player);
                message = "player registered";
            }
            player.Username = body.Username;
            player.AvatarId = Math.Max(0, body.AvatarId);
            player.UpdatedAt = Now();
            return Results.Ok(new PlayerEnvelope { Success = true, Message = message, Player = player });
        }
    }

    public IResult Get(string deviceId)
    {
        return Update(deviceId, "ok", null);
    }

    // A null change only reads the player.
    public IResult Update(string deviceId, string message, Action<Player> change)
    {
        lock (gate)
        {
            Player player = Find(deviceId);
            if (player == null)
            {
                return Results.NotFound(new PlayerEnvelope { Success = false, Message = "player not found" });
            }
            if (change != null)
            {
                change(player);
                player.UpdatedAt = Now();
            }
            return Results.Ok(new PlayerEnvelope { Success = true, Message = message, Player = player });
        }
    }

    public IResult SubmitScore(string deviceId, ScoreRequest run)
    {
        return Update(deviceId, "score submitted", p =>
        {
            p.Score = run.Score;
            p.BestScore = Math.Max(p.BestScore, run.Score);
            p.TotalWins += run.Result == "win" ? 1 : 0;
            p.TotalLosses += run.Result == "lose" ? 1 : 0;
            p.TotalRuns++;
            p.TotalPlayTimeSeconds += run.RunPlayTimeSeconds;
            p.TotalGhg += run.RunTotalGhg;
            p.AvgGhgPerRun = p.TotalGhg / p.TotalRuns;
            p.TotalRunDailyAvgGhg += run.RunTotalGhg / Math.Max(1, run.RunSimDays);
            string tab = string.IsNullOrWhiteSpace(run.SpeciesTab) ? "all" : run.SpeciesTab;
            if (!p.BestByTab.TryGetValue(tab, out ScoreboardEntry entry) || run.Score > entry.Score)
            {
                p.BestByTab[tab] = new ScoreboardEntry { Score = run.Score, SpeciesTab = tab, UpdatedAt = Now() };
            }
            Rerank();
        });
    }

    public IResult GlobalScoreboard(string speciesTab, int limit)
    {
        lock (gate)
        {
            string tab = string.IsNullOrWhiteSpace(speciesTab) ? "all" : speciesTab.Trim();
            IEnumerable<ScoreboardEntry> entries = tab == "all"
                ? players.Where(p => p.TotalRuns > 0)
                    .Select(p => new ScoreboardEntry { Score = p.BestScore, SpeciesTab = "all", UpdatedAt = p.UpdatedAt, Owner = p })
                : players.Where(p => p.BestByTab.ContainsKey(tab))
                    .Select(p => new ScoreboardEntry { Score = p.BestByTab[tab].Score, SpeciesTab = tab, UpdatedAt = p.BestByTab[tab].UpdatedAt, Owner = p });
            ScoreboardEntry[] top = entries.OrderByDescending(e => e.Score).Take(limit).ToArray();
            return Results.Ok(new ScoreboardEnvelope { Success = true, Message = "ok", Entries = top });
        }
    }

    private void Rerank()
    {
        List<Player> ranked = players.Where(p => p.BestScore > 0).OrderByDescending(p => p.BestScore).ToList();
        foreach (Player p in players)
        {
            int rank = ranked.IndexOf(p) + 1;
            p.RewardRank = rank;
            p.RewardTier = rank >= 1 && rank <= 3 ? 3 : rank >= 4 && rank <= 10 ? 10 : 0;
            p.RewardCategory = p.RewardTier == 3 ? 2 : p.RewardTier == 10 ? 1 : 0;
        }
    }

    private Player Find(string deviceId)
    {
        return players.Find(p => p.DeviceId == deviceId);
    }

    private static string Now()
    {
        return DateTime.UtcNow.ToString("o");
    }
}

// Field names (camelCase in JSON) are those of the client's [Serializable] classes.
internal class RegisterRequest
{
    public string DeviceId { get; set; }
    public string Username { get; set; }
    public int AvatarId { get; set; }
}

internal class UsernameRequest
{
    public string Username { get; set; }
}

internal class AvatarRequest
{
    public int AvatarId { get; set; }
}

internal class ScoreRequest
{
    public int Score { get; set; }
    public string Result { get; set; }
    public string SpeciesTab { get; set; }
    public int RunPlayTimeSeconds { get; set; }
    public int RunSimDays { get; set; }
    public float RunTotalGhg { get; set; }
}

internal class Player
{
    public string DeviceId { get; set; }
    public string Username { get; set; }
    public int Score { get; set; }
    public int BestScore { get; set; }
    public int TotalWins { get; set; }
    public int TotalLosses { get; set; }
    public int RewardCategory { get; set; }
    public int RewardTier { get; set; }
    public int RewardRank { get; set; }
    public bool RewardsProgramEnabled { get; set; }
    public int AvatarId { get; set; }
    public int TotalPlayTimeSeconds { get; set; }
    public int TotalRuns { get; set; }
    public float AvgGhgPerRun { get; set; }
    public float TotalRunDailyAvgGhg { get; set; }
    public string CreatedAt { get; set; }
    public string UpdatedAt { get; set; }
    [JsonIgnore] public float TotalGhg { get; set; }
    [JsonIgnore] public Dictionary<string, ScoreboardEntry> BestByTab { get; } = new Dictionary<string, ScoreboardEntry>();
}

internal class ScoreboardEntry
{
    public string DeviceId => Owner?.DeviceId;
    public string Username => Owner?.Username;
    public int Score { get; set; }
    public string SpeciesTab { get; set; }
    public string UpdatedAt { get; set; }
    [JsonIgnore] public Player Owner { get; set; }
}

internal class PlayerEnvelope
{
    public bool Success { get; set; }
    public string Message { get; set; }
    public Player Player { get; set; }
}

internal class ScoreboardEnvelope
{
    public bool Success { get; set; }
    public string Message { get; set; }
    public ScoreboardEntry[] Entries { get; set; }
}
