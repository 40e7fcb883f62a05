/*
 * Crops a RawImage's UV rect so its texture fills the RectTransform without stretching, then zooms
 * further in around the pivot. UpdateUVRect computes the crop from the two aspect ratios, and
 * ApplyUVRect scales it by zoom. Start and the Zoom setter both run the whole calculation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR {
    /// <summary>
    /// Zooms in and crops the RawImage component to fill its container without stretching.
    /// </summary>
    [ExecuteInEditMode]
    public class RawImageCropZoom : MonoBehaviour {
        private RawImage image;
        private Rect uvrect;

        [SerializeField]
        private float zoom = 1.0f;

        public float Zoom {
            get { return zoom; }
            set { zoom = value; UpdateUVRect(); }
        }

        private void Start() {
            UpdateUVRect();
        }

        public void UpdateUVRect() {
            if (image == null) {
                image = GetComponent<RawImage>();
            }

            Texture texture = image.texture;
            if (texture == null) {
                return;
            }

            Rect rect = ((RectTransform)transform).rect;
            float rectRatio = rect.height / rect.width;
            float textureRatio = (float)texture.height / texture.width;

            uvrect.Set(0.0f, 0.0f, 1.0f, 1.0f);
            // For example, a 100x200 rect (ratio 2) with a 200x200 texture (ratio 1) gives a width
            // of 0.5: half the texture width at full height.
            if (rectRatio > textureRatio) {
                uvrect.width = textureRatio / rectRatio;
            } else {
                uvrect.height = rectRatio / textureRatio;
            }
            ApplyUVRect();
        }

        private void ApplyUVRect() {
            // A zoom below 1 is clamped to 1.
            zoom = Mathf.Max(1f, zoom);

            var uvWidth = uvrect.width / zoom;
            var uvHeight = uvrect.height / zoom;

            RectTransform trans = (RectTransform)transform;
            Vector2 pivot = trans.pivot;

            // The unused UV space is split by the pivot. A pivot of 0.5 with a width of 0.25 gives
            // x = 0.375, which centres the crop.
            var uvX = (1f - uvWidth) * pivot.x;
            var uvY = (1f - uvHeight) * pivot.y;

            image.uvRect = new Rect(uvX, uvY, uvWidth, uvHeight);
        }
    }
}
