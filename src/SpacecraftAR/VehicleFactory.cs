using SpacecraftAR.Extensions;
using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Builds the user's vehicle from a vehicle asset's model.
    /// </summary>
    [CreateAssetMenu(menuName = "SpacecraftAR/Services/Vehicle Factory")]
    public class VehicleFactory : ScriptableObject, Service
    {
        public void Register()
        {
            ServiceLocator.RegisterService<VehicleFactory>(this);
        }

        public GameObject InstantiateUserVehicle(Transform anchor, VehicleAsset vehicle)
        {
            GameObject instance = Instantiate(vehicle.Model, anchor);
            // VehicleFullSizeController drops this 15-character suffix to find the config model name.
            instance.name = vehicle.Model.name + " (User Vehicle)";

            instance.AddUniqueComponent<SharedVehicle>().VehicleType = vehicle;
            instance.AddUniqueComponent<ARObject>();
            instance.AddUniqueComponent<ARTouchController>();
            instance.AddUniqueComponent<VehicleFullSizeController>();
            // Added last: enabling it raises CurrentUserVehicleChanged, and listeners (the
            // full-size button) then find the vehicle's other components.
            instance.AddUniqueComponent<UserVehicle>();

            return instance;
        }
    }
}
