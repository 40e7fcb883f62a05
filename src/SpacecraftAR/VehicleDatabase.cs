/*
 * Keeps the vehicle types known by network ID, creates or joins group mission rooms in Firebase,
 * and places the vehicles other users anchored in the current room. ConnectToRoom or
 * ConnectToRandomRoom set the room; ResolveGuestVehicles then reads the room's anchors, resolves
 * each through the cloud anchor service, reads the vehicle's type and instantiates that type's
 * model under the anchor as a GuestVehicle. Types come from the serialized list or from
 * addVehicleAssetToAssetMap, whose bundles are opened on first use. Firebase replies go through
 * OnMainThread, and the guest callbacks recheck the room before acting.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Firebase.Database;
using GoogleARCore;
using GoogleARCore.CrossPlatform;
using SpacecraftAR.Extensions;
using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// The vehicle types by network ID and the group mission rooms shared through the database.
    /// Layout: vehicles/&lt;id&gt;/{type, transform}; rooms/&lt;room&gt;/host; rooms/&lt;room&gt;/anchors/&lt;id&gt; = cloud anchor ID.
    /// </summary>
    [CreateAssetMenu(menuName = "SpacecraftAR/Data/Vehicle Database")]
    public class VehicleDatabase : ScriptableObject, Service
    {
        /// <summary>
        /// How many random room codes are tried before ConnectToRandomRoom reports failure.
        /// </summary>
        private const int MaxRoomTries = 10;

        /// <summary>
        /// Where a downloaded type's model is loaded from when it has none yet.
        /// </summary>
        private sealed class BundleModel
        {
            public string Path;
            /// <summary>
            /// The asset name inside the bundle; a null model name becomes empty.
            /// </summary>
            public string Name;
        }

        [SerializeField]
        [Tooltip("The vehicle types built into the app.")]
        private VehicleAssetList vehicles;

        // Types added at run time (downloaded vehicles), by network ID
        private readonly Dictionary<int, VehicleAsset> assetMap = new Dictionary<int, VehicleAsset>();
        /// <summary>
        /// Bundle sources by network ID; LoadModel reads them only for types that have no model
        /// yet.
        /// </summary>
        private readonly Dictionary<int, BundleModel> bundles = new Dictionary<int, BundleModel>();

        // Guest vehicles whose anchor is being resolved, and those placed but maybe not started yet
        private readonly HashSet<string> resolving = new HashSet<string>();
        /// <summary>
        /// Cleared on Disconnect; a destroyed entry compares equal to null and no longer keeps its
        /// vehicle from being resolved again.
        /// </summary>
        private readonly Dictionary<string, GuestVehicle> placed = new Dictionary<string, GuestVehicle>();

        /// <summary>
        /// Both pass this database as their argument.
        /// </summary>
        public event System.Action<object> Connected, Disconnected;

        public bool IsConnected { get; private set; }
        /// <summary>
        /// Null while disconnected.
        /// </summary>
        public string CurrentRoom { get; private set; }

        public void Register()
        {
            ServiceLocator.RegisterService<VehicleDatabase>(this);
        }

        #region Data Layout
        public static string CreateVehicleUUID()
        {
            // Format "N" gives 32 hexadecimal digits with no hyphens or braces.
            return System.Guid.NewGuid().ToString("N");
        }

        public static DatabaseReference VehicleDataReference(string vehicleID)
        {
            return FirebaseDatabase.DefaultInstance.GetReference("vehicles").Child(vehicleID);
        }

        /// <summary>
        /// The node that holds the cloud anchor ID of a vehicle in the room.
        /// </summary>
        public static DatabaseReference VehicleAnchorReference(string room, string vehicleID)
        {
            return RoomReference(room).Child("anchors").Child(vehicleID);
        }

        private static DatabaseReference RoomReference(string room)
        {
            return FirebaseDatabase.DefaultInstance.GetReference("rooms").Child(room);
        }
        #endregion

        #region Rooms
        public void DoesRoomExist(string room, System.Action<bool> done)
        {
            // A failed read also reports false, so to done a failed read and a missing room look
            // the same.
            OnMainThread(RoomReference(room).GetValueAsync(), t => done(!Failed(t) && t.Result.Exists));
        }

        public void ConnectToRandomRoom(MonoBehaviour host, System.Action<bool> done)
        {
            // The coroutine runs on host because this ScriptableObject cannot start coroutines
            // itself.
            host.StartCoroutine(ConnectToRandomRoomCoroutine(done));
        }

        private IEnumerator ConnectToRandomRoomCoroutine(System.Action<bool> done)
        {
            for (int i = 0; i < MaxRoomTries; i++)
            {
                // A code from 0000 to 9999; for example 42 becomes "0042".
                var code = Random.Range(0, 10000).ToString("D4");
                var room = RoomReference(code);

                var read = room.GetValueAsync();
                yield return new WaitForTaskCompleted(read);
                // A failed read ends all tries and reports failure, while a taken code just moves
                // on to the next try.
                if (Failed(read)) break;
                if (read.Result.Exists) continue;

                // The marker keeps the room existing until the host's app quits
                var marker = room.Child("host");
                // Registered before the write, so the marker is not left in place without its
                // removal set up.
                marker.OnDisconnect().RemoveValue();
                var write = marker.SetValueAsync(true);
                yield return new WaitForTaskCompleted(write);
                if (Failed(write)) break;

                // No guest vehicles are resolved, since the room did not exist a moment ago.
                ConnectToRoom(code, false);
                // Called after ConnectToRoom, so Connected listeners have already run when the
                // caller hears of success.
                done(true);
                yield break;
            }

            // Reached after ten taken codes or any failed read or write.
            Debug.LogWarning("Unable to create a group mission room.");
            done(false);
        }

        public void ConnectToRoom(string room, bool resolveGuestVehicles)
        {
            // Leaving the old room first clears placed and raises Disconnected before Connected
            // fires for the new room; nothing is written to the database here.
            Disconnect();

            IsConnected = true;
            CurrentRoom = room;
            if (Connected != null) Connected(this);

            if (resolveGuestVehicles) ResolveGuestVehicles();
        }

        public void Disconnect()
        {
            // Nothing happens, and no event fires, when already disconnected.
            if (!IsConnected) return;

            IsConnected = false;
            CurrentRoom = null;
            // resolving is kept; resolutions under way remove their own entries and drop their
            // results once they see the room has changed.
            placed.Clear();
            if (Disconnected != null) Disconnected(this);
        }
        #endregion

        #region Guest Vehicles
        public void ResolveGuestVehicles()
        {
            if (!IsConnected) return;

            // Captured so a reply that arrives after a switch of rooms is recognised and dropped.
            var room = CurrentRoom;
            OnMainThread(RoomReference(room).Child("anchors").GetValueAsync(), task =>
            {
                if (Failed(task))
                {
                    Debug.LogWarning("Unable to read the anchors of room " + room + ".");
                    return;
                }

                if (!IsConnected || CurrentRoom != room) return;

                foreach (var child in task.Result.Children)
                {
                    var vehicleID = child.Key;
                    // Entries without a cloud ID are skipped below.
                    var cloudID = child.Value == null ? null : child.Value.ToString();
                    GuestVehicle guest;

                    // A vehicle is skipped while it resolves, when a shared or guest vehicle with
                    // its ID exists, or when placed holds a live one, so repeated calls start no
                    // second resolution of it.
                    if (string.IsNullOrEmpty(cloudID) || resolving.Contains(vehicleID)) continue;
                    if (SharedVehicle.FindSharedVehicle(vehicleID) != null || GuestVehicle.FindGuestVehicle(vehicleID) != null) continue;
                    if (placed.TryGetValue(vehicleID, out guest) && guest != null) continue;

                    // Added before the asynchronous resolve starts, so a call made meanwhile skips
                    // this vehicle.
                    resolving.Add(vehicleID);
                    ResolveGuestVehicle(room, vehicleID, cloudID);
                }
            });
        }

        private void ResolveGuestVehicle(string room, string vehicleID, string cloudID)
        {
            XPSession.ResolveCloudAnchor(cloudID).ThenAction(result =>
            {
                // A failed resolve frees the ID for a later ResolveGuestVehicles call and destroys
                // any anchor it still returned.
                if (result.Response != CloudServiceResponse.Success || result.Anchor == null)
                {
                    resolving.Remove(vehicleID);
                    Debug.LogWarning("Unable to resolve the cloud anchor of vehicle " + vehicleID + ": " + result.Response);
                    if (result.Anchor != null) Destroy(result.Anchor.gameObject);
                    return;
                }

                var anchor = result.Anchor;
                OnMainThread(VehicleDataReference(vehicleID).Child("type").GetValueAsync(), task =>
                {
                    // Cleared before any early return below, so a vehicle that ends up not shown
                    // can be tried again.
                    resolving.Remove(vehicleID);

                    // The anchor may have gone, or the room changed, while the type was read
                    if (anchor == null) return;
                    if (!IsConnected || CurrentRoom != room)
                    {
                        Destroy(anchor.gameObject);
                        return;
                    }

                    // A failed read or a missing type leaves asset null: Convert.ToInt32 of a null
                    // value gives 0, which FindVehicleAsset treats as unset.
                    var asset = Failed(task) ? null : FindVehicleAsset(System.Convert.ToInt32(task.Result.Value));
                    var model = asset == null ? null : LoadModel(asset);
                    if (model == null)
                    {
                        Debug.LogWarning("Unknown type for vehicle " + vehicleID + "; it is not shown.");
                        Destroy(anchor.gameObject);
                        return;
                    }

                    // Gives the resolved anchor the same tracking cleanup as an anchor made by
                    // ARRaycastHit.CreateAnchor.
                    anchor.gameObject.AddUniqueComponent<AnchorController>();
                    var go = Instantiate(model, anchor.transform);
                    go.AddUniqueComponent<ARObject>();
                    GuestVehicle.Initialize(go, vehicleID);
                    // Records whatever GuestVehicle the instance has after Initialize, for the
                    // check in ResolveGuestVehicles.
                    placed[vehicleID] = go.GetComponent<GuestVehicle>();
                });
            });
        }

        /// <summary>
        /// Built-in types first, then those added at run time. Zero is an unset network ID.
        /// </summary>
        private VehicleAsset FindVehicleAsset(int networkID)
        {
            if (networkID == 0) return null;

            foreach (var asset in vehicles.Items)
            {
                if (asset.NetworkID == networkID) return asset;
            }

            VehicleAsset added;
            return assetMap.TryGetValue(networkID, out added) ? added : null;
        }

        /// <summary>
        /// The type's model, loaded from its downloaded bundle when it has none yet.
        /// </summary>
        private GameObject LoadModel(VehicleAsset asset)
        {
            BundleModel source;
            // A type that already has a model, or has no bundle source, returns its Model as it
            // is, which may be null.
            if (asset.Model != null || !bundles.TryGetValue(asset.NetworkID, out source)) return asset.Model;
            // A missing bundle file or a failed load gives null, and the guest vehicle is then not
            // shown.
            if (!File.Exists(source.Path)) return null;

            var bundle = AssetBundle.LoadFromFile(source.Path);
            if (bundle == null) return null;

            // Stored on the asset so later calls skip the bundle; a name the bundle lacks stores
            // null, and the next call opens the bundle again.
            asset.Model = bundle.LoadAsset(source.Name) as GameObject;
            // Frees the bundle but keeps the loaded model
            bundle.Unload(false);
            return asset.Model;
        }

        /// <summary>
        /// Registers a downloaded type under its network ID, replacing any earlier run-time type
        /// with that ID; its model stays unloaded until a guest vehicle needs it.
        /// </summary>
        public void addVehicleAssetToAssetMap(ParseConfigFile.Vehicle vehicle, string bundlePath)
        {
            var asset = CreateInstance<VehicleAsset>();
            asset.name = vehicle.modelName;
            try
            {
                asset.initializeVehicleAsset(vehicle, bundlePath);
            }
            catch (System.Exception e)
            {
                // Only the menu data is missing; the type can still be shown
                Debug.LogWarning("Unable to fully initialize vehicle " + vehicle.vehicleName + ": " + e.Message);
            }

            // Set after the initializer, so the asset's ID matches its map key whatever
            // initializeVehicleAsset did.
            asset.NetworkID = vehicle.NetworkId;
            assetMap[vehicle.NetworkId] = asset;
            bundles[vehicle.NetworkId] = new BundleModel { Path = bundlePath, Name = (vehicle.modelName ?? string.Empty).ToLower() };
        }
        #endregion

        #region Tasks
        private static bool Failed(Task task)
        {
            // Callers check this before reading Result, which throws on a faulted or cancelled
            // task.
            return task.IsFaulted || task.IsCanceled;
        }

        /// <summary>
        /// Runs the action on the main thread, where it is called, once the task completes (at once when it
        /// already has); Unity's synchronization context brings a later completion back to that thread.
        /// </summary>
        private static void OnMainThread<T>(Task<T> task, System.Action<Task<T>> action)
        {
            if (task.IsCompleted)
            {
                action(task);
            }
            else
            {
                // FromCurrentSynchronizationContext throws when the calling thread has no
                // synchronization context, so callers must be on Unity's main thread.
                task.ContinueWith(action, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
        #endregion
    }
}
