/*
 * Checks how the example app gets and keeps its vehicle catalogue: the user id file, the config
 * from the stub server with its fallback to the saved and the bundled copy, saved menu images and
 * info files, and the download and loading of vehicle bundles. Tests write files under the
 * persistent folder through Saved, or serve a changed copy of the stub server through Serve, then
 * call Start or Explorers and read the screen dump, the parsed Scene.Config, Debug.Lines and the
 * saved files. Config makes each variant by plain text replacement in the server's
 * SCARConfig.json, so its from strings must match the file's text exactly. Private state such as
 * the service table and the asset map is read through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SpacecraftAR.Example;
using TouchScript;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SpacecraftAR.Tests
{
    public class CatalogueTests : World
    {
        /// <summary>
        /// Path of the Juno bundle, relative to both the server and the persistent folder.
        /// </summary>
        private const string Bundle = "assetBundles/unity2018_f2/android/juno.unity3d";
        private const string Bundled = "Orbiting Jupiter since 2016";
        /// <summary>
        /// Resolved from the test build's output folder up to the repository's stub server.
        /// </summary>
        private static readonly string Server = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/server"));

        private string Saved(string name) => Path.Combine(Folder, "persistent", name);

        private static string Config(string from, string to) =>
            File.ReadAllText(Path.Combine(Server, "SCARConfig.json")).Replace(" (server)", string.Empty).Replace(from ?? "\n", to ?? "\n");

        private void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        // A copy of the server's folder, its config changed, reached through WWW_REWRITE; returns the copy.
        private string Serve(string from, string to)
        {
            var copy = Path.Combine(Folder, "server");
            foreach (var file in Directory.GetFiles(Server, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(Server, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            File.WriteAllText(Path.Combine(copy, "SCARConfig.json"), Config(from, to));
            // The variable pairs the server URL with the copy's folder, so downloads are read from
            // the copy.
            Environment.SetEnvironmentVariable("WWW_REWRITE", "https://vehicles.example/server/SCAR=" + copy);
            return copy;
        }

        // The example's start, then the Explorers mission's vehicle menu, moved right that many cards.
        private static string Explorers(int right = 0)
        {
            Start();
            Play("tap RightArrow", "tap RightArrow", "tap Carousel");
            return Play(Enumerable.Repeat("tap RightArrow", right).ToArray());
        }

        /// <summary>
        /// The third carousel card's background, where Juno lands after two RightArrow taps.
        /// </summary>
        private static Transform Card => Player.Find("Carousel Item (2)/Background").transform;

        [Fact]
        public void UserIdIsWrittenOnFirstLaunchAndReadBackLater()
        {
            Start();
            // The UID file holds the 16 bytes of the GUID, and the config request carries the same
            // id as its uid query.
            Assert.Equal(Scene.Config.userId.ToByteArray(), File.ReadAllBytes(Saved("UID")));
            Assert.Contains(Debug.Lines, l => l.Contains("/SCARConfig.json?uid=" + Scene.Config.userId));

            var id = Guid.NewGuid();
            File.WriteAllBytes(Saved("UID"), id.ToByteArray());
            // A second ParseConfigFile stands in for a relaunch: it reads the existing UID file
            // instead of making a new id.
            var again = Scene.Add<ParseConfigFile>(new GameObject("Relaunch"));
            Engine.Frame();
            Assert.Equal(id, again.userId);
        }

        [Fact]
        public void ConfigFromTheServerIsSavedParsedAndItsMenuFilesDownloaded()
        {
            ServeVehicles();
            Start();
            var config = Scene.Config;
            Assert.Equal(File.ReadAllText(Path.Combine(Server, "SCARConfig.json")), File.ReadAllText(Saved("SCARConfig.json")));
            Assert.Equal(Bundled + " (server)", config.vehicleDictionary["Juno"].caption);
            // Counts per mission include the downloadable Juno, which alone is not shipped in the
            // app.
            Assert.Equal(new Dictionary<string, int> { ["MissionMars"] = 2, ["MissionEarth"] = 3, ["MissionExplorers"] = 3 }, config.vehiclesPerMission);
            Assert.Equal(new[] { "Juno" }, config.vehicles.Where(v => !v.isIncludedInApp).Select(v => v.vehicleName));
            Assert.False(config.getVehicle("Juno").isDownloaded);
            foreach (var file in Directory.GetFiles(Path.Combine(Server, "images")).Concat(Directory.GetFiles(Path.Combine(Server, "infoFiles"))))
            {
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Saved(Path.GetRelativePath(Server, file))));
            }
        }

        [Theory]
        [InlineData(false, null, null, Bundled)]
        [InlineData(false, "2016\"", "2016 (saved)\"", Bundled + " (saved)")]
        [InlineData(false, "\"caption\":\"Orbiting", "\"x\":\"Orbiting", Bundled)]
        [InlineData(true, "\"caption\":\"Orbiting", "\"x\":\"Orbiting", Bundled)]
        public void ConfigFallsBackToTheSavedCopyThenOnceToTheBundledOne(bool served, string from, string to, string caption)
        {
            if (served)
            {
                Serve(from, to);
            }
            else if (from != null)
            {
                Write(Saved("SCARConfig.json"), Config(from, to));
            }
            Start();
            Assert.Equal(caption, Scene.Config.vehicleDictionary["Juno"].caption);
            // isPublicConfigFile is true only when the bundled copy was the one loaded.
            Assert.Equal(caption == Bundled, Scene.Config.isPublicConfigFile);
            Assert.Equal(to == "\"x\":\"Orbiting" ? 1 : 0, Debug.Lines.Count(l => l.Contains("Config file failed parse")));
        }

        [Fact]
        public void MenuFileNamesOutsideTheirFolderAreNotWritten()
        {
            // Rewrites the menu image and the info name into paths that leave their folders;
            // nothing is saved outside, while images/juno_menu_dl.png still is.
            var server = Serve("\"menuImage\":\"juno_menu.png\"", "\"menuImage\":\"../escape.png\"");
            File.WriteAllText(Path.Combine(server, "SCARConfig.json"), File.ReadAllText(Path.Combine(server, "SCARConfig.json")).Replace("\"juno\"", "\"../juno\""));
            File.WriteAllText(Path.Combine(server, "escape.png"), "png");
            File.WriteAllText(Path.Combine(server, "juno_en.json"), "{}");
            Start();
            Assert.False(File.Exists(Saved("escape.png")));
            Assert.False(File.Exists(Saved("juno_en.json")));
            Assert.True(File.Exists(Saved("images/juno_menu_dl.png")));
        }

        [Fact]
        public void AnOfflineLaunchKeepsTheMenuFilesOfAnEarlierOnlineOne()
        {
            // Saves the menu files as an earlier online launch would have, then starts without a
            // server.
            foreach (var file in Directory.GetFiles(Path.Combine(Server, "images")).Concat(Directory.GetFiles(Path.Combine(Server, "infoFiles"))))
            {
                Write(Saved(Path.GetRelativePath(Server, file)), File.ReadAllText(file));
            }
            var screen = Explorers(2);
            Assert.Contains("Carousel Item (2)/Text/Name: Juno", screen);
            Assert.Contains("BackButton/Label: Back", screen);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Server, "infoFiles/juno_en.json")), File.ReadAllBytes(Saved("infoFiles/juno_en.json")));
        }

        [Theory]
        [InlineData("2099-01-01", false)]
        [InlineData("2000-01-01", true)]
        [InlineData("01.01.2099", true)]
        public void BundleCreatedBeforeTheConfigDateIsDeleted(string date, bool kept)
        {
            Write(Saved("SCARConfig.json"), Config("\"8\",\"file_created_date_android\":\"2018-06-01\"", "\"8\",\"file_created_date_android\":\"" + date + "\""));
            Write(Saved(Bundle), "juno");
            Start();
            Assert.Equal(kept, File.Exists(Saved(Bundle)));
        }

        [Fact]
        public void LookupsFindVehiclesByNameNetworkIdAndModel()
        {
            Start();
            var config = Scene.Config;
            // getVehicle ignores case and returns an entry named "NotFound" for unknown names,
            // while the network id and model lookups return an entry with a null name.
            Assert.Equal("Juno", config.getVehicle("jUNO").vehicleName);
            Assert.Equal("NotFound", config.getVehicle("Pluto").vehicleName);
            Assert.Equal("Voyager", config.getVehicleByNetworkID(7).vehicleName);
            Assert.Null(config.getVehicleByNetworkID(9).vehicleName);
            Assert.Equal(8, config.getVehicleByModelName("juno").NetworkId);
            Assert.Null(config.getVehicleByModelName("Juno").vehicleName);
            Assert.Equal("juno", config.getVehicleModelName("Juno"));
            // getVehicleModelName matches only vehicle names, so the model name "juno" gives an
            // empty string.
            Assert.Equal(string.Empty, config.getVehicleModelName("juno"));
            Assert.False(config.CheckForBundle("juno"));
            // CheckForBundle reports true for an unknown model and, for Juno, only once its bundle
            // file exists.
            Assert.True(config.CheckForBundle("pluto"));
            Write(Saved(Bundle), "juno");
            Assert.True(config.CheckForBundle("juno"));
        }

        [Theory]
        [InlineData(SystemLanguage.English, "Juno")]
        [InlineData(SystemLanguage.ChineseSimplified, "朱诺号")]
        public void MenuShowsBuiltInVehiclesThenDownloadableOnesFromTheConfig(SystemLanguage language, string infoName)
        {
            ServeVehicles();
            Application.systemLanguage = language;
            var screen = Explorers();
            Assert.Contains("Carousel Item (0)/Text/Description: Thirteen years at Saturn", screen);
            Assert.Contains("Navbar/TitleButton/Title: Select Vehicle", screen);

            screen = Play("tap RightArrow", "tap RightArrow");
            Assert.Contains("Carousel Item (2)/Text/Name: Juno", screen);
            Assert.Contains("Carousel Item (2)/Text/Description: " + Bundled + " (server)", screen);
            Assert.Contains("Navbar/TitleButton/Title: Download Vehicle", screen);
            // A Juno card not yet downloaded shows its size and the download image, and the navbar
            // reads Download Vehicle.
            Assert.Contains("Carousel Item (2)/Background/DownloadTitle/Title: Download\\nJuno: 12.4 MB", screen);
            Assert.True(Card.Find("DownloadImage").gameObject.activeSelf);
            var juno = (VehicleAsset)Player.Find("Carousel").GetComponent<Carousel>().GetFocusedItemData();
            Assert.Equal(8, juno.NetworkID);
            Assert.Equal(infoName, juno.InfoName);
            ((Dictionary<Type, object>)typeof(ServiceLocator).GetField("services", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove(typeof(LocalizationService));
            Assert.True(new VehicleAsset().initializeVehicleAsset(Scene.Config.getVehicle("Juno"), Saved(Bundle)));
            Assert.Empty(Engine.Exceptions);
        }

        // Offline, Juno's menu files were never saved; a built-in list that lacks Voyager or repeats its vehicles.
        [Theory]
        [InlineData(false, "Cassini Voyager", 2, "Voyager")]
        [InlineData(true, "Cassini", 2, "Juno")]
        [InlineData(true, "Cassini Cassini Voyager Voyager", 3, "Voyager")]
        public void MenuHoldsOneCardForEachConfigEntryItCanShowAndOneBackground(bool served, string builtIn, int count, string second)
        {
            if (served)
            {
                ServeVehicles();
            }
            Start();
            Scene.Set(Scene.Missions["EXPLORERS"], "vehicles", builtIn.Split(' ').Select(n => Scene.Vehicles[n]).ToArray());
            // Going back and in again must not add a second MenuBackground to the view.
            var screen = Play("tap RightArrow", "tap RightArrow", "tap Carousel", "back", "tap Carousel");
            Assert.Contains("Carousel Item (0)/Text/Count: " + count, screen);
            Assert.Contains("Carousel Item (1)/Text/Name: " + second, screen);
            Assert.Single(Player.ActiveView().GetComponentsInChildren<MenuBackground>());
        }

        [Fact]
        public void SelectingAVehicleToDownloadSavesItsBundleAndUpdatesTheCard()
        {
            ServeVehicles();
            Explorers(2);
            var title = Card.Find("DownloadTitle/Title").GetComponent<Text>();
            var image = Card.GetComponent<RawImage>().texture;
            // The first tap starts the download at 0% and hides the card's download image.
            Touches.Tap(Player.Find("Carousel"), Vector2.zero);
            Assert.Equal("Download 0% complete", title.text);
            Assert.False(Card.Find("DownloadImage/Image").gameObject.activeSelf);

            var screen = Play("screen");
            Assert.Equal(File.ReadAllBytes(Path.Combine(Server, Bundle)), File.ReadAllBytes(Saved(Bundle)));
            Assert.False(title.gameObject.activeInHierarchy);
            Assert.Contains("Navbar/TitleButton/Title: Select Vehicle", screen);
            // After the download the card shows a new texture and the asset map holds the bundle
            // under network id 8.
            Assert.NotSame(image, Card.GetComponent<RawImage>().texture);
            var assets = (Dictionary<int, VehicleAsset>)typeof(VehicleDatabase).GetField("assetMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Scene.Database);
            Assert.Equal("juno", assets[8].name);
            Assert.Empty(Engine.Exceptions);
        }

        [Theory]
        [InlineData("jupiter", "Download Failed!  \nPlease check network connection.")]
        [InlineData("../juno", "Download\nJuno: 12.4 MB")]
        public void DownloadThatFailsOrLeavesTheBundleFolderSavesNothing(string model, string text)
        {
            var server = Serve("\"modelName\":\"juno\"", "\"modelName\":\"" + model + "\"");
            File.Copy(Path.Combine(server, Bundle), Path.Combine(server, "assetBundles/unity2018_f2/juno.unity3d"));
            Explorers(2);
            Play("tap Carousel");
            Assert.Equal(text, Card.Find("DownloadTitle/Title").GetComponent<Text>().text);
            Assert.False(File.Exists(Saved("assetBundles/unity2018_f2/android/" + model + ".unity3d")));
        }

        [Theory]
        [InlineData(0, "juno", "Cassini", "ARModelView")]
        [InlineData(2, "juno", "Juno", "ARModelView")]
        [InlineData(2, "cassini", "Juno", "SelectVehicleView")]
        public void SelectingAVehicleLoadsItsModelThenShowsIt(int right, string bundle, string name, string view)
        {
            ServeVehicles();
            Write(Saved(Bundle), bundle);
            Explorers(right);
            var selected = (VehicleAsset)Player.Find("Carousel").GetComponent<Carousel>().GetFocusedItemData();
            var screen = Play("tap Carousel");
            Assert.StartsWith("== " + view, screen);
            Assert.Equal(view == "ARModelView", screen.Contains("ARModelView/Navbar/TitleButton/Title: " + name));
            Assert.Equal(view == "ARModelView", selected.Model != null && selected.Model.name == name.ToLower());
        }
    }
}
