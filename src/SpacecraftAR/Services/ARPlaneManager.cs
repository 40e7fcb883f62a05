/*
 * A registrable service that reports how many AR planes were detected.
 */
namespace SpacecraftAR.Services
{
    public interface ARPlaneManager : Service
    {
        int DetectedPlaneCount { get; }
    }
}
