using System;
using GoogleARCore;
using UnityEngine;

namespace SpacecraftAR.Example
{
    /// <summary>
    /// The start: sets the phone's state from the options, builds the scene, then reads one command a line from
    /// standard input, runs it with half a second of frames and prints the screen, until quit, the end of the
    /// input, or the app quitting. Debug output goes to standard error.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--arcore":
                        Phone.ApkStatus = Enum.Parse<ApkAvailabilityStatus>(args[i + 1]);
                        break;
                    case "--camera":
                        AndroidRuntimePermissions.SetPhoneState("android.permission.CAMERA", args[i + 1] == "granted", args[i + 1] != "denied");
                        break;
                    case "--install":
                        Phone.InstallAnswer = Enum.Parse<ApkInstallationStatus>(args[i + 1]);
                        break;
                    case "--platform":
                        Application.platform = Enum.Parse<RuntimePlatform>(args[i + 1]);
                        break;
                    case "--language":
                        Application.systemLanguage = Enum.Parse<SystemLanguage>(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("options: --arcore <ApkAvailabilityStatus> --camera granted|ask|denied --install <ApkInstallationStatus> --platform <RuntimePlatform> --language English|ChineseSimplified");
                        return 2;
                }
            }
            Engine.RealTime = true;
            Scene.Build();
            Engine.RunSeconds(0.5f);
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + line.Trim());
                if (!Player.Run(line))
                {
                    Console.WriteLine("commands: " + Player.Commands);
                    continue;
                }
                Console.Write(Player.Screen());
            }
            if (Engine.QuitRequested)
            {
                Console.WriteLine("(the app quit)");
            }
            else
            {
                // The user closes the player: the app gets its quit messages as on a phone.
                Application.Quit();
            }
            return 0;
        }
    }
}
