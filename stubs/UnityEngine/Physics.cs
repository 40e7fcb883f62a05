// Stand-in for Unity's physics queries: Physics.OverlapSphereNonAlloc over enabled sphere colliders on active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        [SerializeField] private bool m_Enabled = true;

        static Collider()
        {
            Engine.Resetting += () => all.Clear();
        }

        public Collider()
        {
            all.Add(this);
        }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        internal virtual bool Overlaps(Vector3 position, float radius) { return false; }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        // The radius grows with the transform's lossy x scale; center is not modelled.
        internal override bool Overlaps(Vector3 position, float r)
        {
            float scale = 1f;
            for (var t = transform; t != null; t = t.parent)
            {
                scale *= t.localScale.x;
            }
            Vector3 p = transform.position;
            float dx = p.x - position.x, dy = p.y - position.y, dz = p.z - position.z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz) <= r + m_Radius * Math.Abs(scale);
        }
    }

    public static class Physics
    {
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
        {
            Collider.all.RemoveAll(c => c == null);
            int n = 0;
            foreach (var c in Collider.all)
            {
                if (n == results.Length)
                {
                    break;
                }
                if (c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy && c.Overlaps(position, radius))
                {
                    results[n++] = c;
                }
            }
            return n;
        }
    }
}
