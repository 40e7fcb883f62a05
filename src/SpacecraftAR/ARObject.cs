using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Marks an object placed in the AR world; ARObjectCount counts the enabled ones.
    /// </summary>
    public class ARObject : MonoBehaviour
    {
        public static int ARObjectCount { get; private set; }

        private void OnEnable()
        {
            ARObjectCount++;
        }

        private void OnDisable()
        {
            ARObjectCount--;
        }
    }
}
