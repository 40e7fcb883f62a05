/*
 * Tests for the menus: the mission carousel's cards and arrows, swipes with snapping and rubber
 * banding, background and text blending while dragging, the app and vehicle info lists, and small
 * view components such as aspect fitting, empty raycast targets and the full-size toggle. The
 * static helpers read the carousel of whichever view is active, so they follow the app from the
 * mission menu to the vehicle menu.
 */
using System.Linq;
using SpacecraftAR.Example;
using TouchScript;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SpacecraftAR.Tests.NavigationTests;

namespace SpacecraftAR.Tests
{
    public class MenuTests : World
    {
        /// <summary>
        /// Carousel of the active view's SelectMissionViewController.
        /// </summary>
        private static Carousel Carousel => Player.ActiveView().GetComponent<SelectMissionViewController>().carousel;

        private static RectTransform Content => (RectTransform)Carousel.transform.Find("Viewport/Content");

        private static RectTransform Item(int i) => (RectTransform)Content.Find("Carousel Item (" + i + ")");

        /// <summary>
        /// Horizontal offset of a card's text inside its card. The tests expect 200 for the card
        /// right of the selection and -200 for the one left of it.
        /// </summary>
        private static float TextShift(int i) => ((RectTransform)Item(i).Find("Text")).anchoredPosition.x;

        /// <summary>
        /// An arrow counts as shown when its Image is enabled.
        /// </summary>
        private static bool Arrow(string name) => Carousel.transform.Find(name).GetComponent<Image>().enabled;

        private static Texture Blurred(string mission) => Scene.Missions[mission].CarouselBlurredBackground.texture;

        [Fact]
        public void MissionMenuShowsLocalizedCardsMovesAndSelects()
        {
            Start();
            var screen = Play("screen");
            Assert.Contains("SelectMissionView/Navbar/TitleButton/Title: Select Mission", screen);
            Assert.Contains("Carousel Item (0)/Text/Name: Mars", screen);
            Assert.Contains("Carousel Item (0)/Text/Description: Explore the Red Planet", screen);
            Assert.Contains("Carousel Item (1)/Text/Index: 2", screen);
            Assert.Contains("Carousel Item (1)/Text/Count: 3", screen);
            // Only the selected card and its neighbours are active: at index 0 card 2 is off, and
            // at index 2 card 0 is off.
            Assert.False(Item(2).gameObject.activeSelf);
            Assert.False(Arrow("LeftArrow"));
            Assert.True(Arrow("RightArrow"));

            Play("tap RightArrow", "tap RightArrow");
            Assert.Equal(2, Carousel.selectedIndex);
            Assert.False(Item(0).gameObject.activeSelf);
            Assert.True(Arrow("LeftArrow"));
            Assert.False(Arrow("RightArrow"));
            Assert.Equal(-200f, TextShift(1));
            // Content moves one 1080-wide card per index, so index 2 puts it at -2160.
            Assert.Equal(-1080f * 2, Content.anchoredPosition.x);

            // The left arrow returns to index 1, Earth, whose vehicle menu opens with SMAP first.
            screen = Play("tap LeftArrow", "tap Carousel");
            Assert.StartsWith("== SelectVehicleView", screen);
            Assert.Contains("Carousel Item (0)/Text/Name: SMAP", screen);
            Assert.Contains("Carousel Item (0)/Text/Description: Soil moisture satellite", screen);
            // The vehicle menu's background is fully faded in.
            Assert.Equal(1f, Player.ActiveView().GetComponentInChildren<MenuBackground>().GetComponent<RawImage>().material.GetFloat("_Fade"));

            var mars = Scene.Missions["MARS"];
            var earth = Scene.Missions["EARTH"].CarouselBackground;
            // The setters store what the getters return, including both background textures.
            mars.CarouselName = "Ares";
            mars.CarouselDescription = "Red";
            mars.CarouselBackground = mars.CarouselBlurredBackground = earth;
            Assert.Equal("Ares: Red", mars.CarouselName + ": " + mars.CarouselDescription);
            Assert.Same(earth, mars.CarouselBackground);
            Assert.Same(earth, mars.CarouselBlurredBackground);
        }

