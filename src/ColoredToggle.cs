/*
 * A custom toggle that colors every target Graphic from its on, hover and interactive state. When
 * clicked on, it switches off the other toggles in radioGroup. UpdateUI recomputes all colors from
 * those fields, so each state change calls it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class ColoredToggle : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool interactive = true;
    public bool isOn;
    public Graphic checkMark;

    public Graphic[] targets;
    public Color onColor;
    public Color offColor;
    public Color highlightOnColor;
    public Color highlightOffColor;
    public Color disabledColor;

    bool hovered;

    public ColoredToggle[] radioGroup;
    public UnityEvent onTurnOnEvent;

    public UnityEvent onClickEvent;

    void Start()
    {
        UpdateUI();
    }

    /// <summary>
    /// Priority: disabledColor when not interactive, otherwise the hover color over the on/off
    /// color; for example, interactive, on and hovered gives highlightOnColor.
    /// </summary>
    public void UpdateUI()
    {
        for (int i = 0; i < targets.Length; i++)
        {
            if (interactive)
            {
                targets[i].color = isOn ? onColor : offColor;

                if (hovered)
                    targets[i].color = isOn ? highlightOnColor : highlightOffColor;
            }
            else
            {
                targets[i].color = disabledColor;
            }
        }

        if (checkMark != null)
            checkMark.enabled = isOn;
    }

    public void SetOnState(bool isOn)
    {
        this.isOn = isOn;
        UpdateUI();
    }

    /// <summary>
    /// A click only turns the toggle on, never off. onTurnOnEvent fires just on the change from off
    /// to on, while onClickEvent fires on every interactive click.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if(interactive)
        {
            if(!isOn)
            {
                isOn = true;
                onTurnOnEvent.Invoke();
                for (int i = 0; i < radioGroup.Length; i++)
                {
                    // radioGroup may list this toggle itself, and this check keeps it from
                    // switching itself back off.
                    if (radioGroup[i] != this)
                        radioGroup[i].SetOnState(false);
                }
            }

            onClickEvent.Invoke();
        }

        UpdateUI();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovered = true;
        UpdateUI();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovered = false;
        UpdateUI();
    }
}
