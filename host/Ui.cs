// Small helpers that the scene builders share: a named child with a component, and a serialized field
// set by name, as an inspector does.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Ui
{
    public static GameObject Obj(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    public static T Child<T>(Transform parent, string name) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    public static TextMeshProUGUI Text(Transform parent, string name, string text = "")
    {
        var t = Child<TextMeshProUGUI>(parent, name);
        t.text = text;
        return t;
    }

    public static Button Button(Transform parent, string name, UnityAction onClick = null)
    {
        var b = Child<Button>(parent, name);
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>Sets a field by name, public or serialized private, up the class chain.</summary>
    public static void Set(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null) continue;
            f.SetValue(target, value);
            return;
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }
}
