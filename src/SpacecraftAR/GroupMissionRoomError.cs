using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR {
    /// <summary>
    /// Used to highlight graphic elements and display an error message if there is no valid Database connection
    /// </summary>
    public class GroupMissionRoomError : MonoBehaviour {
        [SerializeField] private Color errorColor;
        [SerializeField] private Graphic[] errorGraphics = null;
        [SerializeField] private Text errorMessage = null;

        private readonly Dictionary<Graphic, Color> cachedGraphicColors = new Dictionary<Graphic, Color>();

        /// <summary>
        /// Colours are captured in Awake, which runs before the first OnEnable, so that first
        /// ClearError restores them.
        /// </summary>
        private void Awake() {
            foreach (var graphic in errorGraphics) {
                // Duplicate graphics in the array are stored once with their current colour.
                if (cachedGraphicColors.ContainsKey(graphic)) {
                    cachedGraphicColors[graphic] = graphic.color;
                    continue;
                }
                cachedGraphicColors.Add(graphic, graphic.color);
            }
        }

        private void OnEnable() {
            ClearError();
        }

        public void ShowError(string message) {
            errorMessage.text = message;
            foreach (var graphic in errorGraphics) {
                graphic.color = errorColor;
            }
        }

        public void ClearError() {
            errorMessage.text = string.Empty;
            foreach (var graphic in errorGraphics) {
                if (cachedGraphicColors.TryGetValue(graphic, out Color cachedColor)) {
                    graphic.color = cachedColor;
                    continue;
                }
                // Graphics with no cached colour fall back to white.
                graphic.color = Color.white;
            }
        }
    }
}
