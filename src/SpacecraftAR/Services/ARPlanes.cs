/*
 * Static access to the registered ARPlaneManager's detected plane count.
 */
namespace SpacecraftAR.Services
{
    public static class ARPlanes
    {
        public static int DetectedPlaneCount
        {
            get
            {
                var manager = ServiceLocator.LocateService<ARPlaneManager>();
                // Without a registered manager the count reads as zero.
                return manager == null ? 0 : manager.DetectedPlaneCount;
            }
        }
    }
}
