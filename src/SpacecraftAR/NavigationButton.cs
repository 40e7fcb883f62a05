using UnityEngine;
using UnityEngine.Events;
using TouchScript.Gestures;

namespace SpacecraftAR {
    /// <summary>
    /// A component that is used to indicate that a button with the attached component should perform navigation tasks
    /// </summary>
    public class NavigationButton : MonoBehaviour {
        /// <summary>
        /// Defines the behavior for a navigation button's navigation context
        /// </summary>
        public enum NavigationMode { Push = 0, Back = 1, Replace = 2, Callback = 3 };

        /// <summary>
        /// The parent navigation controller that this button is controlling, or will indirectly control
        /// </summary>
        [SerializeField] private NavigationViewController navigationViewController = null;

        /// <summary>
        /// The behavior of this button with respect to the navigation controller
        /// </summary>
        [SerializeField] private NavigationMode navigationMode = NavigationMode.Push;

        /// <summary>
        /// The view that this button should navigate to, if appropriate, and if any
        /// </summary>
        [SerializeField] private NavigationView navigateToView = null;

        /// <summary>
        /// A callback function that is only used when the navigationMode is set to Callback. This method is called
        /// whenever the button is tapped
        /// </summary>
        [SerializeField] private UnityEvent navigationCallback = null;

        private TapGesture gesture;

		/// <summary>
		/// A TapGesture is added when none exists, so the button works without one configured in
		/// the editor.
		/// </summary>
		private void Awake() {
            
            gesture = GetComponent<TapGesture>();
            if (gesture == null) {
                gesture = gameObject.AddComponent<TapGesture>();
            }
        }

        private void OnValidate() {
            if (navigationMode == NavigationMode.Back || navigationMode == NavigationMode.Callback) {
            }
            else if (navigationMode == NavigationMode.Push) {
            }
            else if (navigationMode == NavigationMode.Replace) {
            }
        }

		private void OnEnable() {

            // Subscribing here and unsubscribing in OnDisable keeps taps on inactive buttons from
            // navigating.
            gesture.Tapped += TappedHandler;
        }

		private void OnDisable() {

            gesture.Tapped -= TappedHandler;
        }

        /// <summary>
        /// Push and Replace need navigateToView; without it, or with an unknown mode, the tap only
        /// logs an error.
        /// </summary>
        private void TappedHandler(object sender, System.EventArgs args) {
            if (navigationViewController == null) {
                // Nothing to navigate without a navigation view controller
                return;
            }
            // Do some different handling depending on what the mode is set to
            if (navigationMode == NavigationMode.Back) {
                // On the root view this quits the application, because the controller cannot pop
                // further.
                navigationViewController.NavigateBack();
            }
            else if (navigationMode == NavigationMode.Push && navigateToView) {
                navigationViewController.NavigateAndPush(navigateToView);
            }
            else if (navigationMode == NavigationMode.Replace && navigateToView) {
                navigationViewController.NavigateAndReplace(navigateToView);
            }
            else if (navigationMode == NavigationMode.Callback) {
                // Throws if navigationCallback is null, which can happen when the component is
                // created from code rather than serialized.
                navigationCallback.Invoke();
            }
            else {
                Debug.LogError("Invalid combination of navigation parameters.");
            }
        }
    }
}
