// Stand-in for the Unity engine API (UnityEngine): GameObject; its life cycle (registration, AddComponent, SetActive) is run by Host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;

        public GameObject() : this("New Game Object") { }

        /// <summary>Creates the object in the scene, with its Transform.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { m_gameObject = this };
            m_components.Add(transform);
            Host.Register(this);
        }

        public Transform transform { get; }

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy =>
            m_activeSelf && !m_destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Runs OnEnable/OnDisable (and a first Awake) on the enabled scripts whose activity changes.</summary>
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            Host.ChangeHierarchy(this, () => m_activeSelf = value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates and attaches the component; a script gets Awake (and OnEnable) at once if the object is active.</summary>
        public Component AddComponent(Type componentType)
        {
            return Attach((Component)Activator.CreateInstance(componentType, true));
        }

        internal Component Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            Host.Attached(c);
            return c;
        }

        /// <summary>
        /// Any T is accepted here, and no match gives default; Unity's GetComponent throws an
        /// ArgumentException when T is neither a Component type nor an interface.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        /// <summary>Depth first over this object and its children; inactive objects only if asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (var c in InChildren(includeInactive)) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            foreach (var c in InChildren(includeInactive)) if (type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        private IEnumerable<Component> InChildren(bool includeInactive)
        {
            foreach (var go in Host.Subtree(this))
                if (includeInactive || go.activeInHierarchy)
                    foreach (var c in go.m_components) yield return c;
        }
    }
}
