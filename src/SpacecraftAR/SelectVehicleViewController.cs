/*
 * Drives the vehicle menu and carries the chosen vehicle onward. When the view is pushed with a
 * MissionSelection, the carousel is filled in one of two ways. If the mission's vehicle count
 * matches the configured count, it uses the mission's own vehicles. Otherwise it builds the list
 * from configuration entries: matched built-in vehicles first, then vehicles whose bundle and
 * images are on the device. Choosing a vehicle navigates at once if its model is loaded; otherwise
 * a coroutine loads the model from its bundle file and then navigates, or the configuration object
 * starts a download.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace SpacecraftAR
{
	/// <summary>
	/// Navigation argument carrying one vehicle; the info view's push handler casts its argument to
	/// this type.
	/// </summary>
	public class VehicleSelection : NavigationArguments
	{
		/// <summary>
		/// The vehicle item that the user has selected
		/// </summary>
		public readonly VehicleAsset Vehicle;

		/// <summary>
		/// Creates a vehicle selection argument with the
		/// specified vehicle model
		/// </summary>
		public VehicleSelection(VehicleAsset vehicle)
		{
			this.Vehicle = vehicle;
		}
	}

	/// <summary>
	/// The Vehicle Selection Menu
	/// </summary>
	[RequireComponent(typeof(NavigationViewController))]
	[DisallowMultipleComponent]
	public class SelectVehicleViewController : MonoBehaviour
	{

		[Header("Prefabs"), SerializeField]
		private MenuBackground backgroundPrefab;
		[SerializeField]
		private Carousel carouselPrefab;

		[SerializeField, Header("Navigation")]
		private NavigationView navigateOnSelection;

		

		private NavigationViewController view;
		private MenuBackground background;
		private Carousel carousel;
		/// <summary>
		/// Bundle from the most recent load; it is unloaded at the start of the next load.
		/// </summary>
		private AssetBundle assetBundle;

		/// <summary>
		/// Found once in Awake; supplies vehicle counts, per-vehicle entries, the bundle directory
		/// name, and the bundle check and download.
		/// </summary>
		private ParseConfigFile config;

		private void Awake()
		{
			this.view = GetComponent<NavigationViewController>();
			this.config = FindObjectOfType<ParseConfigFile>();

			// The carousel starts empty and is filled only when the view is pushed. The background
			// is built second, so sibling index 0 puts it before the carousel.
			BuildCarousel();
			BuildBackground();

			this.carousel.UpdateMenuBackground(this.background);
		}

		private void BuildBackground()
		{
			this.background = Instantiate(
				this.backgroundPrefab, transform);
			this.background.name = this.backgroundPrefab.name;
			this.background.transform.SetSiblingIndex(0);
		}

		
		/// <summary>
		/// Replaces the current background with a fresh prefab instance carrying the given texture
		/// as currentImageA; Unity defers the Destroy to the end of the frame.
		/// </summary>
		private void buildBackgroundWithTexture(Texture2D menuBackground)
		{
			Destroy(this.background.gameObject);
			this.background = Instantiate(
				this.backgroundPrefab, transform);
			this.background.name = this.backgroundPrefab.name;
			this.background.transform.SetSiblingIndex(0);

				this.background.currentImageA = menuBackground;
		}
		
		private void BuildCarousel()
		{
			this.carousel = Instantiate(this.carouselPrefab, transform);
			this.carousel.name = this.carouselPrefab.name;
			this.carousel.transform.SetSiblingIndex(0);
		}

		private void Update()
		{
			this.carousel.UpdateMenuBackground(this.background);
		}

		private void OnEnable()
		{
			this.view.Pushed += ViewPushedHandler;
			this.carousel.CarouselItemSelected += VehicleSelectedHandler;
			this.carousel.UpdateMenuBackground(this.background);
		}

		private void OnDisable()
		{
			this.view.Pushed -= ViewPushedHandler;
			this.carousel.CarouselItemSelected -= VehicleSelectedHandler;
		}

		private void ViewPushedHandler(object sender, NavigationArguments args)
		{
			Debug.Log("args: " + args);
			var selection = (MissionSelection)args;
			Debug.Log("---ViewPushedHandler  -- args: " + args);

			if (selection == null)
			{
				Debug.LogError("Expected a mission selection " +
					"as the navigation argument");
				return;
			}
			
			Debug.Log("selection.Mission.name: " + selection.Mission.name);
			// Config keys are "Mission" followed by the name with its first character kept and the
			// rest lowercased, so a mission named ABC gives MissionAbc. Substring(0,1) needs a
			// name of at least one character.
			var transformedMissionNameToConfigDataFormat = 
				"Mission" + selection.Mission.name.Substring(0,1) + selection.Mission.name.Substring(1).ToLower();
			Debug.Log("selection.Mission.name: " + transformedMissionNameToConfigDataFormat);
			Debug.Log("selection.Mission.vehicles.Count: " + selection.Mission.vehicles.Count);
			Debug.Log("config.vehiclesPerMission[missionName]: " + config.vehiclesPerMission[transformedMissionNameToConfigDataFormat]);

			// With equal counts, the built-in vehicles are used as they stand, keeping their own
			// descriptions.
			if (selection.Mission.vehicles.Count ==
				   config.vehiclesPerMission[transformedMissionNameToConfigDataFormat])
			{

				this.carousel.UseCarouselItems(selection.Mission.Vehicles);
			}
			else
			{
				Debug.Log("Built in vehicle count: " + selection.Mission.vehicles.Count + " -- Config vehicle count: " +  config.vehiclesPerMission[transformedMissionNameToConfigDataFormat]);

				// The array is sized from the configured count; each config entry adds at most one
				// vehicle, and the slots left empty are trimmed before the carousel is filled.
				VehicleAsset[] vehicles = new VehicleAsset[config.vehiclesPerMission[transformedMissionNameToConfigDataFormat]];
			
				// grab the Built In vehicles first, so they'll be first in the menu
				int carouselIndex = 0;

				// First pass: each config entry for this mission that is marked as included in the
				// app is matched, ignoring case, to a built-in vehicle by carousel name. The match
				// gets the entry's caption as its description and is appended, so config order
				// sets menu order. The description is written onto the mission's own asset.
				for (int j = 0; j < config.vehicles.Length; j++)
				{
					if (!config.vehicles[j].missionName.Equals(transformedMissionNameToConfigDataFormat))
					{
						continue;
					}

					if (config.vehicles[j].isIncludedInApp)
					{
						foreach (var builtInVehRef in selection.Mission.Vehicles)
						{
							if (builtInVehRef.getCarouselName().ToUpper().Equals(config.vehicles[j].vehicleName.ToUpper()))
							{
								vehicles[carouselIndex] = builtInVehRef;
								vehicles[carouselIndex].setCarouselDescription(config.vehicles[j].caption);
								Debug.Log("Vehicle " + vehicles[carouselIndex].getCarouselName() + " added to list with description: " + vehicles[carouselIndex].getCarouselDescription());
								carouselIndex++;
								break;
							}
						}
					}

				}

				// Second pass: each entry for this mission that is not included in the app becomes
				// a new VehicleAsset built from the entry and its bundle path, appended after the
				// built-ins.
				for (int i = 0; i < config.vehicles.Length; i++)
				{
					if (!config.vehicles[i].missionName.Equals(transformedMissionNameToConfigDataFormat))
					{
						continue;
					}

					if (!config.vehicles[i].isIncludedInApp)
					{

						VehicleAsset va = new VehicleAsset();

						// The bundle path is
						// persistentDataPath/assetBundles/unity2018_f2/<platform dir>/<lowercased
						// model name>.unity3d.
						// A vehicle whose menu images are not on the device is left out.
						if (!va.initializeVehicleAsset(config.vehicles[i],
								Application.persistentDataPath +
									"/assetBundles/unity2018_f2/" + config.platformABDidectoryName +
									"/" + config.vehicles[i].modelName.ToLower() + ".unity3d"))
						{
							continue;
						}

						// LoadImage replaces this 100 by 100 placeholder with the decoded image at
						// its own size.
						Texture2D wallpaper = new Texture2D(100, 100);

						Debug.Log("File " + Application.persistentDataPath + "/images/" + config.vehicles[i].menuImageBlurred + " available??? ");
						// initializeVehicleAsset has found this image, so the read does not throw.
						wallpaper.LoadImage(
							File.ReadAllBytes(
								Application.persistentDataPath + "/images/" + config.vehicles[i].menuImageBlurred));
						// This assignment lands on the instance that buildBackgroundWithTexture
						// destroys next. The carousel is then refreshed with the replacement, so
						// the last added vehicle's blurred image ends up as the background.
						this.background.currentImageA = wallpaper;

						// Every non-built-in vehicle replaces the background under this object with
						// a new one.
						buildBackgroundWithTexture(wallpaper);

						this.carousel.UpdateMenuBackground(this.background);

						vehicles[carouselIndex] = va;

						Debug.Log("Vehicle " + vehicles[carouselIndex].getCarouselName() + " added to list -- " + vehicles[carouselIndex].CarouselBackground.texture.name);

						carouselIndex++;
					}
				}


				// Trims unused slots. For example, with a configured count of 4, two matched
				// built-ins and one downloadable vehicle whose images are missing, slots 0 and 1
				// are filled, so the array shrinks to 2.
				System.Array.Resize(ref vehicles, carouselIndex);

				foreach (var va in vehicles)
				{
					Debug.Log("va: " + va.getCarouselName() + "  -- ");
					Debug.Log("  Desc --  " + va.getCarouselDescription());
					Debug.Log("  Background -- " + va.CarouselBackground.texture.name);
				Debug.Log("  blurred Background -- " + va.CarouselBlurredBackground.texture.name);
				}

				// This branch fills the carousel through UseCarouselItemsFromList, not
				// UseCarouselItems as the equal-count branch does.
				this.carousel.UseCarouselItemsFromList(vehicles);
			}
		}

		/// <summary>
		/// Loads a vehicle's model from its asset bundle on the device
		/// and navigates to the next view once the model is available.
		/// </summary>
		public IEnumerator loadModelFromAssetBundle(VehicleAsset vehicle, string abName, NavigationView next)
		{
			if (vehicle.Model != null)
			{
				Debug.Log("Vehicle model already exists, exiting AB load. vehicle.Model: " + vehicle.Model.name);
				yield return true;
			}
			// The directory is chosen here from the running platform, "iOS" on iPhone players and
			// "android" otherwise, apart from the config's directory name used when building the
			// menu.
			string platformABDidectoryName = "android";

			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				platformABDidectoryName = "iOS";
			}

			Debug.Log("Atttempting to load assetBundle from location -- " + Application.persistentDataPath + "/assetBundles/unity2018_f2/" + platformABDidectoryName + "/" + abName + ".unity3d");
			// Unload(true) also destroys the objects loaded from the previous bundle, so a model
			// taken from it compares equal to null afterward and is loaded again when next chosen.
			if (assetBundle != null)
			{
				assetBundle.Unload(true);
				Debug.Log("AssetBundle unloaded");
			}

			if (vehicle.Model == null)
			{
				// Clearing the cache keeps the version-1 request from returning a copy cached by
				// an earlier load; ClearCache returns false while the cache is in use, and loading
				// continues either way.
				if (Caching.ClearCache())
				{
					Debug.Log("Successfully cleaned the cache.");
				}
				else
				{
					Debug.Log("Cache is being used.");
				}
			}

			var www = WWW.LoadFromCacheOrDownload("file://" + Application.persistentDataPath + "/assetBundles/unity2018_f2/" + platformABDidectoryName + "/" + abName + ".unity3d", 1);

			// Polls every 0.01 seconds until the request finishes or reports an error.
			while (!www.isDone && www.error == null)
			{
				Debug.Log("3333 -DownloadBundleFromServer. www.progress: " + www.progress);
				yield return new WaitForSeconds(0.01f);
			}

			// On error the coroutine ends without navigating, so the selection shows no result
			// beyond the log.
			if (www.error != null)
			{
				Debug.LogError("WWW " + www.url + " download had an error: " + www.error);
				www.Dispose();
				yield break;
			}
			else
			{
				assetBundle = www.assetBundle;
				www.Dispose();
				if (assetBundle == null)
				{
					Debug.Log("############AB  :: NULL");
				}

				if (assetBundle != null)
				{

					string[] assetNames = assetBundle.GetAllAssetNames();

					Debug.Log("Looking for asset " + abName + " in assetBundle");

					foreach (string assetName in assetNames)
					{
						Debug.Log("Asset Bundle contains asset: " + assetName);
					}

					// The asset is looked up under the same name as the bundle file. A missing
					// asset, or one that is not a GameObject, leaves Model null, and no navigation
					// follows.
					vehicle.Model = assetBundle.LoadAsset(abName) as GameObject;

					if (vehicle.Model != null && vehicle.Model.name.Contains("Clone"))
					{
						vehicle.Model.name = vehicle.Model.name.Replace("(Clone)", string.Empty);
					}

					if (vehicle.Model != null)
					{

						Debug.Log("vehicle.Model: " + vehicle.Model.name);

						VehicleSelection navargs = new VehicleSelection(vehicle);

						// Navigation starts here only after the model is stored on the vehicle, so
						// later selections of it take the direct path.
						this.view.NavigateAndPush(next, navargs);
						yield return true;
					}
					else
					{
						Debug.Log("vehicle.Model == null!! for vehicle " + vehicle.getCarouselName());
					}
				}
			}

			yield return true;
		}

		/// <summary>
		/// Called by VehicleSelectedHandler with the serialized target view, and public for direct
		/// calls.
		/// </summary>
		public void NavigateWithVehicleSelection(NavigationView next)
		{

			if (this.carousel.Dragging)
			{
				return;
			}

			var vehicleAssetData = (VehicleAsset)this.carousel.GetFocusedItemData();
			var selection = new VehicleSelection(vehicleAssetData);

			if (vehicleAssetData.Model != null)
			{
				this.view.NavigateAndPush(next, selection);
			}
			else
			{
				// CheckForBundle decides between loading a bundle already on the device and
				// downloading it.
				if ( config.CheckForBundle(config.getVehicleModelName(vehicleAssetData.getCarouselName())))
				{
					// asynchronously load the asset bundle from file
					vehicleAssetData.isDownloadingAssetBundleNow = false;
					StartCoroutine(
						loadModelFromAssetBundle(vehicleAssetData, config.getVehicleModelName(vehicleAssetData.getCarouselName()), next));
				}
				else if (!config.CheckForBundle(config.getVehicleModelName(vehicleAssetData.getCarouselName())))
				{
					// kick off an asset download coroutine
					Debug.Log("NavigateWithVehicleSelection: next: " + next.name + "  --  model: " + vehicleAssetData.getCarouselName());
					// This branch starts no navigation; the flag marks the vehicle as downloading
					// while the config coroutine runs.
					vehicleAssetData.isDownloadingAssetBundleNow = true;
					StartCoroutine(config.downloadModelAssetBundle(vehicleAssetData.getCarouselName(), this.carousel));

				}
				else
				{
					// run the normal asynchronous loader coroutine for loading the ab
					StartCoroutine(
						loadModelFromAssetBundle(vehicleAssetData, config.getVehicleModelName(vehicleAssetData.getCarouselName()), next));
				}
			}
		}
		private void VehicleSelectedHandler(
			object sender, CarouselItemData item)
		{
			NavigateWithVehicleSelection(this.navigateOnSelection);
		}
		
	}
}
