// Stand-in for yasirkula's NativeGallery plug-in: the phone's gallery permission (granted unless the host denies it) and
// its gallery folder beside persistentDataPath.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    // Host API: the phone's answer, and how many times the app asked.
    public static bool Denied;
    public static int Requests;

    static NativeGallery()
    {
        Engine.Resetting += () =>
        {
            Denied = false;
            Requests = 0;
        };
    }

    public static Permission CheckPermission()
    {
        return Denied ? Permission.Denied : Permission.Granted;
    }

    public static Permission RequestPermission()
    {
        Requests++;
        return CheckPermission();
    }

    public static Permission SaveImageToGallery(Texture2D image, string album, string filename)
    {
        var result = CheckPermission();
        if (result == Permission.Granted)
        {
            var dir = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath.TrimEnd('/', '\\')), "Gallery", album);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, filename), image.EncodeToPNG());
        }
        return result;
    }
}
