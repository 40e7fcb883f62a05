using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Shows exactly one of two states, from the current camera permission. It is rechecked on
    /// enable and whenever the app regains focus.
    /// </summary>
    public class CameraPermissionViewController : MonoBehaviour
    {
        [SerializeField] private GameObject permissionRequiredState;
        [SerializeField] private GameObject permissionGrantedState;
        
        #region Monobehaviour Lifecycle
        
        void OnEnable()
        {
            UpdateViewState();
        }
        
        private void UpdateViewState()
        {
            AndroidRuntimePermissions.Permission result = AndroidRuntimePermissions.CheckPermission("android.permission.CAMERA");
            bool granted = result == AndroidRuntimePermissions.Permission.Granted;
            
            permissionRequiredState.SetActive(!granted);
            permissionGrantedState.SetActive(granted);
        }
        
        #endregion

        public void SettingsButtonTapped()
        {
            // Settings open only on Android; elsewhere the button does nothing.
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidRuntimePermissions.OpenSettings();
            }
        }

        public void ExitButtonTapped()
        {
            Application.Quit();
        }

        private void OnApplicationFocus(bool focused)
        {
            // Mostly we just need this so that the UI will reset when we return from settings.
            // There seems to be a bug with cancelling a permission that gets us back to settings
            // without the callback from the permission dialog being executed.
            if (focused)
            {
                UpdateViewState();
            }
        }
    }
}
