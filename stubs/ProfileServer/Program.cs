// Stand-in for the game's backend: the start of the profile and scoreboard server that src/PlayerProfileApiClient.cs calls.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

internal static class Program
{
    public const string DefaultUrl = "http://127.0.0.1:4000";

    // Usage: dotnet run --project stubs/ProfileServer -- --urls http://127.0.0.1:4000
    public static void Main(string[] args)
    {
        int index = Array.IndexOf(args, "--urls");
        string url = index >= 0 && index + 1 < args.Length ? args[index + 1] : DefaultUrl;

        WebApplication app = ProfileServerApp.Build(url);
        app.Start();
        Console.WriteLine("Profile server listening on " + string.Join(", ", app.Urls) + " (routes under /api)");
        app.WaitForShutdown();
    }
}
