using System;
using System.IO;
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

    public virtual void Dispose()
    {
        Engine.Reset(dataPath);
        Directory.Delete(dataPath, true);
    }
}
