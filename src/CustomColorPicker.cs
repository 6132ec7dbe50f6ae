/*
 * A color picker panel. Open seeds it with a color and a callback. A click on the wheel samples
 * the wheel sprite and fills a vertical black-to-color gradient, a click on that gradient picks a
 * darker shade, and a typed six-digit hex code sets the color directly. Each pick updates the
 * preview swatch and calls the callback at once. Open must run before the click handlers, since it
 * creates the gradient texture, reads the wheel texture and stores the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class CustomColorPicker : MonoBehaviour
{
    public Image panel;

    public Image resultColorHolder;
    public RawImage brightnessTexture;
    /// <summary>
    /// 16 by 188 pixels; its rows are written only after a wheel pick, so it stays unfilled until
    /// then.
    /// </summary>
    Texture2D brightnessTex;
    public Image brightnessHandle;
    public InputField hexCodeField;

    public Image wheelSelectionMarker;

    public Sprite colorWheelSprite;
    public RectTransform colorWheelTrigger;

    Texture2D colorWheelTex;

    Action<Color> liveUpdateCallback;

    Color currentColor = Color.white;

    public void Open(Color currentColor, Action<Color> liveUpdateCallback)
    {
        this.currentColor = currentColor;
        this.liveUpdateCallback = liveUpdateCallback;
        // A new gradient texture is made on each Open, so shades from an earlier session don't
        // carry over.
        brightnessTex = new Texture2D(16, 188);

        gameObject.SetActive(true);

        brightnessTexture.texture = brightnessTex;

        resultColorHolder.color = currentColor;

        hexCodeField.text = Utilities.ColorToHex(currentColor);
        colorWheelTex = Utilities.TextureFromSprite(colorWheelSprite);

        brightnessHandle.rectTransform.localPosition = new Vector3(brightnessHandle.rectTransform.localPosition.x, brightnessTexture.rectTransform.sizeDelta.y / 2f, 0.0f);
        // The brightness handle starts at mid-height of the gradient and the wheel marker at the
        // wheel trigger's center.
        wheelSelectionMarker.rectTransform.localPosition = colorWheelTrigger.localPosition + new Vector3(colorWheelTrigger.sizeDelta.x / 2, colorWheelTrigger.sizeDelta.y / 2, 0);
    }

    public void ColorWheelClicked(BaseEventData eventData)
    {
        PointerEventData pEventData = (PointerEventData)eventData;

        Vector2 clickPos;

        if (RectTransformUtility.RectangleContainsScreenPoint(colorWheelTrigger, pEventData.position) &&
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
            colorWheelTrigger,
            pEventData.position,
            pEventData.pressEventCamera,
            out clickPos))
        {
            // The local click point is scaled from the trigger's size to texture pixels; for
            // example, a trigger 200 wide, a texture 512 wide and a click at x 50 give pixel 128.
            int x = (int)((clickPos.x / colorWheelTrigger.sizeDelta.x) * colorWheelTex.width);
            int y = (int)((clickPos.y / colorWheelTrigger.sizeDelta.y) * colorWheelTex.height);

            Color color = colorWheelTex.GetPixel(x, y);

            // Transparent pixels around the wheel are skipped, so clicks there change nothing.
            if (color.a > 0)
            {
                currentColor = color;
                resultColorHolder.color = currentColor;
                hexCodeField.text = Utilities.ColorToHex(currentColor);

                wheelSelectionMarker.rectTransform.localPosition = colorWheelTrigger.localPosition + new Vector3(clickPos.x, clickPos.y, 0);

                Color[] buff = new Color[16];
                // Row i gets black lerped toward the picked color by i/188, so row 0 is black, the
                // top row is nearly the full color and row 94 is at half intensity.
                for (int i = 0; i < 188; i++)
                {
                    Color pixelColor = Color.Lerp(Color.black, color, i / (float)188);

                    for (int j = 0; j < 16; j++)
                    {
                        buff[j] = pixelColor;
                    }

                    brightnessTex.SetPixels(0, i, 16, 1, buff);
                    brightnessTex.Apply();
                }

                liveUpdateCallback(currentColor);
            }
        }
    }

    public void BrightnessChanged(BaseEventData eventData)
    {
        PointerEventData pEventData = (PointerEventData)eventData;

        Vector2 clickPos;
        if (RectTransformUtility.RectangleContainsScreenPoint(brightnessTexture.rectTransform, pEventData.position) &&
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
            brightnessTexture.rectTransform,
            pEventData.position,
            pEventData.pressEventCamera,
            out clickPos))
        {
            // The click height maps to a gradient row; a click halfway up the 188-row texture
            // reads row 94, the half-bright shade.
            int y = (int)((clickPos.y / brightnessTexture.rectTransform.sizeDelta.y) * brightnessTex.height);

            brightnessHandle.rectTransform.localPosition = new Vector3(brightnessHandle.rectTransform.localPosition.x, brightnessTexture.rectTransform.localPosition.y + clickPos.y, 0);

            Color color = brightnessTex.GetPixel(0, y);
            currentColor = color;
            resultColorHolder.color = currentColor;

            hexCodeField.text = Utilities.ColorToHex(currentColor);
            liveUpdateCallback(currentColor);
        }
    }

    public void UseManualHexInput(string hexcode)
    {
        // Only exactly six characters are used; a leading '#' makes seven and the input is
        // ignored. The hex field itself is not rewritten here.
        if (hexcode.Length == 6)
        {
            currentColor = Utilities.HexToColor(hexcode);
            resultColorHolder.color = currentColor;
            liveUpdateCallback(currentColor);
        }
    }
}
