using System.Collections.Generic;

namespace SpacecraftAR.Extensions
{
	/// <summary>
	/// Defines extensions to manipulate lists
	/// </summary>
	public static class ListExtensions
	{
		/// <summary>
		/// Removes the last element of the collection
		/// </summary>
		public static void RemoveLast<T>(this List<T> list)
		{
			// An empty list is left unchanged rather than throwing.
			if (list.Count > 0)
			{
				list.RemoveAt(list.Count - 1);
			}
		}
	}
}
