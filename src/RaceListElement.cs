using UnityEngine;
using UnityEngine.UI;

public class RaceListElement : MonoBehaviour, IDynamicListElement<RaceID>
{
    private Text text;

    internal RaceID currentVal;
    private bool wasSelected = false;
    private bool hasApplied = false;

    public Color normalTextColor;
    public Color selectedTextColor;

    void Awake()
    {
        text = GetComponent<Text>();
    }

    public void UpdateUI(RaceID data, bool selected)
    {
        // Text and colour are rebuilt on the first call and when the race or the selection state changes, which
        // avoids a text lookup every refresh.
        if (!hasApplied || data != currentVal || wasSelected != selected)
        {
            text.text = Texts.GetText("UI.CharacterEditor.Race." + data + ".displayname");
            text.color = selected ? selectedTextColor : normalTextColor;
        }
        currentVal = data;
        wasSelected = selected;
        hasApplied = true;
    }
}
