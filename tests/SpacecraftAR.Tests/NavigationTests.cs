/*
 * Exercises the example app's view navigation through the World harness. Each test calls Start to
 * build the scene, then drives it either with Player commands or with direct calls on
 * Scene.Navigation. It checks the active view, which view objects are active, whether the back
 * button shows, and whether the engine was asked to quit. View and BackShown read the canvas
 * hierarchy directly, so they see a view's own active flag whichever view the player reports as
 * current.
 */
using System.Collections.Generic;
using SpacecraftAR.Example;
using TouchScript;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using Mode = SpacecraftAR.NavigationButton.NavigationMode;

namespace SpacecraftAR.Tests
{
    public class NavigationTests : World
    {
        /// <summary>
        /// A navigation lock whose Locked flag the test sets by hand to hold or release navigation.
        /// </summary>
        private class Lock : NavigationLock
        {
            public bool Locked { get; set; }
        }

        internal static GameObject View(string name) => Scene.Canvas.transform.Find("ViewContainer/" + name).gameObject;

        private static bool BackShown => Scene.Canvas.transform.Find("BackButton").gameObject.activeSelf;

        [Fact]
        public void ViewStackPushesReplacesAndGoesBackUntilTheAppQuits()
        {
            Start();
            var missions = Player.ActiveView();
            Assert.Equal("SelectMissionView", missions.name);
            Assert.False(View("LoadingView").activeSelf);
            Assert.False(BackShown);
            var events = new List<string>();
            // These handlers and the ones added to the info view record events in the order they
            // fire, so the assertion below can check the sequence across two round trips.
            missions.Hidden += (s, a) => events.Add("hidden by " + a.NextNavigationView.name);
            missions.Exposed += (s, a) => events.Add("exposed by " + a.PrevNavigationView.name);

            Assert.StartsWith("== AppInfoView", Play("tap InfoButton"));
            Assert.False(missions.gameObject.activeSelf);
            Assert.True(BackShown);
            var info = Player.ActiveView();
            info.Pushed += (s, a) => events.Add("pushed");
            info.Popped += (s, a) => events.Add("popped");
            Play("tap BackButton");
            Assert.Same(missions, Player.ActiveView());
            Assert.True(missions.gameObject.activeSelf);
            Assert.False(info.gameObject.activeSelf);
            Assert.False(BackShown);
            Play("tap InfoButton", "back");
            // First trip: only missions' Hidden fires, because info's handlers are not attached
            // yet. Back gives popped, then exposed. Second trip gives hidden, pushed. Back again
            // gives popped, exposed.
            Assert.Equal(new[] { "hidden by AppInfoView", "popped", "exposed by AppInfoView", "hidden by AppInfoView", "pushed", "popped", "exposed by AppInfoView" }, events);

            // Pushing Photo leaves the current view active, both here on the root and below over
            // AppInfoView after half a second.
            Scene.Navigation.NavigateAndPush(Scene.Views["Photo"]);
            Assert.True(missions.gameObject.activeSelf);
            Play("back", "tap InfoButton");
            Scene.Navigation.NavigateAndPush(Scene.Views["Photo"]);
            Engine.RunSeconds(0.5f);
            Assert.True(View("AppInfoView").activeSelf);
            Play("back", "back");
            // Replacing makes AppInfo the root, so missions is deactivated, no back button shows,
            // and back on it asks the engine to quit.
            Scene.Navigation.NavigateAndReplace(Scene.Views["AppInfo"]);
            Assert.False(missions.gameObject.activeSelf);
            Assert.False(BackShown);
            Play("back");
            Assert.True(Engine.QuitRequested);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void AnimatedViewLocksNavigationUntilItsStateExits(int alignment)
        {
            Start();
            // Sets alignment on the AppInfo prefab's second animator behaviour. With 0 a clip
            // plays as Show starts; with 1 it plays only after the state has run.
            Scene.Set(Scene.Views["AppInfo"].ViewPrefab.GetComponent<Animator>().behaviours[1], "alignment", alignment);
            Scene.Navigation.NavigateAndPush(Scene.Views["AppInfo"]);
            var info = View("AppInfoView");
            var animator = info.GetComponent<Animator>();
            var played = info.GetComponent<AudioSource>().Played;
            Assert.Equal("Show", animator.CurrentState);
            Assert.Equal(1 - alignment, played.Count);
            // Back during the Show state is ignored, so AppInfoView stays active.
            Scene.Navigation.NavigateBack();
            Assert.Equal("AppInfoView", Player.ActiveView().name);
            Engine.RunSeconds(0.4f);
            Assert.Equal("Whoosh", Assert.Single(played).name);

            // Once Show has exited, back is accepted. The view stays active while Hide plays, and
            // a second clip plays when it ends.
            Scene.Navigation.NavigateBack();
            Assert.Equal(new[] { "Show", "Hide" }, animator.Triggers);
            Assert.True(info.activeSelf);
            Engine.RunSeconds(0.4f);
            Assert.False(info.activeSelf);
            Assert.Equal(2, played.Count);
        }

        [Fact]
        public void NavigationIsDroppedUntilTheNextUpdateAfterTheLocksFinishButBackOnTheRootQuits()
        {
            Start();
            var navigationLock = new Lock { Locked = true };
            Scene.Navigation.AddNavigationLock(navigationLock);
            Assert.StartsWith("== SelectMissionView", Play("tap InfoButton"));
            navigationLock.Locked = false;
            // The first tap after the lock is released is still dropped; only the next one
            // navigates.
            Assert.StartsWith("== SelectMissionView", Play("tap InfoButton"));
            Assert.StartsWith("== AppInfoView", Play("tap InfoButton"));
            Assert.StartsWith("== SelectMissionView", Play("back"));
            // A held lock does not stop back on the root view from quitting.
            Scene.Navigation.AddNavigationLock(new Lock { Locked = true });
            Play("back");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void NavigationButtonsReplacePushGoBackOrCallBack()
        {
            Start();
            Assert.StartsWith("== AppInfoView", Play("tap InfoButton"));
            Assert.StartsWith("== SelectMissionView", Play("tap CloseButton"));

            var calls = 0;
            var callback = new UnityEvent();
            callback.AddListener(() => calls++);
            // Gives the button both a target view and a callback in its default mode. That tap
            // only logs the invalid-combination error and never calls back.
            var button = Scene.Add<NavigationButton>(new GameObject("Button"), "navigationViewController", Player.ActiveView(), "navigationCallback", callback);
            Touches.Tap(button.gameObject, Vector2.zero);
            Assert.Contains("Error: Invalid combination of navigation parameters.", Debug.Lines);
            Assert.Equal(0, calls);
            // In Callback mode the tap runs the callback once, and the screen stays on the mission
            // menu.
            Scene.Set(button, "navigationMode", Mode.Callback);
            Touches.Tap(button.gameObject, Vector2.zero);
            Assert.Equal(1, calls);
            Assert.StartsWith("== SelectMissionView", Play("screen"));
        }
    }
}
