/*
 * Plain MaskableGraphic, adding nothing; draws its rect in its color.
 */
using UnityEngine.UI;

namespace SpacecraftAR
{
    public class ColorFill : MaskableGraphic { }
}
