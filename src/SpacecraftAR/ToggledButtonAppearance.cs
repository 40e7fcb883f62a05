using UnityEngine;

namespace SpacecraftAR {
    /// <summary>
    /// Enables or disables game objects corresponding to active or inactive states
    /// </summary>
    public class ToggledButtonAppearance : MonoBehaviour {
        [SerializeField] private GameObject defaultState = null;
        [SerializeField] private GameObject toggledState = null;

        /// <summary>
        /// Starts false, so Start's SetButtonState(false) returns early; OnEnable has already set
        /// the objects.
        /// </summary>
        private bool toggled = false;

        private void Start() {
            SetButtonState(false);
        }

        private void OnEnable() {
            // Re-applied on enable because the state objects may have been changed while this was
            // inactive.
            defaultState.SetActive(!toggled);
            toggledState.SetActive(toggled);
        }

        /// <summary>
        /// Set the visibility of the toggled or non-toggled states
        /// </summary>
        /// <param name="toggled">Whether the toggled state is shown</param>
        public void SetButtonState(bool toggled) {
            // Redundant calls are skipped so SetActive is not repeated.
            if(this.toggled == toggled) {
                return;
            }
            this.toggled = toggled;

            defaultState.SetActive(!toggled);
            toggledState.SetActive(toggled);
        }
    }
}
