/*
 * Swaps a Text's font based on the current language from LocalizationService. It uses a configured
 * list of language and font pairs and falls back to the font the Text had at Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    public class LocalizedFont : MonoBehaviour
    {
        [SerializeField]
        private LocalizationFontList fonts;

        private Text target;

        private Font originalFont;

        /// <summary>
        /// Records the language whose font is applied, so that UpdateFont can skip work when that
        /// language has not changed.
        /// </summary>
        private LocalizationFontAsset activeFontAsset;

        [Serializable]
        private sealed class LocalizationFontList : ReorderableList<LocalizationFontAsset> { }

        [Serializable]
        public struct LocalizationFontAsset
        {
            public SystemLanguage Language;

            public Font Font;
        }

        /// <summary>
        /// Disables itself when there is no Text to control. Otherwise it stores the starting font
        /// as the fallback.
        /// </summary>
        private void Awake()
        {
            target = GetComponent<Text>();

            if (target == null)
            {
                Debug.LogError("Unable to find a Text component.");

                enabled = false;
            }
            else
            {
                originalFont = target.font;
            }

            // Invalidate active font asset
            activeFontAsset = new LocalizationFontAsset
            {
                Language = SystemLanguage.Unknown
            };
        }

        private void OnEnable()
        {
            UpdateFont();
        }

        /// <summary>
        /// Language comes from LocalizationService, or English when none is registered; the first
        /// list entry for that language wins.
        /// </summary>
        public void UpdateFont()
        {
            // Locate the localization service
            LocalizationService localizationService = ServiceLocator.LocateService<LocalizationService>();
            SystemLanguage language = localizationService ? localizationService.CurrentLanguage : SystemLanguage.English;

            if (activeFontAsset.Language == language)
            {
                return;
            }

            foreach (LocalizationFontAsset fontAsset in fonts.Items)
            {
                if (fontAsset.Language != language)
                {
                    continue;
                }

                activeFontAsset = fontAsset;
                target.font = fontAsset.Font;

                return;
            }

            // No entry for this language: restore the Awake font, which is then the active one, so
            // a later switch back to a listed language reapplies its font.
            activeFontAsset = new LocalizationFontAsset { Language = language, Font = originalFont };
            target.font = originalFont;
        }
    }
}
