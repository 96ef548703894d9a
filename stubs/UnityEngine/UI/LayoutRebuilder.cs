// Stand-in for UnityEngine.UI.LayoutRebuilder: there is no layout to rebuild.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
