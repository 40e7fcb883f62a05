namespace SpacecraftAR.Services
{
    /// <summary>
    /// Static access to the registered ARSessionManager; without one the session reads as Stopped
    /// and the calls do nothing.
    /// </summary>
    public static class ARSession
    {
        public static ARSessionStatus Status
        {
            get
            {
                var manager = ServiceLocator.LocateService<ARSessionManager>();
                return manager == null ? ARSessionStatus.Stopped : manager.Status;
            }
        }

        public static void StartAR()
        {
            var manager = ServiceLocator.LocateService<ARSessionManager>();
            if (manager != null)
                manager.StartAR();
        }

        public static void StopAR()
        {
            var manager = ServiceLocator.LocateService<ARSessionManager>();
            if (manager != null)
                manager.StopAR();
        }
    }
}
