/*
 * Exposes a single Locked flag for whatever implements this navigation lock.
 */
namespace SpacecraftAR
{
    public interface NavigationLock
    {
        bool Locked { get; }
    }
}
