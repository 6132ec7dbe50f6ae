/*
 * One dialog component reused for every message box: OK/Cancel text messages, blocking variants
 * that cover the screen, and password or plain-text input with a Done button. Each open first
 * hides every group, button and the blocker, then enables only the parts its DialogType needs, so
 * nothing is left over from a previous dialog. Close hides the dialog and reports the result to
 * whichever callback the last open stored, passing the typed text to the two-argument callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupMessage : MonoBehaviour
{
    public GameObject inputBlocker; // Blocks all input over the whole screen so the player has to confirm the dialog first

    // Generic text message with buttons for Ok and/or Cancel
    public GameObject genericTextMessageGroup;
    public Text genericTextMessageLabel;

    // Text input with Ok and/or Cancel buttons
    public GameObject textInutGroup;
    public Text textInputMessageLabel;
    public InputField textInput;

    // Buttons for all kinds of messages
    public Button OK_Button;
    public Button Cancel_Button;
    public Button Done_Button;

    /// <summary>
    /// At most one of these is set after an open: the bool overload clears the text callback, and
    /// the two-argument overload passes a null bool callback.
    /// </summary>
    System.Action<bool> dialogCallback;
    System.Action<bool, string> passwordDialogCallback;

    /// <summary>
    /// A type with no case below opens the dialog with every part hidden.
    /// </summary>
    public void OpenMessageDialog(string message, DialogType type, System.Action<bool> dialogCallback)
    {
        this.gameObject.SetActive(true);

        this.dialogCallback = dialogCallback;
        this.passwordDialogCallback = null;

        genericTextMessageGroup.SetActive(false);
        textInutGroup.SetActive(false);

        OK_Button.gameObject.SetActive(false);
        Cancel_Button.gameObject.SetActive(false);
        Done_Button.gameObject.SetActive(false);
        
        // Only the types whose names start with Blocking turn the blocker back on.
        inputBlocker.SetActive(false);

        switch (type)
        {
            // This type has no buttons, so the dialog only goes away through a Close call.
            case DialogType.BlockingMessage:
                genericTextMessageGroup.SetActive(true);
                genericTextMessageLabel.text = message;

                inputBlocker.SetActive(true);
                break;
            case DialogType.BlockingOKOnlyMessage:
                genericTextMessageGroup.SetActive(true);
                genericTextMessageLabel.text = message;
                OK_Button.gameObject.SetActive(true);
                
                inputBlocker.SetActive(true);
                break;
            case DialogType.BlockingCancelOnlyMessage:
                genericTextMessageGroup.SetActive(true);
                genericTextMessageLabel.text = message;
                Cancel_Button.gameObject.SetActive(true);
                
                inputBlocker.SetActive(true);
                break;
            case DialogType.BlockingYesNoMessage:
                genericTextMessageGroup.SetActive(true);
                genericTextMessageLabel.text = message;
                OK_Button.gameObject.SetActive(true);
                Cancel_Button.gameObject.SetActive(true);

                inputBlocker.SetActive(true);
                break;
            case DialogType.CancelOnlyMessage:
                genericTextMessageGroup.SetActive(true);
                genericTextMessageLabel.text = message;
                Cancel_Button.gameObject.SetActive(true);
                break;
            case DialogType.OkMessage:
                genericTextMessageGroup.SetActive(true);
                genericTextMessageLabel.text = message;
                OK_Button.gameObject.SetActive(true);
                break;
            case DialogType.PasswordInput:
                textInutGroup.SetActive(true);
                textInputMessageLabel.text = message;
                // Each input dialog starts empty and focused; the Password content type masks the
                // typed characters.
                textInput.text = string.Empty;
                textInput.contentType = InputField.ContentType.Password;

                Done_Button.gameObject.SetActive(true);

                textInput.ActivateInputField();
                textInput.Select();
                break;
            case DialogType.PlainTextInput:
                textInutGroup.SetActive(true);
                textInputMessageLabel.text = message;
                textInput.text = string.Empty;
                textInput.contentType = InputField.ContentType.Standard;

                Done_Button.gameObject.SetActive(true);

                textInput.ActivateInputField();
                textInput.Select();
                break;
            case DialogType.YesNoMessage:
                genericTextMessageGroup.SetActive(true);
                genericTextMessageLabel.text = message;
                Cancel_Button.gameObject.SetActive(true);
                OK_Button.gameObject.SetActive(true);
                break;
        }
    }

    public void OpenMessageDialog(string message, DialogType type, System.Action<bool, string> passwordDialogCallback)
    {
        this.gameObject.SetActive(true);

        this.passwordDialogCallback = passwordDialogCallback;

        // The cast selects the bool-only overload; passwordDialogCallback is set again after it while
        // dialogCallback stays cleared.
        OpenMessageDialog(message, type, (System.Action<bool>) null);

        this.passwordDialogCallback = passwordDialogCallback;
    }

    public void Close(bool result)
    {
        this.gameObject.SetActive(false);

        // Both callbacks are copied and cleared before either runs, so a callback that opens a new
        // dialog keeps the new callbacks instead of having them wiped afterwards.
        System.Action<bool> callback = dialogCallback;
        System.Action<bool, string> passwordCallback = passwordDialogCallback;
        dialogCallback = null;
        passwordDialogCallback = null;

        if (callback != null)
        {
            callback(result);
        }

        if (passwordCallback != null)
        {
            // Gets the result plus the current input text, even when the result is false.
            passwordCallback(result, textInput.text);
        }
    }
}
