// Stand-in for TouchScript's hit testing: TouchScript.Layers.TouchLayer (the host's touches ask the active ones in scene order),
// StandardLayer (the camera layer: the UI object the host names, else the nearest collider along the phone camera's ray
// through the touch point), TouchScript.Hit.HitData/HitResult and TouchScript.Pointers.IPointer with a plain Pointer.
using GoogleARCore;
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
        internal Vector2 position;

        // The UI object the host touches, or null for the camera view.
        internal GameObject ui;
    }
}

namespace TouchScript.Hit
{
    public enum HitResult { Miss, Hit }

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

    public class StandardLayer : TouchLayer
    {
        public override HitResult Hit(IPointer pointer, out HitData hit)
        {
            var p = (Pointer)pointer;
            var (origin, direction) = Phone.ScreenRay(p.position);
            Transform target = p.ui != null ? p.ui.transform : Physics.Raycast(origin, direction)?.transform;
            hit = new HitData(target, this);
            return target != null ? HitResult.Hit : HitResult.Miss;
        }
    }
}
