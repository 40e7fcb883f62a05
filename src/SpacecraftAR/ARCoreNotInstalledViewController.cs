/*
 * Asks ARCore to install its APK when the user requests it, and navigates back from this view
 * through the sibling NavigationViewController once installation succeeds.
 */
using GoogleARCore;
using UnityEngine;

namespace SpacecraftAR
{
    public class ARCoreNotInstalledViewController : MonoBehaviour
    {
        private bool installing = false;

        public void RequestAPKInstallation()
        {
            // Repeat taps are ignored while a request is pending, because the flag clears only in
            // the handler.
            if (installing)
            {
                return;
            }

            installing = true;

            // This method should be called based on user input.
            Session.RequestApkInstallation(true).ThenAction(APKInstallationHandler);
        }

        private void APKInstallationHandler(ApkInstallationStatus result)
        {
            installing = false;
            if (result == ApkInstallationStatus.Success)
            {
                NavigationViewController navigation = GetComponent<NavigationViewController>();
                navigation.NavigateBack();
            }
        }
    }
}
