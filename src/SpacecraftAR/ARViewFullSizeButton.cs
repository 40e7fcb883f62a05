/*
 * Shows a button that switches the current user vehicle between full and normal scale, and hides
 * it when that vehicle has no VehicleFullSizeController. On enable it reads the current vehicle
 * and subscribes to UserVehicle.CurrentUserVehicleChanged. Each change fetches the controller
 * again and refreshes the CanvasGroup and the toggle appearance.
 */
using UnityEngine;

namespace SpacecraftAR {
    /// <summary>
    /// Toggles whether the current UserVehicle is Full-Scale or Normal Scale in the Resize view
    /// </summary>
    [DisallowMultipleComponent]
    public class ARViewFullSizeButton : MonoBehaviour {
        private VehicleFullSizeController fullsizeController = null;
        private ToggledButtonAppearance toggle = null;
        private CanvasGroup cgroup = null;
        private bool visible = false;

        private void Awake() {
            // The CanvasGroup added here lets the button be hidden and made non-interactive
            // through alpha and interactable while the object stays active.
            cgroup = gameObject.AddComponent<CanvasGroup>();
            toggle = GetComponent<ToggledButtonAppearance>();
        }

        private void OnEnable() {
            // This direct call covers the vehicle that is already current, because the event only
            // reports later changes.
            CurrentUserVehicleChanged();
            UserVehicle.CurrentUserVehicleChanged += CurrentUserVehicleChanged;
        }

        private void OnDisable() {
            UserVehicle.CurrentUserVehicleChanged -= CurrentUserVehicleChanged;
        }

        private void CurrentUserVehicleChanged () {
            if (UserVehicle.CurrentUserVehicle == null) {
                fullsizeController = null;
            }
            else {
                // This is null when the vehicle has no such component, and that hides the button.
                fullsizeController = UserVehicle.CurrentUserVehicle.GetComponent<VehicleFullSizeController>();
            }            
            UpdateButtonAppearance();
        }

        private void UpdateButtonAppearance () {
            Debug.Log("JAMIE -- UpdateButtonAppearance() --");
            if (fullsizeController == null) {
                cgroup.alpha = 0f;
                cgroup.interactable = false;
            }
            else {
                cgroup.alpha = 1f;
                cgroup.interactable = true;
                toggle.SetButtonState(fullsizeController.IsFullSize);
            }
        }

        public void ToggleFullSize() {
            Debug.Log("JAMIE  --  ToggleFullSize");
            if (fullsizeController == null) {
                return;
            }
            // Flips the scale, then redraws so the toggle matches the new IsFullSize.
            fullsizeController.SetFullSize(!fullsizeController.IsFullSize);
            UpdateButtonAppearance();
        }
    }
}
