/*
 * Keeps the AspectRatioFitter's ratio equal to the width over height of the sprite texture of an
 * Image. It updates on enable and every Update, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    [ExecuteInEditMode]
    public class ImageAspectRatioFitter : AspectRatioFitter
    {
        [SerializeField]
        private Image image;

        public bool HasValidAspectRatio
        {
            get
            {
                // True only when an Image, its sprite and the sprite's texture are all present.
                return image && image.sprite && image.sprite.texture;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            UpdateAspectRatio();
        }

        protected override void Update()
        {
            UpdateAspectRatio();
        }

        private void UpdateAspectRatio()
        {
            if (HasValidAspectRatio)
            {
                Texture2D texture = image.sprite.texture;

                // The float cast avoids integer division; 1920×1080 gives 1.777 instead of 1.
                aspectRatio = (float)texture.width / texture.height;
            }
            else
            {
                // Falls back to an Image on the same object for the next update and uses a square
                // ratio meanwhile.
                image = GetComponent<Image>();

                aspectRatio = 1;
            }
        }
    }
}
