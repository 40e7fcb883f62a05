/*
 * Tracks the most recently enabled UserVehicle as the current one and raises
 * CurrentUserVehicleChanged each time that reference changes.
 */
using System;
using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Marks the vehicle the user placed. CurrentUserVehicle is the enabled one, else null.
    /// </summary>
    public class UserVehicle : MonoBehaviour
    {
        public static UserVehicle CurrentUserVehicle { get; private set; }

        public static event Action CurrentUserVehicleChanged;

        private void OnEnable()
        {
            SetCurrent(this);
        }

        private void OnDisable()
        {
            // Only the current vehicle clears it, so disabling one already replaced by a later
            // enabled vehicle leaves the newer one current.
            if (ReferenceEquals(CurrentUserVehicle, this))
                SetCurrent(null);
        }

        private static void SetCurrent(UserVehicle vehicle)
        {
            // An unchanged value raises no event.
            if (ReferenceEquals(CurrentUserVehicle, vehicle))
                return;

            CurrentUserVehicle = vehicle;
            CurrentUserVehicleChanged?.Invoke();
        }
    }
}
