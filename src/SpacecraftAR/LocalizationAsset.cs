/*
 * Pairs a language with its text asset; FindLocalizationForLanguage scans the list in order and
 * returns the first entry for that language, or null when none matches.
 */
using UnityEngine;

namespace SpacecraftAR
{
    [System.Serializable]
    public sealed class LocalizationAsset
    {
        public SystemLanguage Language;
        public TextAsset LanguageFile;
    }

    [System.Serializable]
    public sealed class LocalizationAssetList : ReorderableList<LocalizationAsset>
    {
        public LocalizationAsset FindLocalizationForLanguage(SystemLanguage language)
        {
            LocalizationAsset[] assets = Items;

            for (int i = 0; i < assets.Length; i++)
            {
                if (assets[i].Language == language)
                    return assets[i];
            }

            return null;
        }

    }//end LocalizationAssetList class
}
