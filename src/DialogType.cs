using UnityEngine;

/// <summary>
/// Determines what type of dialog will show up, each comes from a pool of premade dialogs that wil change depending on type.
/// </summary>
[System.Serializable] //all you need to be visible in the inspector
public enum DialogType
{
    /// <summary>
    /// The dialog type's integer value is stored in the inspector. Append new types at the end so
    /// existing settings keep the same type.
    /// </summary>
    BlockingMessage,
    BlockingOKOnlyMessage,
    BlockingCancelOnlyMessage,
    BlockingYesNoMessage,
    CancelOnlyMessage,
    OkMessage,
    YesNoMessage,
    /// <summary>
    /// ItemAmount and the dialog types after it are input or picker dialogs, not plain messages.
    /// </summary>
    ItemAmount,
    Generic,
    PlainTextInput,
    PasswordInput,
    ColorPicker,
    CustomColorPicker,
    /// <summary>
    /// TimedMessage is the last value. New dialog types go after it.
    /// </summary>
    TimedMessage
}
