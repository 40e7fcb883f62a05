/*
 * Drives the app's launch checks. Launch sets the platform, the ARCore availability status, and
 * whether the camera permission is already held or would be granted when asked; it then builds the
 * scene and returns the screen. The tests check which view opens first, and the ARCore install
 * flow through Phone's request counter and the focus command. They also check the
 * camera-permission view's messages before and after settings, and how permission callbacks pass
 * results between threads. FocusProbe keeps the last OnApplicationFocus value so a test can tell
 * whether leaving for settings took focus away.
 */
using System;
using System.Threading;
using AndroidRuntimePermissionsNamespace;
using GoogleARCore;
using UnityEngine;
using Xunit;
using P = AndroidRuntimePermissions.Permission;

namespace SpacecraftAR.Tests
{
    public class StartupTests : World
    {
        /// <summary>
        /// Android's camera permission name, used both to seed the phone's permission state and to
        /// query it afterwards.
        /// </summary>
        private const string Camera = "android.permission.CAMERA";

        private class FocusProbe : MonoBehaviour
        {
            public bool? Focused;

            private void OnApplicationFocus(bool focused) => Focused = focused;
        }

        /// <summary>
        /// Platform defaults to Android, so most tests only vary ARCore and the camera answers.
        /// </summary>
        private static string Launch(ApkAvailabilityStatus arcore, bool cameraHeld, bool userGrants, RuntimePlatform platform = RuntimePlatform.Android)
        {
            Application.platform = platform;
            Phone.ApkStatus = arcore;
            AndroidRuntimePermissions.SetPhoneState(Camera, cameraHeld, userGrants);
            Start();
            return Play("screen");
        }

        [Theory]
        [InlineData(RuntimePlatform.Android, ApkAvailabilityStatus.SupportedInstalled, true, true)]
        [InlineData(RuntimePlatform.Android, ApkAvailabilityStatus.SupportedInstalled, false, true)]
        [InlineData(RuntimePlatform.IPhonePlayer, ApkAvailabilityStatus.UnsupportedDeviceNotCapable, false, false)]
        public void LaunchOpensMissionMenuWhenChecksPassOrOffAndroid(RuntimePlatform platform, ApkAvailabilityStatus arcore, bool held, bool grants)
        {
            Assert.StartsWith("== SelectMissionView", Launch(arcore, held, grants, platform));
            // On Android launch ends with the camera granted, even when it was not held and had to
            // be asked for. Elsewhere it is never asked, so it stays ShouldAsk.
            Assert.Equal(platform == RuntimePlatform.Android ? P.Granted : P.ShouldAsk, AndroidRuntimePermissions.CheckPermission(Camera));
        }

        [Theory]
        [InlineData(ApkAvailabilityStatus.UnsupportedDeviceNotCapable, "ARCoreNotSupportedView")]
        [InlineData(ApkAvailabilityStatus.SupportedNotInstalled, "ARCoreNotInstalledView")]
        [InlineData(ApkAvailabilityStatus.UnknownError, "UnknownErrorView")]
        public void ARCoreUnavailableOpensItsViewBeforeTheCameraIsAsked(ApkAvailabilityStatus arcore, string view)
        {
            Assert.StartsWith("== " + view, Launch(arcore, false, true));
            // The ARCore view opens without asking for the camera, though the user would grant it.
            Assert.Equal(P.ShouldAsk, AndroidRuntimePermissions.CheckPermission(Camera));
        }

