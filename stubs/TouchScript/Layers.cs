// Stand-in for TouchScript's hit testing: TouchScript.Layers.TouchLayer (registered at Awake, asked in that order),
// TouchScript.Hit.HitData/HitResult and TouchScript.Pointers.IPointer with a plain Pointer.
using System.Collections.Generic;
using TouchScript.Hit;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript.Pointers
{
    public interface IPointer
    {
        Vector2 Position { get; }
    }

    public class Pointer : IPointer
    {
        public Pointer(Vector2 position)
        {
            Position = position;
        }

        public Vector2 Position { get; set; }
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
        internal static readonly List<TouchLayer> All = new List<TouchLayer>();

        public string Name;

        static TouchLayer()
        {
            Engine.Resetting += All.Clear;
        }

        protected virtual void Awake()
        {
            if (!All.Contains(this))
            {
                All.Add(this);
            }
        }

        protected internal override void OnEngineDestroy()
        {
            All.Remove(this);
            base.OnEngineDestroy();
        }

        public virtual HitResult Hit(IPointer pointer, out HitData hit)
        {
            hit = new HitData();
            return HitResult.Miss;
        }
    }
}
