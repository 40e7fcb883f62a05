// Stand-in for TouchScript's hit testing: TouchScript.Layers.TouchLayer (the host's touches ask the active ones in scene order),
// TouchScript.Hit.HitData/HitResult and TouchScript.Pointers.IPointer with a plain Pointer.
using TouchScript.Hit;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript.Pointers
{
    public interface IPointer
    {
    }

    public class Pointer : IPointer
    {
    }
}

namespace TouchScript.Hit
{
    public enum HitResult { Miss, Hit, Discard }

    public struct HitData
    {
        public HitData(Transform target, TouchScript.Layers.TouchLayer layer, bool screenSpace = false)
        {
            Target = target;
        }

        public Transform Target { get; }
    }
}

namespace TouchScript.Layers
{
    public class TouchLayer : MonoBehaviour
    {
        public string Name;

        protected virtual void Awake()
        {
        }

        public virtual HitResult Hit(IPointer pointer, out HitData hit)
        {
            hit = new HitData();
            return HitResult.Miss;
        }
    }
}
