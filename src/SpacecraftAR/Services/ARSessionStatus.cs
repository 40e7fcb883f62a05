/*
 * The states ARSessionManager reports: running, paused or stopped.
 */
namespace SpacecraftAR.Services
{
    public enum ARSessionStatus
    {
        Running,
        Paused,
        Stopped
    }
}
