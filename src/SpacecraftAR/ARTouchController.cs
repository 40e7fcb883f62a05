using SpacecraftAR.Services;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Lets the user handle a placed vehicle through its screen transform gesture. One finger moves it along the
    /// floor so that the point under the finger follows it. Two fingers turn it about the vertical axis by their
    /// twist, scale it by their pinch unless FreezeScaling is set, and raise or lower it by their vertical drag,
    /// never below planeLevel. A gesture holds the lock and the scene's pointer capture from its start until it
    /// ends or ResetGestureLock is called; without the lock its moves are ignored.
    /// </summary>
    [RequireComponent(typeof(ScreenTransformGesture))]
    public class ARTouchController : MonoBehaviour
    {
        /// <summary>
        /// The local height the two-finger drags have brought the vehicle to; starts at the placed height.
        /// </summary>
        public float accumulatedHeight;

        /// <summary>
        /// The lowest local height the vehicle can be lowered to; starts at the placed height.
        /// </summary>
        public float planeLevel;

        /// <summary>
        /// While set (at full size), pinches leave the scale alone.
        /// </summary>
        public bool FreezeScaling;

        [Tooltip("How far the vehicle rises, in metres, for a two-finger drag up the whole height of the screen.")]
        [SerializeField]
        private float heightPerScreen = 1f;

        private ScreenTransformGesture gesture;
        private PointerCaptureLayer pointerCapture;

        // Held by a gesture in progress; cleared after the vehicle is rescaled.
        private bool gestureLocked;

        private void Awake()
        {
            gesture = GetComponent<ScreenTransformGesture>();
            pointerCapture = FindObjectOfType<PointerCaptureLayer>();
            planeLevel = accumulatedHeight = transform.localPosition.y;
        }

        private void OnEnable()
        {
            gesture.TransformStarted += TransformStartedHandler;
            gesture.Transformed += TransformedHandler;
            gesture.TransformCompleted += TransformCompletedHandler;
        }

        private void OnDisable()
        {
            gesture.TransformStarted -= TransformStartedHandler;
            gesture.Transformed -= TransformedHandler;
            gesture.TransformCompleted -= TransformCompletedHandler;
            ResetGestureLock();
        }

        /// <summary>
        /// Ends the gesture in progress: its pointers are released and its further moves ignored.
        /// </summary>
        public void ResetGestureLock()
        {
            if (gestureLocked && pointerCapture != null)
            {
                pointerCapture.ReleasePointers();
            }
            gestureLocked = false;
        }

        private void TransformStartedHandler(object sender, System.EventArgs e)
        {
            gestureLocked = true;
            if (pointerCapture != null)
            {
                pointerCapture.CapturePointers(transform);
            }
        }

        private void TransformCompletedHandler(object sender, System.EventArgs e)
        {
            ResetGestureLock();
        }

        private void TransformedHandler(object sender, System.EventArgs e)
        {
            if (!gestureLocked)
            {
                return;
            }

            if (gesture.NumPointers == 1)
            {
                // Both points must be on the floor; a finger off it moves nothing.
                if (ARRaycaster.Raycast(gesture.PreviousScreenPosition, out ARRaycaster.ARRaycastHit previous)
                    && ARRaycaster.Raycast(gesture.ScreenPosition, out ARRaycaster.ARRaycastHit current))
                {
                    transform.position += current.Position - previous.Position;
                }
                return;
            }

            transform.localRotation = Quaternion.AngleAxis(gesture.DeltaRotation, Vector3.up) * transform.localRotation;
            if (!FreezeScaling)
            {
                transform.localScale *= gesture.DeltaScale;
            }
            accumulatedHeight = Mathf.Max(planeLevel, accumulatedHeight + gesture.DeltaPosition.y / Screen.height * heightPerScreen);
            Vector3 position = transform.localPosition;
            transform.localPosition = new Vector3(position.x, accumulatedHeight, position.z);
        }
    }
}
