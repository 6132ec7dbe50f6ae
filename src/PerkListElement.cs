/*
 * Drives one perk row in the character editor or in-game perk list: name, cost, colors, a plus
 * button that previews the point change, and hiding for races the perk is not allowed for. Init
 * fills the fixed texts from perkID, so perkID must be set before it runs. Each pointer handler
 * updates the hover or highlight flags and then calls UpdateUI again with the selection flag
 * remembered from the last list refresh, because those events carry no selection state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class PerkListElement : MonoBehaviour, IDynamicListElement<PerkID>, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public OnTempChangeEvent tempChangeCallback;

    public Text label;
    public Text costLabel;
    public Image plusButton;

    public Color normalButtonColor;
    public Color SelectedVirtueButtonColor;
    public Color SelectedViceButtonColor;


    public Color normalVirtueColor;
    public Color selectedVirtueColor;
    public Color normalViceColor;
    public Color selectedViceColor;


    public Color activeDescriptionTextColor;

    /// <summary>
    /// Gates only the plus-button enter and click handlers; the plus exit handler always sends the
    /// zero change.
    /// </summary>
    public bool interactible = false;


    bool wasSelected;

    /// <summary>
    /// When set, the label, cost and plus button all take activeDescriptionTextColor, overriding
    /// both the selection and the hover colors.
    /// </summary>
    bool makeTextYellow;
    bool hovered;

    string cachedSelectionID;
    string cachedDescID;
    internal PerkID perkID;

    public void Init()
    {
        label.text = Texts.GetText("UI.CharacterEditor.Perk." + perkID.ToString() + ".displayname");
        costLabel.text = AssetDB.GetInstance().balanceData.GetPerkCost(perkID) + " pt";
        // Key prefix stored so a click can publish it as the selected description to both the
        // editor UI and the in-game UI.
        cachedDescID = "UI.CharacterEditor.Perk." + perkID.ToString();
    }

    public void UpdateUI(PerkID data, bool selected)
    {
        wasSelected = selected;

        if (Perks.IsVice(perkID))
        {
            plusButton.color = (selected ? selectedViceColor : normalViceColor);
        }
        else
        {
            // An unselected virtue button uses normalButtonColor, while an unselected vice button
            // uses normalViceColor.
            plusButton.color = (selected ? selectedVirtueColor : normalButtonColor);
        }
        if (makeTextYellow)
        {
            label.color = activeDescriptionTextColor;
            costLabel.color = activeDescriptionTextColor;
            plusButton.color = activeDescriptionTextColor;
        }
        else if (Perks.IsVice(perkID))
        {
            label.color = (selected || hovered) ? selectedViceColor : normalViceColor;

            costLabel.color = (selected || hovered) ? selectedViceColor : normalViceColor;
        }
        else
        {
            label.color = (selected || hovered) ? selectedVirtueColor : normalVirtueColor;
            costLabel.color = (selected || hovered) ? selectedVirtueColor : normalVirtueColor;
        }

        // hide perks not allowed for this race
        RaceID race = GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.charEditor || GUIManager.GetInstance().GetCurrentScreen() == GUIManager.GUIScreen.armory ? GUIManager.GetInstance().GetEditedCharacter().race : GUIManager.GetInstance().gameGUI.selectedUnit.charInfo.race;
        if (!AssetDB.GetInstance().balanceData.ValidatePerkForRace(race, data))
        {
            gameObject.SetActive(false);
        }
        else if(!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        makeTextYellow = false;

        CharacterEditorUI.currentSelectedDecriptionID = cachedDescID;
        GameUI.currentSelectedDecriptionID = cachedDescID;
        UpdateUI(perkID, wasSelected);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovered = true;
        UpdateUI(perkID, wasSelected);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovered = false;
        makeTextYellow = false;
        UpdateUI(perkID, wasSelected);
    }

    public void OnPlusPointerEnter(BaseEventData eventData)
    {
        if (interactible)
        {
            makeTextYellow = true;
            // Reports the cost as a temporary change whose sign follows the selection: a 3-point
            // perk sends +3 when unselected and -3 when selected.
            tempChangeCallback.Invoke(AssetDB.GetInstance().balanceData.GetPerkCost(perkID) * (wasSelected ? -1 : 1));
            UpdateUI(perkID, wasSelected);
        }
    }
    public void OnPlusPointerExit(BaseEventData eventData)
    {
        makeTextYellow = false;
        // Sends 0 in place of the cost that was sent on enter.
        tempChangeCallback.Invoke(0);
        UpdateUI(perkID, wasSelected);
    }
    public void OnPlusPointerClick(BaseEventData eventData)
    {
        if (interactible)
        {
            makeTextYellow = false;
            tempChangeCallback.Invoke(0);
            UpdateUI(perkID, wasSelected);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        makeTextYellow = true;
        UpdateUI(perkID, wasSelected);
    }
}

/// <summary>
/// Serializable so this int event can be wired in the inspector and keep its listeners on the
/// component.
/// </summary>
[Serializable]
public class OnTempChangeEvent : UnityEngine.Events.UnityEvent<int> { }
