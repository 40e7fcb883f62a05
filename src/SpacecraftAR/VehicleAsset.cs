/*
 * Holds one vehicle's model, network ID, card images and info text, filled either from inspector
 * data or at run time from files described by a parsed config entry. initializeVehicleAsset loads
 * the card and info images and an info JSON from under persistentDataPath and stores them in the
 * runtime fields. The carousel getters prefer those fields and fall back to the card data or to
 * LocalizationService keys. InfoName and InfoDetails share one parsed info struct: whichever of
 * initializeVehicleAsset or LoadVehicleInformation fills its details first wins, and later loads
 * are skipped.
 */
using UnityEngine;
using System.IO;

namespace SpacecraftAR
{

    [System.Serializable]
    public sealed class VehicleAssetList : ReorderableList<VehicleAsset> { }

    /// <summary>
    /// Vehicle asset.  This class is used to hold all relevant information about a vehicle and
    /// a way to update that information.
    /// </summary>
    [CreateAssetMenu(menuName = "SpacecraftAR/Data/Vehicle Asset")]
    public class VehicleAsset : ScriptableObject, CarouselItemData
    {
        [SerializeField]
        [Tooltip("The vehicle prefab to spawn in augmented reality.")]
        private GameObject model;

        [SerializeField]
        [Tooltip("A unique network ID to correlate shared AR vehicles.")]
        private int networkID;

        [SerializeField]
        private MenuCardData menuCardData;

        [SerializeField]
        private Sprite infoImage;

        [SerializeField]
        private LocalizationAssetList vehicleInfo;

        /// <summary>
        /// Runtime title; when null or empty, getCarouselName fetches the localized title and
        /// caches it here.
        /// </summary>
        public string _carouselName;

        public string _carouselDescription;

        /// <summary>
        /// When set, overrides the card data's background image; initializeVehicleAsset fills it
        /// from disk.
        /// </summary>
        public Sprite _carouselBackground;

        public Sprite _carouselBlurredBackground;

        /// <summary>
        /// Copied from the config entry by initializeVehicleAsset.
        /// </summary>
        public bool isIncludedInApp;

        public bool isDownloadingAssetBundleNow;


        /// <summary>
        /// Vehicle info file.   This holds the details of the vehicle info file.
        /// both the name and the details as a list of InfoItem
        /// </summary>
        private struct VehicleInfoFile
        {
            public string name;
            public InfoItem[] details;
        }

        /// <summary>
        /// Parsed info text, empty until loaded; a non-null details array marks it as loaded.
        /// </summary>
        private VehicleInfoFile info;

       

        // Getters and setters set the specific parameter value.
        public GameObject Model
        {
            get { return model; }
            set { model = value; }
        }

        public int NetworkID
        {
            get { return networkID; }
            set { networkID = value; }
        }

        // CarouselItemData implementation

        /// <summary>
        /// Vehicle name.  This returns the name of the vehicle directly from 
        /// the vehicle info file.
        /// </summary>
        public string InfoName
        {
            get
            {
                // Loads on first use; name stays null if no info asset was found.
                LoadVehicleInformation();
                return info.name;
            }
        }

        public Sprite InfoImage
        {
            get { return infoImage; }
            set { infoImage = value; }
        }
      
        /// <summary>
        /// Gets the information details.
        /// </summary>
        /// <value>The information details.</value>
        public InfoItem[] InfoDetails
        {
            get
            {
                LoadVehicleInformation();
                return info.details;
            }
        }

