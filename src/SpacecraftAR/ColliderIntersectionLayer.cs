/*
 * A touch layer whose hit test ignores where the pointer is: it reports a hit on the first
 * collider overlapping a small sphere at the layer's own position, and a miss otherwise.
 */
using UnityEngine;
using TouchScript.Hit;
using TouchScript.Pointers;
using TouchScript.Layers;

namespace SpacecraftAR
{
    public class ColliderIntersectionLayer : TouchLayer
    {
        [Tooltip("The radius of the camera to use in collider intersection checks.")]
        [SerializeField]
        private float intersectionRadius = 0.1f;

        /// <summary>
        /// A one-element buffer lets the non-allocating overlap query run without garbage, but it
        /// records only one collider.
        /// </summary>
        private readonly Collider[] results = new Collider[1];

        protected override void Awake()
        {
            Name = "Collider Intersection";

            base.Awake();
        }

        public override HitResult Hit(IPointer pointer, out HitData hit)
        {
            // Uses the layer object's position, not the pointer, so every pointer resolves to the
            // same collider.
            int overlapCount = Physics.OverlapSphereNonAlloc(transform.position, intersectionRadius, results);

            if (overlapCount > 0)
            {
                hit = new HitData(results[0].transform, this, false);

                return HitResult.Hit;
            }

            hit = new HitData();

            return HitResult.Miss;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, intersectionRadius);
        }
    }
}
