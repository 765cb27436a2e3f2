// Stand-in for the Unity engine API (UnityEngine): Object, Component, Behaviour, MonoBehaviour and the engine components the timeline runtime touches.
using System;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. As in Unity, a destroyed object compares equal to null and tests false;
    /// an object made with <c>new</c> (not through AddComponent) counts as alive here.
    /// </summary>
    public class Object
    {
        private static int s_nextId;
        private readonly int m_instanceId = Interlocked.Increment(ref s_nextId);
        private string m_name = "";
        internal bool m_destroying, m_destroyed;

        public string name
        {
            get => this is Component c && c.m_gameObject is not null ? c.m_gameObject.name : m_name;
            set { if (this is Component c && c.m_gameObject is not null) c.m_gameObject.name = value; else m_name = value; }
        }

        public int GetInstanceID() => m_instanceId;

        /// <summary>Destroys at once (Unity waits for the end of the frame): OnDisable and OnDestroy run, then the object equals null.</summary>
        public static void Destroy(Object obj) => Host.Destroy(obj);

        public static implicit operator bool(Object o) => o is not null && !o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.m_destroyed;
            if (b is null) return a.m_destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && m_destroyed;
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>The components of that type on the active objects of the scene (enabled ones, for behaviours).</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Host.FindAll<T>();
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            m_gameObject.GetComponentsInChildren(type, includeInactive);
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        /// <summary>Changing it on an active GameObject runs OnEnable/OnDisable, as Unity does.</summary>
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && !m_destroyed && m_gameObject is not null && m_gameObject.activeInHierarchy)
                    Host.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    /// <summary>Scripts: the host sends them Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy (see Host).</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class ReflectionProbe : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }
}
