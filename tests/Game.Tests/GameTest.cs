using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the game as the host does, in a fresh data folder.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(dataPath);
        Engine.Reset(dataPath);
        Host.Boot();
    }

    protected static string Run(params string[] commands)
    {
        string output = "";
        foreach (var c in commands) output += Host.Run(c);
        return output;
    }

    protected static string Text(string path)
    {
        return Host.Find(path).GetComponent<TMP_Text>().text;
    }

    protected static bool Active(string path)
    {
        var go = Host.Find(path);
        return go != null && go.activeInHierarchy;
    }

    protected static List<MarketEntry> MarketEntries()
    {
        var field = typeof(MarketManager).GetField("activeMarketEntries", BindingFlags.Instance | BindingFlags.NonPublic);
        return (List<MarketEntry>)field.GetValue(MarketManager.Instance);
    }

    public virtual void Dispose()
    {
        Engine.Reset(dataPath);
        Directory.Delete(dataPath, true);
    }
}
