// Stand-in for the Unity engine: Application (the data folder and quitting).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string dataPath;

        /// <summary>Set by Engine.Reset; else GAME_PERSISTENT_DATA_PATH, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null) SetDataPath(null);
                return dataPath;
            }
        }

        internal static void SetDataPath(string path)
        {
            dataPath = path ?? Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "fishfarm");
            }
            Directory.CreateDirectory(dataPath);
        }

        public static void Quit()
        {
            Engine.Quit();
        }
    }
}
