/*
 * Loads the app's vehicle list from a JSON config and manages the files it points to. Start sets
 * the platform folder name and loads or saves a persistent user GUID. It then starts a chain of
 * coroutines: downloadConfigFromServer fetches the config, loadJson reads the saved copy, and
 * ParseVehicles fills the vehicles array and the two dictionaries. While parsing, each vehicle not
 * shipped with the app gets its menu images and info files fetched, an outdated bundle is deleted,
 * and a bundle already on disk is registered with VehicleDatabase. The lookup methods and
 * downloadModelAssetBundle read the shared vehicles array, so they depend on parsing having run.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
  public class ParseConfigFile : MonoBehaviour
  {
    /// <summary>
    /// Parsed config root; ParseVehicles reads each of its elements as one vehicle entry.
    /// </summary>
    JSONObject json;

    /// <summary>
    /// Replaced in Start by the GUID stored on disk, if there is one, and sent to the server as the
    /// uid query value.
    /// </summary>
    public System.Guid userId;
    private const string serverURL = "https://vehicles.example/server/SCAR";

    /// <summary>
    /// Folder level in every asset bundle path, both on the server and in persistent storage,
    /// between assetBundles and the platform folder.
    /// </summary>
    public const string unityVersion = "unity2018_f2";
    /// <summary>
    /// Platform folder in bundle paths and the suffix of the per-platform date key in the config.
    /// Start switches it to iOS on iPhone, which must happen before the config is parsed.
    /// </summary>
    public string platformABDidectoryName = "android";

    /// <summary>
    /// Filled by ParseVehicles with one element per config entry, in file order. It is null until
    /// then, so the lookup methods throw if called earlier.
    /// </summary>
    public Vehicle[] vehicles;

    public struct Mission
    {
      public string missionName;
      public string mission_image;
      public string mission_caption;
      public Vehicle[] vehicles;
    }

    /// <summary>
    /// A value type, so the getters return copies and changing a returned Vehicle does not change
    /// the array. Code that must keep a flag writes to vehicles[i] directly.
    /// </summary>
    public struct Vehicle
    {
      public string vehicleName;
      public string missionName;
      public string mission_image;
      public string mission_caption;

      public string caption;
      public string menuImage;
      public string menuImageDL;
      public string menuImageBlurred;
      public string infoImage;
      public string infoDescription;
      public float directionLightIntensity;
      public float environmentLightIntensity;
      public string modelName;
      public string modelFullSizeOffset;

      /// <summary>
      /// Read from the key file_created_date_ plus the platform folder name and expected as
      /// yyyy-MM-dd. A cached bundle created before this date is deleted by vehicleUpdateCheck.
      /// </summary>
      public string updatedDate;
      public string ModelDownloadFilesize;
      /// <summary>
      /// Computed rather than read from the config: CheckForBundle sets it from whether the bundle
      /// file exists.
      /// </summary>
      public bool isDownloaded;

      /// <summary>
      /// True when the name matches an entry in includedVehicles, ignoring case. Such vehicles skip
      /// image downloads, bundle checks and deletion.
      /// </summary>
      public bool isIncludedInApp;

      /// <summary>
      /// Read from the config's NetworkViewID key with int.Parse.
      /// </summary>
      public int NetworkId;
    }

    /// <summary>
    /// Keyed by the exact vehicleName; Add throws on a duplicate name.
    /// </summary>
    public Dictionary<String, Vehicle> vehicleDictionary;
    /// <summary>
    /// Number of vehicles per missionName; for example, two entries that share one mission give a
    /// count of 2.
    /// </summary>
    public Dictionary<String, int> vehiclesPerMission;


    // List of vehicles that are always included with the app to save bandwidth
    static string[] includedVehicles = { "SMAP", "Curiosity", "InSight", "Cassini", "Voyager", "DELTA II HEAVY", "70-meter DSN ANTENNA"};
    /// <summary>
    /// Found by name in Start; downloadModelAssetBundle walks its hierarchy to reach the selected
    /// carousel slide.
    /// </summary>
    private GameObject menuCanvasInstance = null;
    
    /// <summary>
    /// Set once the Resources copy is in use, so a parse failure of that copy stops there instead
    /// of falling back to the same copy again.
    /// </summary>
    public bool isPublicConfigFile = false;
    // Use this for initialization
    void Start()
    {
      // The platform name is fixed first because the config's date key and all bundle paths depend
      // on it.
      if(Application.platform == RuntimePlatform.IPhonePlayer)
      {
        platformABDidectoryName = "iOS";
      }
      // A fresh GUID is made before checkForUserId runs. That method either overwrites it with the
      // stored GUID or, on first launch, writes this one to disk.
      userId = System.Guid.NewGuid();
      Debug.Log("userId: " + userId);
      checkForUserId();

      Debug.Log("ParseConfigFile: Start()");
      // The name keeps its leading slash. It is appended both to the server URL and to the
      // persistent path when the file is saved.
      StartCoroutine(downloadConfigFromServer("/SCARConfig.json"));
      menuCanvasInstance = GameObject.Find("MenuCanvas");
    }

    // Update is called once per frame
    void Update()
    {
    }

    public Vehicle[] getVehicles()
    {
      return vehicles;
    }

    /// <summary>
    /// Case-insensitive linear search by vehicleName, with a null name treated as empty. With no
    /// match it returns a default Vehicle named NotFound, so callers test that name rather than
    /// null.
    /// </summary>
    public Vehicle getVehicle(string vehicleName)
    {
      if (vehicleName == null) vehicleName = string.Empty;
      Debug.Log("getVehicle -- vehicleName: " + vehicleName);
      for (int i = 0; i < vehicles.Length; i++)
      {
        Debug.Log("vehicleName: " + vehicleName + "  --  vehicles[i].vehicleName: " + vehicles[i].vehicleName);
        if (vehicles[i].vehicleName.ToLower().Equals(vehicleName.ToLower()))
        {
          return vehicles[i];
        }
      }
      Debug.Log("Vehicle Not Found!!!");
      
      Vehicle fakeVehicle = new Vehicle();
      fakeVehicle.vehicleName = "NotFound";
      return fakeVehicle;
    }

    /// <summary>
    /// Appends the user GUID as a uid query value; for example, /SCARConfig.json becomes
    /// /SCARConfig.json?uid= followed by the GUID text.
    /// </summary>
    private string addUIDToPath(string inPath)
    {
      return "" + inPath + "?uid="  + userId;
    }

    /// <summary>
    /// Guards file writes whose names come from config values. Both paths are resolved to absolute
    /// form, and the folder gets exactly one trailing separator, so a sibling such as images2 does
    /// not count as inside images. Example: folder P/images/ and path P/images/../UID resolve to
    /// P/images/ and P/UID, so the result is false. Any exception while resolving also yields
    /// false.
    /// </summary>
    private static bool isPathInsideFolder(string folder, string path)
    {
      try
      {
        string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        // The ordinal comparison is case-sensitive, so a path that differs only in letter case is
        // rejected.
        return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Scans every vehicle without stopping, so when several share an id the last one wins. With no
    /// match it returns a default Vehicle with null names and NetworkId 0.
    /// </summary>
    public Vehicle getVehicleByNetworkID(int idNumber)
    {
      Debug.Log("getVehicleByNetworkID : " + idNumber);
      Vehicle returnVehicle = new Vehicle();

      foreach(Vehicle v in vehicles)
      {
        Debug.Log("v.vehicleName: " + v.vehicleName + " v.networkId: " + v.NetworkId);
        if(v.NetworkId == idNumber)
        {
          returnVehicle = v;
        }
      }

      return returnVehicle;
    }

    /// <summary>
    /// Keeps the user id the same across launches. It reads the GUID bytes from the UID file in
    /// persistent storage or, on first launch, writes the GUID that Start just generated. The Guid
    /// constructor throws unless the file holds exactly 16 bytes.
    /// </summary>
    private void checkForUserId()
    {
      string uidPath = Application.persistentDataPath + "/UID";
      
      if (!Directory.Exists(Application.persistentDataPath))
      {
        Directory.CreateDirectory(Application.persistentDataPath);
      }

      if(File.Exists(uidPath))
      {
        Debug.Log("Readign Bytes from " + uidPath);
        byte[] readData = File.ReadAllBytes(uidPath);
        userId = new System.Guid(readData);
        Debug.Log("userId: " + userId);
      }
      else
      {
        Debug.Log("Writing Bytes to " + uidPath);
        File.WriteAllBytes(uidPath, userId.ToByteArray());
      }
    }

    /// <summary>
    /// Tries three sources in order: the server with the uid, then the last saved copy through a
    /// file URL, then the Resources copy through parseLocalConfigFile. Whichever of the first two
    /// succeeds is written back to persistent storage, so the cached copy is rewritten even when it
    /// was the source. Progress is polled every tenth of a second.
    /// </summary>
    IEnumerator downloadConfigFromServer(string url)
    {
      string downloadURL = addUIDToPath(url);
      WWW configWWW = new WWW(serverURL + downloadURL);
      while (!configWWW.isDone)
      {
        Debug.Log("configWWW(" + configWWW.url + ") -- " + configWWW.progress + " % complete");
        yield return new WaitForSeconds(.1f);
      }

      if (configWWW.error != null)
      {
        Debug.Log("Error loading config file from server: " + configWWW.error + "  " + "\nTry saved config file");
        configWWW = new WWW("file://" + Application.persistentDataPath + "/" + url);
        // This wait also stops on an error, so a missing cache file ends it at once.
        while (!configWWW.isDone && configWWW.error == null)
        {
          Debug.Log("configWWW(" + configWWW.url + ") -- " + configWWW.progress + " % complete");
          yield return new WaitForSeconds(.1f);
        }

        if (configWWW.error != null)
        {
          Debug.Log("Error loading config file from server: " + configWWW.error + "  " + "\nTry saved config file");
          parseLocalConfigFile();
          yield break;
        }
      }

      File.WriteAllText(Application.persistentDataPath + "/" + url, configWWW.text);
      Debug.Log("downloadConfigFromServer -- " + "\n\n" + configWWW.text);

      // Parsing starts only after the file is written, because loadJson reads the persistent copy
      // rather than the downloaded text.
      StartCoroutine(loadJson(url));


    }

    /// <summary>
    /// Reads the config from persistent storage, first seeding it from StreamingAssets when no copy
    /// exists yet, then hands the text to ParseVehicles.
    /// </summary>
    IEnumerator loadJson(string path)
    {
      string fullPath = Application.persistentDataPath + "/" + path;
      Debug.Log("fullPath: " + fullPath);
      Debug.Log("path: " + path);

      if (!Directory.Exists(Application.persistentDataPath))
      {
        Directory.CreateDirectory(Application.persistentDataPath);
      }

      if (!File.Exists(fullPath))
      {
        Debug.Log("Application.streamingAssetsPath + JSON file: " + Application.streamingAssetsPath + "/" + path);
        WWW configWWW = new WWW(Application.streamingAssetsPath + "/" + path);
        while (!configWWW.isDone)
        {
          Debug.Log("configWWW " + configWWW.progress + " % complete");
          yield return configWWW;
          File.WriteAllText(Application.persistentDataPath + "/" + path, configWWW.text);
        }
      }

      string SCARConfigJson = File.ReadAllText(Application.persistentDataPath + "/" + path);
      Debug.Log("Json Config File: \n\n" + SCARConfigJson);

      StartCoroutine(ParseVehicles(SCARConfigJson));
      yield return false;
    }

    /// <summary>
    /// Deletes a cached bundle that is older than the config's date. The file's creation time is
    /// compared with updatedDate at midnight, and an earlier file is removed so it reads as not
    /// downloaded. Example: a bundle created the day before updatedDate compares below zero and is
    /// deleted, while one created later on that same day is kept. A missing bundle or an
    /// unparseable date changes nothing.
    /// </summary>
    void vehicleUpdateCheck(Vehicle vehicle)
    {
      Debug.Log("vehicleUpdateCheck for " + vehicle.vehicleName);
      // Don't download the assetBundle if it's included with the app
      if (vehicle.isIncludedInApp) return;

      DateTime downloadFileLastModifiedDate;
      string abPath = Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + vehicle.modelName.ToLower() + ".unity3d";

      Debug.Log("Testing date for vehicle " + vehicle.vehicleName + "  --model created date: " + vehicle.updatedDate + "  --AssetBundlePath: " + abPath);
      if (!File.Exists(abPath)) return;

      //Testdate: 2017-12-01
      if (!DateTime.TryParseExact(vehicle.updatedDate, "yyyy-MM-dd", new CultureInfo("en-US"), DateTimeStyles.None, out downloadFileLastModifiedDate))
      {
        Debug.Log("Date did not parse correctly.  Do nothing");
        return;
      }
      else
      {
        Debug.Log("************  SC: " + vehicle.vehicleName + " -- Download Date found:" + vehicle.updatedDate + "  -- AB Creation Date: " + File.GetCreationTime(abPath) + "  -- DateTime.Compare Result: " + DateTime.Compare(File.GetCreationTime(abPath), downloadFileLastModifiedDate));

        if(DateTime.Compare(File.GetCreationTime(abPath), downloadFileLastModifiedDate) < 0)
        {
          File.Delete(abPath);
        }
      }

    }

    /// <summary>
    /// Last source for the config: the copy bundled in Resources. The flag is set before the null
    /// check, so later parse failures never retry this source.
    /// </summary>
    private void parseLocalConfigFile()
    {
      TextAsset localAsset = Resources.Load("SCARConfig") as TextAsset;
      isPublicConfigFile = true;

      if (localAsset == null)
      {
        Debug.Log("Resources.Load(\"SCARConfig\") returned null");
        return;
      }
      Debug.Log("Download Config file failed.  Using local config file for this session " + localAsset);
      StartCoroutine(ParseVehicles(localAsset.ToString()));
    }

    // Coroutine to parse the vehicle elements from the config file
    IEnumerator ParseVehicles(String configTextFile)
    {
      try
      {
        json = new JSONObject(configTextFile, -2, false, true);
        // Each element of the parsed root becomes one vehicle, and the array is sized before any
        // field is read.
        vehicles = new Vehicle[json.Count];

        for (int i = 0; i < json.Count; i++)
        {
          // Any exception while reading an entry, such as a number that fails to parse, goes to
          // the catch below and aborts the whole parse.
          vehicles[i].missionName = json[i].GetField("missionName").str;
          vehicles[i].mission_image = json[i].GetField("mission_image").str;
          vehicles[i].mission_caption = json[i].GetField("mission_caption").str;
          vehicles[i].vehicleName = json[i].GetField("vehicleName").str;
          vehicles[i].caption = json[i].GetField("caption").str;
          vehicles[i].menuImage = json[i].GetField("menuImage").str;
          vehicles[i].menuImageDL = json[i].GetField("menuImageDL").str;
          vehicles[i].menuImageBlurred = json[i].GetField("menuImageBlurred").str;
          vehicles[i].infoImage = json[i].GetField("infoImage").str;
          vehicles[i].infoDescription = json[i].GetField("infoDescription").str;
          // The config writes decimals with a dot, whatever the device's culture.
          vehicles[i].directionLightIntensity = float.Parse(json[i].GetField("directionLightIntensity").str, CultureInfo.InvariantCulture);
          vehicles[i].environmentLightIntensity = float.Parse(json[i].GetField("environmentLightIntensity").str, CultureInfo.InvariantCulture);
          vehicles[i].modelName = json[i].GetField("modelName").str;
          vehicles[i].modelFullSizeOffset = json[i].GetField("modelFullSizeOffset").str;
          vehicles[i].ModelDownloadFilesize = json[i].GetField("ModelDownloadFilesize").str;
          vehicles[i].NetworkId = int.Parse(json[i].GetField("NetworkViewID").str);
          // The date key depends on the platform, for example file_created_date_android or
          // file_created_date_iOS.
          vehicles[i].updatedDate = json[i].GetField("file_created_date_" + platformABDidectoryName).str;
        }
      }
      catch (Exception e)
      {
        Debug.Log("Config file failed parse on entry -- " + e);

        // A server or cached config that fails to parse falls back to the Resources copy; a
        // failure of that copy stops here.
        if (!isPublicConfigFile)
        {
          Debug.Log("Faild to parse config file from server!  Using local config file");
          parseLocalConfigFile();
        }
        
        yield break;
      }
      
      Debug.Log("Vehicles parsed from config file.");

      vehicleDictionary = new Dictionary<String, Vehicle>();
      vehiclesPerMission = new Dictionary<String, int>();

      for (int i = 0; i < vehicles.Length; i++)
      {
        // Add throws on a duplicate vehicleName. This code runs outside the try, so such an
        // exception ends the coroutine.
        vehicleDictionary.Add(vehicles[i].vehicleName, vehicles[i]);

        //Hack in names of missions for application
        if (vehiclesPerMission.ContainsKey(vehicles[i].missionName))
        {
          // The first vehicle of a mission adds an entry of 1, and each later one increments it.
          int count = vehiclesPerMission[vehicles[i].missionName];
          vehiclesPerMission[vehicles[i].missionName] = count + 1;
        }
        else
        {
          vehiclesPerMission.Add(vehicles[i].missionName, 1);
        }

        //Need to indicate if the vehicle is to be included with the app.
        //Fow now we have developed a set of "Preloaded" Vehicles
        bool foundMatch = false;
        // Both flags are reset before each name is compared. A vehicle that matches no name ends
        // with both false; on a match the loop breaks with isIncludedInApp true.
        foreach (string includedVehicle in includedVehicles)
        {
          // Added to fix "Error updating vehicle: Can't modify a ScriptableObject."
          vehicles[i].isIncludedInApp = false;
          vehicles[i].isDownloaded = false;
          if (vehicles[i].vehicleName.ToLower().Equals(includedVehicle.ToLower()))
          {
            foundMatch = true;
            vehicles[i].isIncludedInApp = true;
            Debug.Log(" Vehicle " + vehicles[i].vehicleName + " isIncluded: " + vehicles[i].isIncludedInApp);
            break;
          }
        }

        if(!foundMatch)
        {
          // Only vehicles not shipped with the app check for a saved bundle and fetch their menu
          // images and info files.
          vehicles[i].isDownloaded = CheckForBundle(vehicles[i].modelName.ToLower());
          //Vehicle Menu Resources downloaded at this time
          downloadVehicleMenuItems(i);
        }

        // Runs after the include flag is set on vehicles[i], because it receives a copy and
        // returns early for included vehicles.
        vehicleUpdateCheck(vehicles[i]);

        // A bundle saved in an earlier launch is added to VehicleDatabase, as a download does.
        if (!foundMatch && CheckForBundle(vehicles[i].modelName.ToLower()) && ServiceLocator.LocateService<VehicleDatabase>() != null)
        {
          // The condition calls CheckForBundle again because vehicleUpdateCheck may just have
          // deleted the file; this refreshes isDownloaded and skips registering a removed bundle.
          // The path matches the one downloadModelAssetBundle writes.
          ServiceLocator.LocateService<VehicleDatabase>().addVehicleAssetToAssetMap(vehicles[i], Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + vehicles[i].modelName.ToLower() + ".unity3d");
        }
      }

      yield return true;
    }
    
    /// <summary>
    /// Exact, case-sensitive match on modelName, where the first match wins. With no match it
    /// returns a default Vehicle whose fields are null or zero.
    /// </summary>
    public Vehicle getVehicleByModelName(string modelNameToSearch)
    {
      Vehicle returnVehicle = new Vehicle();
      if(modelNameToSearch == null)
      {
        Debug.Log("modelNameToSearch is NULL  -- setting to empty string");
        modelNameToSearch = string.Empty;
      }
      foreach(Vehicle v in vehicles)
      {
        if(modelNameToSearch.Equals(v.modelName))
        {
          returnVehicle = v;
          break;
        }
      }

      return returnVehicle;
    }
    /// <summary>
    /// Dictionary lookup by the exact vehicleName, returning an empty string when the name is
    /// absent. It throws if called before ParseVehicles has built the dictionary.
    /// </summary>
    public string getVehicleModelName(string vehicleName)
    {
      string modelName = string.Empty;
      if(!vehicleDictionary.ContainsKey(vehicleName))
      {
        Debug.Log("Vehicle with the name " + vehicleName + " not found in vehicleDictionary.");
      }
      else
      {
        modelName = vehicleDictionary[vehicleName].modelName;
      }

      return modelName;
    }

    /// <summary>
    /// Starts one download coroutine per missing menu image and per info file (the _en and _sch
    /// variants), so these downloads run at the same time. A file is fetched only when
    /// StreamingAssets lacks it, and it is saved under the same subfolder in persistent storage.
    /// </summary>
    public void downloadVehicleMenuItems(int vehicleToDownloadIndex)
    {
      if (!Directory.Exists(Application.persistentDataPath + "/images/"))
      {
        Directory.CreateDirectory(Application.persistentDataPath + "/images/");
      }

      if (!File.Exists(Application.streamingAssetsPath + "/images/" + vehicles[vehicleToDownloadIndex].menuImageDL))
      {
        // vehicles[vehicleToDownloadIndex].menuImageDL is in images directory not scenes directory
        StartCoroutine(downloadFileAndWriteToPersistentAssetPath(vehicles[vehicleToDownloadIndex].menuImageDL, "/images/"));
      }

      if (!File.Exists(Application.streamingAssetsPath + "/images/" + vehicles[vehicleToDownloadIndex].menuImage))
      {
        StartCoroutine(downloadFileAndWriteToPersistentAssetPath(vehicles[vehicleToDownloadIndex].menuImage, "/images/"));
      }

      if (!File.Exists(Application.streamingAssetsPath + "/images/" + vehicles[vehicleToDownloadIndex].menuImageBlurred))
      {
        StartCoroutine(downloadFileAndWriteToPersistentAssetPath(vehicles[vehicleToDownloadIndex].menuImageBlurred, "/images/"));
      }

      if (!File.Exists(Application.streamingAssetsPath + "/images/" + vehicles[vehicleToDownloadIndex].infoImage))
      {
        StartCoroutine(downloadFileAndWriteToPersistentAssetPath(vehicles[vehicleToDownloadIndex].infoImage, "/images/"));
      }

      if (!Directory.Exists(Application.persistentDataPath + "/infoFiles/"))
      {
        Directory.CreateDirectory(Application.persistentDataPath + "/infoFiles/");
      }

      if (!File.Exists(Application.streamingAssetsPath + "/infoFiles/" + vehicles[vehicleToDownloadIndex].infoDescription + "_en.json"))
      {
        StartCoroutine(downloadFileAndWriteToPersistentAssetPath(vehicles[vehicleToDownloadIndex].infoDescription + "_en.json", "/infoFiles/"));
      }

      if (!File.Exists(Application.streamingAssetsPath + "/infoFiles/" + vehicles[vehicleToDownloadIndex].infoDescription + "_sch.json"))
      {
        StartCoroutine(downloadFileAndWriteToPersistentAssetPath(vehicles[vehicleToDownloadIndex].infoDescription + "_sch.json", "/infoFiles/"));
      }
    }

    // Coroutine to download and write files
    public IEnumerator downloadFileAndWriteToPersistentAssetPath(string fileName, string directory)
    {
      // Mirrors the server path into persistent storage: directory must start and end with a
      // slash, as /images/ does, and no uid is added to this request.
      Debug.Log(" --- URL: " + serverURL + directory + fileName);

      if (fileName == null || fileName.Equals(string.Empty)) yield break;
      Debug.Log("fileName: " + fileName);
      // A name such as ../UID would resolve outside the target folder, so it is refused before any
      // request is made or anything is written.
      if (!isPathInsideFolder(Application.persistentDataPath + directory, Application.persistentDataPath + directory + fileName))
      {
        Debug.Log("File name " + fileName + " does not resolve inside " + directory + ". Skipping download.");
        yield break;
      }
      if (!Directory.Exists(Application.persistentDataPath + directory))
      {
        Directory.CreateDirectory(Application.persistentDataPath + directory);
      }

      using (WWW fileWWW = new WWW(serverURL + directory + fileName))
      {
        while (!fileWWW.isDone)
        {
          yield return fileWWW;
        }
        Debug.Log("Now writing to file: " + Application.persistentDataPath + directory + fileName);
        // A failed request writes nothing, so an existing file is left as it was.
        if (fileWWW.error == null)
        {
          File.WriteAllBytes(Application.persistentDataPath + directory + fileName, fileWWW.bytes);
        }
      }
      yield return true;
    }

    // Coroutine to download and write assetBundle
    public IEnumerator downloadModelAssetBundle(string vehicleName, Carousel carousel)
    {
      // The lowercased model name is the bundle file name, both on the server and in persistent
      // storage, under assetBundles, unityVersion and the platform folder.
      string modelName = getVehicleModelName(vehicleName);
      Debug.Log(" --- MenuImageURL: " + serverURL + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + modelName.ToLower() + ".unity3d");

      // Refuses model names that resolve outside the platform bundle folder, before any folder is
      // created or any request is sent.
      if (!isPathInsideFolder(Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/", Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + modelName.ToLower() + ".unity3d"))
      {
        Debug.Log("Model name " + modelName + " does not resolve inside the assetBundles directory. Skipping download.");
        yield break;
      }

      // Create directory if they don't exist
      if (!Directory.Exists(Application.persistentDataPath + "/assetBundles/"))
      {
        Directory.CreateDirectory(Application.persistentDataPath + "/assetBundles/");
      }

      if (!Directory.Exists(Application.persistentDataPath + "/assetBundles/" + unityVersion + "/"))
      {
        Directory.CreateDirectory(Application.persistentDataPath + "/assetBundles/" + unityVersion + "/");
      }

      if (!Directory.Exists(Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/"))
      {
        Directory.CreateDirectory(Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/");
      }

      // Walks the menu hierarchy by fixed names to the slide at carousel.selectedIndex. If a node
      // is renamed, Find returns null and the next access throws.
      var downloadButton = menuCanvasInstance.transform.Find("ViewContainer").transform.Find("SelectVehicleView").transform.Find("Carousel").transform.Find("Viewport").transform.Find("Content").transform.GetChild(carousel.selectedIndex).transform.Find("Background").transform.Find("DownloadImage").Find("Image");
      downloadButton.gameObject.SetActive(false);

      var downloadCompleteText = menuCanvasInstance.transform.Find("ViewContainer").transform.Find("SelectVehicleView").transform.Find("Carousel").transform.Find("Viewport").transform.Find("Content").transform.GetChild(carousel.selectedIndex).transform.Find("Background").transform.Find("DownloadTitle").Find("Title").GetComponent<Text>();
      // Example: with progress 0.456, the 0.## format shows Download 45.6% complete.
      downloadCompleteText.text = string.Format("Download {0:0.##}% complete", 0);
        
      string path = serverURL + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + modelName.ToLower() + ".unity3d";
      //Add user ID to download path
      path = addUIDToPath(path);
      WWW modelWWW = new WWW(path);
      Debug.Log("Downloading assetBundle from  -- " + modelWWW.url);
      while (!modelWWW.isDone)
      {
        Debug.Log("configWWW " + modelWWW.progress + " % complete");
        // Progress of 0.99 or more is not shown. The last value below it stays until the title is
        // hidden on success or replaced by the failure message.
        if (modelWWW.progress < .99f)
        {
          downloadCompleteText.text = string.Format("Download {0:0.##}% complete", modelWWW.progress * 100);
        }
        yield return new WaitForSeconds(.2f);
      }

      // On failure the slide shows an error, the request is disposed and nothing is written, so
      // the bundle still reads as not downloaded.
      if (modelWWW.error != null)
      {
        menuCanvasInstance.transform.Find("ViewContainer").transform.Find("SelectVehicleView").transform.Find("Carousel").transform.Find("Viewport").transform.Find("Content").transform.GetChild(carousel.selectedIndex).transform.Find("Background").transform.Find("DownloadTitle").transform.Find("Title").GetComponent<Text>().text = "Download Failed!  " + "\n" + "Please check network connection.";
        Debug.Log("Error downloading model " + modelName + " from " + modelWWW.url + "  --  " + modelWWW.error);
        modelWWW.Dispose();
        yield break;
      }

      Debug.Log("Downloading model " + modelName + " --- " + modelWWW.progress + " complete. -- Writing to "  + Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + modelName.ToLower() + ".unity3d");
      // Written only after the full response has arrived. CheckForBundle and the registration
      // during parsing look for this same path.
      File.WriteAllBytes(Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + modelName.ToLower() + ".unity3d", modelWWW.bytes);
      modelWWW.Dispose();
      
      menuCanvasInstance.transform.Find("ViewContainer").transform.Find("SelectVehicleView").transform.Find("Navbar").transform.Find("TitleButton").transform.Find("Title").GetComponent<Text>().text = "Select Vehicle";
      menuCanvasInstance.transform.Find("ViewContainer").transform.Find("SelectVehicleView").transform.Find("Carousel").transform.Find("Viewport").transform.Find("Content").transform.GetChild(carousel.selectedIndex).transform.Find("Background").transform.Find("DownloadTitle").gameObject.SetActive(false);

      //Now set the texture
      string filePath = Application.persistentDataPath + "/images/" + getVehicle(vehicleName).menuImage;
      Debug.Log("Trying to load menutexture for vehicle " + modelName + " file from " + filePath);
      // The slide background switches to menuImage from persistent storage, where
      // downloadVehicleMenuItems saved it. LoadImage resizes the 100x100 placeholder texture to
      // the image's own size.
      if (File.Exists(filePath))
      {
        Texture2D tex = null;
        byte[] fileData;

        fileData = File.ReadAllBytes(filePath);
        tex = new Texture2D(100, 100);
        tex.LoadImage(fileData);

        carousel.transform.Find("Viewport").transform.Find("Content").transform.GetChild(carousel.getSelectedIndex()).transform.Find("Background").GetComponent<RawImage>().texture = tex;
      }

      // Add vehicle to VehicleDatabase
      ParseConfigFile.Vehicle vehicle = getVehicle(vehicleName);
      // Registration uses the path just written. Without a registered VehicleDatabase, only a
      // warning is logged and the bundle stays on disk.
      VehicleDatabase database = ServiceLocator.LocateService<VehicleDatabase>();

      if (database == null)
      {
        Debug.LogWarning("Unable to find an AR shared vehicle database.");
      }
      else
      {
        database.addVehicleAssetToAssetMap(vehicle, Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + modelName.ToLower() + ".unity3d");
      }
      yield return true;
    }
    
    /// <summary>
    /// Finds the last vehicle whose modelName matches, ignoring case, records on that array element
    /// whether its bundle file exists, and returns that flag. The file name uses modelName exactly
    /// as passed, so callers pass it lowercased to match the saved name.
    /// </summary>
    public bool CheckForBundle(String modelName)
    {
      int vehicleIndex = -1;

      Debug.Log("CheckForBundle -- modelName: " + modelName);
      int i = 0;
      for (i = 0; i < vehicles.Length; i++)
      {
        if (vehicles[i].modelName.ToLower().Equals(modelName.ToLower()))
        {
          vehicleIndex = i;
        }
      }

      if (vehicleIndex < 0)
      {
        Debug.Log("modelName: " + modelName.ToLower() + " did not match any vehicles from the config file.");
        return true;
      }

      string fileName = Application.persistentDataPath + "/assetBundles/" + unityVersion + "/" + platformABDidectoryName + "/" + modelName + ".unity3d";
    
      if (File.Exists(fileName))
      {
        vehicles[vehicleIndex].isDownloaded = true;
      }
      else
      {
        vehicles[vehicleIndex].isDownloaded = false;
      }

      return vehicles[vehicleIndex].isDownloaded;
    }
    
  }
}
