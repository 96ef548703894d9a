// Stand-in for the Unity engine: Debug, which prints one line a message to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message, Object context = null)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message, Object context = null)
        {
            Console.WriteLine("Warning: " + message);
        }

        /// <summary>Printed and kept in Engine.Errors.</summary>
        public static void LogError(object message, Object context = null)
        {
            Engine.Errors.Add(message?.ToString());
            Console.WriteLine("Error: " + message);
        }
    }
}
