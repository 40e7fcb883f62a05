using UnityEngine;

namespace SpacecraftAR
{
    public class ARReticle : MonoBehaviour
    {
        public void ToggleReticleVisibility(bool visible)
        {
            foreach (var reticleRenderer in GetComponentsInChildren<Renderer>())
            {
                reticleRenderer.enabled = visible;
            }
        }
    }
}
