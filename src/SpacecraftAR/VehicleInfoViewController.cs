/*
 * Shows the chosen vehicle's details. When the view is pushed with a VehicleSelection, it fills
 * the name, image and info list, sizes the scroll content to hold both, scrolls to the top and
 * sets the image to full zoom. While enabled, scrolling down eases the zoom back toward 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
	[RequireComponent(typeof(NavigationViewController))]
	[DisallowMultipleComponent]
	public class VehicleInfoViewController : MonoBehaviour
	{
		[SerializeField, Tooltip(
			"The maximum zoom of the info image.")]
		private float zoomFactor;

		[Header("Object References"), SerializeField]
		private Text vehicleNameField;
		[SerializeField]
		private RawImage vehicleImageField;
		[SerializeField]
		private RawImageCropZoom vehicleImageZoom;
		[SerializeField]
		private ScrollRect infoScrollRect;
		[SerializeField]
		private InfoListController infoListController;

		private NavigationViewController view;

		private void Awake()
		{
			this.view = GetComponent<NavigationViewController>();
		}

		private void OnValidate()
		{
		}

		private void OnEnable()
		{
			this.infoScrollRect.onValueChanged.AddListener(ScrollHandler);
			this.view.Pushed += PushedHandler;
		}

		private void OnDisable()
		{
			this.infoScrollRect.onValueChanged.RemoveListener(ScrollHandler);
			this.view.Pushed -= PushedHandler;
		}

		private void PushedHandler(object sender, NavigationArguments args)
		{
			var selection = (VehicleSelection)args;

			if (selection == null)
			{
				Debug.LogError("Expected a vehicle selection " +
					"as the navigation argument");
				return;
			}

			UpdateVehicleInfo(selection.Vehicle);
			UpdateVehicleImageZoom(0.0f);
		}

		private void UpdateVehicleImageZoom(float factor)
		{
			// A factor of 0 gives 1 + zoomFactor; a factor of 1 or more gives 1, because
			// Mathf.Lerp clamps its parameter.
			this.vehicleImageZoom.Zoom = Mathf.Lerp(1.0f + zoomFactor, 1.0f, factor);
		}

		private void ScrollHandler(Vector2 position)
		{
			// Normalized y is 1 at the top. For example, with content height 2000, image height
			// 500 and y 0.75, the used height is 250 and the factor 0.5; with zoomFactor 0.4 the
			// zoom becomes 1.2.
			var usedHeight = (1.0f - position.y) *
				0.5f * this.infoScrollRect.content.sizeDelta.y;

			UpdateVehicleImageZoom(usedHeight /
				this.vehicleImageField.rectTransform.sizeDelta.y);
		}

		private void UpdateVehicleInfo(VehicleAsset vehicle)
		{
			this.vehicleNameField.text = vehicle.InfoName;
			this.vehicleImageField.texture = vehicle.InfoImage.texture;
			this.vehicleImageZoom.UpdateUVRect();
			this.infoListController.SetInfoItems(vehicle.InfoDetails);

			var infoRect = this.infoScrollRect.content;
			// Content height is the image height plus the info list height, read after
			// SetInfoItems.
			infoRect.sizeDelta = new Vector2(infoRect.sizeDelta.x,
				((RectTransform)this.vehicleImageField.transform).sizeDelta.y +
				((RectTransform)this.infoListController.transform).sizeDelta.y);

			this.infoScrollRect.normalizedPosition = new Vector2(0.0f, 1.0f);
		}
	}
}
