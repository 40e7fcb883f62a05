/*
 * Keeps a toggle appearance in step with whether the VehicleDatabase service is connected.
 */
using UnityEngine;

namespace SpacecraftAR {
    public class ARViewGroupMissionButton : MonoBehaviour {
        private VehicleDatabase database = null;
        private ToggledButtonAppearance toggle = null;

        private void Awake() {
            toggle = GetComponent<ToggledButtonAppearance>();
        }

        private void OnEnable() {
            if (database == null) {
                database = ServiceLocator.LocateService<VehicleDatabase>();
            }
        }

        private void Update() {
            // The lookup is retried every frame until the service is found. Until then the button
            // shows its untoggled state.
            if (database == null) {
                database = ServiceLocator.LocateService<VehicleDatabase>();
            }
            toggle.SetButtonState(database && database.IsConnected);
        }
    }
}
