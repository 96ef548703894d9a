// Stand-in for UnityEngine.GUI and GUILayout (immediate-mode GUI): nothing is drawn; a button is pressed through Engine.ClickGui.
namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // Draws the window's contents at once and leaves it where it is.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            func(id);
            return clientRect;
        }

        public static void DragWindow()
        {
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return Engine.IsGuiClicked(text);
        }

        public static void Space(float pixels)
        {
        }

        // No one types into the field, so it keeps its text.
        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return text;
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }
    }
}