        [Theory]
        [InlineData(0, -500, 500, 0)]
        [InlineData(0, -600, 600, 1)]
        [InlineData(1, 600, 600, 0)]
        [InlineData(0, 700, 108, 0)]
        [InlineData(2, -700, 108, 2)]
        public void SwipeMovesPastTheSnapThresholdAndRubberBandsAtTheEnds(int from, float dx, float pull, int to)
        {
            Start();
            for (int i = 0; i < from; i++)
            {
                Play("tap RightArrow");
            }
            float farthest = 0;
            // Content x plus the card's x is the card's distance from its snapped place. This runs
            // on every gesture step, and farthest keeps the largest value.
            Carousel.GetComponent<ScreenTransformGesture>().Transformed += (s, e) => farthest = Mathf.Max(farthest, Mathf.Abs(Content.anchoredPosition.x + Item(from).anchoredPosition.x));
            Play("drag Carousel " + dx);
            // Inside the range the card follows the whole drag. Past the first or last card, a 700
            // drag pulls only 108. A 500 drag snaps back and a 600 drag moves one card.
            Assert.Equal(pull, farthest, 2);
            Assert.Equal(to, Carousel.selectedIndex);
            Assert.Equal(-1080f * to, Content.anchoredPosition.x);
        }

        [Fact]
        public void DragBlendsTheBackgroundAndTextTowardTheNeighbourAndIgnoresTaps()
        {
            Start();
            var background = Player.ActiveView().GetComponentInChildren<MenuBackground>().GetComponent<RawImage>().material;
            // The tap arrives during the drag and must not open the mission.
            Touches.Drag(Carousel.gameObject, Vector2.zero, new Vector2(-400, 0));
            Touches.Tap(Carousel.gameObject, Vector2.zero);
            Engine.Frame();
            // Mid-drag, the background mixes Mars's blurred image toward Earth's, and the next
            // card's text shift moves from 200 toward 0.
            Assert.Same(Blurred("MARS"), background.GetTexture("_ImageA"));
            Assert.Same(Blurred("EARTH"), background.GetTexture("_ImageB"));
            Assert.InRange(background.GetFloat("_ImageMix"), 0.05f, 0.4f);
            Assert.InRange(TextShift(1), 120f, 195f);

            // Once the drag ends, -400 is short of the snap threshold, so the carousel returns to
            // Mars with no mix and the full text shift.
            Assert.StartsWith("== SelectMissionView", Play("screen"));
            Assert.Equal(0f, background.GetFloat("_ImageMix"));
            Assert.Equal(200f, TextShift(1));
        }

        [Theory]
        [InlineData(SystemLanguage.English, "What is Spacecraft AR?")]
        [InlineData(SystemLanguage.ChineseSimplified, "什么是 Spacecraft AR？")]
        [InlineData(SystemLanguage.French, "What is Spacecraft AR?")]
        public void AppInfoListsItsLanguagesItemsTopDownAndScrollsToTheTop(SystemLanguage language, string first)
        {
            Application.systemLanguage = language;
            Start();
            // Scrolling, leaving and reopening checks that the list comes back at the top.
            Play("tap InfoButton", "scroll Scroll 0.2", "back", "tap InfoButton");
            var view = View("AppInfoView");
            var list = (RectTransform)view.transform.Find("Scroll/Content/List");
            Assert.Equal(first, list.GetChild(0).Find("Title").GetComponent<Text>().text);
            // Three items in each language; French has none of its own and gets the English list.
            Assert.Equal(3, list.childCount);
            float y = 0;
            for (int i = 0; i < 3; i++)
            {
                var item = (RectTransform)list.GetChild(i);
                // Items stack top down: each sits below the heights of those above it and is 60 +
                // its text's preferred height + 40 tall. All but the last have a divider, and the
                // list's height is their sum.
                Assert.Equal(-y, item.anchoredPosition.y);
                Assert.Equal(60 + item.Find("Content").GetComponent<Text>().preferredHeight + 40, item.sizeDelta.y);
                Assert.Equal(i < 2, item.Find("Divider").gameObject.activeSelf);
                y += item.sizeDelta.y;
            }
            Assert.Equal(y, list.sizeDelta.y);
            // (0, 1) is the top-left in ScrollRect's normalized position.
            Assert.Equal(new Vector2(0, 1), view.GetComponentInChildren<ScrollRect>().normalizedPosition);
        }

