using SpacecraftAR.Services;
using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Marks where a tap at the screen's centre would place the vehicle. While visible it follows the AR hit under
    /// the screen's centre each frame, and its renderers hide while there is no hit.
    /// </summary>
    public class ARReticle : MonoBehaviour
    {
        private bool visible;

        public void ToggleReticleVisibility(bool visible)
        {
            this.visible = visible;
            ShowRenderers(visible);
        }

        // After every Update, so a toggle made this frame does not show the reticle without a hit.
        private void LateUpdate()
        {
            if (!visible)
            {
                return;
            }

            bool hit = ARRaycaster.Raycast(new Vector2(Screen.width / 2f, Screen.height / 2f), out ARRaycaster.ARRaycastHit result);
            if (hit)
            {
                transform.position = result.Position;
            }
            ShowRenderers(hit);
        }

        private void ShowRenderers(bool shown)
        {
            foreach (var reticleRenderer in GetComponentsInChildren<Renderer>())
            {
                reticleRenderer.enabled = shown;
            }
        }
    }
}
