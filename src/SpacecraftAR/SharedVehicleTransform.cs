using UnityEngine;

namespace SpacecraftAR
{
    // The pose a shared vehicle writes to the database as JSON.
    [System.Serializable]
    public class SharedVehicleTransform
    {
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale;
    }
}
