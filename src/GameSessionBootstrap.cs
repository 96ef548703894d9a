/*
 * Makes sure a GameSession exists before the first scene loads and again after every scene load.
 * The subscribed flag keeps a repeated Initialize from adding a second handler.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameSessionBootstrap
{
    static bool subscribed;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        if (!subscribed)
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            subscribed = true;
        }

        EnsureSessionExists();
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        EnsureSessionExists();
    }

    static void EnsureSessionExists()
    {
        GameSession.GetOrCreate();
    }
}
