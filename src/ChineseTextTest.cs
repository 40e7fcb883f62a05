/*
 * On start, rewraps this object's Text through ChineseTextWrapping.WrapText, using its rect width,
 * its font settings and any ChineseTextKerning component.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChineseTextTest : MonoBehaviour
{
    void Start()
    {
        Text text = GetComponent<Text>();

        SpacecraftAR.ChineseTextKerning kerning = GetComponent<SpacecraftAR.ChineseTextKerning>();

        text.text = SpacecraftAR.ChineseTextWrapping.WrapText(text.rectTransform.rect.width, text.font, text.fontSize, text.fontStyle, text.text, kerning);
    }
}
