/*
 * Integration tests for group missions, in which phones share placed vehicles through a room with
 * a four-digit code stored in the Firebase Realtime Database and anchored with ARCore cloud
 * anchors. Each test starts the app and drives it with Play scripts of taps, typing, plane
 * detection and waits. It then checks the rendered screen text, the database contents and the
 * scene's GuestVehicle objects. OtherVehicle and Move write the records another phone's app would
 * write, so a test can join a room or watch a guest move without a second device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Firebase.Database;
using GoogleARCore;
using GoogleARCore.CrossPlatform;
using SpacecraftAR.Example;
using SpacecraftAR.Services;
using UnityEngine;
using Xunit;

namespace SpacecraftAR.Tests
{
    public class GroupMissionTests : World
    {
        /// <summary>
        /// Steps that reach a placed vehicle. The first tap picks a mission, the second a vehicle,
        /// "plane" supplies a detected plane, tapping TapTarget places the vehicle, and the last
        /// tap opens the group mission share view. Tests that must stop before that view take the
        /// first four steps.
        /// </summary>
        private static readonly string[] Placed = { "tap Carousel", "tap Carousel", "plane", "tap TapTarget", "tap GroupMissionButton" };

        /// <summary>
        /// All reads use the default database instance. Snap and Json block on the task's Result,
        /// and the tests treat a null Json result as an absent path.
        /// </summary>
        private static DatabaseReference Ref(string path) => FirebaseDatabase.DefaultInstance.GetReference(path);

        private static DataSnapshot Snap(string path) => Ref(path).GetValueAsync().Result;

        private static string Json(string path) => Snap(path).GetRawJsonValue();

        /// <summary>
        /// Builds the expected screen lines for a shown room code, one per character. View "V" and
        /// room "4321" give "V/Paired/Room/Digit0: 4" through "V/Paired/Room/Digit3: 1", each
        /// ending in a newline, so one Assert.Contains checks all four in order.
        /// </summary>
        private static string Digits(string view, string room) =>
            string.Concat(room.Select((d, i) => view + "/Paired/Room/Digit" + i + ": " + d + Environment.NewLine));

        // Another phone's vehicle in the room, written as its app would: a cloud anchor hosted at `at`, then the
        // type, pose and anchor entry in the database (with the room's host marker).
        private static string OtherVehicle(string room, int type, Vector3 at, string cloudID = null)
        {
            var anchor = new GameObject("OtherPhone").AddComponent<Anchor>();
            anchor.transform.position = at;
            // The ?? keeps a caller's cloud ID, such as "ua-missing", so the database can point at
            // an ID that resolving cannot find. The hosted ID is used only when none is given.
            XPSession.CreateCloudAnchor(anchor).ThenAction(r => cloudID = cloudID ?? r.Anchor.CloudId);
            // One frame lets the hosting promise complete and set cloudID. The anchor object is
            // not needed after that and is destroyed.
            Engine.Frame();
            UnityEngine.Object.Destroy(anchor.gameObject);
            // The same 32-hex-digit key names both the room's anchor entry and the vehicle record,
            // and it is returned as the guest's VehicleID.
            var id = Guid.NewGuid().ToString("N");
            Ref("rooms/" + room + "/host").SetValueAsync(true);
            Ref("rooms/" + room + "/anchors/" + id).SetValueAsync(cloudID);
            Ref("vehicles/" + id + "/type").SetValueAsync(type);
            // A zero local offset and scale 1 put the guest exactly on the anchor, so an anchor at
            // (1, -1, 2) shows as "at (1, -1, 2) scale 1".
            Move(id, Vector3.zero, 1);
            return id;
        }

        /// <summary>
        /// The pose is relative to the anchor. With the anchor at (1, -1, 2), Move(id, (0, 0.5, 0),
        /// 2) shows the guest at (1, -0.5, 2) with scale 2.
        /// </summary>
        private static void Move(string id, Vector3 position, float scale) =>
            Ref("vehicles/" + id + "/transform").SetRawJsonValueAsync(JsonUtility.ToJson(new SharedVehicleTransform
            {
                localPosition = position, localRotation = Quaternion.identity, localScale = Vector3.one * scale,
            }));

        /// <summary>
        /// Returns one GuestVehicle per resolved vehicle from another phone. The result is empty
        /// before resolving and after leaving the guest view.
        /// </summary>
        private static GuestVehicle[] Guests() => UnityEngine.Object.FindObjectsOfType<GuestVehicle>();

        /// <summary>
        /// The one-second wait covers the "Connecting..." period, so CurrentRoom holds the new code
        /// when this returns.
        /// </summary>
        private static string Host()
        {
            Play(Placed);
            Play("tap HostButton", "wait 1");
            return Scene.Database.CurrentRoom;
        }

        [Fact]
        public void HostShowsConnectingForASecondThenTheNewRoomsDigits()
        {
            Start();
            Play(Placed);
            // "Connecting..." appears on the tap and is still shown 0.4 s later. The code has
            // replaced it by 0.6 s.
            Assert.Contains("Connecting...", Play("tap HostButton"));
            Engine.RunSeconds(0.4f);
            Assert.Contains("Connecting...", Play());
            Engine.RunSeconds(0.2f);

            var room = Scene.Database.CurrentRoom;
            // A room code is exactly four decimal digits, and the new room is already in the
            // database.
            Assert.Matches("^[0-9]{4}$", room);
            Assert.True(Scene.Database.IsConnected);
            Assert.Contains(Digits("GroupMissionShareView", room), Play());
            Assert.NotNull(Json("rooms/" + room));
        }

        [Fact]
        public void JoinFromTheShareViewChecksTheCodeThenPairsAndShowsTheRoomsVehicles()
        {
            Start();
            OtherVehicle("4321", 2, new Vector3(1, -1, 2));
            // Both this and the gray prefab digit are set before the share view is shown. The
            // check that the live Digit0 is gray shows that room entry is built from this prefab.
            Scene.Canvas.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(540, 960);
            var digit = Scene.Views["GroupMissionShare"].ViewPrefab.transform.Find("RoomEntry/RoomInput/Digit0").GetComponent<UnityEngine.UI.Text>();
            digit.color = Color.gray;
            Play(Placed);
            var screen = Play("tap JoinButton");
            Assert.Contains("RoomEntry/Message: Enter the 4-digit code", screen);
            Assert.True(TouchScreenKeyboard.visible);
            var panel = (RectTransform)Player.Find("RoomEntry").transform;
            // Bottom offset of the room entry panel while the keyboard is open, under the
            // reference resolution set above.
            Assert.Equal(150f, panel.offsetMin.y, 3);
            Assert.Equal(Color.gray, Player.Find("RoomInput/Digit0").GetComponent<UnityEngine.UI.Text>().color);

            // Two digits fail the length check before any lookup.
            Assert.Contains("RoomInput/Error: The code should be 4 numbers.", Play("type 12", "tap ConnectButton"));
            // Typing 345 after 12 leaves the four digits 1234 (Digit3 is 4) and clears the length
            // error. No room exists for 1234.
            screen = Play("type 345");
            Assert.Contains("RoomInput/Digit3: 4", screen);
            Assert.DoesNotContain("Error:", screen);
            Assert.Contains("RoomInput/Error: Code not found, try again.", Play("tap ConnectButton"));

            // A room with a host marker is found and paired, its other vehicle is resolved at its
            // anchor, and the keyboard is hidden.
            screen = Play("type 4321", "tap ConnectButton");
            Assert.Contains(Digits("GroupMissionShareView", "4321"), screen);
            Assert.Contains("[AR] insight(Clone) at (1, -1, 2)", screen);
            Assert.False(TouchScreenKeyboard.visible);
        }

        [Fact]
        public void JoinFromTheMenuReplacesTheStartViewWithTheGuestViewWithoutResolving()
        {
            Start();
            OtherVehicle("4321", 2, new Vector3(1, -1, 2));
            // From the menu no vehicle is placed. 432 is too short, and 4329 has no room.
            Assert.Contains("RoomInput/Error: The code should be 4 numbers.", Play("tap GroupMissionButton", "type 432", "tap ConnectButton"));
            Assert.Contains("RoomInput/Error: Code not found, try again.", Play("type 9", "tap ConnectButton"));

            // Joining from the menu pushes ARGuestView in place of the start view and sets the
            // room, but resolves nothing yet. Back returns to mission selection.
            var screen = Play("type 4321", "tap ConnectButton");
            Assert.StartsWith("== ARGuestView", screen);
            Assert.Equal("4321", Scene.Database.CurrentRoom);
            Assert.Empty(Guests());
            Assert.StartsWith("== SelectMissionView", Play("back"));
        }

        [Theory]
        [InlineData(RuntimePlatform.Android, "GroupMissionStartView")]
        [InlineData(RuntimePlatform.IPhonePlayer, "GroupMissionStartView")]
        [InlineData(RuntimePlatform.Android, "GroupMissionShareView")]
        public void RoomEntryCancelsAndWithoutADatabaseSaysItCannotConnect(RuntimePlatform platform, string view)
        {
            Application.platform = platform;
            Start();
            if (view == "GroupMissionShareView")
            {
                // The share view case places a vehicle but stops before the group mission button,
                // which the script below taps.
                Play(Placed.Take(4).ToArray());
            }
            ((Dictionary<Type, object>)typeof(ServiceLocator).GetField("services", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove(typeof(VehicleDatabase));
            // VehicleDatabase has been taken out of ServiceLocator's private static services
            // dictionary above. Cancel still closes the entry, and connecting reports "Unable to
            // connect to internet" without "Connecting..." and without any exception.
            Assert.DoesNotContain(view, Play("tap GroupMissionButton", "tap CancelButton"));
            // Only the share view needs JoinButton to reach room entry. The start view takes
            // typing at once, so "screen" fills that step.
            var screen = Play("tap GroupMissionButton", view == "GroupMissionShareView" ? "tap JoinButton" : "screen", "type 4321", "tap ConnectButton");
            Assert.DoesNotContain("Connecting...", screen);
            Assert.Contains(view + "/RoomEntry/RoomInput/Error: Unable to connect to internet", screen);
            // The entry panel's bottom offset is 300 on Android and 0 on iPhone.
            Assert.Equal(platform == RuntimePlatform.Android ? 300f : 0f, ((RectTransform)Player.Find("RoomEntry").transform).offsetMin.y, 3);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PlacedVehicleSharesItsTypeAnchorAndPoseWhileInTheRoom()
        {
            Start();
            var room = Host();
            // Hosting writes exactly one vehicle record, keyed by its anchor ID, with type 1 for
            // the placed vehicle.
            var id = Snap("vehicles").Children.Single().Key;
            Assert.Equal("1", Json("vehicles/" + id + "/type"));
            var cloudID = Snap("rooms/" + room + "/anchors/" + id).Value as string;
            Vector3? at = null;
            // Resolving the stored cloud ID returns the placement point, which shows that the
            // uploaded anchor is the placed vehicle's.
            XPSession.ResolveCloudAnchor(cloudID).ThenAction(r => at = r.Anchor.transform.position);
            Engine.Frame();
            Assert.Equal(new Vector3(0, -1.4f, 1.5f), at);

            // The drag, the 90° twist and full size all update the shared pose. Position z becomes
            // 0.415, rotation y becomes 0.7071 (sin 45°, the quaternion component for a 90° turn)
            // and scale x becomes 10.
            Play("back", "drag camera 540 960 0 200", "twist camera 540 1160 90", "tap FullSizeButton");
            Assert.Matches("\"z\":0\\.415.*\"y\":0\\.7071.*\"localScale\":\\{\"x\":10", Json("vehicles/" + id + "/transform"));
            // Disconnecting removes the room's anchors but keeps the vehicle record. Only leaving
            // the AR view with back removes that record.
            Play("tap GroupMissionButton", "tap DisconnectButton");
            Assert.Null(Json("rooms/" + room + "/anchors"));
            Assert.NotNull(Json("vehicles/" + id));
            Play("tap CancelButton", "back");
            Assert.Null(Json("vehicles/" + id));
        }

        [Fact]
        public void GuestViewShowsTheRoomsVehiclesTenSecondsAfterItIsPushedAndFollowsTheirOwners()
        {
            Start();
            var id = OtherVehicle("4321", 2, new Vector3(1, -1, 2));
            // Joining from the menu starts the AR session and asks for planes.
            Assert.Contains("FindPlanes/Message", Play("tap GroupMissionButton", "type 4321", "tap ConnectButton"));
            Assert.Equal(ARSessionStatus.Running, ARSession.Status);
            // Guests are held back for a delay: there are none after "plane" and 8 s, and one
            // appears 0.5 s later.
            Assert.Contains("FindVehicle/Message", Play("plane", "wait 8"));
            Assert.Empty(Guests());

            var screen = Play("wait 0.5");
            Assert.Contains("ViewVehicle/Message", screen);
            Assert.Contains("[AR] insight(Clone) at (1, -1, 2) scale 1", screen);
            Move(id, new Vector3(0, 0.5f, 0), 2);
            Assert.Contains("[AR] insight(Clone) at (1, -0.5, 2) scale 2", Play("screen"));

            // Back destroys the guests, disconnects and stops the AR session.
            Play("back");
            Assert.Empty(Guests());
            Assert.False(Scene.Database.IsConnected);
            Assert.NotEqual(ARSessionStatus.Running, ARSession.Status);
        }

        [Fact]
        public void ShareViewDisconnectsAndCancelsAndTheARButtonShowsTheRoom()
        {
            Start();
            Host();
            // While in a room, the AR view's group mission button is in its On state.
            Assert.Contains("GroupMissionButton/On/Label: In Group Mission", Play("back"));
            Assert.Contains("Paired/DisconnectButton", Play("tap GroupMissionButton"));
            Assert.Contains("Disconnected/HostButton", Play("tap DisconnectButton"));
            Assert.False(Scene.Database.IsConnected);
            Assert.Contains("GroupMissionButton/Off/Label: Group Mission", Play("tap CancelButton"));

            // Cancelling after the connection is made, or straight after tapping HostButton,
            // leaves the view disconnected. The wait after the second cancel checks that no late
            // connection appears.
            Play("tap GroupMissionButton", "tap HostButton", "wait 1");
            Assert.Contains("Disconnected/HostButton", Play("tap CancelButton"));
            Assert.False(Scene.Database.IsConnected);
            Assert.Contains("Disconnected/HostButton", Play("tap HostButton", "tap CancelButton", "wait 1"));
            Assert.False(Scene.Database.IsConnected);
            // Cancel on the disconnected view returns to the AR view. A join started from the
            // share view cancels back to the disconnected view.
            Assert.StartsWith("== ARModelView", Play("tap CancelButton"));
            Assert.Contains("RoomEntry/Message", Play("tap GroupMissionButton", "tap JoinButton"));
            Assert.Contains("Disconnected/HostButton", Play("tap CancelButton"));
        }

        [Theory]
        [InlineData(8, "download", "juno(Clone)")]
        [InlineData(8, "saved", "juno(Clone)")]
        [InlineData(8, null, null)]
        public void DownloadedVehicleTypesShowOnAnotherPhoneThatDownloadedThem(int type, string bundle, string shown)
        {
            ServeVehicles();
            if (bundle == "saved")
            {
                // With a juno bundle file in this persistent folder, the guest phone shows type 8
                // without downloading it.
                var saved = Path.Combine(Folder, "persistent/assetBundles/unity2018_f2/android");
                Directory.CreateDirectory(saved);
                File.WriteAllText(Path.Combine(saved, "juno.unity3d"), "juno");
            }
            Start();
            OtherVehicle("4321", type, new Vector3(1, -1, 2));
            if (bundle == "download")
            {
                // Swipes through both carousels to juno, taps it, waits for its download and goes
                // back.
                Play("drag Carousel -600", "drag Carousel -600", "tap Carousel", "drag Carousel -600", "drag Carousel -600", "tap Carousel", "wait 2", "back");
            }
            // Ten seconds covers the guest delay.
            var screen = Play("tap GroupMissionButton", "type 4321", "tap ConnectButton", "plane", "wait 10");
            Assert.Equal(shown, Guests().SingleOrDefault()?.name);
            if (shown == null)
            {
                Assert.DoesNotContain("[AR]", screen);
                // Without the bundle, type 8 is unknown, so nothing is drawn and a warning is
                // logged.
                Assert.Contains(Debug.Lines, l => l.StartsWith("Warning: Unknown type"));
            }
        }

        [Fact]
        public void AnimationSyncTestJoinsItsRoomAtStart()
        {
            Start();
            OtherVehicle("4321", 2, new Vector3(1, -1, 2));
            Play(Placed.Take(4).ToArray());
            // Scene.Add sets the component's database and room fields. At start the component
            // joins 4321 and shows its guest.
            Scene.Add<AnimationSyncTest>(new GameObject("AnimationSyncTest"), "database", Scene.Database, "room", "4321");
            var screen = Play("screen");
            Assert.Equal("4321", Scene.Database.CurrentRoom);
            Assert.Contains("[AR] insight(Clone)", screen);
            // Two anchors: the other phone's and this phone's placed vehicle.
            Assert.Equal(2, Snap("rooms/4321/anchors").ChildrenCount);
        }

        [Fact]
        public void HostNeverTakesACodeInUse()
        {
            Start();
            var rooms = new StringBuilder("{");
            for (int i = 0; i < 10000; i++)
            {
                // Fills every code from 0000 to 9999, each with an anchor; for example i = 7
                // writes "0007". Only the first entry lacks a leading comma.
                rooms.Append((i == 0 ? "\"" : ",\"") + i.ToString("D4") + "\":{\"anchors\":{\"v\":\"c\"}}");
            }
            Ref("rooms").SetRawJsonValueAsync(rooms.Append('}').ToString());
            bool? made = null;
            // With no free code, ConnectToRandomRoom reports false through its callback, stays
            // disconnected and writes no host marker into any room.
            Scene.Database.ConnectToRandomRoom(Scene.Navigation, ok => made = ok);
            Engine.RunSeconds(1);
            Assert.False(made);
            Assert.False(Scene.Database.IsConnected);
            Assert.DoesNotContain("host", Json("rooms"));
        }

        [Fact]
        public void FailingDatabaseMakesNoRoomAndFindsNoCode()
        {
            Start();
            OtherVehicle("4321", 2, new Vector3(1, -1, 2));
            Play(Placed);
            // Offline, hosting falls back to the disconnected view, and the existing room 4321
            // reads as not found.
            FirebaseDatabase.DefaultInstance.GoOffline();
            Assert.Contains("Disconnected/HostButton", Play("tap HostButton", "wait 1"));
            Assert.Contains("RoomInput/Error: Code not found, try again.", Play("tap JoinButton", "type 4321", "tap ConnectButton"));
            Assert.False(Scene.Database.IsConnected);
        }

        [Fact]
        public void ResolvingSkipsOwnExistingAndUnresolvableVehicles()
        {
            Start();
            var room = Host();
            var other = OtherVehicle(room, 2, new Vector3(1, -1, 2));
            OtherVehicle(room, 3, new Vector3(2, -1, 2), "ua-missing");
            // Two calls before any resolve finishes, then a third after, must not resolve a
            // vehicle twice. The host's own vehicle is skipped, and "ua-missing" fails with
            // ErrorResolvingCloudIdNotFound, leaving one guest.
            Scene.Database.ResolveGuestVehicles();
            Scene.Database.ResolveGuestVehicles();
            Engine.RunFrames(2);
            Scene.Database.ResolveGuestVehicles();
            Engine.RunFrames(3);
            Assert.Equal(other, Guests().Single().VehicleID);
            Assert.DoesNotContain(Debug.Lines, l => l.Contains("already exists"));
            Assert.Contains(Debug.Lines, l => l.Contains("ErrorResolvingCloudIdNotFound"));
        }
    }
}
