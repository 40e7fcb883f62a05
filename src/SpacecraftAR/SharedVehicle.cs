/*
 * Publishes a vehicle the local user owns. Start gives the vehicle an ID if it has none, registers
 * it in a static map, and tells Firebase to delete its data node when the client disconnects.
 * Sharing follows the database's Connected and Disconnected events. StartSharing writes the
 * vehicle type. It then either hosts a cloud anchor through XPSession or reuses a known anchor ID,
 * stores that ID under the current room, and starts a coroutine that keeps writing the transform.
 * StopSharing reverses this, and the sharing flag makes repeated start or stop calls do nothing.
 * OnDestroy deletes the data node and unregisters the instance.
 */
using System.Collections;
using System.Collections.Generic;
using GoogleARCore;
using GoogleARCore.CrossPlatform;
using UnityEngine;

using Firebase.Database;

namespace SpacecraftAR
{
    /// <summary>
    /// Represents a vehicle the local user owns and whose state should be kept in sync as much as possible.
    /// </summary>
    public class SharedVehicle : MonoBehaviour
    {
        [SerializeField]
        public VehicleAsset VehicleType;

        [SerializeField]
        private string vehicleID;

        public VehicleAsset vehicleTypeDownload;

        /// <summary>
        /// The anchor ID which links to this vehicle. Only used within multiplayer rooms.
        /// </summary>
        private string anchorID;

        // Cache for the service
        private VehicleDatabase database;

        /// <summary>
        /// Room-scoped anchor entry; it is non-null only while the anchor ID is published in a
        /// room.
        /// </summary>
        private DatabaseReference vehicleAnchorRef;
        private DatabaseReference vehicleDataRef;

        // Internal state flags
        private bool sharing = false;

        /// <summary>
        /// The coroutine handles are kept so that StopSharing can stop the same instances
        /// StartSharing started.
        /// </summary>
        private IEnumerator syncCoroutine;
        private IEnumerator xpanchorCoroutine;

        private static readonly Dictionary<string, SharedVehicle> members = new Dictionary<string, SharedVehicle>();

        private ParseConfigFile parseConfig;

        public static SharedVehicle FindSharedVehicle(string vehicleID)
        {
            Debug.Log("FindSharedVehicle -- " + vehicleID);
            if (!members.ContainsKey(vehicleID)) return null;
            return members[vehicleID];
        }

        /// <summary>
        /// Returns a reference to the vehicle's data path; typically you'd listen for changes on this reference using addValueChangeListener
        /// </summary>
        public DatabaseReference VehicleData { get { return vehicleDataRef; } }

        private void Start()
        {
            // The parsed config is only read when the vehicle type has a NetworkID of 0.
            parseConfig = FindObjectOfType<ParseConfigFile>();
            database = ServiceLocator.LocateService<VehicleDatabase>();
            if (database == null)
            {
                Debug.LogError("The shared vehicle component requires a shared vehicle database.");
                // This removes only the component, not the game object. GuestVehicle's own Destroy
                // method removes the game object or its anchor.
                Destroy(this);
                return;
            }

            if (string.IsNullOrEmpty(vehicleID))
            {
                // A fresh UUID is generated when no ID was set in the inspector.
                vehicleID = VehicleDatabase.CreateVehicleUUID();
            }

            Debug.Log("SharingVehicle??  -- id: " + vehicleID + "- name: " + (VehicleType ? VehicleType.CarouselName : null));
            // A NetworkID of 0 sends the asset to be set up from the config entry matching its
            // CarouselName. The path combines the persistent data path, the platform directory
            // name and that entry's model name with ".unity3d".
            if (VehicleType && VehicleType.NetworkID == 0)
            {
                string path = Application.persistentDataPath + "/assetBundles/unity2018_f2/" + parseConfig.platformABDidectoryName + "/" + parseConfig.getVehicle(VehicleType.CarouselName).modelName + ".unity3d";
                VehicleType.initializeVehicleAsset(parseConfig.getVehicle(VehicleType.CarouselName), path);
                Debug.Log("Get VehicleID from Config: " + parseConfig.getVehicle(VehicleType.CarouselName).NetworkId);
                Debug.Log("ZZ");
            }

            Debug.Log("Adding Vehicle to Database  -- id: " + vehicleID + "- name: " + (VehicleType ? VehicleType.CarouselName : null));
            // Dictionary.Add throws ArgumentException if a second instance uses the same ID.
            members.Add(vehicleID, this);

            vehicleDataRef = VehicleDatabase.VehicleDataReference(vehicleID);
            // This is a server-side disconnect action, so guests see the node vanish even if this
            // client drops without reaching OnDestroy.
            vehicleDataRef.OnDisconnect().RemoveValue();

            database.Connected += DatabaseConnectedHandler;
            database.Disconnected += DatabaseDisconnectedHandler;

            // If the database is already connected, no Connected event will arrive, so sharing
            // starts immediately.
            if (database.IsConnected) StartSharing();
        }

