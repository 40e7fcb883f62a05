// Stand-in for yasirkula's UnityAndroidRuntimePermissions plug-in main class (compiled with src, whose
// AndroidRuntimePermissionsNamespace holds the plug-in's callbacks): the phone's permissions, which the host sets.
using System;
using System.Collections.Generic;
using System.Threading;
using AndroidRuntimePermissionsNamespace;
using UnityEngine;

public static class AndroidRuntimePermissions
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public delegate void PermissionResultMultiple(string[] permissions, Permission[] results);

    // The phone's state of one permission: held now, and the user's answer when asked. Unknown ones are held.
    private class State
    {
        public bool Held = true;
        public bool UserGrants = true;
    }

    private static readonly Dictionary<string, State> phone = new Dictionary<string, State>();

    static AndroidRuntimePermissions()
    {
        Engine.Resetting += () =>
        {
            lock (phone)
            {
                phone.Clear();
            }
        };
    }

    private static State Get(string permission)
    {
        lock (phone)
        {
            if (!phone.TryGetValue(permission, out var state))
            {
                phone[permission] = state = new State();
            }
            return state;
        }
    }

    // Host API: set a permission's state; Grant/Deny are the user's choice in the phone's settings.
    public static void SetPhoneState(string permission, bool held, bool userGrants)
    {
        var state = Get(permission);
        state.Held = held;
        state.UserGrants = userGrants;
    }

    public static void Grant(string permission)
    {
        SetPhoneState(permission, true, true);
    }

    public static void Deny(string permission)
    {
        SetPhoneState(permission, false, false);
    }

    public static Permission CheckPermission(string permission)
    {
        return Get(permission).Held ? Permission.Granted : Permission.ShouldAsk;
    }

    // As the plug-in: the phone answers on its own thread through the Java proxy while this thread waits on the lock.
    public static Permission RequestPermission(string permission)
    {
        var state = Get(permission);
        var answer = state.Held || state.UserGrants ? "1" : "0";
        var threadLock = new object();
        var callback = new PermissionCallback(threadLock);
        lock (threadLock)
        {
            new Thread(() =>
            {
                try
                {
                    callback.Invoke("OnPermissionResult", new object[] { answer });
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    lock (threadLock)
                    {
                        Monitor.Pulse(threadLock);
                    }
                }
            }).Start();
            if (callback.Result == null)
            {
                Monitor.Wait(threadLock);
            }
        }
        var result = ProcessPermissionRequest(new[] { permission }, callback.Result)[0];
        if (result == Permission.Granted)
        {
            state.Held = true;
        }
        return result;
    }

    // Leaves the app for the phone's settings; the host changes the permission there and sends focus back.
    public static void OpenSettings()
    {
        Engine.SendFocus(false);
    }

    // One digit per permission: '0' Denied, '1' Granted, '2' ShouldAsk; a missing digit is Denied.
    public static Permission[] ProcessPermissionRequest(string[] permissions, string result)
    {
        var results = new Permission[permissions.Length];
        for (int i = 0; i < results.Length; i++)
        {
            var digit = result != null && i < result.Length ? result[i] : '0';
            results[i] = digit == '1' ? Permission.Granted : digit == '2' ? Permission.ShouldAsk : Permission.Denied;
        }
        return results;
    }
}
