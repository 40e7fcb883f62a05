/*
 * A touch layer that, while a transform holds the capture, reports every pointer as hitting that
 * transform; otherwise it misses. The capture is exclusive: it is taken through CapturePointers
 * and must be released with ReleasePointers before another transform can take it.
 */
using UnityEngine;
using TouchScript.Hit;
using TouchScript.Pointers;
using TouchScript.Layers;

namespace SpacecraftAR
{
    public class PointerCaptureLayer : TouchLayer
    {
        public Transform CapturingTransform { get; private set; }

        protected override void Awake()
        {
            Name = "Pointer Capture";

            base.Awake();
        }

        /// <summary>
        /// Capturing the same transform again does nothing. If another transform already holds the
        /// capture, it is kept, and an error is logged in debug builds only.
        /// </summary>
        public void CapturePointers(Transform transform)
        {
            if (CapturingTransform == transform)
            {
                return;
            }

            if (CapturingTransform != null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("Attempt to capture pointers when they are already being captured by another transform.");
                }
            }
            else
            {
                CapturingTransform = transform;
            }
        }

        /// <summary>
        /// Clears the capture whichever caller releases it.
        /// </summary>
        public void ReleasePointers()
        {
            if (CapturingTransform)
            {
                CapturingTransform = null;
            }
        }

        public override HitResult Hit(IPointer pointer, out HitData hit)
        {
            // The pointer is ignored; any capture wins for every pointer.
            if (CapturingTransform)
            {
                hit = new HitData(CapturingTransform, this, false);

                return HitResult.Hit;
            }

            hit = new HitData();

            return HitResult.Miss;
        }
    }
}
