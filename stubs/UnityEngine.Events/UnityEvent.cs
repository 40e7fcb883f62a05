// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent) and UnityEngine.Serialization.FormerlySerializedAs:
// plain listener lists; the inspector's persistent calls are the same listeners, added by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        public List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            // Removes only the first registration of the listener, while Unity's RemoveListener
            // removes every one.
            calls.Remove(call);
        }

        public void Invoke()
        {
            foreach (var call in calls.ToArray())
            {
                call?.Invoke();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        public List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            calls.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray())
            {
                call?.Invoke(arg0);
            }
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// The old name is dropped here, while Unity's attribute keeps it in oldName.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
