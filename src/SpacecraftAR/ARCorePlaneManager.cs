using GoogleARCore;
using SpacecraftAR.Services;
using System.Collections.Generic;
using UnityEngine;

namespace SpacecraftAR
{
	/// <summary>
	/// Android only. On other platforms it disables itself and never registers as the
	/// ARPlaneManager service.
	/// </summary>
	public class ARCorePlaneManager : MonoBehaviour, ARPlaneManager
	{
		[Tooltip( "The prefab to instantiate when a new plane is found." )]
		[SerializeField]
		private GameObject ARPlanePrefab;

		// Opacity used to fade away planes. See UpdatePlaneVisibility.
		private float opacity;
        
		// Lists used for querying planes from the Session object during Update.
		private readonly List<DetectedPlane> allPlanes = new List<DetectedPlane>();
		private readonly List<DetectedPlane> newPlanes = new List<DetectedPlane>();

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
			ServiceLocator.RegisterService<ARPlaneManager>( this );
		}

		// From ARPlaneManager
		public int DetectedPlaneCount { get; private set; }

		private void Update()
		{
			// While ARCore is not tracking, the count drops to zero but existing plane visuals are
			// left in place. The fade below still runs.
			if( Session.Status == SessionStatus.Tracking )
			{
				UpdateAllPlanes();
				UpdateNewPlanes();
			}
			else
			{
				DetectedPlaneCount = 0;
			}

			UpdatePlaneVisibility();
		}

		/// <summary>
		/// Fades planes away over the course of half a second when you have placed an
		/// object in the scene.
		/// </summary>
		private void UpdatePlaneVisibility()
		{
			// Subtracting deltaTime * 2 empties opacity in 0.5 s; at 60 fps each frame removes
			// about 0.033. Opacity returns to 1 at once when ARObjectCount is zero again.
			if( ARObject.ARObjectCount == 0 )
			{
				// Nothing has been placed, so the opacity should be 100%
				opacity = 1;
			}
			else
			{
				// Something has been placed in the scene, so the opacity should fade from 100% to 0% over half a second
				opacity = Mathf.Max( 0, opacity - ( Time.deltaTime * 2 ) );
			}

			// One global value, so every material reading _ARPlaneMinOpacity fades together.
			Shader.SetGlobalFloat( "_ARPlaneMinOpacity", opacity );
		}

		/// <summary>
		/// Counts all of the Planes currently being tracked in the scene (DetectedPlaneCount).
		/// </summary>
		private void UpdateAllPlanes()
		{
			// Only planes currently in the Tracking state are counted. Paused or stopped planes in
			// the list are skipped.
			Session.GetTrackables<DetectedPlane>( allPlanes, TrackableQueryFilter.All );
			DetectedPlaneCount = 0;

			foreach( DetectedPlane plane in allPlanes )
			{
				if( plane.TrackingState == GoogleARCore.TrackingState.Tracking )
					DetectedPlaneCount++;
			}
		}

		/// <summary>
		/// Instantiates a new ARPlane when a new one is detected by ARCore.
		/// </summary>
		private void UpdateNewPlanes()
		{
			// Without a prefab, planes are still counted but none are drawn.
			if( ARPlanePrefab == null )
				return;

			// The New filter returns only planes first reported this frame, so each plane is
			// instantiated once.
			Session.GetTrackables( newPlanes, TrackableQueryFilter.New );

			foreach( DetectedPlane plane in newPlanes )
			{
				// Spawn an ARPlane to visualize the detected plane.
				ARCorePlaneMesh.Initialize( Instantiate( ARPlanePrefab ), plane );
			}
		}
	}
}
