/*
 * Shows or hides one serialized component when photo mode is switched. TogglePhotoMode raises a
 * static event; each instance subscribes to it in OnEnable and leaves it in OnDisable, so disabled
 * instances miss changes. On each change an instance enables its Renderer or Behaviour according
 * to its mode. EnabledForPhoto components start hidden in Awake and appear only in photo mode,
 * while DisabledForPhoto components are hidden while photo mode is on.
 */
using System;
using UnityEngine;

namespace SpacecraftAR
{
    public class PhotoToggle : MonoBehaviour
    {
        private enum PhotoToggleMode
        {
            EnabledForPhoto,
            DisabledForPhoto
        }

        [SerializeField]
        private PhotoToggleMode mode;
        [SerializeField]
        private Component component;

        public static void TogglePhotoMode(bool on)
        {
            if (PhotoModeToggled != null)
            {
                PhotoModeToggled(on);
            }
        }

        private static event Action<bool> PhotoModeToggled;

        void Awake()
        {
            if (component == null)
            {
                enabled = false;
                return;
            }

            if (mode == PhotoToggleMode.EnabledForPhoto)
            {
                ToggleComponent(false);
            }
        }

        private void OnEnable()
        {
            PhotoModeToggled += PhotoModeChanged;
        }

        private void OnDisable()
        {
            PhotoModeToggled -= PhotoModeChanged;
        }

        private void PhotoModeChanged(bool on)
        {
            if (component == null)
            {
                return;
            }

            switch (mode)
            {
                case PhotoToggleMode.EnabledForPhoto:
                    ToggleComponent(on);
                    break;
                case PhotoToggleMode.DisabledForPhoto:
                    ToggleComponent(!on);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only a Renderer or a Behaviour has an enabled flag to set; any other component type is
        /// left unchanged.
        /// </summary>
        private void ToggleComponent(bool on)
        {
            if (component is Renderer)
            {
                (component as Renderer).enabled = on;
            }
            else if (component is Behaviour)
            {
                (component as Behaviour).enabled = on;
            }
        }
    }
}
