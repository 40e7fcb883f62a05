/*
 * Builds the mission menu. On wake it creates a carousel filled with the serialized mission list,
 * and a background placed before it, then has the carousel refresh that background every frame.
 * While enabled, it listens for carousel selections. A selection, or a direct call, wraps the
 * focused mission in a MissionSelection and pushes the next navigation view with it, unless the
 * carousel is being dragged.
 */
using UnityEngine;

namespace SpacecraftAR
{
	/// <summary>
	/// The Mission Selection Menu
	/// </summary>
	[RequireComponent(typeof(NavigationViewController))]
	[DisallowMultipleComponent]
	public class SelectMissionViewController : MonoBehaviour
	{
		[Header("Prefabs"), SerializeField]
		private MenuBackground backgroundPrefab;
		[SerializeField]
		private Carousel carouselPrefab;

		[Header("Navigation"), SerializeField]
		private NavigationView navigateOnSelection;

        [SerializeField, Header("Mission List")]
		private MissionAssetList missions;

		private NavigationViewController view;
		private MenuBackground background;
		/// <summary>
		/// Created in Awake; OnEnable, Update and the selection path all assume it already exists,
		/// which holds because Unity runs Awake before OnEnable.
		/// </summary>
		public Carousel carousel;

		private void Awake()
		{
			this.view = GetComponent<NavigationViewController>();

			// The background is built second, so its sibling index 0 puts it before the carousel,
			// which moves to index 1.
			BuildCarousel();
			BuildBackground();
		}

		private void Update()
		{
			this.carousel.UpdateMenuBackground(this.background);
		}

		private void BuildBackground()
		{
			this.background = Instantiate(
				this.backgroundPrefab, transform);
			this.background.name = this.backgroundPrefab.name;
			this.background.transform.SetSiblingIndex(0);
		}

		private void BuildCarousel()
		{
			this.carousel = Instantiate(this.carouselPrefab, transform);
			this.carousel.name = this.carouselPrefab.name;
			this.carousel.transform.SetSiblingIndex(0);
			this.carousel.UseCarouselItems(this.missions.Items);
		}

		private void BuildCarousel(MissionAsset[] updatedMissions)
		{
			this.carousel = Instantiate(this.carouselPrefab, transform);
			this.carousel.name = this.carouselPrefab.name;
			this.carousel.transform.SetSiblingIndex(0);
			this.carousel.UseCarouselItems(updatedMissions);
		}

		private void OnEnable()
		{
			this.carousel.CarouselItemSelected += CarouselItemSelectedHandler;
			this.carousel.UpdateMenuBackground(this.background);
		}

		private void OnDisable()
		{
			this.carousel.CarouselItemSelected -= CarouselItemSelectedHandler;
		}

		private void CarouselItemSelectedHandler(
			object sender, CarouselItemData item)
		{
			NavigateWithMissionSelection(this.navigateOnSelection);
		}

		public void NavigateWithMissionSelection(NavigationView next)
		{
			// Selections made while the carousel is being dragged are ignored.
			if (this.carousel.Dragging)
			{
				return;
			}

			// The focused item must be a MissionAsset for this cast to succeed.
			var missionAssetData = (MissionAsset)this.carousel.GetFocusedItemData();
			var selection = new MissionSelection(missionAssetData);
			this.view.NavigateAndPush(next, selection);
		}
	}
}
