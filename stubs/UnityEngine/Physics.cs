// Stand-in for Unity's physics queries over enabled sphere colliders on active objects: Physics.OverlapSphereNonAlloc,
// and for the TouchScript stand-in's camera layer a ray cast to the nearest collider.
using System;
using System.Collections.Generic;
using System.Linq;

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

        // How far along the unit direction the ray from origin enters the collider (0 from inside), or infinity.
        internal virtual float Cast(Vector3 origin, Vector3 direction) { return float.PositiveInfinity; }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        // The radius grows with the transform's lossy x scale; center is not modelled.
        private float WorldRadius
        {
            get
            {
                float scale = 1f;
                for (var t = transform; t != null; t = t.parent)
                {
                    scale *= t.localScale.x;
                }
                return m_Radius * Math.Abs(scale);
            }
        }

        internal override bool Overlaps(Vector3 position, float r)
        {
            return (transform.position - position).magnitude <= r + WorldRadius;
        }

        internal override float Cast(Vector3 origin, Vector3 direction)
        {
            Vector3 to = transform.position - origin;
            float along = to.x * direction.x + to.y * direction.y + to.z * direction.z;
            float r = WorldRadius, inside = r * r - (to.sqrMagnitude - along * along);
            if (inside < 0 || along + MathF.Sqrt(inside) < 0)
            {
                return float.PositiveInfinity;
            }
            return Math.Max(0, along - MathF.Sqrt(inside));
        }
    }

    public static class Physics
    {
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
        {
            int n = 0;
            foreach (var c in Live())
            {
                if (n == results.Length)
                {
                    break;
                }
                if (c.Overlaps(position, radius))
                {
                    results[n++] = c;
                }
            }
            return n;
        }

        // The nearest collider the ray (unit direction) meets, or null.
        internal static Collider Raycast(Vector3 origin, Vector3 direction)
        {
            return Live().OrderBy(c => c.Cast(origin, direction)).FirstOrDefault(c => !float.IsInfinity(c.Cast(origin, direction)));
        }

        private static List<Collider> Live()
        {
            Collider.all.RemoveAll(c => c == null);
            return Collider.all.FindAll(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy);
        }
    }
}
