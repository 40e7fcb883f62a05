using UnityEngine;

namespace SpacecraftAR
{
    // A vehicle component that adds its own controls to the AR view once the vehicle is placed.
    public interface IVehicleUIDelegate
    {
        void InsertControls(RectTransform root);
    }
}
