using UnityEngine;
using UnityEngine.UI;

public class RaceListElement : MonoBehaviour, IDynamicListElement<RaceID>
{
    private Text text;

    internal RaceID currentVal;
    private bool wasSelected = false;

    public Color normalTextColor;
    public Color selectedTextColor;

    void Awake()
    {
        text = GetComponent<Text>();
    }

    public void UpdateUI(RaceID data, bool selected)
    {
        // Text and colour are rebuilt only when the race or the selection state changes, which
        // avoids a text lookup every refresh.
        if (data != currentVal || wasSelected != selected)
        {
            text.text = Texts.GetText("UI.CharacterEditor.Race." + data + ".displayname");
            text.color = selected ? selectedTextColor : normalTextColor;
        }
        currentVal = data;
        wasSelected = selected;
    }
}
