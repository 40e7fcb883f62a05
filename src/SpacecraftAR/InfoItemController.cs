/*
 * Fills one info entry's title and content through LocalizedText in the current language, and
 * reports the height the entry needs so that InfoListController can stack entries.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    [DisallowMultipleComponent]
    public class InfoItemController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform paddingObject;

        [SerializeField]
        private LocalizedText titleField;

        [SerializeField]
        private LocalizedText contentField;

        [SerializeField]
        private GameObject dividerObject;

        public float PreferredHeight
        {
            get
            {
                // Title rect height plus the content's preferred height, minus the padding
                // object's sizeDelta.y. With 40, 120 and -20, the result is 180.
                return titleFieldText.rectTransform.rect.height + contentFieldText.preferredHeight - paddingObject.sizeDelta.y;
            }
        }

        private Text titleFieldText;

        private Text contentFieldText;

        private void Awake()
        {
            // Both Text references are cached here, so SetTitleAndContent and PreferredHeight
            // depend on Awake having run.
            titleFieldText = titleField.GetComponent<Text>();
            contentFieldText = contentField.GetComponent<Text>();
        }

        public void SetTitleAndContent(string title, string content)
        {
            LocalizationService localizationService = ServiceLocator.LocateService<LocalizationService>();
            // Falls back to English when no LocalizationService is registered.
            SystemLanguage language = localizationService ? localizationService.CurrentLanguage : SystemLanguage.English;

            titleField.UpdateText(language, title);
            contentField.UpdateText(language, content);
        }

        public void SetDividerVisibility(bool visible)
        {
            // The divider is optional; entries without one ignore this call.
            if (dividerObject)
            {
                dividerObject.SetActive(visible);
            }
        }
    }
}
