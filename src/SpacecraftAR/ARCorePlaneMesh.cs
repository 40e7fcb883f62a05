using GoogleARCore;
using System.Collections.Generic;
using UnityEngine;

namespace SpacecraftAR
{
	public partial class ARCorePlaneMesh : MonoBehaviour
	{
		[SerializeField] private MeshFilter meshFilter;
		[SerializeField] private MeshRenderer meshRenderer;

		private DetectedPlane plane;
		private readonly List<Vector3> boundary, vertices;
		private readonly List<Color> colors;
		private readonly List<int> indexes;
		private Mesh mesh;

		/// <summary>
		/// The lists are allocated once and reused by every rebuild.
		/// </summary>
		public ARCorePlaneMesh()
		{
			boundary = new List<Vector3>();
			vertices = new List<Vector3>();
			colors = new List<Color>();
			indexes = new List<int>();
		}

		/// <summary>
		/// AddComponent runs Awake and OnEnable before plane is set. OnEnable's rebuild returns
		/// early on null, so the explicit call builds the first mesh.
		/// </summary>
		public static void Initialize( GameObject obj, DetectedPlane plane )
		{
			ARCorePlaneMesh mesh = obj.AddComponent<ARCorePlaneMesh>();
			mesh.plane = plane;
			mesh.UpdateMesh();
		}

		private void Awake()
		{
			if( Application.platform == RuntimePlatform.Android )
			{
				meshFilter = GetComponentInChildren<MeshFilter>();
				meshRenderer = GetComponentInChildren<MeshRenderer>();
				// Each plane gets a random UV rotation in the range 0 to π.
				meshRenderer.material.SetFloat( "_UVRotation", Random.Range( 0, Mathf.PI ) );
			}

			else
				enabled = false;
		}

		private void OnEnable()
		{
			UpdateMesh();
		}

		private void Update()
		{
			if( plane == null )
			{
				Destroy( gameObject );
				return;
			}

			// A plane merged into another one loses its visual; the surviving plane keeps its own.
			if( plane.SubsumedBy != null )
			{
				Destroy( gameObject );
				return;
			}

			// If the plane is no longer being tracked, destroy the game object.
			if( plane.TrackingState == GoogleARCore.TrackingState.Stopped )
			{
				Destroy( gameObject );
				return;
			}

			// If the plane is paused, hide the mesh renderer.
			if( plane.TrackingState == GoogleARCore.TrackingState.Paused || Services.ARSession.Status == Services.ARSessionStatus.Paused )
				meshRenderer.gameObject.SetActive( false );
			else
				meshRenderer.gameObject.SetActive( true );

			// Only update the mesh when the boundary changes
			if( MeshNeedsUpdate() )
				UpdateMesh();
		}

		/// <summary>
		/// Rebuilds mesh.
		/// </summary>
		private void UpdateMesh()
		{
			if( plane == null )
				return;

			plane.GetBoundaryPolygon( vertices );

			// Using the boundary polygon, we create a new, larger
			// list of verticies that represents the boundary; spaces the border so it doesn't overwrite the mesh.
			Vector3 planeCenter = plane.CenterPose.position;
			var outerVerticies = vertices.Count;
			for( int i = 0; i < outerVerticies; ++i )
			{
				Vector3 v = vertices[i] - planeCenter;
				// Each inner point moves toward the center by 0.2 m or 20% of its distance,
				// whichever is less. A vertex 2 m out gets scale 0.9 (moves 0.2 m); one 0.5 m out
				// gets scale 0.8 (moves 0.1 m).
				float scale = 1.0f - Mathf.Min( 0.2f / v.magnitude, 0.2f );
				vertices.Add( planeCenter + v * scale );
			}

			/**
             * The following code builds the mesh itself. Unity meshes are composed of tris, verts,
             * normals, colors, uvs, etc. The following arrays accumulate those respectively. The
             * "Index" array is bookkeeping that organizes the other components. See comments below
             * for details!
            **/
			colors.Clear();
			// Vertex i on the outer ring pairs with vertex i + n on the inner ring. Outer vertices
			// are clear and inner ones are white, so the border fades to transparent at the edge.
			for( int i = 0; i < outerVerticies; ++i )
				colors.Add( Color.clear );

			for( int i = 0; i < outerVerticies; ++i )
				colors.Add( Color.white );

			// Generate the inner triangle indicies and put them in the correct order.
			indexes.Clear();
			// Fan from the first inner vertex, giving n − 2 triangles. It covers the inner polygon
			// correctly only when that polygon is convex. Fewer than three vertices give no
			// triangles here.
			for( int i = 0; i < outerVerticies - 2; ++i )
			{
				indexes.Add( outerVerticies );
				indexes.Add( outerVerticies + i + 1 );
				indexes.Add( outerVerticies + i + 2 );
			}

			// Build out (closing the mesh) and generate more triangles.
			for( int i = 0; i < outerVerticies; ++i )
			{
				// Each edge becomes two triangles joining the rings. The modulo wraps the last
				// edge back to vertex 0; with n = 4 and i = 3 the triangles are (3,0,7) and
				// (7,0,4).
				int outerStart = ( i + 1 ) % outerVerticies;
				int outerEnd = ( i );
				int innerStart = outerVerticies + outerEnd;
				int innerEnd = outerVerticies + outerStart;

				indexes.Add( outerEnd );
				indexes.Add( outerStart );
				indexes.Add( innerStart );
				indexes.Add( innerStart );
				indexes.Add( outerStart );
				indexes.Add( innerEnd );
			}

			// Finally, assign it all to the mesh!
			if( mesh == null )
				meshFilter.mesh = mesh = new Mesh();

			// Cleared before new vertices are set, so old indices never point past a shorter
			// vertex list.
			mesh.Clear();
			mesh.SetVertices( vertices );
			mesh.SetIndices( indexes.ToArray(), MeshTopology.Triangles, 0 );
			mesh.SetColors( colors );
		}

		/// <summary>
		/// Checks if the mesh needs to be rebuilt based on the the size of the detected boundary (meaning the
		/// plane has expanded) or the center pose (meaning the plane has moved).
		/// </summary>
		/// <returns><c>true</c>, if mesh needs updated it, <c>false</c> otherwise.</returns>
		private bool MeshNeedsUpdate()
		{
			if( plane == null )
				return false;

			// retrieve and check current bounding plane against latest retrieval.
			plane.GetBoundaryPolygon( boundary );

			if( boundary.Count != vertices.Count )
				return true;

			// Both Lists should be identically ordered.
			for( var i = 0; i < boundary.Count; i++ )
			{
				if( boundary[i] != vertices[i] )
					return true;
			}

			return false;
		}
	}
}
