// The start: plays the engine's part for the built game (Assembly-CSharp) and reads typed commands
// in place of touches and a screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    public const float FrameStep = 1f / 30f;

    public static void Main()
    {
        Engine.Reset();
        Boot();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string output = Run(line);
            if (output.Length > 0) Console.Write(output);
        }
        if (!Engine.QuitRequested) Engine.Quit();
    }

    /// <summary>Runs the game's start-up methods, registers the scenes and loads the lobby.</summary>
    public static void Boot()
    {
        var methods = typeof(GameSession).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
            .ToList();
        foreach (var m in methods) m.Invoke(null, null);
        Scenes.Register();
        SceneManager.LoadScene("Lobby_Scene");
        // The load comes at the end of the first frame, and the scene's Start in the second.
        Engine.Step(FrameStep);
        Engine.Step(FrameStep);
    }

    /// <summary>Runs one typed command and returns what it prints.</summary>
    public static string Run(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "click": return Click(arg);
            case "set": return Set(arg);
            case "key":
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                Engine.Step(FrameStep);
                return "";
            case "wait":
                int frames = Mathf.Max(1, Mathf.RoundToInt(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / FrameStep));
                for (int i = 0; i < frames && !Engine.QuitRequested; i++)
                {
                    // Frames run at once, but a web request needs real time to come back.
                    if (Engine.RequestsInFlight) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(FrameStep));
                    Engine.Step(FrameStep);
                }
                return "";
            case "show": return Show(arg);
            case "drag": return Drag(arg);
            case "quit":
                Engine.Quit();
                return "";
            default: return "unknown command: " + parts[0] + "\n";
        }
    }

    /// <summary>The object at a path of names from a scene root, or null.</summary>
    public static GameObject Find(string path)
    {
        var steps = path.Split('/');
        foreach (var root in Pick(Engine.RootObjects().Where(r => r != null).Select(r => r.transform), steps[0]))
        {
            var t = root;
            for (int i = 1; i < steps.Length && t != null; i++) t = Pick(t.Cast<Transform>(), steps[i]).FirstOrDefault();
            if (t != null) return t.gameObject;
        }
        return null;
    }

    /// <summary>The objects of a step's name, or for "Name[N]" the Nth active one of that name (counting from 1).</summary>
    static IEnumerable<Transform> Pick(IEnumerable<Transform> objects, string step)
    {
        var m = Regex.Match(step, @"^(.*)\[(\d+)\]$");
        if (!m.Success) return objects.Where(t => t.name == step);
        int n = int.Parse(m.Groups[2].Value);
        return objects.Where(t => t.name == m.Groups[1].Value && t.gameObject.activeInHierarchy).Skip(n - 1).Take(1);
    }

    static string Click(string path)
    {
        var go = Find(path);
        if (go == null)
        {
            // Not an object: a button that a behaviour draws in OnGUI, by its label.
            Engine.ClickGui(path);
            Engine.Step(FrameStep);
            return "";
        }
        var button = go.GetComponent<Button>();
        if (button == null || !go.activeInHierarchy || !button.interactable || Covered(go.transform))
            return "not clickable: " + path + "\n";
        // A click selects the button, and the event system logs a listener's exception and goes on.
        if (UnityEngine.EventSystems.EventSystem.current != null)
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(go);
        try { button.onClick.Invoke(); }
        catch (Exception e) { Debug.LogError(e); }
        Engine.Step(FrameStep);
        return "";
    }

    /// <summary>
    /// Whether the engine's raycast hits something else first: an active graphic stretched over a parent of the
    /// button and drawn after it (a later sibling of the button or of one of its parents).
    /// </summary>
    static bool Covered(Transform t)
    {
        for (; t.parent != null; t = t.parent)
        {
            bool after = false;
            foreach (Transform s in t.parent)
            {
                var rect = (RectTransform)s;
                if (after && s.gameObject.activeSelf && s.GetComponent<Graphic>() != null
                    && rect.anchorMin == Vector2.zero && rect.anchorMax == new Vector2(1f, 1f)) return true;
                after |= s == t;
            }
        }
        return false;
    }

    static string Set(string arg)
    {
        int cut = arg.LastIndexOf(' ');
        if (cut < 0) return "usage: set PATH VALUE\n";
        string path = arg.Substring(0, cut), value = arg.Substring(cut + 1);
        var go = Find(path);
        // An input field's text may hold spaces: the longest path that names an object wins.
        while (go == null && (cut = path.LastIndexOf(' ')) > 0)
        {
            value = path.Substring(cut + 1) + " " + value;
            path = path.Substring(0, cut);
            go = Find(path);
        }
        if (go == null || !go.activeInHierarchy) return "no such object: " + path + "\n";
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        if (go.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(value, inv);
        else if (go.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = bool.Parse(value);
        else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) dropdown.value = int.Parse(value, inv);
        else if (go.GetComponent<TMP_InputField>() is TMP_InputField input) input.text = value;
        else return "not settable: " + path + "\n";
        Engine.Step(FrameStep);
        return "";
    }

    /// <summary>
    /// One finger (X1 Y1 X2 Y2) or two (a second X1 Y1 X2 Y2) from start to end: down, moved, up, a frame each,
    /// then a frame with no finger down.
    /// </summary>
    static string Drag(string arg)
    {
        var v = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        if (v.Length != 4 && v.Length != 8) return "usage: drag X1 Y1 X2 Y2 [X1 Y1 X2 Y2]\n";
        foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Ended })
        {
            var touches = new Touch[v.Length / 4];
            for (int f = 0; f < touches.Length; f++)
            {
                int i = f * 4 + (phase == TouchPhase.Began ? 0 : 2);
                touches[f] = new Touch { fingerId = f, phase = phase, position = new Vector2(v[i], v[i + 1]) };
            }
            Engine.SetTouches(touches);
            Engine.Step(FrameStep);
        }
        Engine.SetTouches();
        Engine.Step(FrameStep);
        return "";
    }

    static string Show(string path)
    {
        var sb = new StringBuilder();
        sb.Append("scene: ").Append(SceneManager.GetActiveScene().name).Append('\n');
        var roots = path.Length > 0 ? new[] { Find(path) } : Engine.RootObjects().ToArray();
        foreach (var root in roots)
        {
            if (root == null || !root.activeInHierarchy) continue;
            foreach (var text in root.transform.GetComponentsInChildren<TMP_Text>(false))
                sb.Append(PathOf(text.transform)).Append(": ").Append(text.text).Append('\n');
        }
        return sb.ToString();
    }

    public static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}