        private void OnDestroy()
        {
            // The entry is removed only when it maps to this instance.
            if (members.ContainsKey(vehicleID) && members[vehicleID] == this)
            {
                members.Remove(vehicleID);
            }

            if (vehicleDataRef != null)
            {
                // The removal is not awaited. Guests receive a snapshot that no longer exists and
                // stop updating. Setting the reference to null also ends SyncCoroutine's loop.
                vehicleDataRef.RemoveValueAsync();
                vehicleDataRef = null;
            }

            if (database != null)
            {
                database.Connected -= DatabaseConnectedHandler;
                database.Disconnected -= DatabaseDisconnectedHandler;
            }

            StopSharing();
        }

        #region Sharing State
        private void DatabaseConnectedHandler(object sender)
        {
            StartSharing();
        }

        private void DatabaseDisconnectedHandler(object sender)
        {
            StopSharing();
        }

        private void StartSharing()
        {

            Debug.Log("KESTREL: StartSharing");
            // This guard keeps a repeated Connected event from starting duplicate coroutines or
            // rewriting the anchor.
            if (sharing) return;
            sharing = true;

            // The type is written as the asset's NetworkID, or -1 when no VehicleType is assigned.
            vehicleDataRef.Child("type").SetValueAsync(VehicleType ? VehicleType.NetworkID : -1);
            // With no anchor ID yet, a cloud anchor is hosted. After a reconnect, the stored ID is
            // published again without hosting a new anchor.
            if (string.IsNullOrEmpty(anchorID))
            {
                Debug.Log("KESTREL: StartSharing starting xpanchorCoroutine");
                StartCoroutine(xpanchorCoroutine = CreateXPAnchorCoroutine());
            }
            else
            {
                ShareVehicleAnchorWithCurrentRoom();
            }

            StartCoroutine(syncCoroutine = SyncCoroutine());
        }

        private void StopSharing()
        {
            if (!sharing) return;
            sharing = false;

            // An empty anchor ID means hosting may still be running, so only that coroutine is
            // stopped. The anchorID value itself survives so that the next StartSharing can reuse
            // it.
            if (string.IsNullOrEmpty(anchorID))
            {
                StopCoroutine(xpanchorCoroutine);
                xpanchorCoroutine = null;
            }
            else
            {
                RemoveVehicleAnchorFromCurrentRoom();
            }

            StopCoroutine(syncCoroutine);
            syncCoroutine = null;
        }
        #endregion

        #region XP Anchors
        private IEnumerator CreateXPAnchorCoroutine()
        {
            // Without an Anchor among the parents no anchor ID is ever set and no room entry is
            // written, though transform syncing still runs.
            var anchor = GetComponentInParent<Anchor>();

            if (anchor == null)
            {
                yield break;
            }

            var task = XPSession.CreateCloudAnchor(anchor);
            Debug.Log("KESTREL: CreateXPAnchorCoroutine anchor exists");
 
            // The hosting task is polled every 0.1 seconds until it completes.
            while (!task.IsComplete)
            {
                Debug.Log("KESTREL: CreateXPAnchorCoroutine task not complete.");
                yield return new WaitForSeconds(0.1f);
            }
 
            var result = task.Result;
            if (result.Response == CloudServiceResponse.Success)
            {
                Debug.Log("KESTREL: CreateXPAnchorCoroutine success!");
                // Storing the cloud ID makes later StartSharing calls skip hosting.
                anchorID = task.Result.Anchor.CloudId;
                ShareVehicleAnchorWithCurrentRoom();
            }
            else
            {
                Debug.LogError("Unable to create cloud anchor: " + task.Result.Response);
            }
        }
        
        private void ShareVehicleAnchorWithCurrentRoom()
        {
            Debug.Log("KESTREL: ShareVehicleAnchorWithCurrentRoom");
            // Clearing the previous entry first keeps a re-share from leaving the ID behind in a
            // room this client has left.
            RemoveVehicleAnchorFromCurrentRoom();
            if (!database.IsConnected) return;

            if (string.IsNullOrEmpty(vehicleID) || string.IsNullOrEmpty(anchorID))
            {
                return;
            }

            vehicleAnchorRef = VehicleDatabase.VehicleAnchorReference(database.CurrentRoom, vehicleID);
            // The entry is scheduled for deletion if the client disconnects, matching the vehicle
            // data node.
            vehicleAnchorRef.OnDisconnect().RemoveValue();
            vehicleAnchorRef.SetValueAsync(anchorID);
        }

        private void RemoveVehicleAnchorFromCurrentRoom()
        {
            if (vehicleAnchorRef == null)
            {
                return;
            }

            vehicleAnchorRef.RemoveValueAsync();
            vehicleAnchorRef = null;
        }
        #endregion

        private IEnumerator SyncCoroutine()
        {
            // Each pass writes the current local transform as JSON under the "transform" child,
            // which GuestVehicle reads. It then yields a WaitForTaskCompleted on that write before
            // the next pass, so the write rate follows the server's responses rather than the
            // frame rate.
            while (vehicleDataRef != null)
            {
                var sharedTransform = new SharedVehicleTransform {
                    localPosition = transform.localPosition,
                    localRotation = transform.localRotation,
                    localScale = transform.localScale
                };

                var json = JsonUtility.ToJson(sharedTransform);
                var task = vehicleDataRef.Child("transform").SetRawJsonValueAsync(json);

                yield return new WaitForTaskCompleted(task);
            }
        }
    }
}
