using UnityEngine;

namespace SpacecraftAR
{
	[DisallowMultipleComponent]
	public class AnchorController : MonoBehaviour
	{
		// Should be true when loading the history place since it will
		// contain more than 1 anchor
		public static bool PauseAnchorCleanup = false;

		/// <summary>
		/// Chosen once in Awake from the anchor components present at that moment.
		/// </summary>
		private AnchorStatus status;
		/// <summary>
		/// Starts at the same second of grace that tracking gives, so an anchor that is not yet
		/// tracking on its first frames is not removed at once.
		/// </summary>
		private float timeUntilCleanup = 1.0f;

		private void Awake()
		{
			status = AnchorStatusFactory.GetAnchorStatus( gameObject );
		}

		private void Update()
		{
			// Don't cleanup Anchors if the cleanup is paused.
			if( Services.ARSession.Status == Services.ARSessionStatus.Paused || PauseAnchorCleanup )
				return;

			// Session is stopped, so destroy the anchor.
			if( Services.ARSession.Status == Services.ARSessionStatus.Stopped )
			{
				Cleanup();
			}

			// Bad anchor tracking state, so destroy the anchor
			else if( status.TrackingState == AnchorTrackingState.Bad )
			{
				Cleanup();
			}

			// Reset the cleanup time if the anchor is still tracking
			else if( status.TrackingState == AnchorTrackingState.Tracking )
			{
				// Gives one second of grace in states other than Tracking or Bad before cleanup.
				timeUntilCleanup = 1.0f;
			}

			// ARCore has been in a NOT tracking state for this long, so clean-up the anchor
			else
			{
				timeUntilCleanup -= Time.deltaTime;

				if( timeUntilCleanup < 0 )
				{
					Cleanup();
				}
			}
		}

		public void Cleanup()
		{
			// Checked here too because Cleanup is public and can be called from outside Update.
			if( PauseAnchorCleanup )
				return;

			if( Debug.isDebugBuild )
				Debug.Log( "Destroying anchor for bad tracking state: " + status.TrackingState );

			Destroy( gameObject );
		}
	}
}
