// Stand-in for UnityEngine.UI.CanvasScaler: keeps its settings; nothing is scaled.
namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        /// <summary>
        /// Unity also has ConstantPhysicalSize, Expand and Shrink.
        /// </summary>
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight
        }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight;
    }
}
