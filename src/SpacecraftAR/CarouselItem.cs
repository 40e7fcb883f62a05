/*
 * Displays one carousel entry, with its background image, name, 1-based position, total count and
 * description. It also offsets its text block sideways for the parallax effect that Carousel
 * drives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    [DisallowMultipleComponent]
    public class CarouselItem : MonoBehaviour
    {
        [SerializeField]
        private RectTransform textRoot;

        [SerializeField]
        private RawImage imageField;

        [SerializeField]
        private Text nameField;

        [SerializeField]
        private Text indexField;

        [SerializeField]
        private Text countField;

        [SerializeField]
        private Text descriptionField;

        public RectTransform RectTransform { get; private set; }

        private Vector2 textOriginalPosition;

        private void Awake()
        {
            RectTransform = (RectTransform)transform;

            // Stored once so that UpdateParallax places the text relative to this position, and
            // repeated calls do not add up.
            textOriginalPosition = textRoot.anchoredPosition;
        }

        public void UseCarouselData(int index, int count, CarouselItemData data)
        {
            imageField.texture = data.CarouselBackground.texture;

            nameField.text = data.CarouselName;

            indexField.text = (index + 1).ToString();
            countField.text = count.ToString();

            descriptionField.text = data.CarouselDescription;
        }

        /// <summary>
        /// The distance replaces any previous offset; passing 0 restores the original text
        /// position.
        /// </summary>
        public void UpdateParallax(float distance)
        {
            textRoot.anchoredPosition = textOriginalPosition + new Vector2(distance, 0);
        }
    }
}
