/*
 * Serializable menu card: a localization key plus sharp and blurred background sprites.
 */
using UnityEngine;

namespace SpacecraftAR
{
    [System.Serializable]
    public class MenuCardData
    {
        public string LocalizationKey;
        public Sprite BackgroundImage;
        public Sprite BlurredBackgroundImage;
    }
}
