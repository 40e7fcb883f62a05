using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR {
    /// <summary>
    /// Controls the background blurred Spacecraft images
    /// </summary>
    [DisallowMultipleComponent]
    public class MenuBackground : MonoBehaviour {
        // Static references to where the images are stored in the shader
        private static readonly int IMAGE_MIX_SHADER_ID = Shader.PropertyToID("_ImageMix");
        private static readonly int IMAGE_A_SHADER_ID = Shader.PropertyToID("_ImageA");
        private static readonly int IMAGE_B_SHADER_ID = Shader.PropertyToID("_ImageB");
        private static readonly int FADE_SHADER_ID = Shader.PropertyToID("_Fade"); 

        // Duration of the fade in, in seconds
        private const float FADE_TIME = 0.2f;

        /// <summary>
        /// The RawImage whose material is cloned in Awake; must be assigned, or Awake throws.
        /// </summary>
        [SerializeField] private RawImage image = null;

        // The shader instance
        private Material material = null;

        // The current image
        public Texture2D currentImageA;
        public Texture2D currentImageB;

        private void Awake() {
            // Use an own instance of the image's material
            Material newMaterial = new Material(image.material);
            // Assigning a fresh copy keeps SetTexture/SetFloat calls from changing the shared
            // material asset or other RawImages using it.
            image.material = newMaterial;
            material = newMaterial;
        }

        private void OnEnable() {
            StartCoroutine(FadeInCoroutine());
        }
        
        /// <summary>
        /// Sets the two images of the menu background and how far they are mixed.
        /// </summary>
        public void UpdateBackground(Texture2D imageA, Texture2D imageB, float mix) {
            // Textures are only re-bound when the reference changes; the mix value is pushed on
            // every call.
            if (currentImageA != imageA) {
                material.SetTexture(IMAGE_A_SHADER_ID, imageA);
                currentImageA = imageA;
            }

            if (currentImageB != imageB) {
                material.SetTexture(IMAGE_B_SHADER_ID, imageB);
                currentImageB = imageB;
            }

            material.SetFloat(IMAGE_MIX_SHADER_ID, mix);
        }

        /// <summary>
        /// Fade the background in over a short duration
        /// </summary>
        /// <returns>Yield return value</returns>
        private System.Collections.IEnumerator FadeInCoroutine() {
            // The fade runs from 0 up to just under 1 over FADE_TIME; e.g. at 0.1 s elapsed the
            // fade is 0.5.
            float elapsed = 0f;
            while (elapsed < FADE_TIME) {
                material.SetFloat(FADE_SHADER_ID, elapsed / FADE_TIME);

                elapsed += Time.deltaTime;
                yield return null;
            }
            // Frame steps rarely land exactly on FADE_TIME, so the final value is forced to fully
            // visible.
            material.SetFloat(FADE_SHADER_ID, 1f);
        }
    }
}
