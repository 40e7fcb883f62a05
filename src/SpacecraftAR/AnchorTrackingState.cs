namespace SpacecraftAR
{
    public enum AnchorTrackingState
    {
        Tracking,
        Paused,
        Stopped,
        Bad
    }

    // The adapters and their factory are in AnchorStatus.cs.
    public interface AnchorStatus
    {
        AnchorTrackingState TrackingState { get; }
    }
}
