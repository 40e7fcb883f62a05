/*
 * Delivers a permission result string from Java through Unity's AndroidJavaProxy in two ways.
 * PermissionCallback stores the string and pulses a caller-supplied lock object to wake a waiting
 * thread. PermissionCallbackAsync queues its work on MainThreadDispatcher, so the user callback
 * runs on the main thread with the processed result.
 */
using System;
using System.Threading;
using UnityEngine;

namespace AndroidRuntimePermissionsNamespace
{
	public class PermissionCallback : AndroidJavaProxy
	{
		public string Result { get; private set; }
		private object threadLock;

		public PermissionCallback( object threadLock ) : base( "com.yasirkula.unity.RuntimePermissionsReceiver" )
		{
			Result = null;
			this.threadLock = threadLock;
		}

		public void OnPermissionResult( string result )
		{
			Result = result;

			// Monitor.Pulse may only be called while holding the lock. Result is set first, so a
			// thread woken by the pulse sees it.
			lock( threadLock )
			{
				Monitor.Pulse( threadLock );
			}
		}
	}

	public class PermissionCallbackAsync : AndroidJavaProxy
	{
		private string result;
		private string[] permissions;
		private AndroidRuntimePermissions.PermissionResultMultiple callback;

		public PermissionCallbackAsync( string[] permissions, AndroidRuntimePermissions.PermissionResultMultiple callback ) : base( "com.yasirkula.unity.RuntimePermissionsReceiver" )
		{
			result = null;
			this.permissions = permissions;
			this.callback = callback;
			MainThreadDispatcher.Initialize();
		}

		public void OnPermissionResult( string result )
		{
			this.result = result;

			// Delegate the callback to main thread for thread safety
			MainThreadDispatcher.ExecuteOnMainThread( ExecuteCallback );
		}

		private void ExecuteCallback()
		{
			if( callback != null )
			{
				callback( permissions, AndroidRuntimePermissions.ProcessPermissionRequest( permissions, result ) );
				// Cleared after the first call, so any later result does nothing.
				callback = null;
			}
		}
	}
}
