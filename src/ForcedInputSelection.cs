/*
 * Keeps the InputField on this object selected and active by refocusing it every frame, so it
 * keeps taking typed text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForcedInputSelection : MonoBehaviour
{
    InputField inputField;

    void Start()
    {
        inputField = GetComponent<InputField>();
    }

    void Update()
    {
        inputField.Select();
        inputField.ActivateInputField();
    }
}
