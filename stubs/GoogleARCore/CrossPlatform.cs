// Stand-in for ARCore SDK for Unity's cloud anchors (GoogleARCore.CrossPlatform): hosted poses are kept by cloud id in
// CLOUD_STANDIN_DIR/anchors.json, so every instance on this machine can resolve them.
using System;
using System.Text.Json.Nodes;
using UnityEngine;
using Firebase;

namespace GoogleARCore.CrossPlatform
{
    public enum CloudServiceResponse { Success, ErrorResolvingCloudIdNotFound, ErrorInternal }

    public enum XPTrackingState { Tracking, Paused, Stopped }

    public struct CloudAnchorResult
    {
        public CloudServiceResponse Response;
        public XPAnchor Anchor;

        internal CloudAnchorResult(CloudServiceResponse response, XPAnchor anchor)
        {
            Response = response;
            Anchor = anchor;
        }
    }

    public class XPAnchor : MonoBehaviour
    {
        public string CloudId { get; internal set; }

        public XPTrackingState TrackingState
        {
            get { return Phone.Tracking ? XPTrackingState.Tracking : XPTrackingState.Paused; }
        }
    }

    public static class XPSession
    {
        private const string File = "anchors.json";

        // The anchor's world pose is hosted under a new cloud id; the XPAnchor joins the anchor's object.
        public static AsyncTask<CloudAnchorResult> CreateCloudAnchor(Anchor anchor)
        {
            return new AsyncTask<CloudAnchorResult>(() =>
            {
                if (anchor == null)
                {
                    return new CloudAnchorResult(CloudServiceResponse.ErrorInternal, null);
                }
                // Hosting succeeds for any non-null anchor whatever Phone.Tracking says, while
                // ARCore's hosting can fail, for instance when the session is not tracking.
                var id = "ua-" + Guid.NewGuid().ToString("N");
                var p = anchor.transform.position;
                var r = anchor.transform.rotation;
                CloudStore.Update(File, root =>
                {
                    var all = root as JsonObject ?? new JsonObject();
                    all[id] = new JsonObject { ["x"] = p.x, ["y"] = p.y, ["z"] = p.z, ["qx"] = r.x, ["qy"] = r.y, ["qz"] = r.z, ["qw"] = r.w };
                    return all;
                });
                var xp = anchor.gameObject.AddComponent<XPAnchor>();
                xp.CloudId = id;
                return new CloudAnchorResult(CloudServiceResponse.Success, xp);
            });
        }

        // A new object "XPAnchor" at the hosted pose.
        public static AsyncTask<CloudAnchorResult> ResolveCloudAnchor(string cloudId)
        {
            return new AsyncTask<CloudAnchorResult>(() =>
            {
                var all = CloudStore.Update(File, null) as JsonObject;
                if (cloudId == null || all == null || !(all[cloudId] is JsonObject v))
                {
                    return new CloudAnchorResult(CloudServiceResponse.ErrorResolvingCloudIdNotFound, null);
                }
                Func<string, float> f = k => (float)v[k];
                var go = new GameObject("XPAnchor");
                go.transform.position = new Vector3(f("x"), f("y"), f("z"));
                go.transform.rotation = new Quaternion(f("qx"), f("qy"), f("qz"), f("qw"));
                var xp = go.AddComponent<XPAnchor>();
                xp.CloudId = cloudId;
                return new CloudAnchorResult(CloudServiceResponse.Success, xp);
            });
        }
    }
}
