// Stand-in for the Unity engine: GameObject, a named holder of components nested through its Transform.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData rootScene;
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            rootScene = Engine.TargetScene;
            // Every GameObject gets a RectTransform here, while Unity gives a plain Transform to
            // any object that is not UI.
            var t = new RectTransform();
            t.gameObject = this;
            components.Add(t);
            transform = t;
        }

        public GameObject() : this("New Game Object")
        {
        }

        public Transform transform { get; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public Scene scene
        {
            get
            {
                var s = transform.root.gameObject.rootScene;
                return s == Engine.prefabScene ? default : new Scene(s);
            }
        }

        internal bool IsPrefab
        {
            get { return transform.root.gameObject.rootScene == Engine.prefabScene; }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was == activeInHierarchy) return;
            if (value) Engine.Activate(this);
            else Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.type != null && GetComponent(req.type) == null) AddComponent(req.type);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb && Engine.IsLive(this)) Engine.AwakeAndEnable(mb);
            return c;
        }

        internal Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return transform.GetComponentInChildren<T>(includeInactive);
        }
    }
}
