using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpacecraftAR.Tests
{
    /// <summary>
    /// Each test starts from an empty world: the engine stand-in reset, the app's static registries cleared, and
    /// the phone's folders, the cloud folder and the vehicle server pointed at folders of the test's own.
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
            Environment.SetEnvironmentVariable("WWW_REWRITE", null);
        }

        // The vehicle server's replacement folder, stubs/server, as a run reaches it through WWW_REWRITE.
        protected static void ServeVehicles() =>
            Environment.SetEnvironmentVariable("WWW_REWRITE", "https://vehicles.example/server/SCAR=" + Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/server")));

        public void Dispose()
        {
            Engine.Reset();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
