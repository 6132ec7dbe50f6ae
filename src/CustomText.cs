/*
 * Shows editable 3D text through a TextMeshPro component, with the text, size and color stored in
 * map data. UpdateText pushes the fields into the mesh, and UpdateCollider then sizes a selection
 * box in the map editor, which is why Start and cleanup call them in that order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CustomText : Entity
{
    public TextMeshPro targetText;
    public string text;
    public int fontSize = 25;
    public Color textColor = Color.white;
    private string originalText;
    public BoxCollider autoSizedCollider;

    public override void Start()
    {
        base.Start();
        UpdateText();
        UpdateCollider();
    }

    public override void CleanUpEntity()
    {
        base.CleanUpEntity();
        // Cleanup restores the text loaded from the map, dropping any runtime changes.
        text = originalText;
        UpdateText();
        UpdateCollider();
    }


    public void UpdateText()
    {
        targetText.text = text;
        targetText.color = textColor;
        targetText.fontSize = fontSize;
        // Forcing the mesh update makes GetRenderedValues reflect the new text right away.
        targetText.ForceMeshUpdate();
    }

    public void UpdateCollider()
    {
        if (GUIManager.isEditingMap && autoSizedCollider != null)
        {
            Vector2 renderedSize = targetText.GetRenderedValues(true);
            // The box matches the rendered width and height of the text, with a thin depth of
            // 0.01.
            autoSizedCollider.size = new Vector3(renderedSize.x, renderedSize.y, 0.01f);
        }
    }

    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);

        serializedState.Add("CustomText", text);
        serializedState.Add("CustomTextSize", fontSize);
        serializedState.Add("CustomTextColor", Utilities.ColorToHex(textColor));
    }

    public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame);
        if (serializedState.ContainsKey("CustomText"))
        {
            originalText = (string)serializedState["CustomText"];
            text = originalText;
        }

        if (serializedState.ContainsKey("CustomTextSize"))
        {
            fontSize = (int)serializedState["CustomTextSize"];
        }

        if (serializedState.ContainsKey("CustomTextColor"))
        {
            textColor = Utilities.HexToColor((string)serializedState["CustomTextColor"]);
        }
        //default color for 3D text 3D widget
        else if (assetID == Utilities.HexToInt("E00023D8"))
        {
            // This default applies only to that one asset ID; other assets without a stored color
            // keep their current textColor.
            textColor = Utilities.HexToColor("BED653FF");
        } 
    }
    
}
