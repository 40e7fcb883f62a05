/*
 * Sets a Text's content from a localization key at Start or through UpdateText. It first updates
 * any LocalizedFont on the same object, and for Chinese languages rewraps the text with
 * ChineseTextWrapping when the Text wraps horizontally.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    public class LocalizedText : MonoBehaviour
    {
        [SerializeField]
        private string key;

        /// <summary>
        /// When false, Start does no key lookup, and the text changes only through UpdateText.
        /// </summary>
        [SerializeField]
        private bool useLocalizationKey = true;

        private Text target;

        private LocalizedFont localizedFont;

        private void Awake()
        {
            target = GetComponent<Text>();

            if (target == null)
            {
                Debug.LogError("Unable to find a Text component.");

                enabled = false;
            }

            // Get optional localized font instance
            localizedFont = GetComponent<LocalizedFont>();
        }

        private void Start()
        {
            if (useLocalizationKey)
            {
                LookupLocalizationKey();
            }
        }

        /// <summary>
        /// Does nothing when the key is empty, when no service is registered, or when the service
        /// has no text for the key; the Text keeps its current content.
        /// </summary>
        private void LookupLocalizationKey()
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            LocalizationService localizationService = ServiceLocator.LocateService<LocalizationService>();

            if (localizationService && localizationService.HasLocalizedText(key))
            {
                UpdateText(localizationService.CurrentLanguage, localizationService.GetLocalizedText(key));
            }
        }

        public void UpdateText(SystemLanguage language, string text)
        {
            // Update font if applicable
            if (localizedFont)
            {
                localizedFont.UpdateFont();
            }

            // Update text accordingly
            if (language == SystemLanguage.ChineseSimplified || language == SystemLanguage.ChineseTraditional)
            {
                HandleChineseLocalization(text);
            }
            else
            {
                target.text = text;
            }
        }

        /// <summary>
        /// Only wrapping Text is rewrapped, using its rect width, its font settings and an optional
        /// ChineseTextKerning on the same object. With any other overflow mode, the text is
        /// assigned as given.
        /// </summary>
        private void HandleChineseLocalization(string text)
        {
            if (target.horizontalOverflow == HorizontalWrapMode.Wrap)
            {
                ChineseTextKerning chineseTextKerning = GetComponent<ChineseTextKerning>();
                target.text = ChineseTextWrapping.WrapText(target.rectTransform.rect.width, target.font, target.fontSize, target.fontStyle, text, chineseTextKerning);
            }
            else
            {
                target.text = text;
            }
        }
    }
}
