/*
 * Runs the single-user AR placement screen for the vehicle passed in as a VehicleSelection.
 * Pushing the view sets the title and starts AR, and each frame Update shows one of three state
 * roots depending on whether planes are detected and whether a user vehicle exists. A tap gesture
 * raycasts into the AR scene and, through the VehicleFactory service, creates the vehicle on a new
 * anchor. It then lets each IVehicleUIDelegate on that vehicle add controls under the viewing
 * root. Popping stops AR and disconnects from the VehicleDatabase; hide and expose events pause
 * and resume anchor cleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;
using SpacecraftAR.Services;

namespace SpacecraftAR
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(NavigationViewController))]
    public class ARModelView : MonoBehaviour
    {
        #region Inspector Bindings
        [Header("Object References")]
        [SerializeField] private Text title;
        [SerializeField] private GameObject findPlanesStateRoot;
        [SerializeField] private GameObject placeObjectStateRoot;
        [SerializeField] private GameObject viewObjectStateRoot;

        private ARReticle reticle;
        #endregion
        
        private NavigationViewController view;
        /// <summary>
        /// Set on push from the navigation arguments and read by PlaceVehicleTapped and
        /// NavigateWithVehicleSelection, so both rely on a push with a VehicleSelection having
        /// happened first.
        /// </summary>
        private VehicleSelection navargs;
        
        #region MonoBehaviour Implementation
        
        void Awake()
        {
            view = GetComponent<NavigationViewController>();
        }

        void Update()
        {
            // The reticle is shown only in the placing state, while planes exist and no vehicle
            // has been placed, and hidden once a vehicle exists. With zero planes it is left as it
            // was.
            if (ARPlanes.DetectedPlaneCount == 0)
            {
                ActivateStateObject(findPlanesStateRoot);
            }
            else if (UserVehicle.CurrentUserVehicle == null)
            {
                ToggleARReticle(true);
                ActivateStateObject(placeObjectStateRoot);
            }
            else
            {
                ToggleARReticle(false);
                ActivateStateObject(viewObjectStateRoot);
            }
        }

        private void ActivateStateObject(GameObject activeStateObject)
        {
            findPlanesStateRoot.SetActive(findPlanesStateRoot == activeStateObject);
            placeObjectStateRoot.SetActive(placeObjectStateRoot == activeStateObject);
            viewObjectStateRoot.SetActive(viewObjectStateRoot == activeStateObject);
        }

        void OnEnable()
        {
            view.Pushed += ViewPushedHandler;
            view.Popped += ViewPoppedHandler;
            view.Hidden += ViewHiddenHandler;
            view.Exposed += ViewExposedHandler;
        }

        void OnDisable()
        {
            view.Pushed -= ViewPushedHandler;
            view.Popped -= ViewPoppedHandler;
            view.Hidden -= ViewHiddenHandler;
            view.Exposed -= ViewExposedHandler;
        }
        
        #endregion

        #region View Bindings
       
        private void ViewPushedHandler(object sender, NavigationArguments args)
        {
            // Pushing this view requires VehicleSelection arguments: any other type makes the as
            // cast return null, which the next line dereferences.
            navargs = args as VehicleSelection;
            title.text = navargs.Vehicle.InfoName;
            ARSession.StartAR();
            ActivateStateObject(findPlanesStateRoot);
        }

        private void ViewPoppedHandler(object sender, NavigationArguments args)
        {
            ARSession.StopAR();
            TryDisconnectFromSharedVehicles();
        }

        private void ViewHiddenHandler(object sender, NavigationArguments args)
        {
            AnchorController.PauseAnchorCleanup = true;
        }

        private void ViewExposedHandler(object sender, NavigationArguments args)
        {
            AnchorController.PauseAnchorCleanup = false;
        }

        private void ToggleARReticle(bool active)
        {
            if (reticle == null)
                reticle = GameObject.FindGameObjectWithTag("ARReticle").GetComponent<ARReticle>();

            if (reticle)
            {
                reticle.ToggleReticleVisibility(active);
            }
        }

        private static void TryDisconnectFromSharedVehicles()
        {
            var database = ServiceLocator.LocateService<VehicleDatabase>();

            if (database == null)
            {
                Debug.LogWarning("Unable to find an AR shared vehicle database.");
                return;
            }

            database.Disconnect();
        }
        
        #endregion

        #region UI Interface
        
        public void PlaceVehicleTapped(Gesture gesture)
        {
            // Only one user vehicle can be placed: taps are ignored once CurrentUserVehicle
            // exists, and also when no VehicleFactory service is found.
            if (UserVehicle.CurrentUserVehicle)
                return;

            var factory = ServiceLocator.LocateService<VehicleFactory>();
            
            if (factory == null)
                return;
            
            // A tap that hits no AR surface does nothing; a hit creates an anchor at that point,
            // and the factory receives it together with the selected vehicle.
            if (ARRaycaster.Raycast(gesture.ScreenPosition, out ARRaycaster.ARRaycastHit hit))
            {
                var instance = factory.InstantiateUserVehicle(hit.CreateAnchor(), navargs.Vehicle);
                
                // Controls go under the viewing state root, which Update shows once
                // CurrentUserVehicle is set.
                foreach (var vehicleUIDelegate in instance.GetComponents<IVehicleUIDelegate>())
                {
                    vehicleUIDelegate.InsertControls(viewObjectStateRoot.transform as RectTransform);
                }
            }
        }

        public void CameraButtonTapped(NavigationView next)
        {
            view.NavigateAndPush(next);
        }
        
        /// <summary>
        /// Simmilar to CameraButtonTapped, but uses the arguments in the current view to construct the new navigation view.
        /// </summary>
        /// <param name="next">The next view on the stack.</param>
        public void NavigateWithVehicleSelection(NavigationView next)
        {
            view.NavigateAndPush(next, navargs);
        }
        #endregion
    }
}
