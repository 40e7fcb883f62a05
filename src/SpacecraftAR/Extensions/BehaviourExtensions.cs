using UnityEngine;

namespace SpacecraftAR.Extensions
{
	/// <summary>
	/// Defines extensions to GameObject objects
	/// </summary>
	public static class BehaviourExtensions
	{
		/// <summary>
		/// Adds a component if the object doesn't already have one
		/// </summary>
		public static T AddUniqueComponent<T>(this GameObject go)
			where T : Component
		{
			var component = go.GetComponent<T>();
			// The Unity null check also treats a destroyed component as missing.
			if (component == null)
			{
				component = go.AddComponent<T>();
			}
			return component;
		}
	}
}
