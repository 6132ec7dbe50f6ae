/*
 * Resizes an InputField's height to its wrapped text. The preferred height is measured with the
 * text component's own generation settings plus 16 units of padding, both when the value changes
 * and again every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResizingInputField : InputField
{
    private RectTransform rectTransform;

    protected override void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        onValueChanged.AddListener(ResizeInput);
    }

    private void Update()
    {
        ResizeInput(text);
    }

    void ResizeInput(string  iText)
    {
        // The iText argument is ignored; the field's current text is what gets measured.
        var line = text;
        var size = textComponent.rectTransform.rect.size;
        var settings = textComponent.GetGenerationSettings(size);
        settings.generateOutOfBounds = false;
        var height = new TextGenerator().GetPreferredHeight(line, settings) + 16;
        if (height > textComponent.rectTransform.rect.height - 16 ||
            height < textComponent.rectTransform.rect.height + 16)
        {
            rectTransform.sizeDelta =
                new Vector2(rectTransform.sizeDelta.x, height);
        }
    }
}