        /// <summary>
        /// Picks the first mission and its first vehicle, Curiosity, detects a plane and places the
        /// vehicle before the extra steps.
        /// </summary>
        private static string PlaceCuriosity(params string[] then) => Play(new[] { "tap Carousel", "tap Carousel", "plane", "tap TapTarget" }.Concat(then).ToArray());

        [Fact]
        public void VehicleInfoShowsTheVehicleAndZoomsItsImageOutAsTheListScrolls()
        {
            Start();
            var screen = PlaceCuriosity("tap InfoButton");
            Assert.Contains("VehicleInfoView/Navbar/TitleButton/Title: Curiosity", screen);
            Assert.Contains("InfoItem(Clone)/Content: About 3 m long and 899 kg.", screen);
            var image = View("VehicleInfoView").transform.Find("Scroll/Content/Image");
            var raw = image.GetComponent<RawImage>();
            var zoom = image.GetComponent<RawImageCropZoom>();
            Assert.Same(Scene.Vehicles["Curiosity"].InfoImage.texture, raw.texture);
            // At the top the image is zoomed 1.5, and its uv rect keeps 1/1.5 of the texture's
            // width.
            Assert.Equal(1.5f, zoom.Zoom);
            Assert.Equal(1 / 1.5f, raw.uvRect.width, 4);
            Assert.Equal(600f / 1080 / 1.5f, raw.uvRect.height, 4);

            // Scrolling toward 0 (the bottom) lowers the zoom, part way at 0.6 and further at the
            // bottom, while uv width stays 1/zoom.
            Play("scroll Scroll 0.6");
            var part = zoom.Zoom;
            Assert.InRange(part, 1.1f, 1.4f);
            Play("scroll Scroll 0");
            Assert.InRange(zoom.Zoom, 1f, part - 0.1f);
            Assert.Equal(1 / zoom.Zoom, raw.uvRect.width, 4);
            // The divider's ColorFill builds six mesh entries.
            Assert.Equal(6, image.parent.Find("List").GetChild(0).Find("Divider").GetComponent<ColorFill>().Mesh.Count);
        }

        [Fact]
        public void SmallPartsOfTheARViewFitTheirImageStayEmptyAndToggle()
        {
            Start();
            Play("tap Carousel", "tap Carousel");
            var view = View("ARModelView").transform;
            // An 8 by 4 sprite on the phone image.
            view.Find("FindPlanes/Phone").GetComponent<Image>().sprite = Sprite.Create(new Texture2D(8, 4), new Rect(0, 0, 8, 4), new Vector2(0.5f, 0.5f), 100f);
            Engine.Frame();
            // The next frame gives the fitter an aspect ratio of 8 / 4 = 2.
            Assert.Equal(2f, view.Find("FindPlanes/Phone").GetComponent<ImageAspectRatioFitter>().aspectRatio);

            Play("plane");
            var target = view.Find("PlaceVehicle/TapTarget").GetComponent<EmptyRaycastTarget>();
            // Changing an EmptyRaycastTarget's colour does not mark it dirty, and it draws no
            // mesh.
            target.color = Color.red;
            Assert.False(target.IsDirty);
            Assert.Empty(target.Mesh);

            // Before the toggle only the Off label shows; after it only the On label shows.
            Assert.Contains("FullSizeButton/Off/Label: Full Size", Play("tap TapTarget"));
            var screen = Play("tap FullSizeButton");
            Assert.Contains("FullSizeButton/On/Label: Normal Size", screen);
            Assert.DoesNotContain("FullSizeButton/Off", screen);
        }
    }
}
