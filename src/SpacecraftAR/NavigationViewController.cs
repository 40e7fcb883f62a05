using UnityEngine;

namespace SpacecraftAR {
    /// <summary>
    /// Interfaces a NavigationController to an individual View's RectTransform and handles messaging between the
    /// current selected object of a stack-oriented window with controls.  To be attached to a NavigationView prefab.
    /// </summary>
    [DisallowMultipleComponent]
    public class NavigationViewController : MonoBehaviour {
        /// <summary>
        /// Delegate signature for hierarchical view events
        /// </summary>
        public delegate void NavigationHandler(object sender, NavigationArguments args);

        /// <summary>
        /// Event that occurs when a view is popped to reveal a view immediately behind it
        /// </summary>
        public event NavigationHandler Popped;

        /// <summary>
        /// Event that occurs when a view is pushed, leaving any previous views hidden in the back of the stack
        /// </summary>
		public event NavigationHandler Pushed;

        /// <summary>
        /// Event that occurs when a view is hidden by a new view being pushed onto it
        /// </summary>
		public event NavigationHandler Hidden;

        /// <summary>
        /// Event that occurs when a view is exposed by a view being popped off of it
        /// </summary>
		public event NavigationHandler Exposed;

        #region Serialized Fields

        /// <summary>
        /// Toggles whether the back button is show upon the arrival of this view which allows us to disable/enable the back button.
        /// </summary>
        [SerializeField] private bool showBackButton = true;

        /// <summary>
        /// Toggles whether the view underneath this one in a stack is disabled when a new view is pushed on the stack,
        /// or simply if it is pushed or popped with the view underneath
        /// </summary>
        [SerializeField] private bool disableViewsUnder = true;
        #endregion

        private NavigationController controller;
		private NavigationAnimator animator;

        private void Awake() {
            animator = GetComponent<NavigationAnimator>();
        }

        /// <summary>
        /// Associates this view with a particular NavigationController
        /// </summary>
        /// <param name="controller">The NavigationController that owns this view</param>
        public void UseNavigationController(NavigationController controller) {
            this.controller = controller;
        }

        /// <summary>
        /// Accesses whether this back button should be shown the view is active
        /// </summary>
        public bool ShowBackButton { get { return showBackButton; } }

        /// <summary>
        /// Accessor for whether the view underneath this one gets disabled or if it stays active when this view is pushed above it
        /// </summary>
        public bool DisableViewsUnder { get { return disableViewsUnder; } }

		/// <summary>
		/// Passed as the finish callback so an animated view is deactivated only after its outgoing
		/// transition.
		/// </summary>
		private void DeactivateGameObject() {
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Calls this view's NavigationController to replace it with a new view at the head of the stack
        /// </summary>
        /// <param name="view">The prefab for the view being navigated to</param>
        public void NavigateAndReplace(NavigationView view) {
            NavigateAndReplace(view, null);
        }

        /// <summary>
        /// Calls this view's NavigationController to replace it with a new view at the head of the stack
        /// </summary>
        /// <param name="view">The prefab for the view being navigated to</param>
        /// <param name="args">An optional NavigationArguments container class</param>
        public void NavigateAndReplace(NavigationView view, NavigationArguments args) {
            if (controller == null) {
                Debug.LogError("The view has no navigation controller.");
                return;
            }
            controller.NavigateAndReplace(view, args);
        }

        /// <summary>
        /// Calls this view's NavigationController to push a new view at the head of the stack
        /// </summary>
        /// <param name="view">The prefab for the view being navigated to</param>
        public void NavigateAndPush(NavigationView view) {
            NavigateAndPush(view, null);
        }

        /// <summary>
        /// Calls this view's NavigationController to push a new view at the head of the stack
        /// </summary>
        /// <param name="view">The prefab for the view being navigated to</param>
        /// <param name="args">An optional NavigationArguments container class</param>
        public void NavigateAndPush(NavigationView view, NavigationArguments args) {
            if (controller == null) {
                Debug.LogError("The view has no navigation controller.");
                return;
            }
            controller.NavigateAndPush(view, args);
        }

        /// <summary>
        /// Calls this view's NavigationController to pop the view at the head of the stack
        /// </summary>
        public void NavigateBack() {
            NavigateBack(null);
        }

        /// <summary>
        /// Calls this view's NavigationController to pop the view at the head of the stack
        /// </summary>
        /// <param name="args">An optional NavigationArguments container class</param>
        public void NavigateBack(NavigationArguments args) {
            if (controller == null) {
                Debug.LogError("The view has no navigation controller.");
                return;
            }
            controller.NavigateBack(args);
        }

        /// <summary>
        /// Method called by the NavigationController when this view is about to be done with
        /// </summary>
        /// <param name="args">Arguments holding information about this navigation event</param>
        public void OnViewPopped(NavigationArguments args){
            if (Popped != null) {
                Popped(this, args);
            }

            // When the animator starts a transition it becomes a lock and the view is deactivated
            // later; otherwise it is hidden at once.
            if (animator && animator.Transition(args, DeactivateGameObject)) {
                controller.AddNavigationLock(animator);
            } else {
                gameObject.SetActive(false);
            }
        }

        
        /// <summary>
        /// Method called by the NavigationController when this view is put at the head of the stack
        /// </summary>
        /// <param name="args">Arguments holding information about this navigation event</param>
        public void OnViewPushed(NavigationArguments args){
            // Activated before the animation starts, because an inactive Animator cannot play.
            gameObject.SetActive(true);

            // Keep the view underneath this one active only if it should not be disabled
            if (controller.HiddenView()) {
                // For the first view there is no hidden view and this is skipped.
                controller.HiddenView().gameObject.SetActive(!DisableViewsUnder);
            }

            // The incoming transition also locks navigation until it finishes.
            if (animator && animator.Transition(args)) {
                controller.AddNavigationLock(animator);
            }

            if (Pushed != null) {
                Pushed(this, args);
            }
        }

        /// <summary>
        /// Method called by the NavigationController when this view is being replaced with a new view at the head of the stack
        /// </summary>
        /// <param name="args">Arguments holding information about this navigation event</param>
		public void OnViewHidden(NavigationArguments args){
            if (Hidden != null) {
                Hidden(this, args);
            }
            // Same pattern as popping: deactivation waits for the outgoing animation when there is
            // one, unless the view pushed over this one keeps it active.
            if (animator && animator.Transition(args, args.NextNavigationView.ViewPrefab.DisableViewsUnder ? DeactivateGameObject : (System.Action)null)) {
                controller.AddNavigationLock(animator);
            } else {
                gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Method called by the NavigationController when this view is exposed by the previous view being popped
        /// </summary>
        /// <param name="args">Arguments holding information about this navigation event</param>
		public void OnViewExposed(NavigationArguments args){
            // The exposed view is reactivated even if it had been kept active through
            // DisableViewsUnder being false.
            gameObject.SetActive(true);
            if (animator && animator.Transition(args)) {
                controller.AddNavigationLock(animator);
            }
            if (Exposed != null) {
                Exposed(this, args);
            }
        }
    }
}
