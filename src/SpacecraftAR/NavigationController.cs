using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;
using SpacecraftAR.Extensions;

namespace SpacecraftAR {
    /// <summary>
    /// Holds arguments relating to a navigation event
    /// </summary>
    [System.Serializable]
    public class NavigationArguments {
        /// <summary>
        /// The view being navigated away from
        /// </summary>
        public NavigationView PrevNavigationView = null;

        /// <summary>
        /// The view being navigated to
        /// </summary>
        public NavigationView NextNavigationView = null;
    }

    /// <summary>
    /// Controls navigation of MonoBehaviour "views" within a Unity window.  Views are gameobjects with a RectTransform root.
    /// The NavigationController maintains a stack of views that can be navigated into and out of, only one of which 
    /// is active at a given moment.  As views are first needed, they are instantiated from the prefabs that are set as part of
    /// the View definition.  The NavigationController provides mechanisms to push, pop and replace the currently-active views.
    /// A back button can optionally be provided that navigates back through the stack as it is pressed; the Escape key does the same.
	/// 
	/// Each view prefab requires a NavigationViewController component at its root.  Views with a NavigationAnimator can animate
	/// their transitions; while a transition is running, further navigation is locked.
	/// 
	/// Each NavigationController must have its initialView reference set, which is pushed at the head of the stack on start.
    /// </summary>
    public class NavigationController : MonoBehaviour {
        #region Serialized Fields

        /// <summary>
        /// A RectTransform, corresponding to a Unity Window, that will be control'd by this class
        /// </summary>
        [SerializeField] private RectTransform rootTransform = null;

        /// <summary>
        /// The first view instatiated in the Unity Window
        /// </summary>
        [SerializeField] private NavigationView initialView = null;

        /// <summary>
        /// An (optional) button that maps to NavigateBack() when tapped
        /// </summary>
        [SerializeField] private TapGesture backButton = null;

        /// <summary>
        /// The view controllers that have already been instantiated, keyed by their view definitions
        /// </summary>
        private readonly Dictionary<NavigationView, NavigationViewController> instantiatedViews = new Dictionary<NavigationView, NavigationViewController>();
        #endregion

        #region Protected/Private Members

        private NavigationViewController activeViewController;
        /// <summary>
        /// The last entry is the active view; the same view definition may appear more than once
        /// but shares one instance.
        /// </summary>
        private readonly List<NavigationView> stack = new List<NavigationView>();
        /// <summary>
        /// Any entry in this list blocks push, replace and back, whether or not it is still locked.
        /// </summary>
        private readonly List <NavigationLock> locks = new List<NavigationLock>();

        private bool CanPopViews { get { return stack.Count > 1; } }
        #endregion

        #region Unity Methods

        private void Start() {
            // initialView must be set; a null here fails when its instance is looked up.
            NavigateAndPush(initialView);
        }

        private void Update() {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                NavigateBack();
            }

            // Only finished locks at the end are removed, so an unfinished lock added earlier
            // keeps later finished ones in place until it completes.
            while(locks.Count > 0 && locks[locks.Count - 1].Locked == false) {
                locks.RemoveLast();
            }
        }

        private void OnEnable() {
            if (backButton) {
                backButton.Tapped += BackButtonHandler;
            }
        }

