/*
 * Captures a screenshot when the view is enabled and offers it for sharing. Enabling starts a
 * coroutine that plays a shutter sound, turns photo mode on, waits for the end of the frame, reads
 * the screen into a texture, shows it in the preview, turns photo mode off, saves to the gallery
 * when permitted and writes a PNG to the temporary cache. Disabling or quitting destroys the
 * texture and deletes that file.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
	[RequireComponent(typeof(NavigationViewController))]
	[DisallowMultipleComponent]
	public class PhotoViewController : MonoBehaviour
	{
		[SerializeField]
		private AudioClip photoAudioClip = null;

		[SerializeField]
		private RawImage photoPreview = null;

		private AudioSource photoAudioSource;
		private Texture2D photoTexture;
		private string photoPath;
		private string photoName;
		
		private void OnValidate()
		{
		}
		
		private void OnEnable()
		{
			// Clearing these first keeps ShareCurrentImage doing nothing until the new capture
			// sets them again.
			photoTexture = null;
			photoPath = string.Empty;
			photoName = string.Empty;

			StartCoroutine(CapturePhotoCoroutine());
		}
		
		private void OnDisable()
		{
			DestroyScreenshot();
		}

		private void OnApplicationQuit()
		{
			DestroyScreenshot();
		}

		private void PlayAudioClip()
		{
			if (photoAudioSource == null)
			{
				photoAudioSource = gameObject.AddComponent<AudioSource>();
			}

			photoAudioSource.PlayOneShot(photoAudioClip);
		}

		private IEnumerator CapturePhotoCoroutine()
		{
			PlayAudioClip();

			PhotoToggle.TogglePhotoMode(true);
			// ReadPixels needs the finished frame, so the grab waits for end of frame while photo
			// mode is on.
			yield return new WaitForEndOfFrame();

			// https://answers.unity.com/questions/22954/how-to-save-a-picture-take-screenshot-from-a-camer.html
			photoName = $"SpacecraftAR_{System.DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}.png";
			photoTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			photoTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			// Apply uploads the read pixels so the preview can display them.
			photoTexture.Apply();

			photoPreview.texture = photoTexture;
			PhotoToggle.TogglePhotoMode(false);

			// Without a granted permission the gallery save is skipped, but the cache file below
			// is still written.
			if (NativeGallery.CheckPermission() == NativeGallery.Permission.Granted)
			{
				NativeGallery.SaveImageToGallery(photoTexture, "SpacecraftAR", photoName);
			}
			else if (NativeGallery.RequestPermission() == NativeGallery.Permission.Granted)
			{
				NativeGallery.SaveImageToGallery(photoTexture, "SpacecraftAR", photoName);
			}

			// This cache copy is the file ShareCurrentImage hands to the share sheet.
			photoPath = Path.Combine(Application.temporaryCachePath, photoName);
			File.WriteAllBytes(photoPath, photoTexture.EncodeToPNG());
		}

		private void DestroyScreenshot()
		{
			if (photoTexture != null)
			{
				Destroy(photoTexture);
				photoTexture = null;
			}

			if (!string.IsNullOrEmpty(photoPath))
			{
				File.Delete(photoPath);
			}
		}

		public void ShareCurrentImage()
		{
			if (string.IsNullOrEmpty(photoPath))
			{
				return;
			}

			if (photoTexture == null)
			{
				return;
			}

			var localizationService = ServiceLocator.LocateService<LocalizationService>();
			var message = localizationService.GetLocalizedText("SHARE_MESSAGE");

			new NativeShare()
				.AddFile(this.photoPath)
				.SetSubject("SpacecraftAR")
				.SetText(message)
				.Share();
		}
	}
}
