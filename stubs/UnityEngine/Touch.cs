// Stand-in for UnityEngine.Touch and UnityEngine.TouchPhase: a finger on the screen, as the host sets them.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }
}
