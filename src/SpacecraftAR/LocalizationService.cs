using System.Collections.Generic;
using UnityEngine;

namespace SpacecraftAR
{
    /// <summary>
    /// Localization service.  This provides a set of multi-language support
    /// services to allow our app to provided multi-lingual services.
    /// </summary>
    [CreateAssetMenu(menuName = "SpacecraftAR/Services/Localization Service")]
    public class LocalizationService : ScriptableObject, Service
    {
        ////// Serialized fields //////

        [SerializeField]
        private bool useOverrideLanguage;
        [SerializeField]
        private SystemLanguage overrideLanguage;

        [SerializeField]
        private LocalizationAssetList localizationAssets;

        ////// Service fields //////

        private readonly Dictionary<SystemLanguage, Dictionary<string, string>> localizations = new Dictionary<SystemLanguage, Dictionary<string, string>>();

        ////// Service properties //////

        public SystemLanguage CurrentLanguage
        {
            // When the override flag is set in the inspector, it takes precedence over the device
            // language.
            get { return useOverrideLanguage ? overrideLanguage : Application.systemLanguage; }
        }

        ////// Service methods //////

        public void Register()
        {
            ServiceLocator.RegisterService<LocalizationService>(this);
        }

        public void BuildLocalizationDictionary()
        {
            // Every entry must have a LanguageFile, or this throws. Several files for one language
            // merge into one dictionary, and later keys win.
            foreach (LocalizationAsset asset in localizationAssets.Items)
            {
                LocalizationFile file = JsonUtility.FromJson<LocalizationFile>(asset.LanguageFile.text);
                StoreLocalizationItems(asset.Language, file.items);
            }
        }

        public void AddLocalizationItem(SystemLanguage language, string key, string value){
            //find our DIctionary...
            var dictionary = LocalizationDictionaryForLanguage(language);

            if (Debug.isDebugBuild && dictionary.ContainsKey(key))
                Debug.LogWarning("Overwriting key '" + key + "' with a new value.");
            
            dictionary[key] = value;
        }

        private Dictionary<string, string> LocalizationDictionaryForLanguage(SystemLanguage language)
        {
            if (!localizations.ContainsKey(language))
                localizations[language] = new Dictionary<string, string>();

            return localizations[language];
        }

        private void StoreLocalizationItems(SystemLanguage language, LocalizationItem[] items)
        {
            var dictionary = LocalizationDictionaryForLanguage(language);

            foreach (var item in items)
            {
                if (Debug.isDebugBuild && dictionary.ContainsKey(item.key))
                    Debug.LogWarning("Overwriting key '" + item.key + "' with a new value.");
                
                dictionary[item.key] = item.val;
            }
        }

        /// <summary>
        /// Determines whether the localized string is defined in any localization asset
        /// used by this service.
        /// </summary>
        /// <param name="language">Target language.</param>
        /// <param name="key">Localization key.</param>
        public bool HasLocalizedText(SystemLanguage language, string key)
        {
            // localizations is readonly and initialized when declared, so this branch is not run;
            // the dictionary must be built beforehand, for example with
            // BuildLocalizationDictionary.
            if (null == localizations)
            {
                if (Debug.isDebugBuild) Debug.LogWarning("Parsing localization files on demand. Consider preparsing during a loading step.");
                BuildLocalizationDictionary();
            }

            return localizations.ContainsKey(language) && localizations[language].ContainsKey(key);
        }

        /// <summary>
        /// Determines whether the localized string is defined in any localization asset
        /// used by this service.  Uses the current language.
        /// </summary>
        /// <param name="key">Localization key.</param>
        public bool HasLocalizedText(string key)
        {
            return HasLocalizedText(CurrentLanguage, key);
        }

        /// <summary>
        /// Gets the localized text for the given key and target language.
        /// </summary>
        /// <returns>The localized text.</returns>
        /// <param name="language">Target language.</param>
        /// <param name="key">Localization key.</param>
        public string GetLocalizedText(SystemLanguage language, string key)
        {
            if (null == localizations)
            {
                if (Debug.isDebugBuild) Debug.LogWarning("Parsing localization files on demand. Consider preparsing during a loading step.");
                BuildLocalizationDictionary();
            }

            // Looking up a language creates an empty dictionary for it as a side effect.
            var dictionary = LocalizationDictionaryForLanguage(language);

            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }

            // Fallback to invariant (en-US).
            dictionary = LocalizationDictionaryForLanguage(SystemLanguage.English);

            if (dictionary.ContainsKey(key))
            {
                if (Debug.isDebugBuild) Debug.LogWarningFormat("No localization for {0} in {1}, providing English value.", key, language);
                return dictionary[key];
            }

            // Key not found.
            if (Debug.isDebugBuild) Debug.LogWarningFormat("No localization for {0} in {1} or English, providing empty value.", key, language);
            // Callers receive an empty string, not null, for keys that are missing.
            return string.Empty;
        }

        /// <summary>
        /// Gets the localized text for the given key and the current language.
        /// </summary>
        /// <returns>The localized text.</returns>
        /// <param name="key">Localization key.</param>
        public string GetLocalizedText(string key)
        {
            return GetLocalizedText(CurrentLanguage, key);
        }

        /// <summary>
        /// Internal class to accept localization data as JSON.
        /// </summary>
        [System.Serializable]
        private struct LocalizationFile
        {
            public LocalizationItem[] items;
        }

        /// <summary>
        /// Internal class to accept localization data as JSON.
        /// </summary>
        [System.Serializable]
        private struct LocalizationItem
        {
            public string key;
            /// <summary>
            /// The JSON fields must be named "key" and "val" for JsonUtility to fill them.
            /// </summary>
            public string val;
        }
    }
}
