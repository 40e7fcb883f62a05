/*
 * Loads the localized application-info JSON for the current language, falling back to English when
 * no service or matching asset is found, and hands its items to the info list.
 */
using UnityEngine;

namespace SpacecraftAR
{
    [RequireComponent(typeof(NavigationViewController))]
    [DisallowMultipleComponent]
    public class InfoViewController : MonoBehaviour
    {
        [SerializeField] private InfoListController applicationInfoController;

        [SerializeField] private LocalizationAssetList applicationInfo;

        [System.Serializable] private struct ApplicationInfoFile { public InfoItem[] items; }

        void Start()
        {
            var localization = ServiceLocator.LocateService<LocalizationService>();
            var language = localization ? localization.CurrentLanguage : SystemLanguage.English;
            
            var localizationAsset = applicationInfo.FindLocalizationForLanguage(language);

            if (localizationAsset == null)
            {
                localizationAsset = applicationInfo.FindLocalizationForLanguage(SystemLanguage.English);
            }
            
            // The text must be JSON with an items array of InfoItem. JsonUtility cannot parse a
            // top-level array, so the items are read through the serializable wrapper struct.
            var payload = JsonUtility.FromJson<ApplicationInfoFile>(localizationAsset.LanguageFile.text).items;
            
            applicationInfoController.SetInfoItems(payload);
        }
    }
}
