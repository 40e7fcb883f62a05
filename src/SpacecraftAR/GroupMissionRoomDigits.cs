using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR {
    /// <summary>
    /// Sets the text of the appropriate Text element to each corresponding character of the current Database Room
    /// </summary>
    public class GroupMissionRoomDigits : MonoBehaviour {
        [SerializeField] private Text[] digits = null;

        private string currentRoomID;

        private void OnEnable() {
            var vehicleDatabase = ServiceLocator.LocateService<VehicleDatabase>();
            if (vehicleDatabase == null) {
                SetRoomID(string.Empty);
                return;
            }
            // A disconnected database shows blank digits rather than a stale room.
            SetRoomID(!vehicleDatabase.IsConnected ? string.Empty : vehicleDatabase.CurrentRoom);
        }

        /// <summary>
        /// If the room has changed, resets the Text characters to the new room
        /// </summary>
        /// <param name="roomID">The room identifier to show</param>
        public void SetRoomID(string roomID) {
            // Starts null, so the first call always fills the digits, even with an empty string.
            if (currentRoomID == roomID) {
                return;
            }

            currentRoomID = roomID;
            for (int i = 0; i < digits.Length; ++i) {
                // Extra Text slots are blanked; characters beyond digits.Length are not shown. A
                // null roomID throws here.
                digits[i].text = (i >= roomID.Length) ? string.Empty : roomID[i].ToString();
            }
        }
    }
}
