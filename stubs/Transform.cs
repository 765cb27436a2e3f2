// Stand-in for the Unity engine API (UnityEngine): Transform, with world values computed from the parent chain.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World position, rotation and scale are computed on each read from the parent chain and are
    /// never cached, while the local values are plain fields. Reparenting goes through
    /// Host.ChangeHierarchy. When a scale component is zero, converting a world point to local
    /// space gives 0 on that axis instead of dividing by zero.
    /// </summary>
    public sealed class Transform : Component
    {
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Vector3 position
        {
            get => m_parent is null ? m_localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(m_localPosition);
            set => m_localPosition = m_parent is null ? value : m_parent.WorldToLocal(value);
        }

        public Quaternion rotation
        {
            get => m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        /// <summary>Product of the scales up the chain (as Unity, exact only without skew).</summary>
        public Vector3 lossyScale => m_parent is null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent is null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        // The exact inverse of localToWorldMatrix, undone one level at a time.
        private Vector3 WorldToLocal(Vector3 world)
        {
            var p = (m_parent is null ? world : m_parent.WorldToLocal(world)) - m_localPosition;
            p = Quaternion.Inverse(m_localRotation) * p;
            return new Vector3(Div(p.x, m_localScale.x), Div(p.y, m_localScale.y), Div(p.z, m_localScale.z));
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var eulerRot = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * eulerRot;
            else rotation = rotation * (Quaternion.Inverse(rotation) * eulerRot * rotation);
        }

        public Transform parent { get => m_parent; set => SetParent(value); }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Reparents; with worldPositionStays the world position, rotation and scale are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is not null && parent.m_destroyed) parent = null;
            if (ReferenceEquals(parent, m_parent)) return;
            for (var p = parent; p is not null; p = p.m_parent)
                if (ReferenceEquals(p, this)) { Debug.LogError("SetParent: the new parent is a child of this transform."); return; }
            Vector3 pos = position, scale = lossyScale;
            var rot = rotation;
            Host.ChangeHierarchy(gameObject, () =>
            {
                m_parent?.m_children.Remove(this);
                m_parent = parent;
                parent?.m_children.Add(this);
            });
            if (!worldPositionStays) return;
            rotation = rot;
            position = pos;
            var ps = parent is null ? Vector3.one : parent.lossyScale;
            m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }

        internal void Detach()
        {
            m_parent?.m_children.Remove(this);
            m_parent = null;
        }
    }
}
