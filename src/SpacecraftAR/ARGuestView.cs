/*
 * Drives the guest AR screen. Pushing the view starts the AR session, hides the reticle and, after
 * a 10-second wait, asks the shared VehicleDatabase to resolve guest vehicles; popping stops AR
 * and disconnects from the database. Each frame, Update shows one of three state objects, chosen
 * from the counts of detected planes and AR objects. Hide and expose events pause and resume
 * anchor cleanup through the static AnchorController flag. Handlers attach in OnEnable and detach
 * in OnDisable, and Unity runs Awake first, so view is already set when they attach.
 */
using System.Collections;
using UnityEngine;
using SpacecraftAR.Services;

namespace SpacecraftAR
{
    public class ARGuestView : MonoBehaviour
    {
        [SerializeField] private GameObject findPlanesState;
        [SerializeField] private GameObject findVehicleState;
        [SerializeField] private GameObject viewVehicleState;
            
        private NavigationViewController view;
        private ARReticle reticle;
        
        #region MonoBehaviour Implementation
        
        void Awake()
        {
            view = GetComponent<NavigationViewController>();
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
            ARSession.StartAR();
            ToggleARReticle(false);
            Debug.Log("MELDETEC ViewPushedHandler");
            StartCoroutine(GatherSceneDataCoroutine());
        }

        private void ViewPoppedHandler(object sender, NavigationArguments args)
        {
            ARSession.StopAR();
            TryDisconnect();
        }

        private void ViewHiddenHandler(object sender, NavigationArguments args)
        {
            AnchorController.PauseAnchorCleanup = true;
        }

        private void ViewExposedHandler(object sender, NavigationArguments args)
        {
            AnchorController.PauseAnchorCleanup = false;
        }
        
        /// <summary>
        /// Enables only the passed state object and disables the other two; an object that is not
        /// one of the three hides all of them.
        /// </summary>
        private void ActivateStateObject(GameObject activeStateObject)
        {
            findPlanesState.SetActive(findPlanesState == activeStateObject);
            findVehicleState.SetActive(findVehicleState == activeStateObject);
            viewVehicleState.SetActive(viewVehicleState == activeStateObject);
        }
        
        #endregion

        void Update()
        {
            // With no planes and no objects, the plane-finding state shows; with planes but no
            // objects, the vehicle-finding state shows. Once any AR object exists, the viewing
            // state shows whatever the plane count.
            if (ARPlanes.DetectedPlaneCount == 0 && ARObject.ARObjectCount == 0)
            {
                ActivateStateObject(findPlanesState);
            }
            else if (ARObject.ARObjectCount == 0)
            {
                ActivateStateObject(findVehicleState);
            }
            else
            {
                ActivateStateObject(viewVehicleState);
            }
        }

        /// <summary>
        /// Waits a fixed 10 seconds of scaled time before resolving guest vehicles, so planes have
        /// a chance to be detected first; Update keeps choosing the visible state in the meantime.
        /// </summary>
        private IEnumerator GatherSceneDataCoroutine()
        {
            findPlanesState.SetActive(true);

            // Wait for some planes to be detected.
            yield return new WaitForSeconds(10.0f);

           TryResolveGuestVehicles();
        }

        private void ToggleARReticle(bool active)
        {
            // The tagged reticle is looked up lazily and cached, and it is looked up again only
            // after the cached object is gone.
            if (reticle == null)
                reticle = GameObject.FindGameObjectWithTag("ARReticle").GetComponent<ARReticle>();

            if (reticle)
            {
                reticle.ToggleReticleVisibility(active);
            }
        }

        /// <summary>
        /// Logs a warning and does nothing when no VehicleDatabase service is registered;
        /// TryDisconnect follows the same pattern.
        /// </summary>
        private static void TryResolveGuestVehicles() 
        {
            var database = ServiceLocator.LocateService<VehicleDatabase>();

            Debug.Log("MELDETEC TryResolveGuestVehicles");
            if (database == null)
            {
                Debug.LogWarning("Unable to find an AR shared vehicle database.");
                return;
            }

            database.ResolveGuestVehicles();
        }

        private static void TryDisconnect()
        {
            var database = ServiceLocator.LocateService<VehicleDatabase>();

            if (database == null)
            {
                Debug.LogWarning("Unable to find an AR shared vehicle database.");
                return;
            }

            database.Disconnect();
        }

        #region UI Interface
        
        public void CameraButtonTapped(NavigationView next)
        {
            view.NavigateAndPush(next);
        }
        
        #endregion
    }
}
