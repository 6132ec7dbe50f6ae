/*
 * Holds the references for one row of a key-binding list: the Controls entry it stands for, its
 * name and key labels, and the primary and alternate key buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlsListElement : MonoBehaviour
{
    internal Controls control;
    public Text controlName;
    public Text primaryKeyLabel;
    public Text alternateLabel;
    public Button primaryButton;
    public Button alternateButton;
}
