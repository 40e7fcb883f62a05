using GoogleARCore;
using SpacecraftAR.Services;
using UnityEngine;

namespace SpacecraftAR
{
	/// <summary>
	/// Status is kept by this class and changes only in Register, StartAR, PauseAR and StopAR. It
	/// is not read back from ARCore's Session.Status.
	/// </summary>
	public class ARCoreSessionManager : MonoBehaviour, ARSessionManager
	{
		[SerializeField]
		private ARCoreSession session;
		[SerializeField]
		private ARCoreBackgroundRenderer background;

		private void Awake()
		{
			if( Application.platform == RuntimePlatform.Android )
				Register();
			else
				enabled = false;
		}

		/// <summary>
		/// Register the AR Service with the ServiceLocator.
		/// </summary>
		public void Register()
		{
			// Reports Stopped until StartAR is called.
			Status = ARSessionStatus.Stopped;
			ServiceLocator.RegisterService<ARSessionManager>( this );
		}

		/// <summary>
		/// Keeps the screen awake while tracking and quits the app on an ARCore fatal error.
		/// Otherwise the screen may sleep after 15 seconds without input.
		/// </summary>
		private void Update()
		{
			// Prevent the screen from going to sleep if ARCore is currently tracking
			if( Session.Status == SessionStatus.Tracking )
				Screen.sleepTimeout = SleepTimeout.NeverSleep;

			// If an ARCore error has occured, simply exit the application
			else if( Session.Status == SessionStatus.FatalError )
				Application.Quit();

			// Otherwise, allow the screen to go to sleep
			else
				Screen.sleepTimeout = 15;
		}

		/// <summary>
		/// Get the current ARSession state.
		/// </summary>
		public ARSessionStatus Status { get; private set; }

		/// <summary>
		/// Enables the core AR functionality.
		/// </summary>
		public void StartAR()
		{
			if( Debug.isDebugBuild )
				Debug.Log( "Starting ARCore session." );

			session.enabled = true;
			background.enabled = true;
			Status = ARSessionStatus.Running;

		}

		/// <summary>
		/// Disables the core AR functionality, but keeps the core camera functionality.
		/// </summary>
		public void PauseAR()
		{
			if( Debug.isDebugBuild )
				Debug.Log( "Pausing ARCore session." );

			// Pausing leaves the session enabled and only turns off the camera background. StartAR
			// turns the background back on.
			background.enabled = false;
			Status = ARSessionStatus.Paused;
		}

		/// <summary>
		/// Completely shuts off AR functionality.
		/// </summary>
		public void StopAR()
		{
			if( Debug.isDebugBuild )
				Debug.Log( "Stopping ARCore session." );

			session.enabled = false;
			background.enabled = false;
			Status = ARSessionStatus.Stopped;
			
			if( Debug.isDebugBuild )
				Debug.Log( "ARCore session Stopped!" );
		}
	}
}
