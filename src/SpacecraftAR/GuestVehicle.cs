/*
 * Mirrors a vehicle owned by a remote user. A static map keyed by vehicle ID holds at most one
 * registered instance per ID. Initialize adds the component and sets its ID before Start runs.
 * Start finds the VehicleDatabase service, checks the ID, subscribes to the database's disconnect
 * event and to value changes on the vehicle's data reference, and only then registers the
 * instance. Each data change copies the "transform" child's local position, rotation and scale
 * onto this object. OnDestroy undoes the registration and both subscriptions.
 */
using System.Collections.Generic;                            
using Firebase.Database;
using UnityEngine;
using GoogleARCore.CrossPlatform;

namespace SpacecraftAR
{
    /// <summary>
    /// Represents a vehicle which has a remote owner and whose state should be kept in sync as much as possible.
    /// </summary>
    [DisallowMultipleComponent]
    public class GuestVehicle : MonoBehaviour
    {
        private static readonly Dictionary<string, GuestVehicle> members = new Dictionary<string, GuestVehicle>();

        [SerializeField]
        private string vehicleID;

        private VehicleDatabase database;
        private DatabaseReference anchorRef;
        private DatabaseReference vehicleDataRef;

        public static void Initialize(GameObject go, string vehicleID)
        {
            // Unity calls Start after AddComponent returns and before the first frame update, so
            // the ID set on the next line is in place when Start checks it.
            var component = go.AddComponent<GuestVehicle>();
            component.vehicleID = vehicleID;
        }

        public static GuestVehicle FindGuestVehicle(string vehicleID)
        {
            // An unknown ID returns null instead of letting the indexer throw
            // KeyNotFoundException.
            if (!members.ContainsKey(vehicleID)) return null;
            return members[vehicleID];
        }

        public string VehicleID { get { return vehicleID; } }
        public DatabaseReference VehicleDataReference { get { return vehicleDataRef; } }

        private void Start()
        {
            database = ServiceLocator.LocateService<VehicleDatabase>();
            if (database == null)
            {
                if (Debug.isDebugBuild) Debug.LogError("The guest vehicle component requires a shared vehicle database.");
                // This calls the public Destroy below, which removes the whole anchor or game
                // object, not just this component.
                Destroy();
                return;
            }

            if (string.IsNullOrEmpty(vehicleID))
            {
                if (Debug.isDebugBuild) Debug.LogError("The guest vehicle component requires a vehicle ID; initialize it with GuestVehicle#Initialize.");
                Destroy();
                return;
            }

            // On a duplicate ID, the newcomer removes itself and the already registered instance
            // keeps the ID.
            if (members.ContainsKey(vehicleID))
            {
                if (Debug.isDebugBuild) Debug.LogError("This guest vehicle already exists in the scene.");
                Destroy();
                return;
            }

            // Cleanup this vehicle when we exit the current room
            database.Disconnected += DatabaseDisconnectedHandler;

            // Get notified of the vehicle data changing
            vehicleDataRef = VehicleDatabase.VehicleDataReference(vehicleID);
            // Firebase raises ValueChanged once with the current data on subscription and again on
            // each later change, so the pose is applied right away.
            vehicleDataRef.ValueChanged += VehicleDataChangedHandler;

            // Registration comes last, so an instance that fails any check never enters the map.
            members.Add(vehicleID, this);
        }

        private void OnDestroy()
        {
            // The entry is removed only if it points to this instance, so a duplicate rejected in
            // Start does not unregister the original.
            if (members.ContainsKey(vehicleID) && members[vehicleID] == this)
            {
                members.Remove(vehicleID);
            }

            if (vehicleDataRef != null)
            {
                vehicleDataRef.ValueChanged -= VehicleDataChangedHandler;
            }

            if (database != null)
            {
                database.Disconnected -= DatabaseDisconnectedHandler;
            }
        }

        private void DatabaseDisconnectedHandler(object sender)
        {
            Destroy();
        }

        public void Destroy()
        {
            // Destroy the entire anchor, if it exists
            var anchor = GetComponentInParent<AnchorController>();
            // Unity's overloaded bool test on the anchor reference. When an AnchorController
            // parent exists, destroying its object also destroys this child object.
            Destroy(!anchor ? gameObject : anchor.gameObject);
        }

        private void VehicleDataChangedHandler(object sender, ValueChangedEventArgs args)
        {
            // When the node is absent, for example after the owner's data is removed, nothing is
            // applied and the vehicle keeps its last pose.
            if (!args.Snapshot.Exists) return;
            // A malformed or missing transform payload is caught, logged only in debug builds, and
            // ignored, so one bad update does not break later ones.
            try
            {
                var childTransform = args.Snapshot.Child("transform").GetRawJsonValue();
                SharedVehicleTransform sharedTransform = JsonUtility.FromJson<SharedVehicleTransform>(childTransform);

                transform.localPosition = sharedTransform.localPosition;
                transform.localRotation = sharedTransform.localRotation;
                transform.localScale = sharedTransform.localScale;
            }
            catch (System.Exception e)
            {
                if (Debug.isDebugBuild) Debug.LogException(e);
            }
        }
    }
}
