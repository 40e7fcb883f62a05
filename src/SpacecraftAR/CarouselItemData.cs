/*
 * Exposes a carousel item's name, description, and sharp and blurred background sprites.
 */
using UnityEngine;

namespace SpacecraftAR
{
    public interface CarouselItemData
    {
        string CarouselName { get; }
        string CarouselDescription { get; }
        Sprite CarouselBackground { get; }
        Sprite CarouselBlurredBackground { get; }
    }
}
