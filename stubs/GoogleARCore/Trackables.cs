// Stand-in for ARCore SDK for Unity's trackables: Trackable (tracking while a session is enabled and the phone tracks),
// DetectedPlane (host-made, see Phone.AddPlane) and Anchor.
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
    public abstract class Trackable
    {
        internal bool stopped;

        // Paused while no ARCoreSession is enabled or the phone does not track, Stopped for good once ARCore drops it.
        public virtual TrackingState TrackingState
        {
            get { return stopped ? TrackingState.Stopped : Phone.Tracking && Phone.Sessions.Count > 0 ? TrackingState.Tracking : TrackingState.Paused; }
        }

        public Anchor CreateAnchor(Pose pose)
        {
            var go = new GameObject("Anchor");
            go.transform.position = pose.position;
            go.transform.rotation = pose.rotation;
            var anchor = go.AddComponent<Anchor>();
            anchor.trackable = this;
            return anchor;
        }
    }

    public class DetectedPlane : Trackable
    {
        private readonly List<Vector3> boundary = new List<Vector3>();
        internal int newFrame = -1;

        internal DetectedPlane(Pose center)
        {
            CenterPose = center;
        }

        public DetectedPlane SubsumedBy { get; private set; }
        public Pose CenterPose { get; private set; }

        // Whether the point's x, z lies inside the boundary (even-odd rule).
        internal bool Contains(Vector3 point)
        {
            bool inside = false;
            for (int i = 0, j = boundary.Count - 1; i < boundary.Count; j = i++)
            {
                Vector3 a = boundary[i], b = boundary[j];
                if ((a.z > point.z) != (b.z > point.z) && point.x < a.x + (point.z - a.z) * (b.x - a.x) / (b.z - a.z))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public void GetBoundaryPolygon(List<Vector3> boundaryPoints)
        {
            boundaryPoints.Clear();
            boundaryPoints.AddRange(boundary);
        }

        // Host API: the plane grows or changes shape, ARCore stops tracking it, or merges it into another plane.
        public void SetBoundary(List<Vector3> points)
        {
            boundary.Clear();
            boundary.AddRange(points);
        }

        public void Stop()
        {
            stopped = true;
        }

        public void SubsumeInto(DetectedPlane other)
        {
            SubsumedBy = other;
        }
    }

    public class Anchor : MonoBehaviour
    {
        internal Trackable trackable;

        public TrackingState TrackingState
        {
            get
            {
                var t = trackable;
                while (t is DetectedPlane plane && plane.SubsumedBy != null)
                {
                    t = plane.SubsumedBy;
                }
                if (t != null && t.TrackingState == TrackingState.Stopped)
                {
                    return TrackingState.Stopped;
                }
                return Phone.Tracking ? TrackingState.Tracking : TrackingState.Paused;
            }
        }
    }
}
