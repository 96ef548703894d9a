// Stand-in for the Unity engine: the frame loop, scenes, messages, destruction and cloning (driven by the host and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Not engine API: the hooks through which the host and the tests play the engine's part.</summary>
    public static class Engine
    {
        internal static readonly List<Object> objects = new List<Object>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<(string name, LoadSceneMode mode)> pendingLoads = new List<(string, LoadSceneMode)>();
        internal static readonly List<(SceneData scene, AsyncOperation op)> pendingUnloads = new List<(SceneData, AsyncOperation)>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene, ddolScene, prefabScene, buildingScene;
        internal static HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static HashSet<string> frameGui = new HashSet<string>();
        static HashSet<string> pendingGui = new HashSet<string>();
        internal static Touch[] touches = new Touch[0];
        static bool deferring;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        /// <summary>Every Debug.LogError, and every exception caught in a message, coroutine or scene builder.</summary>
        public static List<string> Errors { get; } = new List<string>();

        public static bool QuitRequested { get; private set; }

        /// <summary>Whether a web request is still on its way.</summary>
        public static bool RequestsInFlight => Networking.UnityWebRequest.inFlight > 0;

        static Engine()
        {
            NewWorld();
        }

        static void NewWorld()
        {
            ddolScene = new SceneData("DontDestroyOnLoad") { loaded = true };
            prefabScene = new SceneData(null);
            activeScene = new SceneData("") { loaded = true };
            scenes.Add(activeScene);
        }

        internal static SceneData TargetScene
        {
            get { return buildingScene ?? activeScene; }
        }

        /// <summary>Drops every object without messages and all engine state; reloads PlayerPrefs from the data folder.</summary>
        public static void Reset(string persistentDataPath = null)
        {
            foreach (var o in objects) o.destroyed = true;
            objects.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            builders.Clear();
            pendingLoads.Clear();
            pendingUnloads.Clear();
            scenes.Clear();
            buildingScene = null;
            deferring = false;
            frameKeys.Clear();
            pendingKeys.Clear();
            frameGui.Clear();
            pendingGui.Clear();
            touches = new Touch[0];
            Errors.Clear();
            QuitRequested = false;
            NewWorld();
            Time.timeD = Time.unscaledD = 0;
            Time.frameNumber = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Application.SetDataPath(persistentDataPath);
            PlayerPrefs.Load();
        }

        public static void RegisterScene(string name, Action builder)
        {
            builders[name] = builder;
        }

        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        public static void ClickGui(string label)
        {
            pendingGui.Add(label);
        }

        /// <summary>For GUI.Button and GUILayout.Button: whether the host clicked this label for the current frame.</summary>
        internal static bool IsGuiClicked(string label)
        {
            return frameGui.Contains(label);
        }

        public static void SetTouches(params Touch[] current)
        {
            touches = current;
        }

        /// <summary>A root GameObject outside any scene: no messages under it, unseen by FindObjectsOfType.</summary>
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name) { rootScene = prefabScene };
        }

        /// <summary>The roots of every loaded scene in load order, then those kept by DontDestroyOnLoad.</summary>
        public static List<GameObject> RootObjects()
        {
            var roots = new List<GameObject>();
            foreach (var scene in scenes.Append(ddolScene))
            {
                foreach (var o in objects)
                {
                    if (o is GameObject go && !go.destroyed && go.transform.parent == null && go.rootScene == scene) roots.Add(go);
                }
            }
            return roots;
        }

        public static void Quit()
        {
            foreach (var mb in Running()) Send(mb, "OnApplicationQuit");
            QuitRequested = true;
        }

        /// <summary>One frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, then destroys and scene loads.</summary>
        public static void Step(float deltaTime)
        {
            Time.frameNumber++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.timeD += Time.deltaTime;
            Time.unscaledD += deltaTime;
            (frameKeys, pendingKeys) = (pendingKeys, frameKeys);
            (frameGui, pendingGui) = (pendingGui, frameGui);
            var running = Running();
            foreach (var mb in running)
            {
                if (mb.onEnabled && !mb.destroyed && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            // FixedUpdate runs exactly once per Step with the frame's deltaTime, while Unity runs
            // it zero or more times per frame on its fixed timestep.
            Pass(running, "FixedUpdate");
            Pass(running, "Update");
            foreach (var co in coroutines.ToArray())
            {
                if (!co.done && co.lastFrame != Time.frameNumber && co.Ready) co.Resume();
            }
            Pass(running, "LateUpdate");
            // OnGUI gets one call per Step here, while Unity calls it several times per frame,
            // once for each GUI event such as layout and repaint.
            Pass(running, "OnGUI");
            EndOfFrame();
            frameKeys.Clear();
            frameGui.Clear();
        }

        static void Pass(List<MonoBehaviour> running, string message)
        {
            foreach (var mb in running)
            {
                if (mb.onEnabled && !mb.destroyed && mb.started) Send(mb, message);
            }
        }

        static List<MonoBehaviour> Running()
        {
            return objects.OfType<MonoBehaviour>().Where(mb => mb.onEnabled && !mb.destroyed).OrderBy(ExecutionOrder).ToList();
        }

        static int ExecutionOrder(MonoBehaviour mb)
        {
            var type = mb.GetType();
            if (!orders.TryGetValue(type, out int order))
            {
                order = orders[type] = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            }
            return order;
        }

        static void EndOfFrame()
        {
            ProcessDestroys();
            // Loads and unloads asked for while these run wait for the next frame.
            var unloads = pendingUnloads.ToArray();
            var loads = pendingLoads.ToArray();
            pendingUnloads.Clear();
            pendingLoads.Clear();
            foreach (var (scene, op) in unloads)
            {
                Unload(scene);
                op.isDone = true;
            }
            foreach (var (name, mode) in loads) Load(name, mode);
            ProcessDestroys();
            objects.RemoveAll(o => o.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        static void ProcessDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                var batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        static void Unload(SceneData scene)
        {
            if (!scene.loaded) return;
            foreach (var go in objects.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null && g.rootScene == scene).ToList())
            {
                DestroyNow(go);
            }
            scene.loaded = false;
            scenes.Remove(scene);
            if (activeScene == scene && scenes.Count > 0) activeScene = scenes[0];
        }

        /// <summary>Single drops the loaded scenes; the builder runs with Awake and OnEnable held back until it returns.</summary>
        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in scenes.ToArray()) Unload(old);
            }
            var scene = new SceneData(name) { loaded = true };
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single) activeScene = scene;
            int first = objects.Count;
            buildingScene = scene;
            deferring = true;
            try
            {
                // An unregistered name throws here, and the error is caught and logged; the empty
                // scene is still added and reported as loaded, and in Single mode the old scenes
                // are already gone. Unity instead refuses to load a scene that is not in the
                // build.
                builders[name]();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            finally
            {
                deferring = false;
                buildingScene = null;
            }
            var created = objects.Skip(first).OfType<MonoBehaviour>().OrderBy(ExecutionOrder).ToList();
            foreach (var mb in created)
            {
                if (!mb.destroyed && IsLive(mb.gameObject)) AwakeAndEnable(mb);
            }
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        internal static bool IsLive(GameObject go)
        {
            return !deferring && !go.destroyed && go.activeInHierarchy && !go.IsPrefab;
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awakened)
            {
                mb.awakened = true;
                Send(mb, "Awake");
            }
            if (mb.isEnabled && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnabled = true;
                Send(mb, "OnEnable");
            }
        }

        /// <summary>The object became active in the hierarchy: Awake and OnEnable down its active part.</summary>
        internal static void Activate(GameObject go)
        {
            if (!IsLive(go)) return;
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) AwakeAndEnable(mb);
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Activate(child.gameObject);
            }
        }

        /// <summary>The object became inactive in the hierarchy: its coroutines stop, OnDisable down its part that was active.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) Disable(mb, true);
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            }
        }

        internal static void Disable(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) mb.StopAllCoroutines();
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Send(mb, "OnDisable");
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var tree = go.transform.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
                var behaviours = tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                foreach (var mb in behaviours) Disable(mb, true);
                foreach (var mb in behaviours)
                {
                    if (mb.awakened) Send(mb, "OnDestroy");
                }
                foreach (var g in tree)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                // Destroying a Transform silently does nothing here, while Unity refuses it and
                // logs an error.
                if (c is Transform) return;
                if (c is MonoBehaviour mb)
                {
                    Disable(mb, true);
                    if (mb.awakened) Send(mb, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        /// <summary>Calls a message method by name (private or public, up the class chain); exceptions are logged.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            var type = mb.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                // Any message that returns an IEnumerator, Update included, is started as a
                // coroutine here, while Unity allows this only for some messages such as Start and
                // rejects a coroutine Update.
                if (method.Invoke(mb, null) is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        internal static void LogException(Exception e)
        {
            string at = e.StackTrace?.Split('\n')[0].Trim();
            Debug.LogError(e.GetType().Name + ": " + e.Message + (at == null ? "" : " (" + at + ")"));
        }

        /// <summary>Instantiate: copies the hierarchy and its serialized fields, then wakes the copy if it is live.</summary>
        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(srcGo, parent, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map, 0);
            root.name = srcGo.name + "(Clone)";
            if (placed)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            else if (parent == null)
            {
                root.transform.position = srcGo.transform.position;
                root.transform.rotation = srcGo.transform.rotation;
            }
            if (IsLive(root)) Activate(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { active = src.activeSelf };
            Transform s = src.transform, t = go.transform;
            map[src] = go;
            map[s] = t;
            t.localPos = s.localPos;
            t.localRot = s.localRot;
            t.scale = s.scale;
            if (s is RectTransform sr && t is RectTransform tr)
            {
                tr.anchorMin = sr.anchorMin;
                tr.anchorMax = sr.anchorMax;
                tr.pivot = sr.pivot;
                tr.sizeDelta = sr.sizeDelta;
            }
            if (parent != null) t.Attach(parent);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.gameObject = go;
                go.components.Add(d);
                if (c is Behaviour b) ((Behaviour)d).isEnabled = b.isEnabled;
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in s.children) CloneTree(child.gameObject, t, map, pairs);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in JsonUtility.SerializedFields(src.GetType()))
            {
                if (Cloneable(f.FieldType)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        static bool Cloneable(Type t)
        {
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Cloneable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Cloneable(t.GetGenericArguments()[0]);
            return JsonUtility.IsSerializable(t);
        }

        /// <summary>References into the copied hierarchy go to the copies; lists, arrays and [Serializable] classes are copied deep.</summary>
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case UnityEventBase e:
                    return e.CloneWith(d => d.Target is Object t && map.TryGetValue(t, out var c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d);
                case string _:
                    return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return array;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map, depth));
                    return newList;
            }
            if (value.GetType().IsValueType) return value;
            if (depth >= 10) return null;
            var type = value.GetType();
            var obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, obj, map, depth + 1);
            return obj;
        }
    }
}
