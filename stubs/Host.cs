// Stand-in for Unity's player loop (the host): the scene registry, script messages, Destroy, and stepping frames.
//
// - new GameObject(name) registers the object; AddComponent runs the script's Awake, then OnEnable (if the object is
//   active and the script enabled), at once, as Unity does.
// - Messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are found by reflection: the most-derived
//   parameterless instance method of that name (any access) up to MonoBehaviour; an exception thrown by one is logged
//   (Debug.LogException) and the loop goes on, as in Unity.
// - Object.Destroy acts at once (Unity waits for the end of the frame): OnDisable, OnDestroy, then the object equals null.
// - Host.Step(dt) is one frame: Time and Input are set, then Start (first time), Update and LateUpdate run on every
//   enabled script of an active object, in creation order, over a snapshot (objects destroyed meanwhile are skipped).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_scripts = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>One frame: sets Time.deltaTime, advances Time.time and Time.frameCount, then Start/Update/LateUpdate.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            var scripts = s_scripts.ToArray();
            foreach (var s in scripts)
                if (Runs(s) && !s.m_started) { s.m_started = true; Send(s, "Start"); }
            foreach (var s in scripts)
                if (Runs(s) && s.m_started) Send(s, "Update");
            foreach (var s in scripts)
                if (Runs(s) && s.m_started) Send(s, "LateUpdate");
        }

        /// <summary>Destroys every object (between tests) and resets Time and Input.</summary>
        public static void Clear()
        {
            foreach (var go in s_objects.ToArray())
                if (go.transform.parent is null) Destroy(go);
            s_objects.Clear();
            s_scripts.Clear();
            Time.deltaTime = 0f;
            Time.time = 0f;
            Time.frameCount = 0;
            Input.Reset();
        }

        /// <summary>
        /// Adds a component whose serialized fields are set before its Awake, as when the engine loads a scene.
        /// </summary>
        public static T Load<T>(GameObject go, params (string field, object value)[] serialized) where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            for (var t = typeof(T); t is not null; t = t.BaseType)
                foreach (var (field, value) in serialized)
                    t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(c, value);
            return (T)go.Attach(c);
        }

        /// <summary>The key goes down: GetKeyDown in the next Step.</summary>
        public static void PressKey(KeyCode key) => Input.Press(key);

        private static bool Runs(MonoBehaviour s) => !s.m_destroyed && s.enabled && s.gameObject.activeInHierarchy;

        internal static void Register(GameObject go) => s_objects.Add(go);

        internal static T[] FindAll<T>() where T : Object =>
            s_objects.FindAll(go => go.activeInHierarchy).SelectMany(go => go.m_components).OfType<T>().Where(c => c is not Behaviour b || b.enabled).ToArray();

        internal static void Attached(Component c)
        {
            if (c is not MonoBehaviour s) return;
            s_scripts.Add(s);
            if (s.gameObject.activeInHierarchy) Activate(s);
        }

        private static void Activate(MonoBehaviour s)
        {
            if (!s.m_awoken) { s.m_awoken = true; Send(s, "Awake"); }
            if (!s.m_destroyed && s.enabled && s.gameObject.activeInHierarchy) Send(s, "OnEnable");
        }

        /// <summary>Runs a change of activity or parent and sends OnEnable/OnDisable where activeInHierarchy flips.</summary>
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            var objects = Subtree(root);
            var before = objects.ConvertAll(go => go.activeInHierarchy);
            change();
            for (var i = 0; i < objects.Count; i++)
            {
                var now = objects[i].activeInHierarchy;
                if (now == before[i]) continue;
                foreach (var c in objects[i].m_components.ToArray())
                {
                    if (c is not MonoBehaviour s || s.m_destroyed) continue;
                    if (now) Activate(s);
                    else if (s.enabled) Send(s, "OnDisable");
                }
            }
        }

        /// <summary>The object and all its descendants, depth first.</summary>
        internal static List<GameObject> Subtree(GameObject root) => DepthFirst(root, new List<GameObject>());

        private static List<GameObject> DepthFirst(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.m_children) DepthFirst(child.gameObject, into);
            return into;
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.m_destroying || obj.m_destroyed) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (obj is not GameObject go)
            {
                obj.m_destroying = true;
                if (obj is Component c) DestroyComponent(c);
                obj.m_destroyed = true;
                return;
            }
            var objects = Subtree(go);
            foreach (var g in objects) g.m_destroying = true;
            foreach (var g in objects)
                if (g.activeInHierarchy)
                    foreach (var c in g.m_components.ToArray())
                        if (c is MonoBehaviour s && !s.m_destroyed && s.enabled) Send(s, "OnDisable");
            foreach (var g in objects)
                foreach (var c in g.m_components.ToArray())
                {
                    c.m_destroying = true;
                    if (c is MonoBehaviour s && s.m_awoken && !s.m_destroyed) Send(s, "OnDestroy");
                    c.m_destroyed = true;
                    if (c is MonoBehaviour m) s_scripts.Remove(m);
                }
            go.transform.Detach();
            foreach (var g in objects)
            {
                g.m_destroyed = true;
                g.m_components.Clear();
                s_objects.Remove(g);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour s)
            {
                if (s.enabled && s.gameObject is not null && s.gameObject.activeInHierarchy) Send(s, "OnDisable");
                if (s.m_awoken) Send(s, "OnDestroy");
                s_scripts.Remove(s);
            }
            c.gameObject?.m_components.Remove(c);
        }

        /// <summary>Sends a message to a script if its class (or a base up to MonoBehaviour) declares it.</summary>
        internal static void Send(MonoBehaviour target, string message)
        {
            var type = target.GetType();
            if (!s_messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method is null && t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                s_messages[(type, message)] = method;
            }
            if (method is null) return;
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
        }
    }
}
