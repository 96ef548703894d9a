// Stand-in for UnityEngine.RectTransformUtility: every canvas counts as a screen-space overlay, so world x and y are screen pixels.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera argument is ignored even when one is given, while Unity projects the point
        /// through a non-null camera.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return new Vector2(worldPoint.x, worldPoint.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 origin = rect.position;
            Vector3 offset = new Vector3(screenPoint.x, screenPoint.y, origin.z) - origin;
            localPoint = new Vector2(
                Along(offset, rect.TransformPoint(new Vector3(1f, 0f, 0f)) - origin),
                Along(offset, rect.TransformPoint(new Vector3(0f, 1f, 0f)) - origin));
            return true;
        }

        // The offset measured in units of the rect's local axis.
        private static float Along(Vector3 offset, Vector3 axis)
        {
            float lengthSquared = axis.x * axis.x + axis.y * axis.y + axis.z * axis.z;
            return lengthSquared == 0f ? 0f : (offset.x * axis.x + offset.y * axis.y + offset.z * axis.z) / lengthSquared;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local);
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}
