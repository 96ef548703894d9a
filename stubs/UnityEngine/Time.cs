// Stand-in for the Unity engine: Time, advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledD;
        internal static int frameNumber;
        static float scale = 1f;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }

        public static float time
        {
            get { return (float)timeD; }
        }

        /// <summary>Unscaled time since the start (frames of the host, not the wall clock).</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)unscaledD; }
        }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value; }
        }
    }
}
