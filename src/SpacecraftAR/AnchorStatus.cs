/*
 * Chooses how an anchor object's tracking state is read. The factory looks for an ARCore Anchor
 * first, then an XPAnchor, and otherwise returns an editor status that always reports Tracking.
 * Both ARCore wrappers map Tracking, Stopped and Paused onto AnchorTrackingState, and report
 * Stopped for a destroyed component or any other state.
 */
using GoogleARCore;
using GoogleARCore.CrossPlatform;
using UnityEngine;

namespace SpacecraftAR
{
	public static class AnchorStatusFactory
	{
		public static AnchorStatus GetAnchorStatus( GameObject anchor )
		{
			// Order matters: an object carrying both components gets the ARCore Anchor status.
			if( anchor.GetComponent<Anchor>() )
			{
				Debug.Log( "MARLO GetAnchorStatus ARCoreAnchor" );
				return new ARCoreAnchorStatus( anchor.GetComponent<Anchor>() );
			}
			if( anchor.GetComponent<XPAnchor>() )
			{
				Debug.Log( "MARLO GetAnchorStatus XPAnchor" );
				return new ARCoreXPAnchorStatus( anchor.GetComponent<XPAnchor>() );
			}

			Debug.Log( "MARLO GetAnchorStatus EditorAnchor" );
			return new EditorAnchorStatus();
		}
	}

	// Editor anchor status.
	public class EditorAnchorStatus : AnchorStatus
	{
		public AnchorTrackingState TrackingState
		{
			get
			{
				return AnchorTrackingState.Tracking;
			}
		}
	}

	public class ARCoreAnchorStatus : AnchorStatus
	{
		private readonly Anchor anchor;

		public ARCoreAnchorStatus( Anchor anchor )
		{
			this.anchor = anchor;
		}

		public AnchorTrackingState TrackingState
		{
			get
			{
				// Unity's overloaded null check is also true once the component is destroyed, so a
				// removed anchor reads as Stopped.
				if( anchor == null )
				{
					return AnchorTrackingState.Stopped;
				}

				switch( anchor.TrackingState )
				{
					case GoogleARCore.TrackingState.Tracking:
						return AnchorTrackingState.Tracking;
					case GoogleARCore.TrackingState.Stopped:
						return AnchorTrackingState.Stopped;
					case GoogleARCore.TrackingState.Paused:
						return AnchorTrackingState.Paused;
				}

				return AnchorTrackingState.Stopped;
			}
		}
	}
	public class ARCoreXPAnchorStatus : AnchorStatus
	{
		private readonly XPAnchor anchor;

		public ARCoreXPAnchorStatus( XPAnchor anchor )
		{
			this.anchor = anchor;
		}

		public AnchorTrackingState TrackingState
		{
			get
			{
				if( anchor == null )
				{
					return AnchorTrackingState.Stopped;
				}

				switch( anchor.TrackingState )
				{
					case XPTrackingState.Tracking:
						return AnchorTrackingState.Tracking;
					case XPTrackingState.Stopped:
						return AnchorTrackingState.Stopped;
					case XPTrackingState.Paused:
						return AnchorTrackingState.Paused;
				}

				return AnchorTrackingState.Stopped;
			}
		}
	}
}