        /// <summary>
        /// LoadVehicleInformation is a method to load the info file.
        /// </summary>
        private void LoadVehicleInformation()
        {
            // Once details exist, the per-language assets are not read again, even if the current
            // language has changed since.
            if (info.details != null)
            {
                Debug.Log("vehicle " + name + " info.details already exists");
                return;
            }
            Debug.Log("vehicle " + name + " info.details Does Not! exists");
           
            LocalizationService localization = ServiceLocator.LocateService<LocalizationService>();
            // Uses Unity's object truth test, so a missing service falls back to English.
            SystemLanguage language = localization ? localization.CurrentLanguage : SystemLanguage.English; // Fallback
            // Tries the current language first, then English.
            LocalizationAsset asset = vehicleInfo.FindLocalizationForLanguage(language);

            if (asset == null)
                asset = vehicleInfo.FindLocalizationForLanguage(SystemLanguage.English);

            if (asset == null)
            {
                Debug.LogError("Unable to find vehicle information.");
                // Leaves info unloaded, so every later InfoName or InfoDetails read tries again
                // and logs the error again.
                return;
            }
            Debug.Log("DDD");
            info = JsonUtility.FromJson<VehicleInfoFile>(asset.LanguageFile.text);
        }
        /// <summary>
        /// Create our VehicleAsset from a parse Config File
        /// </summary>
        /// <returns>The vehicle asset.</returns>
        /// <param name="vehicle">Vehicle.</param>
        public bool initializeVehicleAsset(ParseConfigFile.Vehicle vehicle, string assetBundlePath)
        {
            Debug.Log("Creating new VehicleAsset from vehicle " + vehicle.vehicleName);
            //Backgrond Image

            Texture2D backgroundTexture = new Texture2D(100, 100);
            // Menu image path; replaced by the menuImageDL name below when no file exists at
            // assetBundlePath.
            string tempFileLocAndName = Application.persistentDataPath + "/images/" + vehicle.menuImage;

            //if we don't have the asset bundle, use the downloaded image
            if (File.Exists(assetBundlePath) == false) {
                tempFileLocAndName = Application.persistentDataPath + "/images/" + vehicle.menuImageDL;
                Debug.Log("Prefab for vehicle " + vehicle.modelName + " does not exist.  Using DL image for menu.  -- path: " + tempFileLocAndName);
            }

            Debug.Log("Does this file exist??  -- " + tempFileLocAndName);
            // A missing menu image fails before anything is stored on the asset.
            if (File.Exists(tempFileLocAndName) == false)
            {
                Debug.Log("File " + Application.persistentDataPath + "/images/" + vehicle.menuImage + " not available! ");
                return false;
            }

            Debug.Log("Loading Backgrond Image --" + tempFileLocAndName);
            // LoadImage resizes the texture to the decoded image, so the 100 by 100 size it was
            // created with is only a placeholder.
            backgroundTexture.LoadImage(File.ReadAllBytes(tempFileLocAndName));
            // Sprite over the whole loaded texture, with its pivot at the center and 100 pixels
            // per unit.
            _carouselBackground = Sprite.Create(backgroundTexture, new Rect(0.0f, 0.0f, backgroundTexture.width, backgroundTexture.height), new Vector2(0.5f, 0.5f), 100.0f);

            /**************/
            /* Blurred Image */
            /**************/
            Texture2D blurredTexture = new Texture2D(100, 100);
            // A missing image from here on returns false with the earlier sprites already stored
            // on the asset.
            if (File.Exists(Application.persistentDataPath + "/images/" + vehicle.menuImageBlurred) == false)
            {
                Debug.Log("File " + Application.persistentDataPath + "/images/" + vehicle.menuImageBlurred + " not available! ");
                // The unused texture is destroyed before returning.
                Destroy(blurredTexture);
                return false;
            }

            Debug.Log("File " + Application.persistentDataPath + "/images/" + vehicle.menuImageBlurred + " available??? ");
            blurredTexture.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/images/" + vehicle.menuImageBlurred));
            _carouselBlurredBackground = Sprite.Create(blurredTexture, new Rect(0.0f, 0.0f, blurredTexture.width, blurredTexture.height), new Vector2(0.5f, 0.5f), 100.0f);


            /**************/
            /* Info Image */
            /**************/
            Texture2D infoTexture = new Texture2D(100, 100);
            if (File.Exists(Application.persistentDataPath + "/images/" + vehicle.infoImage) == false)
            {
                Debug.Log("File " + Application.persistentDataPath + "/images/" + vehicle.infoImage + " not available! ");
                Destroy(infoTexture);
                return false;
            }

            Debug.Log("File " + Application.persistentDataPath + "/images/" + vehicle.infoImage + " available??? ");
            infoTexture.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/images/" + vehicle.infoImage));
            infoImage = Sprite.Create(infoTexture, new Rect(0.0f, 0.0f, infoTexture.width, infoTexture.height), new Vector2(0.5f, 0.5f), 100.0f);


            /**************/
            /* Info File  */
            /**************/
            string fileName = Application.persistentDataPath + "/infoFiles/" + vehicle.infoDescription;

            /* we need to determine the correct language */
            LocalizationService localizationService = ServiceLocator.LocateService<LocalizationService>();
            SystemLanguage language = localizationService ? localizationService.CurrentLanguage : SystemLanguage.English; // Fallback
   
            // Both Chinese variants read the _sch file and every other language reads the _en one;
            // an infoDescription of x becomes infoFiles/x_en.json for English.
            if (language == SystemLanguage.ChineseSimplified || language == SystemLanguage.ChineseTraditional)
            {
                fileName = fileName + "_sch.json";
            }else{
                fileName = fileName + "_en.json";
            }

            Debug.Log("Loading Info File from " + fileName);
            // A missing info file does not fail the call; info keeps what it held, and
            // LoadVehicleInformation may still fill it later from the inspector assets.
            if (File.Exists(fileName) == false)
            {
                Debug.Log("InfoFile not found!");
            }
            else
            {
                string tempText = File.ReadAllText(fileName);

                Debug.Log("infoText: " + tempText);
                // Once these details are set, InfoName and InfoDetails use them instead of the
                // per-language assets.
                info = JsonUtility.FromJson<VehicleInfoFile>(tempText);
                Debug.Log(info.ToString());
            }

            //networkId
            networkID = vehicle.NetworkId;

            //set localized name
            setCarouselName(vehicle.vehicleName);

            //set the non localized stuff
            this._carouselDescription = vehicle.caption;
            this.isIncludedInApp = vehicle.isIncludedInApp;
            Debug.Log("Current Language: " + language);   

            if(this._carouselName != null)
            {
                Debug.Log("CarouselName: Is Not Null -- " + this._carouselName);

            }else{
                Debug.Log("CarouselName: == NULL!!!");
            }

            // True means all three images loaded; the info file is optional.
            return true;
        }

