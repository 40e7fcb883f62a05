/*
 * Drives the example app through scripted taps and simulated phone state to check the AR layer:
 * the session manager, plane detection and plane meshes, placing the user vehicle on a plane,
 * gestures, the full-size switch, anchor cleanup, photo capture and the vehicle's effects. Each
 * test calls the inherited Start, then feeds steps to Play, which returns a text dump of the
 * screen that the assertions search. Phone sets tracking, planes and fatal errors, Engine advances
 * frames or seconds, and Touches taps at screen points. Private fields and methods are reached
 * through reflection where a test must inject a status or call a session method chosen by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GoogleARCore;
using GoogleARCore.CrossPlatform;
using SpacecraftAR.Example;
using SpacecraftAR.Services;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace SpacecraftAR.Tests
{
    public class ARTests : World
    {
        /// <summary>
        /// Tap scripts that lead from the start screen to the AR view of one vehicle: Curiosity
        /// taps the focused carousel card twice, and Delta moves one card right before each of its
        /// two taps.
        /// </summary>
        private static readonly string[] Curiosity = { "tap Carousel", "tap Carousel" };
        private static readonly string[] Delta = { "tap RightArrow", "tap Carousel", "tap RightArrow", "tap Carousel" };
        /// <summary>
        /// Screen-dump path of the animation controls' title, with the step name appended by the
        /// tests, e.g. Controls + "Liftoff".
        /// </summary>
        private const string Controls = "ARModelView/ViewVehicle/AnimationSequenceControls(Clone)/Title: ";

        /// <summary>
        /// Opens the AR view for the given tap script, reports a plane and taps TapTarget so the
        /// vehicle is placed; returns the screen dump after the placing tap.
        /// </summary>
        private static string Place(string[] vehicle)
        {
            Start();
            Play(vehicle);
            return Play("plane", "tap TapTarget");
        }

        private static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

        // Frames until the object is gone, or max + 1 when it stays.
        private static int FramesUntilGone(Object obj, int max = 100)
        {
            for (int i = 1; i <= max; i++)
            {
                Engine.Frame();
                // Relies on Unity's overloaded equality, under which a destroyed object compares
                // equal to null.
                if (obj == null)
                {
                    return i;
                }
            }
            return max + 1;
        }

        /// <summary>
        /// Lets a test set the tracking state directly; AnchorTrackingCleansUp injects it into
        /// AnchorController's private status field.
        /// </summary>
        private sealed class FixedStatus : AnchorStatus
        {
            public AnchorTrackingState TrackingState { get; set; }
        }

        // Records its enabled state each time it changes.
        private sealed class Probe : MonoBehaviour
        {
            /// <summary>
            /// Fills in order, so a disable followed by an enable reads as { true, false, true }
            /// after the first OnEnable.
            /// </summary>
            public readonly List<bool> States = new List<bool>();
            private void OnEnable() => States.Add(true);
            private void OnDisable() => States.Add(false);
        }

        [Fact]
        public void SessionManagerRegistersOnAndroidAndDrivesTheSessionAndScreen()
        {
            // On any platform but Android the ARCore manager must disable itself and register no
            // ARSessionManager service.
            Application.platform = RuntimePlatform.IPhonePlayer;
            Assert.False(new GameObject("Other").AddComponent<ARCoreSessionManager>().enabled);
            Assert.Null(ServiceLocator.LocateService<ARSessionManager>());
            Application.platform = RuntimePlatform.Android;
            Start();
            var manager = ServiceLocator.LocateService<ARSessionManager>();
            var session = Find<ARCoreSession>();
            var background = Find<ARCoreBackgroundRenderer>();
            Assert.Equal(ARSessionStatus.Stopped, ARSession.Status);

            ARSession.StartAR();
            Engine.Frame();
            Assert.True(session.enabled && background.enabled);
            // Running keeps the screen awake; after PauseAR the timeout drops to 15 and only the
            // camera background is turned off.
            Assert.Equal((ARSessionStatus.Running, SessionStatus.Tracking, SleepTimeout.NeverSleep), (ARSession.Status, Session.Status, Screen.sleepTimeout));

            manager.PauseAR();
            Phone.Tracking = false;
            Engine.Frame();
            Assert.True(session.enabled && !background.enabled);
            Assert.Equal((ARSessionStatus.Paused, 15), (ARSession.Status, Screen.sleepTimeout));

            ARSession.StopAR();
            // StopAR turns both components off at once, with no frame needed.
            Assert.False(session.enabled || background.enabled);
            Assert.Equal(ARSessionStatus.Stopped, ARSession.Status);
            // A fatal session error is only acted on at the next frame, which requests that the
            // app quit.
            Phone.FatalError = true;
            Engine.Frame();
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void PlaneManagerCountsTrackedPlanesAndKeepsAVisualForEach()
        {
            Start();
            ARSession.StartAR();
            var plane = Phone.AddPlane(new Vector3(0, -1, 2), 1f);
            Engine.Frame();
            Assert.Equal(1, ARPlanes.DetectedPlaneCount);
            var filter = Assert.Single(Object.FindObjectsOfType<ARCorePlaneMesh>()).GetComponentInChildren<MeshFilter>();
            // A square plane yields 8 vertices, an outer and an inner ring of 4; the five-point
            // boundary below yields 10.
            Assert.Equal(8, filter.mesh.vertices.Length);

            plane.SetBoundary(new List<Vector3> { new Vector3(-2, -1, 0), new Vector3(-2, -1, 4), new Vector3(0, -1, 5), new Vector3(2, -1, 4), new Vector3(2, -1, 0) });
            Engine.Frame();
            Assert.Equal(10, filter.mesh.vertices.Length);

            // Losing tracking hides plane visuals and zeroes the count without destroying them, so
            // the same filter comes back once tracking returns.
            Phone.Tracking = false;
            Engine.Frame();
            Assert.Equal(0, ARPlanes.DetectedPlaneCount);
            Assert.False(filter.gameObject.activeSelf);
            Phone.Tracking = true;
            var other = Phone.AddPlane(new Vector3(3, -1, 2), 1f);
            Engine.Frame();
            Assert.True(filter.gameObject.activeSelf);
            Assert.Equal(2, Object.FindObjectsOfType<ARCorePlaneMesh>().Length);

            // A subsumed plane loses its visual, and a stopped plane takes its last one away.
            other.SubsumeInto(plane);
            Engine.Frame();
            Assert.Single(Object.FindObjectsOfType<ARCorePlaneMesh>());
            plane.Stop();
            Engine.Frame();
            Assert.Empty(Object.FindObjectsOfType<ARCorePlaneMesh>());
        }

        [Fact]
        public void PlanesFadeWithinHalfASecondOnceSomethingIsPlaced()
        {
            Start();
            Play(Curiosity);
            Play("plane");
            // 1 while planes are still being sought; after the placing tap the minimum opacity
            // falls to about half in 0.25 s and to 0 at 0.5 s, and leaving the view restores 1.
            Assert.Equal(1f, Shader.GetGlobalFloat("_ARPlaneMinOpacity"));
            // Taps at the screen centre (540, 960), where the simulated plane is hit.
            Touches.Tap(Player.Find("TapTarget"), new Vector2(540, 960));
            Engine.RunSeconds(0.25f);
            Assert.InRange(Shader.GetGlobalFloat("_ARPlaneMinOpacity"), 0.45f, 0.55f);
            Engine.RunSeconds(0.25f);
            Assert.Equal(0f, Shader.GetGlobalFloat("_ARPlaneMinOpacity"));
            Play("back");
            Assert.Equal(1f, Shader.GetGlobalFloat("_ARPlaneMinOpacity"));
        }

        [Theory]
        [InlineData(1f, 1.2142)]
        [InlineData(0.5f, 0.5657)]
        public void PlaneMeshInsetsItsWhiteInnerRingAndJoinsTheRings(float halfSize, double innerDistance)
        {
            var visual = new GameObject("Plane");
            var child = new GameObject("Mesh");
            child.transform.SetParent(visual.transform);
            var filter = child.AddComponent<MeshFilter>();
            child.AddComponent<MeshRenderer>();
            ARCorePlaneMesh.Initialize(visual, Phone.AddPlane(new Vector3(0, -1, 2), halfSize));

            var mesh = filter.mesh;
            var centre = new Vector3(0, -1, 2);
            // Skip(4) leaves only the inner ring; the outer ring is clear and the inner one white,
            // so the plane fades towards its edge.
            Assert.All(mesh.vertices.Skip(4), v => Assert.Equal(innerDistance, (double)(v - centre).magnitude, 3));
            Assert.Equal(Enumerable.Repeat(Color.clear, 4).Concat(Enumerable.Repeat(Color.white, 4)), mesh.colors);
            // The first two triangles fill the inner quad 4-5-6-7; each later pair joins outer
            // edge i to i+1 with inner vertices i+4 and i+5, wrapping from 3 back to 0.
            Assert.Equal(new[] { 4, 5, 6, 4, 6, 7, 0, 1, 4, 4, 1, 5, 1, 2, 5, 5, 2, 6, 2, 3, 6, 6, 3, 7, 3, 0, 7, 7, 0, 4 }, mesh.GetIndices(0));
        }

        [Fact]
        public void ModelViewGoesFromFindingPlanesToPlacingToViewingAndStopsARWhenPopped()
        {
            Start();
            var screen = Play(Curiosity);
            Assert.Contains("ARModelView/Navbar/TitleButton/Title: Curiosity", screen);
            Assert.Contains("ARModelView/FindPlanes/Message", screen);
            Assert.Equal(ARSessionStatus.Running, ARSession.Status);
            // The reticle's renderer shows only while placing and follows the hit point at (0,
            // -1.4, 1.5).
            var reticle = GameObject.Find("ARReticle").GetComponentInChildren<MeshRenderer>();
            Assert.Contains("ARModelView/PlaceVehicle/Message", Play("plane"));
            Assert.True(reticle.enabled);
            Assert.Equal(new Vector3(0, -1.4f, 1.5f), reticle.transform.parent.position);
            Assert.Contains("ARModelView/ViewVehicle/InfoButton/Label: Info", Play("tap TapTarget"));
            Assert.False(reticle.enabled);

            // The vehicle is still listed after tracking is off for two seconds while the info
            // view is open.
            Assert.Contains("[AR] curiosity", Play("tap InfoButton", "tracking off", "wait 2", "back"));
            Play("tracking on");
            // A room connection made while in AR must be closed when the view is popped, along
            // with stopping the session.
            Scene.Database.ConnectToRoom("1234", false);
            screen = Play("back");
            Assert.Contains("== SelectVehicleView", screen);
            Assert.DoesNotContain("[AR]", screen);
            Assert.Equal(ARSessionStatus.Stopped, ARSession.Status);
            Assert.False(Scene.Database.IsConnected);
        }

        [Fact]
        public void TapOnAPlaneAnchorsTheUserVehicleAndInsertsItsControls()
        {
            var screen = Place(Delta);
            Assert.Contains("[AR] deltaiiheavy (User Vehicle) at (0, -1.4, 1.5) scale 1", screen);
            Assert.Contains(Controls + "Liftoff", screen);
            var vehicle = UserVehicle.CurrentUserVehicle.gameObject;
            Assert.NotNull(vehicle.transform.parent.GetComponent<Anchor>());
            Assert.NotNull(vehicle.transform.parent.GetComponent<AnchorController>());
            // The spawned vehicle shares the type registered for DELTA II HEAVY and sits under a
            // GameObject holding both the Anchor and its AnchorController.
            Assert.Same(Scene.Vehicles["DELTA II HEAVY"], vehicle.GetComponent<SharedVehicle>().VehicleType);
            Assert.True(vehicle.GetComponent<ARObject>() && vehicle.GetComponent<ARTouchController>() && vehicle.GetComponent<VehicleFullSizeController>());
        }

        [Theory]
        [InlineData(false, 960, 1, 0)]
        [InlineData(true, 1800, 1, 0)]
        [InlineData(true, 960, 2, 1)]
        public void PlacesNothingOnAMissOrOnceAVehicleIsPlaced(bool tracking, float y, int taps, int placed)
        {
            Start();
            Play(Curiosity);
            Play("plane");
            Phone.Tracking = tracking;
            var target = Player.Find("TapTarget");
            for (int i = 0; i < taps; i++)
            {
                Touches.Tap(target, new Vector2(540, y));
            }
            Assert.Equal(placed, Object.FindObjectsOfType<UserVehicle>().Length);
            Assert.Equal(placed, Object.FindObjectsOfType<Anchor>().Length);
        }

        [Fact]
        public void FullSizeButtonScalesTheVehicleToLifeSizeAndBack()
        {
            Place(Delta);
            var group = Player.Find("FullSizeButton").GetComponent<CanvasGroup>();
            Assert.True(group.alpha == 1 && group.interactable);
            var touch = UserVehicle.CurrentUserVehicle.GetComponent<ARTouchController>();

            // Full size multiplies the scale by 10 and lowers the vehicle 0.5 (-1.4 to -1.9),
            // recorded as planeLevel and accumulatedHeight of -0.5.
            Assert.Contains("[AR] deltaiiheavy (User Vehicle) at (0, -1.9, 1.5) scale 10", Play("tap FullSizeButton"));
            Assert.True(touch.FreezeScaling);
            Assert.Equal((-0.5f, -0.5f), (touch.planeLevel, touch.accumulatedHeight));
            Assert.Contains("[AR] deltaiiheavy (User Vehicle) at (0, -1.4, 1.5) scale 1", Play("tap FullSizeButton"));
            Assert.False(touch.FreezeScaling);
            Assert.Equal((0f, 0f), (touch.planeLevel, touch.accumulatedHeight));
            // After a drag lifts it 0.1 to -1.3, a round trip through full size returns to -1.3
            // rather than the plane height.
            Assert.Contains("at (0, -1.3, 1.5) scale 1", Play("drag camera 540 960 0 192 2", "tap FullSizeButton", "tap FullSizeButton"));

            // Disabling the user vehicle hides the full-size button and makes it non-interactive.
            UserVehicle.CurrentUserVehicle.enabled = false;
            Assert.True(group.alpha == 0 && !group.interactable);
        }

        [Fact]
        public void GesturesOnThePlacedVehicleTurnScaleAndMoveIt()
        {
            Start();
            Play(Curiosity);
            // Tapping at (700, 800) instead of the centre places the vehicle at (0.18, -1.4,
            // 1.24); the twist, pinch and drag then give turn 30, scale 2 and a new position.
            Assert.Contains("[AR] curiosity (User Vehicle) at (0.18, -1.4, 1.24) scale 1 turn 0", Play("plane", "tap TapTarget 700 800"));
            var screen = Play("twist camera 700 800 30", "pinch camera 700 800 2", "drag camera 700 800 0 200");
            Assert.Contains("[AR] curiosity (User Vehicle) at (0.2, -1.4, 1.57) scale 2 turn 30", screen);
        }

        [Fact]
        public void GesturesStopAtTheFloorAndAFullSizeSwitchEndsOneAndFreezesPinching()
        {
            Place(Delta);
            Assert.Contains("at (0, -1.3, 1.5) scale 1", Play("drag camera 540 960 0 192 2"));
            // A drag down ten times longer than the lift stops at the plane height -1.4 instead of
            // going lower.
            Assert.Contains("at (0, -1.4, 1.5) scale 1", Play("drag camera 540 960 0 -1920 2"));
            var vehicle = UserVehicle.CurrentUserVehicle;
            // Switching to full size from inside the gesture ends it after its first step, so the
            // 50° twist only reaches turn 5 and the capture layer holds no transform.
            vehicle.GetComponent<ScreenTransformGesture>().Transformed += (s, e) => vehicle.GetComponent<VehicleFullSizeController>().SetFullSize(true);
            Assert.Contains("at (0, -1.9, 1.5) scale 10 turn 5", Play("twist camera 540 960 50"));
            Assert.Null(Find<PointerCaptureLayer>().CapturingTransform);
            // In full size the pinch leaves the scale at 10 while a second twist still adds its
            // whole 50°.
            Assert.Contains("at (0, -1.9, 1.5) scale 10 turn 55", Play("pinch camera 540 960 2", "twist camera 540 960 50"));
        }

        [Fact]
        public void FullSizeWithAnUnparsableOffsetScalesWithoutLowering()
        {
            Start();
            Play(Delta);
            // Puts a non-numeric full-size offset on the Delta II Heavy entry before placing, so
            // the switch scales by 10 and keeps -1.4 without throwing.
            Scene.Config.vehicles[Array.FindIndex(Scene.Config.vehicles, v => v.modelName == "deltaiiheavy")].modelFullSizeOffset = "half";
            Play("plane", "tap TapTarget");
            Assert.Contains("[AR] deltaiiheavy (User Vehicle) at (0, -1.4, 1.5) scale 10", Play("tap FullSizeButton"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AnchorGoesAfterASecondOfLostTrackingAndWhenTheSessionStops()
        {
            Place(Curiosity);
            Assert.Contains("[AR]", Play("tracking off"));
            // The anchor survives the step that turns tracking off and is gone after two more
            // screen steps.
            Assert.DoesNotContain("[AR]", Play("screen", "screen"));
            Assert.Contains("[AR]", Play("tracking on", "tap TapTarget"));
            Assert.DoesNotContain("[AR]", Play("back"));
            Assert.Empty(Object.FindObjectsOfType<Anchor>());
        }

        [Theory]
        [InlineData(AnchorTrackingState.Tracking, "StartAR", false, 101)]
        [InlineData(AnchorTrackingState.Bad, "StartAR", false, 1)]
        [InlineData(AnchorTrackingState.Bad, "PauseAR", false, 101)]
        [InlineData(AnchorTrackingState.Bad, "StartAR", true, 101)]
        public void AnchorControllerCleansUpByTrackingAndSession(AnchorTrackingState state, string session, bool paused, int frames)
        {
            Start();
            ARSession.StartAR();
            var status = new FixedStatus { TrackingState = AnchorTrackingState.Tracking };
            var anchor = new GameObject("Anchor").AddComponent<AnchorController>();
            // The controller reads its private status field, so the fixed status is set before the
            // first frame.
            typeof(AnchorController).GetField("status", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(anchor, status);
            // One frame with good tracking first, so the later change is the only cause of
            // removal.
            Engine.Frame();
            status.TrackingState = state;
            typeof(ARSessionManager).GetMethod(session).Invoke(ServiceLocator.LocateService<ARSessionManager>(), null);
            AnchorController.PauseAnchorCleanup = paused;
            // The range allows one extra frame for Unity's deferred Destroy.
            Assert.InRange(FramesUntilGone(anchor), frames, frames + 1);
        }

        [Theory]
        [InlineData(true, false, AnchorTrackingState.Tracking)]
        [InlineData(false, false, AnchorTrackingState.Paused)]
        [InlineData(true, true, AnchorTrackingState.Stopped)]
        public void AnchorStatusFollowsThePhoneAndThePlane(bool tracking, bool planeStopped, AnchorTrackingState expected)
        {
            var plane = Phone.AddPlane(Vector3.zero, 1f);
            var anchor = plane.CreateAnchor(new Pose(Vector3.zero, Quaternion.identity));
            // The anchor carries both an ARCore Anchor and an XPAnchor; the factory is expected to
            // give the ARCore status.
            var xp = anchor.gameObject.AddComponent<XPAnchor>();
            // A GameObject with only an XPAnchor follows phone tracking alone; one with neither
            // anchor type always reports Tracking.
            var cloud = AnchorStatusFactory.GetAnchorStatus(new GameObject("Cloud", typeof(XPAnchor)));
            Phone.Tracking = tracking;
            if (planeStopped)
            {
                plane.Stop();
            }
            var status = AnchorStatusFactory.GetAnchorStatus(anchor.gameObject);
            Assert.IsType<ARCoreAnchorStatus>(status);
            Assert.Equal(expected, status.TrackingState);
            Assert.Equal(tracking ? AnchorTrackingState.Tracking : AnchorTrackingState.Paused, cloud.TrackingState);
            Assert.Equal(AnchorTrackingState.Tracking, AnchorStatusFactory.GetAnchorStatus(new GameObject("Editor")).TrackingState);
            Object.Destroy(anchor.gameObject);
            Engine.Frame();
            // The status read earlier reports Stopped once its anchor object has been destroyed.
            Assert.Equal(AnchorTrackingState.Stopped, status.TrackingState);
        }

        [Theory]
        [InlineData(false, 0, 1)]
        [InlineData(true, 1, 0)]
        public void PhotoViewCapturesSavesAndSharesThePicture(bool denied, int requests, int saved)
        {
            NativeGallery.Denied = denied;
            Start();
            var toggled = new GameObject("Toggled");
            toggled.SetActive(false);
            var probe = toggled.AddComponent<Probe>();
            // PhotoToggle with mode 1 on the probe must disable it during capture and enable it
            // again, giving { true, false, true }.
            Scene.Add<PhotoToggle>(toggled, "mode", 1, "component", probe);
            toggled.SetActive(true);
            Play(Curiosity);
            Play("tap CameraButton");
            var photo = Find<PhotoViewController>();
            Assert.Equal("Shutter", Assert.Single(photo.GetComponent<AudioSource>().Played).name);
            Assert.Equal(new[] { true, false, true }, probe.States);
            // Exactly one ReadPixels into the preview texture, so the picture is grabbed once.
            Assert.Equal(1, ((Texture2D)photo.GetComponentInChildren<RawImage>().texture).readPixelsCount);
            Assert.Equal(requests, NativeGallery.Requests);
            var gallery = Path.Combine(Folder, "Gallery", "SpacecraftAR");
            Assert.Equal(saved, Directory.Exists(gallery) ? Directory.GetFiles(gallery).Length : 0);
            // A PNG is always written to the cache, whether or not the gallery save happened; that
            // file is what gets shared.
            var file = Assert.Single(Directory.GetFiles(Path.Combine(Folder, "cache"), "*.png"));

            Play("tap ShareButton");
            Assert.Equal(file, Assert.Single(NativeShare.LastShared.Files));
            Assert.Equal(("SpacecraftAR", "Look at the spacecraft I placed with Spacecraft AR!"), (NativeShare.LastShared.Subject, NativeShare.LastShared.Text));
            Play("back");
            // Leaving the photo view deletes the cached PNG.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void DeltaIIHeavyControlsStepThroughItsSequence()
        {
            Place(Delta);
            var animator = UserVehicle.CurrentUserVehicle.GetComponent<Animator>();
            var prev = Player.Find("Prev").GetComponent<Image>();
            var next = Player.Find("Next").GetComponent<Image>();
            // At the first step Prev is gray and tapping it keeps Liftoff; at the last step Next
            // is gray.
            Assert.Contains(Controls + "Liftoff", Play("tap Prev"));
            Assert.Equal((Color.gray, Color.white), (prev.color, next.color));

            Assert.Contains(Controls + "Fairing separation", Play("tap Next", "tap Next", "tap Next"));
            Assert.Equal((Color.white, Color.gray), (prev.color, next.color));
            Assert.Contains(Controls + "Booster separation", Play("tap Prev"));
            // Each step change fires one animator trigger, so three Nexts and one Prev leave only
            // these three, in order.
            Assert.Equal(new[] { "BoosterSeparation", "FairingSeparation", "BoosterSeparation" }, animator.Triggers);
            Assert.Equal((Color.white, Color.white), (prev.color, next.color));
        }

        [Fact]
        public void EffectsDriveThrustersParticlesSearchIconAndLight()
        {
            Start();
            Play(Delta);
            Assert.Equal(new Color(1f, 0.95f, 0.9f), Shader.GetGlobalColor("_GlobalColorCorrection"));
            var icon = (RectTransform)Player.Find("Phone").transform;
            var positions = new HashSet<Vector2>();
            for (int i = 0; i < 30; i++)
            {
                Engine.Frame();
                positions.Add(icon.anchoredPosition);
            }
            // The search icon moves on a circle of radius 50 around (0, 50), taking over 10
            // distinct positions in 30 frames.
            Assert.True(positions.Count > 10);
            Assert.All(positions, p => Assert.InRange((p - new Vector2(0, 50)).magnitude, 49f, 51f));

            Play("plane", "tap TapTarget");
            var vehicle = UserVehicle.CurrentUserVehicle.transform;
            var large = vehicle.Find("Booster0/ThrusterParticles").GetComponent<ParticleSystem>();
            var main = large.main;
            // Any start colour set on a booster's thruster particles is replaced within one frame,
            // with alpha 0.5 for Booster0 and 0.25 for Booster3.
            main.startColor = Color.red;
            Engine.Frame();
            Assert.Equal(new Color(1f, 1f, 1f, 0.5f), large.main.startColor.color);
            Assert.Equal(0.25f, vehicle.Find("Booster3/ThrusterParticles").GetComponent<ParticleSystem>().main.startColor.color.a);

            var exhaust = vehicle.Find("Exhaust");
            exhaust.localPosition = new Vector3(0, -1, 0);
            exhaust.GetComponent<ParticleSystem>().Emit(2);
            Engine.Frame();
            var particles = new ParticleSystem.Particle[2];
            exhaust.GetComponent<ParticleSystem>().GetParticles(particles);
            // Velocity y is rounded to 4 places so float noise does not fail the match with 0.2.
            Assert.All(particles, p => Assert.Equal((0f, 0.2f, 0f), (p.velocity.x, (float)Math.Round(p.velocity.y, 4), p.velocity.z)));
        }

        [Fact]
        public void CaptureLayerTakesEveryTapAndIntersectionLayerTheColliderAroundTheCamera()
        {
            Start();
            var capture = Find<PointerCaptureLayer>();
            var taps = new List<string>();
            GameObject Target(string name)
            {
                var go = new GameObject(name);
                go.AddComponent<TapGesture>().Tapped += (s, e) => taps.Add(name);
                return go;
            }
            var holder = Target("Holder");
            // The first capture wins: a second CapturePointers call does not take over from the
            // holder.
            capture.CapturePointers(holder.transform);
            capture.CapturePointers(Target("Other").transform);
            Assert.Same(holder.transform, capture.CapturingTransform);
            // While captured, the taps on the camera and the Carousel both reach Holder and the
            // Carousel does not move on.
            Play("tap camera 100 100", "tap Carousel");

            capture.ReleasePointers();
            var inside = Target("Inside");
            inside.transform.position = new Vector3(0, 0, 0.3f);
            // A default SphereCollider has radius 0.5, so at z 0.3 it encloses the origin and the
            // tap on the camera lands on it.
            inside.AddComponent<SphereCollider>();
            Play("tap camera 100 100");
            inside.transform.position = new Vector3(0, 0, 3f);
            // At z 3 the sphere no longer encloses the origin, so the Carousel tap reaches the
            // menu again.
            Assert.Contains("== SelectVehicleView", Play("tap Carousel"));
            Assert.Equal(new[] { "Holder", "Holder", "Inside" }, taps);
        }
    }
}
