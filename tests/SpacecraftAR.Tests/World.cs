using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SpacecraftAR.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpacecraftAR.Tests
{
    /// <summary>
    /// Each test starts from an empty world: the engine stand-in reset, the app's static registries cleared, and
    /// the phone's folders, the cloud folder and the vehicle server pointed at folders of the test's own (the
    /// server's folder is missing, as on a phone offline, until ServeVehicles).
    /// </summary>
    public abstract class World : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "scar-tests", Guid.NewGuid().ToString("N"));

        protected World()
        {
            Debug.Echo = false;
            Engine.Reset();
            ((Dictionary<Type, object>)typeof(ServiceLocator).GetField("services", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            AnchorController.PauseAnchorCleanup = false;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Folder, "persistent"));
            Environment.SetEnvironmentVariable("TEMPORARY_CACHE_PATH", Path.Combine(Folder, "cache"));
            Environment.SetEnvironmentVariable("CLOUD_STANDIN_DIR", Path.Combine(Folder, "cloud"));
            Environment.SetEnvironmentVariable("WWW_REWRITE", "https://vehicles.example/server/SCAR=" + Path.Combine(Folder, "offline"));
            Environment.SetEnvironmentVariable("ANIMATION_SYNC_ROOM", null);
        }

        // The example's start: the whole scene, then half a second of frames.
        protected static void Start()
        {
            Scene.Build();
            Engine.RunSeconds(0.5f);
        }

        // Runs the example's commands one after another and returns the screen they lead to.
        protected static string Play(params string[] commands)
        {
            foreach (var command in commands)
            {
                Assert.True(Player.Run(command), command);
            }
            return Player.Screen();
        }

        // The vehicle server's replacement folder, stubs/server, as a run reaches it through WWW_REWRITE.
        protected static void ServeVehicles() =>
            Environment.SetEnvironmentVariable("WWW_REWRITE", "https://vehicles.example/server/SCAR=" + Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/server")));

        public void Dispose()
        {
            Engine.Reset();
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
        }
    }
}
