/*
 * Runs the startup checks and then replaces the loading view with loadedView. On Android it checks
 * ARCore availability first and camera permission second. Each check is wrapped in
 * WaitForCallback, so the coroutine continues only when that check calls its success callback. A
 * failing check instead replaces this view with the matching error view. On other platforms both
 * checks are skipped, and the localization dictionary is built in Start before the checks begin.
 */
using UnityEngine;

namespace SpacecraftAR
{
    [RequireComponent(typeof(NavigationViewController))]
    [DisallowMultipleComponent]
	public class LoadingViewController : MonoBehaviour
    {
        #region Inspector Bindings
        [Header("Navigation Views")]
        [SerializeField] private NavigationView ARCoreNotSupportedView;
        [SerializeField] private NavigationView ARCoreNotInstalledView;
        [SerializeField] private NavigationView cameraPermissionView;
        [SerializeField] private NavigationView unknownErrorView;
        [SerializeField] private NavigationView loadedView;
        #endregion
        
        #region Private Fields
        private bool cameraReady;
        private bool arcoreReady;
        private NavigationViewController view;
        #endregion

        #region Monobehaviour Lifecycle
        void Awake()
        {
            view = GetComponent<NavigationViewController>();
        }
        
        void Start()
        {
            var localization = ServiceLocator.LocateService<LocalizationService>();
            
            if (localization)
            {
                localization.BuildLocalizationDictionary();
            }
            
            StartCoroutine(CriticalRequirementsCoroutine());
        }
        #endregion

        private System.Collections.IEnumerator CriticalRequirementsCoroutine()
        {
            var platformAndroid = Application.platform == RuntimePlatform.Android;

            if (platformAndroid)
            {
                // If a check navigates to an error view it never calls success, so that path does
                // not reach loadedView.
                yield return new WaitForCallback(CheckARCoreAvailability);
                yield return new WaitForCallback(CheckCameraPermission);
            }

            view.NavigateAndReplace(loadedView);
        }
        
        private void CheckCameraPermission(System.Action success)
        {
            var checkResult = AndroidRuntimePermissions.CheckPermission("android.permission.CAMERA");
            
            if (checkResult == AndroidRuntimePermissions.Permission.Granted)
            {
                success.Invoke();
            }
            else
            {
                // When the permission is not already granted, it is requested and the returned
                // status is used directly; a denial sends the user to cameraPermissionView.
                var requestResult = AndroidRuntimePermissions.RequestPermission("android.permission.CAMERA");

                if (requestResult == AndroidRuntimePermissions.Permission.Granted)
                {
                    success.Invoke();
                }
                else
                {
                    view.NavigateAndReplace(cameraPermissionView);
                }
            } 
        }
        
        private void CheckARCoreAvailability(System.Action success)
        {
            GoogleARCore.Session.CheckApkAvailability().ThenAction((GoogleARCore.ApkAvailabilityStatus result) => { 
                // Only SupportedInstalled continues. UnsupportedDeviceNotCapable leads to the
                // not-supported view, an outdated or missing APK to the not-installed view, and
                // any other status to the unknown-error view.
                if (result == GoogleARCore.ApkAvailabilityStatus.SupportedInstalled)
                {
                    success.Invoke();
                }
                else if (result == GoogleARCore.ApkAvailabilityStatus.UnsupportedDeviceNotCapable)
                {
                    view.NavigateAndReplace(ARCoreNotSupportedView);
                }
                else if (result == GoogleARCore.ApkAvailabilityStatus.SupportedApkTooOld || result == GoogleARCore.ApkAvailabilityStatus.SupportedNotInstalled)
                {
                    view.NavigateAndReplace(ARCoreNotInstalledView);
                }
                else
                {
                    view.NavigateAndReplace(unknownErrorView);
                }
            });
        }
    }
}
