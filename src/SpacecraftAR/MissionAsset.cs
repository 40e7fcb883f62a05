/*
 * Mission data shown as a carousel card. The title and subtitle are stored in and read from the
 * LocalizationService under keys built from the card's localization key, the images come from the
 * card data, and Vehicles exposes the vehicle list.
 */
using UnityEngine;

namespace SpacecraftAR
{
    [System.Serializable]
    public sealed class MissionAssetList : ReorderableList<MissionAsset> { }

    [CreateAssetMenu(menuName = "SpacecraftAR/Data/Mission Asset")]
    public class MissionAsset : ScriptableObject, CarouselItemData
    {
        [SerializeField]
        private MenuCardData menuCardData;

        [SerializeField]
        public VehicleAssetList vehicles;

        public VehicleAsset[] Vehicles
        {
            get { return vehicles.Items; }
        }

        // CarouselItemData implementation

        public string CarouselName
        {
            get
            {
                // The key is CARD_TITLE_ followed by the card's key; the service falls back to
                // English and then to an empty string.
                string name = ServiceLocator.LocateService<LocalizationService>().GetLocalizedText(string.Format("CARD_TITLE_{0}", menuCardData.LocalizationKey));
                // Each read also renames this asset's Unity object to the localized title,
                // including an empty title.
                this.name = name;
                return name;
            }
            set
            {
                // Stores the text the getter reads, for the current language.
                ServiceLocator.LocateService<LocalizationService>().AddLocalizationItem(ServiceLocator.LocateService<LocalizationService>().CurrentLanguage, string.Format("CARD_TITLE_{0}", menuCardData.LocalizationKey), value);
            }
        }

        public string CarouselDescription
        {
            get
            {
                return ServiceLocator.LocateService<LocalizationService>().GetLocalizedText(string.Format("CARD_SUBTITLE_{0}", menuCardData.LocalizationKey));
            }
            set
            {
                // Writes under the CARD_SUBTITLE_ key for whatever language is current at the time
                // of the call.
                ServiceLocator.LocateService<LocalizationService>().AddLocalizationItem(ServiceLocator.LocateService<LocalizationService>().CurrentLanguage, string.Format("CARD_SUBTITLE_{0}", menuCardData.LocalizationKey), value);
            }
        }

        public Sprite CarouselBackground
        {
            get { return menuCardData.BackgroundImage; }
            set { menuCardData.BackgroundImage = value; }
        }

        public Sprite CarouselBlurredBackground
        {
            get { return menuCardData.BlurredBackgroundImage; }
            set { menuCardData.BlurredBackgroundImage = value; }
        }

    }//end MissionAsset class
}
