// Stand-in for UnityEngine.Canvas, RenderMode, CanvasGroup, ICanvasRaycastFilter and Screen: a fixed 1920x1080 screen; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;

        public static void ForceUpdateCanvases()
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