        public string getCarouselName()
        {
            // LocalizationService returns an empty string for an unknown key, so in that case
            // nothing useful is cached and the lookup repeats on each call. A cached title does
            // not follow later language changes.
            if (_carouselName == null || _carouselName.Equals(string.Empty))
            {
                string name = ServiceLocator.LocateService<LocalizationService>().GetLocalizedText(string.Format("CARD_TITLE_{0}", menuCardData.LocalizationKey));
                return (_carouselName = name);
            } else {
                return _carouselName;
            }
        }

        /// <summary>
        /// Sets the carousel title.  This is used when we load our games vehicles from config
        /// </summary>
        /// <param name="value"></param>
        public void setCarouselName(string value){
            this._carouselName = value;
        }

        public string getCarouselDescription()
        {
            if (_carouselDescription == null || _carouselDescription.Equals(string.Empty))
            {
                // Calls getCarouselName for the log text, which may itself fetch and cache the
                // title.
                Debug.Log("Localized description for " + getCarouselName() + " : " + ServiceLocator.LocateService<LocalizationService>().GetLocalizedText(string.Format("CARD_SUBTITLE_{0}", menuCardData.LocalizationKey)));
                // Same lookup as the title, with the CARD_SUBTITLE_ key.
                return (_carouselDescription = ServiceLocator.LocateService<LocalizationService>().GetLocalizedText(string.Format("CARD_SUBTITLE_{0}", menuCardData.LocalizationKey)));
            }
            else
            {
                return _carouselDescription;
            }
        }

        public void setCarouselDescription(string value){
            this._carouselDescription = value;
        }


        public string CarouselName
        {
            get { 
                // The property delegates to the get and set methods, so both routes share the same
                // caching.
                return getCarouselName();
            }
            set{
                setCarouselName(value);
            }
        }

        public string CarouselDescription
        {
            get{
                return getCarouselDescription();
            }
            set{
                setCarouselDescription(value);
            }
        }


        public Sprite CarouselBackground
        {
            get { 
                // Unity's null check also treats a destroyed sprite as absent, so the getter falls
                // back to the card data.
                if(this._carouselBackground != null)
                {
                    return _carouselBackground;
                }
                
                return menuCardData.BackgroundImage; 
            }
            set { 
                this._carouselBackground = value; 
            }
        }

        public Sprite CarouselBlurredBackground
        {
            // Same rule as CarouselBackground, for the blurred image.
            get{
                if(this._carouselBlurredBackground != null)
                {
                    return _carouselBlurredBackground;
                }

                return menuCardData.BlurredBackgroundImage; 
            }
            set { 
                this._carouselBlurredBackground = value; 
            }
        }
    
    }//End VehicleAsset class
    
}
