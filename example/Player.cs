using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using GoogleARCore;
using TouchScript;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR.Example
{
    /// <summary>
    /// Plays the phone's user: runs one typed command, then half a second of frames, and shows the screen.
    /// </summary>
    public static class Player
    {
        public const string Commands = "tap NAME [X Y] | drag NAME DX | drag camera X Y DX DY [2] | pinch camera X Y FACTOR | twist camera X Y DEGREES | scroll NAME Y | type TEXT | back | plane | tracking on|off | grant PERMISSION | deny PERMISSION | focus | wait SECONDS | screen | quit";

        private static readonly Vector2 Centre = new Vector2(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);

        // Runs one command; returns false for an unknown one.
        public static bool Run(string line)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var command = words.Length == 0 ? string.Empty : words[0];
            var rest = words.Length > 1 ? words[1] : string.Empty;
            var target = rest.Split(' ')[0];
            if ((command == "tap" || command == "drag" || command == "pinch" || command == "twist" || command == "scroll") && target != "camera" && Find(target) == null)
            {
                Console.WriteLine("nothing named " + target + " is on the screen");
                return true;
            }
            switch (command)
            {
                case "tap":
                    var tap = rest.Split(' ');
                    var at = tap.Length == 3 ? new Vector2(Number(tap[1]), Number(tap[2])) : Centre;
                    Touches.Tap(On(tap[0]), at);
                    break;
                case "drag":
                    var drag = rest.Split(' ');
                    if (drag.Length < 5)
                    {
                        Touches.Drag(Find(drag[0]), Centre, new Vector2(Number(drag[1]), 0));
                    }
                    else
                    {
                        Touches.Drag(On(drag[0]), At(drag), new Vector2(Number(drag[3]), Number(drag[4])), drag.Length > 5 ? int.Parse(drag[5]) : 1);
                    }
                    break;
                case "pinch":
                    var pinch = rest.Split(' ');
                    Touches.Drag(On(pinch[0]), At(pinch), Vector2.zero, 2, Number(pinch[3]));
                    break;
                case "twist":
                    var twist = rest.Split(' ');
                    Touches.Drag(On(twist[0]), At(twist), Vector2.zero, 2, 1, Number(twist[3]));
                    break;
                case "scroll":
                    var scroll = rest.Split(' ');
                    Find(scroll[0]).GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, Number(scroll[1]));
                    break;
                case "type":
                    TouchScreenKeyboard.HostType(rest.Replace("\\b", "\b"));
                    break;
                case "back":
                    Engine.PressKey(KeyCode.Escape);
                    break;
                case "plane":
                    Phone.AddPlane(new Vector3(0, -1.4f, 1.5f), 1f);
                    break;
                case "tracking":
                    Phone.Tracking = rest == "on";
                    break;
                case "grant":
                    AndroidRuntimePermissions.Grant(Permission(rest));
                    break;
                case "deny":
                    AndroidRuntimePermissions.Deny(Permission(rest));
                    break;
                case "focus":
                    Engine.SendFocus(true);
                    break;
                case "wait":
                    Engine.RunSeconds(Number(rest));
                    break;
                case "screen":
                    break;
                default:
                    return false;
            }
            Engine.RunSeconds(0.5f);
            return true;
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
        private static GameObject On(string name) => name == "camera" ? null : Find(name);
        private static Vector2 At(string[] words) => new Vector2(Number(words[1]), Number(words[2]));
        private static string Permission(string name) => name.Contains('.') ? name : "android.permission." + name.ToUpperInvariant();

        // The active object of that name, or whose path ends with it; the active view's objects come first.
        public static GameObject Find(string name)
        {
            var view = ActiveView();
            return Scene.Canvas.GetComponentsInChildren<Transform>()
                .Where(t => t.name == name || Path(t).EndsWith("/" + name))
                .OrderBy(t => view != null && Path(t).StartsWith(Path(view.transform) + "/") ? 0 : 1)
                .Select(t => t.gameObject).FirstOrDefault();
        }

        public static NavigationViewController ActiveView() =>
            (NavigationViewController)typeof(NavigationController).GetField("activeViewController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Scene.Navigation);

        private static string Path(Transform t) => t.parent == null || t.parent == Scene.Canvas.transform ? t.name : Path(t.parent) + "/" + t.name;

        // The active view's name, every visible Text as "path: text", then every AR object the camera shows (its turn:
        // degrees clockwise about the vertical axis, seen from above).
        public static string Screen()
        {
            var screen = new StringBuilder();
            screen.AppendLine("== " + (ActiveView() == null ? "(no view)" : ActiveView().name));
            foreach (var text in Scene.Canvas.GetComponentsInChildren<Text>())
            {
                if (text.enabled && !string.IsNullOrEmpty(text.text) && Ancestors(text.transform).All(t => t.GetComponent<CanvasGroup>() == null || t.GetComponent<CanvasGroup>().alpha > 0))
                {
                    screen.AppendLine(Path(text.transform).Replace("ViewContainer/", string.Empty) + ": " + text.text.Replace("\n", "\\n"));
                }
            }
            foreach (var ar in UnityEngine.Object.FindObjectsOfType<ARObject>())
            {
                var p = ar.transform.position;
                var s = ar.transform.localScale;
                var q = ar.transform.rotation;
                var turn = Math.Atan2(2 * (q.w * q.y + q.x * q.z), 1 - 2 * (q.x * q.x + q.y * q.y)) * 180 / Math.PI;
                screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "[AR] {0} at ({1:0.##}, {2:0.##}, {3:0.##}) scale {4:0.##} turn {5:0}", ar.name, p.x, p.y, p.z, s.x, turn));
            }
            return screen.ToString();
        }

        private static System.Collections.Generic.IEnumerable<Transform> Ancestors(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                yield return t;
            }
        }
    }
}
