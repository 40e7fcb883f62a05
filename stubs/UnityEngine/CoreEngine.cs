// Stand-in for the Unity player loop. Host API for the example and the tests:
//   Engine.Frame() runs one frame: pending Starts, Updates, coroutines, stand-in ticks, LateUpdates, the UI mesh
//   rebuild, end-of-frame coroutines, then destroys; Time advances by Engine.DeltaTime each frame.
//   Engine.RunFrames(n) / RunSeconds(s) run frames until the app quits; PressKey(key) and TypeString(text) feed
//   Input for the next frame; SendFocus(bool) sends OnApplicationFocus; QuitRequested tells that Application.Quit
//   ran; Reset() destroys the whole world and clears every stand-in's state between tests. RealTime paces frames to
//   the clock, as a phone plays them, so that network and file answers arrive in the frames they would.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float DeltaTime = 0.02f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static string pendingString = string.Empty;
        private static bool endOfFrame;

        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static string inputString = string.Empty;
        internal static double time;
        internal static int frameCount;

        internal static event Action Tick;
        internal static event Action Rebuild;
        internal static event Action Resetting;
        internal static event Action Quitting;

        public static bool QuitRequested { get; private set; }
        public static bool RealTime;
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        // Exceptions thrown by the app's messages and coroutines; Unity logs them and goes on, and so does this.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void RunOnMainThread(Action action) => mainThreadQueue.Enqueue(action);

        // As in Unity, objects are made and coroutines started only on the thread that runs the frames.
        private static int mainThread = Environment.CurrentManagedThreadId;

        internal static void MainThreadOnly(string what)
        {
            if (Environment.CurrentManagedThreadId != mainThread)
            {
                throw new InvalidOperationException(what + " can only be called from the main thread.");
            }
        }

        // As in the Unity player, the main thread's SynchronizationContext posts work to the next frame.
        private static readonly MainThreadContext mainThreadContext = new MainThreadContext();

        private sealed class MainThreadContext : System.Threading.SynchronizationContext
        {
            public override void Post(System.Threading.SendOrPostCallback d, object state) => RunOnMainThread(() => d(state));
        }
        public static void PressKey(KeyCode key) => pendingKeys.Add(key);
        public static void TypeString(string text) => pendingString += text;

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
            {
                Frame();
            }
        }

        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / DeltaTime - 1e-4));

        public static void Frame()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(mainThreadContext);
            if (RealTime)
            {
                System.Threading.Thread.Sleep(Math.Max(0, (int)(DeltaTime * 1000 - clock.ElapsedMilliseconds)));
            }
            clock.Restart();
            frameCount++;
            time += DeltaTime;
            keysDown.Clear();
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
            inputString = pendingString;
            pendingString = string.Empty;

            foreach (var b in LiveBehaviours().Where(b => !b.started))
            {
                if (b.enabledCalled && !b.started)
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine)
                    {
                        b.StartCoroutine(routine);
                    }
                }
            }
            foreach (var b in LiveBehaviours().Where(b => b.started))
            {
                if (b.enabledCalled)
                {
                    Send(b, "Update");
                }
            }
            StepCoroutines();
            while (mainThreadQueue.TryDequeue(out var action))
            {
                Guard(action);
            }
            Guard(() => Tick?.Invoke());
            foreach (var c in LiveComponents().ToList())
            {
                if (c.enabledCalled)
                {
                    Guard(c.EngineTick);
                }
            }
            foreach (var b in LiveBehaviours().Where(b => b.started))
            {
                if (b.enabledCalled)
                {
                    Send(b, "LateUpdate");
                }
            }
            Guard(() => Rebuild?.Invoke());
            endOfFrame = true;
            StepCoroutines();
            endOfFrame = false;
            ProcessDestroys();
            keysDown.Clear();
            inputString = string.Empty;
        }

        public static void SendFocus(bool focused)
        {
            foreach (var b in LiveBehaviours().ToList())
            {
                Send(b, "OnApplicationFocus", focused);
            }
        }

        internal static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            foreach (var b in LiveBehaviours().ToList())
            {
                Send(b, "OnApplicationQuit");
            }
            Guard(() => Quitting?.Invoke());
            QuitRequested = true;
        }

        public static void Reset()
        {
            foreach (var root in roots.ToList())
            {
                Destroy(root);
            }
            foreach (var obj in pendingDestroy.ToList())
            {
                Destroy(obj);
            }
            roots.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            mainThreadQueue.Clear();
            pendingKeys.Clear();
            pendingString = string.Empty;
            time = 0;
            frameCount = 0;
            QuitRequested = false;
            Exceptions.Clear();
            Application.platform = RuntimePlatform.Android;
            Application.systemLanguage = SystemLanguage.English;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Debug.Lines.Clear();
            mainThread = Environment.CurrentManagedThreadId;
            System.Threading.SynchronizationContext.SetSynchronizationContext(mainThreadContext);
            Guard(() => Resetting?.Invoke());
        }

        // ---- world traversal ----

        internal static IEnumerable<GameObject> LiveObjects()
        {
            var stack = new Stack<GameObject>(roots.Where(r => r.active && !r.destroyed).Reverse());
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                yield return go;
                for (int i = go.transform.children.Count - 1; i >= 0; i--)
                {
                    var child = go.transform.children[i].gameObject;
                    if (child.active && !child.destroyed)
                    {
                        stack.Push(child);
                    }
                }
            }
        }

        internal static IEnumerable<Component> LiveComponents() => LiveObjects().ToList().SelectMany(g => g.components.ToList()).Where(c => !c.destroyed);
        private static IEnumerable<MonoBehaviour> LiveBehaviours() => LiveComponents().OfType<MonoBehaviour>().ToList();

        // ---- lifecycle ----

        internal static void RefreshHierarchy(GameObject go)
        {
            foreach (var c in go.components.ToList())
            {
                Refresh(c);
            }
            foreach (var child in go.transform.children.ToList())
            {
                RefreshHierarchy(child.gameObject);
            }
        }

        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.go == null)
            {
                return;
            }
            bool live = c.go.activeInHierarchy;
            var mono = c as MonoBehaviour;
            if (live && !c.awoken)
            {
                c.awoken = true;
                if (mono != null)
                {
                    Send(mono, "Awake");
                }
            }
            if (c.destroyed)
            {
                return;
            }
            live = c.go.activeInHierarchy;
            bool enable = live && (!(c is Behaviour b) || b.enabledField);
            if (enable && !c.enabledCalled)
            {
                c.enabledCalled = true;
                Guard(c.OnEngineEnable);
                if (mono != null)
                {
                    Send(mono, "OnEnable");
                }
            }
            else if (!enable && c.enabledCalled)
            {
                c.enabledCalled = false;
                if (mono != null)
                {
                    Send(mono, "OnDisable");
                }
                Guard(c.OnEngineDisable);
            }
            if (!live && mono != null)
            {
                StopCoroutines(co => co.owner == mono);
            }
        }

        internal static object Send(MonoBehaviour target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[key] = method;
            }
            if (method == null)
            {
                return null;
            }
            object result = null;
            Guard(() => result = method.Invoke(target, args));
            return result;
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Exceptions.Add(inner);
                Debug.LogException(inner);
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed && !pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                Destroy(obj);
            }
        }

        private static void Destroy(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    Destroy(child.gameObject);
                }
                foreach (var c in go.components.ToList())
                {
                    DestroyComponent(c);
                }
                if (go.transform.parentField != null)
                {
                    go.transform.parentField.children.Remove(go.transform);
                }
                roots.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.go.components.Remove(c);
                return;
            }
            obj.destroyed = true;
            Guard(obj.OnEngineDestroy);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            var mono = c as MonoBehaviour;
            if (c.enabledCalled)
            {
                c.enabledCalled = false;
                if (mono != null)
                {
                    Send(mono, "OnDisable");
                }
                Guard(c.OnEngineDisable);
            }
            if (mono != null)
            {
                StopCoroutines(co => co.owner == mono);
                if (c.awoken)
                {
                    Send(mono, "OnDestroy");
                }
            }
            c.destroyed = true;
            Guard(c.OnEngineDestroy);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            MainThreadOnly("StartCoroutine");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(which).ToList())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        private static void StepCoroutines()
        {
            foreach (var co in coroutines.ToList())
            {
                if (!co.done && Ready(co))
                {
                    Advance(co);
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.waiting)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && time >= co.waitUntil - 1e-6;
                case CustomYieldInstruction custom:
                    return !endOfFrame && frameCount > co.waitFrame && !custom.keepWaiting;
                case Coroutine other:
                    return !endOfFrame && other.done;
                default:
                    return !endOfFrame && frameCount > co.waitFrame;
            }
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved = false;
                Guard(() => moved = top.MoveNext());
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        coroutines.Remove(co);
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waiting = yielded;
                co.waitFrame = frameCount;
                co.waitUntil = time + (yielded is WaitForSeconds w ? w.seconds : 0);
                return;
            }
        }
    }

    // Instantiate: clones a GameObject hierarchy, copying serialized fields and pointing references inside it at the clones.
    internal static class Cloner
    {
        private static readonly Assembly stubs = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent)
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                throw new NotSupportedException("Instantiate supports GameObjects and Components.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var clone = CloneObject(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, map, 0);
                }
            }
            clone.name = source.name + "(Clone)";
            clone.transform.parentField = parent;
            if (parent != null)
            {
                parent.children.Add(clone.transform);
            }
            else
            {
                Engine.roots.Add(clone);
            }
            Engine.RefreshHierarchy(clone);
            return (Object)map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform) { tag = source.tag, active = source.active };
            clone.transform.CopyValues(source.transform);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var c in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabledField = b.enabledField;
                }
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneObject(child.gameObject, map);
                childClone.transform.parentField = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        // Unity's rule for the app's fields (public or [SerializeField], of a type it serializes); a stand-in's fields all copy.
        private static bool Serialized(FieldInfo f, bool stubType) =>
            !f.IsStatic && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsDefined(typeof(NonSerializedAttribute)) &&
            (stubType || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)));

        private static bool Serializable(Type type) =>
            type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsDefined(typeof(SerializableAttribute), false) ||
            (type.IsArray && Serializable(type.GetElementType())) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && Serializable(type.GetGenericArguments()[0]));

        private static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool stubType = t.Assembly == stubs;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Serialized(f, stubType))
                    {
                        f.SetValue(to, Copy(f.GetValue(from), map, depth + 1));
                    }
                }
            }
        }

        private static object Copy(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null || depth > 10)
            {
                return null;
            }
            var type = value.GetType();
            if (value is Object || value is Delegate)
            {
                return value is Delegate d ? Rebind(d, map, depth) : map.TryGetValue(value, out var mapped) ? mapped : value;
            }
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || (type.IsValueType && type.Assembly == stubs))
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(Copy(item, map, depth));
                }
                return list;
            }
            if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))
            {
                var copy = type.IsValueType ? Activator.CreateInstance(type) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, depth);
                return copy;
            }
            return value;
        }

        // A listener bound to an object of the cloned hierarchy (directly or through a lambda's captures) is bound to its clone.
        private static Delegate Rebind(Delegate d, Dictionary<object, object> map, int depth)
        {
            // Any delegate reached through a copied field is carried over to the clone, including
            // listeners added at run time. Unity's Instantiate keeps only serialized, persistent
            // listeners.
            var parts = d.GetInvocationList();
            if (parts.Length > 1)
            {
                return Delegate.Combine(parts.Select(p => Rebind(p, map, depth)).ToArray());
            }
            var target = d.Target;
            if (target == null)
            {
                return d;
            }
            object newTarget = target;
            if (target is Object)
            {
                newTarget = map.TryGetValue(target, out var mapped) ? mapped : target;
            }
            else if (target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
            {
                newTarget = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(target.GetType());
                foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var v = f.GetValue(target);
                    f.SetValue(newTarget, v is Object || v is Delegate ? Copy(v, map, depth) : v);
                }
            }
            return ReferenceEquals(newTarget, target) ? d : Delegate.CreateDelegate(d.GetType(), newTarget, d.Method);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Unlike Unity, frames here last exactly Engine.DeltaTime. Time.deltaTime is always 0.02
        /// seconds instead of the measured length of the last frame. Time.time therefore moves in
        /// exact steps, reaching 1.0 after 50 frames.
        /// </summary>
        public static float time => (float)Engine.time;
        public static float deltaTime => Engine.DeltaTime;
        public static int frameCount => Engine.frameCount;
    }

    public static class Input
    {
        /// <summary>
        /// Unlike Unity, which reads the device, only keys given to Engine.PressKey before a frame
        /// read as down, and only during that one frame. Outside Frame, for example in host code
        /// between frames, every key reads as up because keysDown is cleared at the end of each
        /// frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
        public static string inputString => Engine.inputString;
    }

    // Plays an Android phone by default; folders come from the settings PERSISTENT_DATA_PATH and TEMPORARY_CACHE_PATH.
    public static class Application
    {
        /// <summary>
        /// Unlike Unity, where platform and systemLanguage are read-only and report the device,
        /// both are settable here. Engine.Reset sets them back to Android and English.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string persistentDataPath => Folder("PERSISTENT_DATA_PATH", "persistent");
        public static string temporaryCachePath => Folder("TEMPORARY_CACHE_PATH", "cache");
        /// <summary>
        /// Here this is a plain folder next to the program. On Android, Unity gives a path inside
        /// the APK that System.IO cannot read.
        /// </summary>
        public static string streamingAssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Unlike Unity, the process keeps running. OnApplicationQuit goes to each live behaviour
        /// at once, and a second call does nothing until Engine.Reset. Only RunFrames and
        /// RunSeconds stop running frames afterwards; calling Frame directly still runs one.
        /// </summary>
        public static void Quit() => Engine.Quit();

        /// <summary>
        /// Unlike Unity, the path depends on the environment. An unset or empty setting falls back
        /// to a folder under the system temp directory, and the folder is created before the path
        /// is returned on every read.
        /// </summary>
        private static string Folder(string setting, string name)
        {
            var path = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(path))
            {
                path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SpacecraftAR", name);
            }
            System.IO.Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 in this stub, unlike Unity, where width and height report the
        /// current screen or window in pixels.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is true only in the editor and in
        /// builds made with the development option.
        /// </summary>
        public static bool isDebugBuild => true;
        // Every line logged since the last reset, as "Log: ...", "Warning: ..." or "Error: ..."; Echo prints them to standard error.
        public static readonly List<string> Lines = new List<string>();
        public static bool Echo = true;

        private static void Write(string kind, object message)
        {
            var line = kind + ": " + message;
            lock (Lines)
            {
                Lines.Add(line);
            }
            if (Echo)
            {
                Console.Error.WriteLine(line);
            }
        }

        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Error", exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    // Reads the Resources folder next to the program: Load("a/b") finds a/b with any extension.
    public static class Resources
    {
        /// <summary>
        /// Any file found comes back as a TextAsset holding its text, named by the last part of the
        /// path. Unity instead returns the asset as the type it was imported as. If several files
        /// share the name, the one GetFiles lists first is taken. A missing folder or file gives
        /// null, as in Unity.
        /// </summary>
        public static Object Load(string path)
        {
            var folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path) ?? string.Empty);
            var file = System.IO.Directory.Exists(folder)
                ? System.IO.Directory.GetFiles(folder, System.IO.Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            return file == null ? null : new TextAsset(System.IO.File.ReadAllText(file)) { name = System.IO.Path.GetFileName(path) };
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// These attribute constructors drop their arguments, unlike Unity's Header, Tooltip and Range
    /// attributes, which keep them in the public fields header, tooltip, min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName; }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { English = 10, French = 14, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public enum KeyCode { Escape = 27 }
}
