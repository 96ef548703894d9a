// Stand-in for the Unity engine: Input, answered from the keys and touches the host gives Engine.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        T = 116
    }

    public static class Input
    {
        /// <summary>True during the frame after Engine.PressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.frameKeys.Contains(key);
        }

        public static int touchCount
        {
            get { return Engine.touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return Engine.touches[index];
        }
    }
}
