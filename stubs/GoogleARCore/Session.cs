// Stand-in for ARCore SDK for Unity's GoogleARCore session API (Session, AsyncTask, Frame.Raycast, APK checks), driven by
// the phone's state in GoogleARCore.Phone, whose one camera model gives the ray through a screen point.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
    public enum SessionStatus { None, Tracking, NotTracking, FatalError }

    public enum TrackingState { Tracking, Paused, Stopped }

    public enum ApkAvailabilityStatus { UnknownError, UnsupportedDeviceNotCapable, SupportedNotInstalled, SupportedApkTooOld, SupportedInstalled }

    public enum ApkInstallationStatus { Success, ErrorUserDeclined }

    public enum TrackableQueryFilter { All, New }

    [Flags]
    public enum TrackableHitFlags { None = 0, PlaneWithinPolygon = 1, PlaneWithinBounds = 2, PlaneWithinInfinity = 4 }

    public class AsyncTask<T>
    {
        private readonly List<Action<T>> actions = new List<Action<T>>();

        public bool IsComplete { get; private set; }
        public T Result { get; private set; }

        // Completes on the main thread during the next frame with the answer `result` gives then.
        internal AsyncTask(Func<T> result)
        {
            Engine.RunOnMainThread(() => Complete(result()));
        }

        internal AsyncTask()
        {
        }

        internal void Complete(T result)
        {
            Result = result;
            IsComplete = true;
            var pending = actions.ToArray();
            actions.Clear();
            foreach (var action in pending)
            {
                action(result);
            }
        }

        public AsyncTask<T> ThenAction(Action<T> action)
        {
            if (IsComplete)
            {
                action(Result);
            }
            else
            {
                actions.Add(action);
            }
            return this;
        }
    }

    public static class Session
    {
        public static SessionStatus Status
        {
            get
            {
                if (Phone.FatalError)
                {
                    return SessionStatus.FatalError;
                }
                if (Phone.Sessions.Count == 0)
                {
                    return SessionStatus.None;
                }
                return Phone.Tracking ? SessionStatus.Tracking : SessionStatus.NotTracking;
            }
        }

        // All: the planes ARCore still knows (not stopped or merged); New: those no earlier frame's New query returned.
        public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter = TrackableQueryFilter.All) where T : Trackable
        {
            trackables.Clear();
            foreach (var plane in Phone.Planes)
            {
                if (plane.stopped || plane.SubsumedBy != null)
                {
                    continue;
                }
                if (filter == TrackableQueryFilter.New)
                {
                    if (plane.newFrame < 0)
                    {
                        plane.newFrame = Time.frameCount;
                    }
                    if (plane.newFrame != Time.frameCount)
                    {
                        continue;
                    }
                }
                if (plane is T t)
                {
                    trackables.Add(t);
                }
            }
        }

        public static AsyncTask<ApkAvailabilityStatus> CheckApkAvailability()
        {
            return new AsyncTask<ApkAvailabilityStatus>(() => Phone.ApkStatus);
        }

        // The install leaves the app for the Play Store; the phone's InstallAnswer comes when the app has focus again.
        public static AsyncTask<ApkInstallationStatus> RequestApkInstallation(bool userRequested)
        {
            Phone.InstallRequests++;
            Debug.Log("ARCore install requested: " + Phone.InstallRequests);
            var installer = new GameObject("ARCoreInstall").AddComponent<Installer>();
            Engine.SendFocus(false);
            return installer.Task;
        }

        private class Installer : MonoBehaviour
        {
            public readonly AsyncTask<ApkInstallationStatus> Task = new AsyncTask<ApkInstallationStatus>();

            private void OnApplicationFocus(bool focused)
            {
                if (focused && !Task.IsComplete)
                {
                    if (Phone.InstallAnswer == ApkInstallationStatus.Success)
                    {
                        Phone.ApkStatus = ApkAvailabilityStatus.SupportedInstalled;
                    }
                    Destroy(gameObject);
                    Task.Complete(Phone.InstallAnswer);
                }
            }
        }
    }

    public struct TrackableHit
    {
        public Pose Pose { get; internal set; }
        public Trackable Trackable { get; internal set; }
    }

    public static class Frame
    {
        // The phone camera's ray through the screen point hits the nearest tracked plane where it meets it inside its
        // boundary; hit flags other than the plane ones are not modelled.
        public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hitResult)
        {
            hitResult = new TrackableHit();
            var planeFlags = filter & (TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.PlaneWithinBounds | TrackableHitFlags.PlaneWithinInfinity);
            var (origin, direction) = Phone.ScreenRay(new Vector2(x, y));
            float nearest = float.PositiveInfinity;
            foreach (var plane in Phone.Planes)
            {
                float distance = (plane.CenterPose.position.y - origin.y) / direction.y;
                Vector3 point = origin + direction * distance;
                if (planeFlags != TrackableHitFlags.None && plane.SubsumedBy == null && plane.TrackingState == TrackingState.Tracking
                    && distance > 0 && distance < nearest && plane.Contains(point))
                {
                    nearest = distance;
                    hitResult = new TrackableHit { Pose = new Pose(point, plane.CenterPose.rotation), Trackable = plane };
                }
            }
            return nearest < float.PositiveInfinity;
        }
    }

    public class ARCoreSession : MonoBehaviour
    {
        internal override void OnEngineEnable()
        {
            Phone.Sessions.Add(this);
        }

        internal override void OnEngineDisable()
        {
            Phone.Sessions.Remove(this);
        }
    }

    public class ARCoreBackgroundRenderer : MonoBehaviour
    {
    }

    // Host API: the phone's ARCore state and the world it sees.
    public static class Phone
    {
        public static ApkAvailabilityStatus ApkStatus;
        public static ApkInstallationStatus InstallAnswer;
        public static int InstallRequests;
        public static bool Tracking;
        public static bool FatalError;
        internal static readonly List<DetectedPlane> Planes = new List<DetectedPlane>();
        internal static readonly HashSet<ARCoreSession> Sessions = new HashSet<ARCoreSession>();

        static Phone()
        {
            Reset();
            Engine.Resetting += Reset;
        }

        private static void Reset()
        {
            ApkStatus = ApkAvailabilityStatus.SupportedInstalled;
            InstallAnswer = ApkInstallationStatus.Success;
            InstallRequests = 0;
            Tracking = true;
            FatalError = false;
            Planes.Clear();
            Sessions.Clear();
        }

        // The phone's camera: at the phone's pose (the origin, where the scene's camera stands), aimed at the centre of the
        // example's `plane` (0, -1.4, 1.5) so that it shows at the screen's centre, with a 60° vertical field of view.
        // Gives the ray from the camera through a screen point (pixels from the bottom left).
        internal static (Vector3 origin, Vector3 direction) ScreenRay(Vector2 point)
        {
            Vector3 forward = new Vector3(0, -1.4f, 1.5f).normalized, up = Vector3.Cross(forward, Vector3.right);
            float half = Screen.height / 2f, tan30 = 0.57735f;
            Vector3 direction = forward + Vector3.right * ((point.x - Screen.width / 2f) / half * tan30) + up * ((point.y - half) / half * tan30);
            return (Vector3.zero, direction.normalized);
        }

        // A tracked horizontal square plane of side 2 * halfSize around center.
        public static DetectedPlane AddPlane(Vector3 center, float halfSize)
        {
            var plane = new DetectedPlane(new Pose(center, Quaternion.identity));
            plane.SetBoundary(new List<Vector3>
            {
                center + new Vector3(-halfSize, 0, -halfSize), center + new Vector3(-halfSize, 0, halfSize),
                center + new Vector3(halfSize, 0, halfSize), center + new Vector3(halfSize, 0, -halfSize)
            });
            Planes.Add(plane);
            return plane;
        }
    }
}