        private void OnDisable() {
            if (backButton) {
                backButton.Tapped -= BackButtonHandler;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Allows for direct additions of locks to this controller
        /// </summary>
        /// <param name="navlock">A NavigationLock instance</param>
        public void AddNavigationLock(NavigationLock navlock) {
            this.locks.Add(navlock);
        }

        /// <summary>
        /// Accesses the view controller of the previous view, or null if there is no previous view. This is useful
        /// when a control wishes to do a special animation on a view as it hides or pops.
        /// </summary>
        /// <returns>The previous NavigationViewController or null if it doesn't exist</returns>
        public NavigationViewController HiddenView() {
            // The view directly below the top; it must already be instantiated, which push
            // guarantees before it can be hidden.
            return (stack.Count > 1) ? instantiatedViews[stack[stack.Count - 2]] : null;
        }

        /// <summary>
        /// Replaces the current view with another view in the Unity Window
        /// </summary>
        /// <param name="next">Next NavigationView prefab to be instantiated</param>
        /// <param name="args">Optional NavigationArguments object</param>
        public void NavigateAndReplace(NavigationView next, NavigationArguments args = null) {
            // Navigation requests made during an animated transition are dropped rather than
            // queued.
            if (locks.Count > 0) {
                return;
            }
            if (args == null) {
                args = new NavigationArguments();
            }

            var prev = (stack.Count > 0) ? stack[stack.Count - 1] : null;
            // With an empty stack this still runs, so replace then acts like a first push.
            stack.RemoveLast();
            stack.Add(next);
            
            args.PrevNavigationView = prev;
            args.NextNavigationView = next;

            if (activeViewController) {
                // The replaced view gets the popped callback, not hidden, since it leaves the
                // stack.
                activeViewController.OnViewPopped(args);
            }

            InstantiateViewIfNeeded(next);

            activeViewController = instantiatedViews[next];
            activeViewController.OnViewPushed(args);

            UpdateBackButton();
        }

        /// <summary>
        /// Switches from the existing view to a new view in the Unity Window, where the new view persists over the hidden
        /// view in the window space
        /// </summary>
        /// <param name="next">Next NavigationView prefab to be instantiated</param>
        /// <param name="args">Optional NavigationArguments object</param>
        public void NavigateAndPush(NavigationView next, NavigationArguments args = null) {
            if (locks.Count > 0) {
                return;
            }
            if (args == null) {
                args = new NavigationArguments();
            }

            var prev = (stack.Count > 0) ? stack[stack.Count - 1] : null;
            args.PrevNavigationView = prev;
            args.NextNavigationView = next;

            // The stack is updated before callbacks so HiddenView() inside OnViewPushed returns
            // the view just covered.
            stack.Add(next);

            if (activeViewController) {
                activeViewController.OnViewHidden(args);
            }

            InstantiateViewIfNeeded(next);

            activeViewController = instantiatedViews[next];
            activeViewController.OnViewPushed(args);

            UpdateBackButton();
        }

        /// <summary>
        /// Switches to the previously-hidden view in the Unity Window, or quits the application if there is none
        /// </summary>
        /// <param name="args">Optional NavigationArguments object</param>
        public void NavigateBack(NavigationArguments args = null) {
            // Quitting is checked before locks, so back on the root view quits even while a
            // transition is running.
            if (!CanPopViews) {
                Application.Quit();
                return;
            }
            if (locks.Count > 0) {
                return;
            }
            if (args == null) {
                args = new NavigationArguments();
            }

            var prev = stack[stack.Count - 1];
            var next = stack[stack.Count - 2];

            // Removed before the callbacks so handlers see the stack already in its new state.
            stack.RemoveLast();

            args.PrevNavigationView = prev;
            args.NextNavigationView = next;

            // Safe only when more than one view exists, which the CanPopViews check above ensures.
            activeViewController.OnViewPopped(args);

            InstantiateViewIfNeeded(next);

            activeViewController = instantiatedViews[next];
            activeViewController.OnViewExposed(args);

            UpdateBackButton();
        }
        #endregion

        #region Private/Protected Methods

        /// <summary>
        /// Shows or hide the back button, based on whether the back button exists and whether there are previous
        /// views on the stack
        /// </summary>
        private void UpdateBackButton() {
            if(backButton == null) {
                return;
            }
            backButton.gameObject.SetActive(
                activeViewController.ShowBackButton && CanPopViews);
        }

        /// <summary>
        /// Sends a navigate back command to the controller when the back button is pressed
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="eventArgs">Arugments of the gesture</param>
        private void BackButtonHandler(object sender, System.EventArgs eventArgs) {
            NavigateBack();
        }

        /// <summary>
        /// Instantiates the view's prefab under the root transform if it has not been instantiated yet, and
        /// associates the new instance with this controller
        /// </summary>
        /// <param name="view">The NavigationView object that needs to be instantiated</param>
        private void InstantiateViewIfNeeded(NavigationView view) {
            if (instantiatedViews.ContainsKey(view)) {
                return;
            }
            // The prefab is parented under rootTransform and named after the prefab, without the
            // "(Clone)" suffix.
            var result = Instantiate(view.ViewPrefab, rootTransform);
            result.name = view.ViewPrefab.name;
            // Must be set before OnViewPushed, which calls controller.HiddenView().
            result.UseNavigationController(this);
            instantiatedViews[view] = result;
        }
        #endregion
    }
}
