// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes that the host's builders fill).
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal sealed class SceneData
    {
        internal readonly string name;
        internal bool loaded;

        internal SceneData(string name)
        {
            this.name = name;
        }
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name
        {
            get { return data?.name; }
        }

        public bool isLoaded
        {
            get { return data != null && data.loaded; }
        }

        public bool IsValid()
        {
            return data != null;
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Loads at the end of the frame; an unknown name logs an error and loads nothing.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Engine.pendingLoads.Add((sceneName, mode));
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Engine.activeScene);
        }

        /// <summary>A loaded scene by name, or an invalid one.</summary>
        public static Scene GetSceneByName(string name)
        {
            return new Scene(Engine.scenes.Find(s => s.name == name));
        }

        /// <summary>Unloads at the end of the frame; the operation is done then.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var scene = Engine.scenes.Find(s => s.name == sceneName);
            if (scene == null)
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            var op = new AsyncOperation();
            Engine.pendingUnloads.Add((scene, op));
            return op;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(scene, mode);
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                }
            }
        }
    }
}
