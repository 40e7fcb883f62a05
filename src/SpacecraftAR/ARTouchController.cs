using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Touch state of a placed vehicle, as VehicleFullSizeController adjusts it. The first commit
    /// has no touch manipulation, so nothing here moves the vehicle.
    /// </summary>
    public class ARTouchController : MonoBehaviour
    {
        public float accumulatedHeight;
        public float planeLevel;
        public bool FreezeScaling;

        // Held by a gesture in progress; cleared after the vehicle is rescaled.
        private bool gestureLocked;

        public void ResetGestureLock()
        {
            gestureLocked = false;
        }
    }
}
