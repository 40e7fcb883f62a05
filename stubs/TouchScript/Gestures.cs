// Stand-in for TouchScript's gestures (TouchScript.Gestures): Gesture, TapGesture and ScreenTransformGesture (with each
// step's deltas). They fire only when the host's touches (TouchScript.Touches) reach them.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TouchScript.Gestures
{
    public class Gesture : MonoBehaviour
    {
        public int NumPointers { get; internal set; }
        public Vector2 ScreenPosition { get; set; }
        public Vector2 PreviousScreenPosition { get; internal set; }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;

        // The inspector's "On Tap" event, raised after Tapped.
        public UnityEvent<Gesture> OnTap = new UnityEvent<Gesture>();

        internal void Fire()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
            OnTap?.Invoke(this);
        }
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    public class ScreenTransformGesture : Gesture
    {
        public event EventHandler<EventArgs> TransformStarted;

        public event EventHandler<EventArgs> Transformed;

        public event EventHandler<EventArgs> TransformCompleted;

        // Since the last Transformed: the move in screen pixels, the clockwise twist in degrees and the pinch factor.
        public Vector3 DeltaPosition { get; internal set; }
        public float DeltaRotation { get; internal set; }
        public float DeltaScale { get; internal set; } = 1;

        // 0 started, 1 transformed, 2 completed.
        internal void Raise(int phase)
        {
            var handler = phase == 0 ? TransformStarted : phase == 1 ? Transformed : TransformCompleted;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
