/*
 * Registrable service that reports, starts, pauses and stops the AR session.
 */
namespace SpacecraftAR.Services
{
    public interface ARSessionManager : Service
    {
        ARSessionStatus Status { get; }

        void StartAR();
        void PauseAR();
        void StopAR();
    }
}
