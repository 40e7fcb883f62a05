// Host API of the TouchScript stand-in (the example and tests call it; it plays the touch screen):
//   Touches.Tap(target, screenPosition) -> bool: every active TouchLayer, in scene order, is asked for a hit at that point
//     (target: the UI object touched; null = the camera view); the first Hit gives the target, else the
//     named target. The active TapGesture on it or its nearest parent gets ScreenPosition and fires Tapped, then OnTap.
//   Touches.Drag(target, start, move, pointers = 1, pinch = 1, twist = 0) -> bool: the target is found the same way at
//     start; its (or its nearest parent's) ScreenTransformGesture gets NumPointers, TransformStarted, ten Transformed
//     steps that each take a tenth of the move (ScreenPosition goes from start to start + move), of the clockwise twist in
//     degrees and of the pinch factor, then TransformCompleted.
// Both return whether a gesture was found. A handler's exception is logged, as the Unity player does.
using System;
using System.Linq;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using TouchScript.Hit;
using TouchScript.Layers;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript
{
    public static class Touches
    {
        public static bool Tap(GameObject target, Vector2 screenPosition)
        {
            TapGesture gesture = Find<TapGesture>(Resolve(target, screenPosition));
            if (gesture == null)
            {
                return false;
            }
            gesture.ScreenPosition = screenPosition;
            Engine.Guard(gesture.Fire);
            return true;
        }

        public static bool Drag(GameObject target, Vector2 start, Vector2 move, int pointers = 1, float pinch = 1, float twist = 0)
        {
            ScreenTransformGesture gesture = Find<ScreenTransformGesture>(Resolve(target, start));
            if (gesture == null)
            {
                return false;
            }
            gesture.NumPointers = pointers;
            gesture.ScreenPosition = start;
            Engine.Guard(() => gesture.Raise(0));
            for (int i = 1; i <= 10; i++)
            {
                gesture.PreviousScreenPosition = gesture.ScreenPosition;
                gesture.ScreenPosition = start + move * (i / 10f);
                gesture.DeltaPosition = move / 10f;
                gesture.DeltaRotation = twist / 10f;
                gesture.DeltaScale = MathF.Pow(pinch, 0.1f);
                Engine.Guard(() => gesture.Raise(1));
            }
            Engine.Guard(() => gesture.Raise(2));
            return true;
        }

        static GameObject Resolve(GameObject target, Vector2 position)
        {
            var pointer = new Pointer { position = position, ui = target };
            foreach (TouchLayer layer in Engine.LiveComponents().OfType<TouchLayer>().ToList())
            {
                if (!layer.isActiveAndEnabled)
                {
                    continue;
                }
                HitResult result = layer.Hit(pointer, out HitData hit);
                if (result == HitResult.Hit && hit.Target != null)
                {
                    return hit.Target.gameObject;
                }
            }
            return target;
        }

        static T Find<T>(GameObject target) where T : Gesture
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (T gesture in t.GetComponents<T>())
                {
                    if (gesture.isActiveAndEnabled)
                    {
                        return gesture;
                    }
                }
            }
            return null;
        }
    }
}
