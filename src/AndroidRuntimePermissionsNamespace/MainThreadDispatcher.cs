using System;
using System.Collections;
using UnityEngine;

namespace AndroidRuntimePermissionsNamespace
{
	public class MainThreadDispatcher : MonoBehaviour
	{
		private static MainThreadDispatcher m_instance;
		/// <summary>
		/// Created on first use and kept across scene loads, so a pending callback still runs after
		/// a scene change.
		/// </summary>
		private static MainThreadDispatcher Instance
		{
			get
			{
				if( m_instance == null )
				{
					m_instance = new GameObject( "MainThreadDispatcher" ).AddComponent<MainThreadDispatcher>();
					DontDestroyOnLoad( m_instance.gameObject );
				}

				return m_instance;
			}
		}

		// Delegates the given function to main thread
		public static void ExecuteOnMainThread( Action functionToExecute )
		{
			if( functionToExecute != null )
				Instance.StartCoroutine( ExecuteOnMainThreadCoroutine( functionToExecute ) );
		}

		private static IEnumerator ExecuteOnMainThreadCoroutine( Action functionToExecute )
		{
			// Yielding first delays the action to Unity's coroutine step on a later frame instead
			// of running it inside StartCoroutine.
			yield return null;
			functionToExecute();
		}
	}
}
