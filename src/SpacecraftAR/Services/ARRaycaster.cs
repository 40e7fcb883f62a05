using GoogleARCore;
using UnityEngine;

namespace SpacecraftAR.Services
{
    public static class ARRaycaster
    {
        public struct ARRaycastHit
        {
            private readonly TrackableHit hit;

            public ARRaycastHit(TrackableHit hit)
            {
                this.hit = hit;
            }

            /// <summary>
            /// Where the ray met the plane.
            /// </summary>
            public Vector3 Position
            {
                get { return hit.Pose.position; }
            }

            /// <summary>
            /// Anchors to the hit plane at the hit pose; the AnchorController removes the anchor (and
            /// what hangs under it) when tracking is lost or the session stops.
            /// </summary>
            public Transform CreateAnchor()
            {
                Anchor anchor = hit.Trackable.CreateAnchor(hit.Pose);
                anchor.gameObject.AddComponent<AnchorController>();
                return anchor.transform;
            }
        }

        /// <summary>
        /// Casts from a screen position against the detected planes; other hits count as a miss.
        /// </summary>
        public static bool Raycast(Vector2 screenPosition, out ARRaycastHit hit)
        {
            hit = default(ARRaycastHit);

            if (!Frame.Raycast(screenPosition.x, screenPosition.y, TrackableHitFlags.PlaneWithinPolygon, out TrackableHit result)
                || !(result.Trackable is DetectedPlane))
                return false;

            hit = new ARRaycastHit(result);
            return true;
        }
    }
}