        [Fact]
        public void InstallAsksOnceAtATimeAndGoesBackOnSuccess()
        {
            Launch(ApkAvailabilityStatus.SupportedNotInstalled, true, true);
            // The second tap while the first request is pending sends no new request.
            Play("tap InstallButton", "tap InstallButton");
            Assert.Equal(1, Phone.InstallRequests);
            Assert.False(Engine.QuitRequested);

            // Returning focus finishes the install and navigates back. From the root view that
            // means quitting.
            Play("focus");
            Assert.Equal(ApkAvailabilityStatus.SupportedInstalled, Phone.ApkStatus);
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void FailedInstallMayBeAskedAgain()
        {
            Launch(ApkAvailabilityStatus.SupportedApkTooOld, true, true);
            // A declined answer leaves the install view in place, and the next tap sends a second
            // request.
            Phone.InstallAnswer = ApkInstallationStatus.ErrorUserDeclined;
            var screen = Play("tap InstallButton", "focus", "tap InstallButton");
            Assert.Equal(2, Phone.InstallRequests);
            Assert.StartsWith("== ARCoreNotInstalledView", screen);
            Assert.False(Engine.QuitRequested);
        }

        [Fact]
        public void RefusedCameraShowsRequiredUntilGrantedInSettings()
        {
            var screen = Launch(ApkAvailabilityStatus.SupportedInstalled, false, false);
            Assert.StartsWith("== CameraPermissionView", screen);
            Assert.Contains("Required/Message", screen);
            Assert.DoesNotContain("Granted/Message", screen);

            // Leaving for settings, granting there and coming back swaps the Required message for
            // Granted.
            screen = Play("tap SettingsButton", "grant camera", "focus");
            Assert.Contains("Granted/Message", screen);
            Assert.DoesNotContain("Required/Message", screen);
            screen = Play("tap ContinueButton");
            Assert.StartsWith("== SelectMissionView", screen);
            // The mission menu opens as the root, so no back button shows.
            Assert.DoesNotContain("BackButton", screen);
        }

        [Theory]
        [InlineData(RuntimePlatform.Android, false)]
        [InlineData(RuntimePlatform.IPhonePlayer, null)]
        public void SettingsLeaveTheAppOnAndroidOnlyAndExitQuits(RuntimePlatform platform, bool? focused)
        {
            Launch(ApkAvailabilityStatus.SupportedInstalled, false, false);
            var probe = new GameObject("Probe").AddComponent<FocusProbe>();
            Application.platform = platform;
            Play("tap SettingsButton");
            // On Android leaving for settings delivers focus false. On iPhone no focus event
            // arrives, so the probe stays null.
            Assert.Equal(focused, probe.Focused);
            Assert.False(Engine.QuitRequested);

            Play("tap ExitButton");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void PermissionCallbacksHandTheResultOver()
        {
            var threadLock = new object();
            var callback = new PermissionCallback(threadLock);
            lock (threadLock)
            {
                new Thread(() => callback.Invoke("OnPermissionResult", new object[] { "1" })).Start();
                // Monitor.Wait releases threadLock while waiting, so the callback thread can take
                // it. True means the waiter was pulsed before the ten-second timeout.
                Assert.True(Monitor.Wait(threadLock, 10000));
            }
            Assert.Equal("1", callback.Result);

            var main = Environment.CurrentManagedThreadId;
            var calls = 0;
            var permissions = new[] { "a", "b", "c" };
            var async = new PermissionCallbackAsync(permissions, (names, results) =>
            {
                calls++;
                Assert.Equal(main, Environment.CurrentManagedThreadId);
                Assert.Same(permissions, names);
                // One digit per permission: "102" maps a, b, c to Granted, Denied and ShouldAsk.
                Assert.Equal(new[] { P.Granted, P.Denied, P.ShouldAsk }, results);
            });
            Exception thrown = null;
            var java = new Thread(() =>
            {
                try
                {
                    async.Invoke("OnPermissionResult", new object[] { "102" });
                    // The same result arrives twice from a background thread, standing in for the
                    // Java side.
                    async.Invoke("OnPermissionResult", new object[] { "102" });
                }
                catch (Exception e)
                {
                    thrown = e;
                }
            });
            java.Start();
            java.Join();
            Assert.Null(thrown);
            // Nothing runs on the calling thread. After two frames the handler has run exactly
            // once, on the main thread, and the duplicate is dropped without an exception.
            Assert.Equal(0, calls);
            Engine.RunFrames(2);
            Assert.Equal(1, calls);
            Assert.Empty(Engine.Exceptions);
        }

        [Theory]
        [InlineData(RuntimePlatform.Android, true)]
        [InlineData(RuntimePlatform.IPhonePlayer, false)]
        public void ChoosePlatformKeepsOnlyThePlatformsARRoot(RuntimePlatform platform, bool arcore)
        {
            // ChoosePlatform keeps the ARCore root on Android and the ARKit root otherwise.
            Application.platform = platform;
            Start();
            Assert.Equal(arcore, GameObject.Find("ARCore") != null);
            Assert.Equal(!arcore, GameObject.Find("ARKit") != null);
        }
    }
}
