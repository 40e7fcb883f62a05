using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AndroidRuntimePermissionsNamespace
{
	public class MainThreadDispatcher : MonoBehaviour
	{
		private static MainThreadDispatcher m_instance;
		private static readonly Queue<Action> pendingFunctions = new Queue<Action>();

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

		// Creates the dispatcher on the main thread, before a result can arrive on another thread
		public static void Initialize()
		{
			_ = Instance;
		}

		// Delegates the given function to main thread: it is queued here and started by Update
		public static void ExecuteOnMainThread( Action functionToExecute )
		{
			if( functionToExecute != null )
				lock( pendingFunctions )
					pendingFunctions.Enqueue( functionToExecute );
		}

		private void Update()
		{
			lock( pendingFunctions )
				while( pendingFunctions.Count > 0 )
					StartCoroutine( ExecuteOnMainThreadCoroutine( pendingFunctions.Dequeue() ) );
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
