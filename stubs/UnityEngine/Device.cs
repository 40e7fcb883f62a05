// Stand-in for Unity's phone-only APIs: TouchScreenKeyboard (typed into by the host) and the Android
// Java bridge (AndroidJavaClass/Object/Proxy), which models only the keyboard-height query the app makes, on Android.
using System;
using System.Reflection;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default, NumberPad }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Canceled, LostFocus }

        // Host API: the open keyboard, or null.
        public static TouchScreenKeyboard Current { get; private set; }

        static TouchScreenKeyboard()
        {
            Engine.Resetting += () => Current = null;
        }

        private string content = "";

        public string text { get { return content; } set { content = Limit(value ?? ""); } }
        public Status status { get; private set; }
        public int characterLimit { get; set; }
        public static bool visible { get { return Current != null; } }

        public bool active
        {
            get { return status == Status.Visible; }
            set
            {
                if (!value && active)
                {
                    status = Status.Canceled;
                    Current = Current == this ? null : Current;
                }
            }
        }

        /// <summary>
        /// In this stub only text and characterLimit are used, and the keyboard type,
        /// autocorrection, multiline, secure, alert and placeholder arguments are ignored, unlike
        /// Unity, which passes them to the native keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "", int characterLimit = 0)
        {
            var k = new TouchScreenKeyboard { characterLimit = characterLimit };
            k.text = text;
            k.Show();
            return k;
        }

        // Host API: types into the open keyboard ('\b' deletes), up to its character limit.
        public static void HostType(string chars)
        {
            if (Current == null)
            {
                return;
            }
            foreach (char c in chars)
            {
                string t = Current.content;
                Current.text = c == '\b' ? (t.Length > 0 ? t.Substring(0, t.Length - 1) : t) : t + c;
            }
        }

        private string Limit(string s) { return characterLimit > 0 && s.Length > characterLimit ? s.Substring(0, characterLimit) : s; }

        private void Show()
        {
            if (Current != null && Current != this)
            {
                Current.status = Status.LostFocus;
            }
            status = Status.Visible;
            Current = this;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        private readonly string className;
        private int height;

        public AndroidJavaObject(string className, params object[] args) : this(className, className == "android.graphics.Rect")
        {
        }

        internal AndroidJavaObject(string className, bool known)
        {
            // In this stub a Java object can be made only for the few classes the Member switch
            // models, and only when the platform is Android; any other class throws, unlike Unity,
            // which can create any class on a device.
            if (!known || Application.platform != RuntimePlatform.Android)
            {
                throw new Exception("java.lang.ClassNotFoundException: " + className + " (no Android device here)");
            }
            this.className = className;
        }

        public T GetStatic<T>(string fieldName) { return (T)Member("static ", fieldName, null); }
        public T Get<T>(string fieldName) { return (T)Member("field ", fieldName, null); }
        public T Call<T>(string methodName, params object[] args) { return (T)Member("call ", methodName, args); }
        public void Call(string methodName, params object[] args) { Member("call ", methodName, args); }

        /// <summary>
        /// In this stub the body is empty, unlike Unity, which releases the Java reference here.
        /// </summary>
        public void Dispose()
        {
        }

        // The visible window frame loses 600 px to an open touch keyboard.
        private object Member(string kind, string name, object[] args)
        {
            switch (kind + className + "." + name)
            {
                case "static com.unity3d.player.UnityPlayer.currentActivity":
                    return new AndroidJavaObject("android.app.Activity", true);
                case "field android.app.Activity.mUnityPlayer":
                    return new AndroidJavaObject("com.unity3d.player.UnityPlayer", true);
                case "call com.unity3d.player.UnityPlayer.getView":
                    return new AndroidJavaObject("android.view.View", true);
                case "call android.view.View.getWindowVisibleDisplayFrame":
                    ((AndroidJavaObject)args[0]).height = Screen.height - (TouchScreenKeyboard.visible ? 600 : 0);
                    return null;
                case "call android.graphics.Rect.height":
                    return height;
                default:
                    throw new Exception("java.lang.NoSuchMethodError: " + kind + className + "." + name);
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, className == "com.unity3d.player.UnityPlayer")
        {
        }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        // Java calls a proxy method: the C# method of that name on this object runs.
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            args = args ?? new object[0];
            foreach (var m in GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (m.Name == methodName && m.GetParameters().Length == args.Length)
                {
                    return m.Invoke(this, args) as AndroidJavaObject;
                }
            }
            throw new Exception("No such proxy method: " + GetType() + "." + methodName);
        }
    }
}
