/*
 * Describes one dialog: its title, message, priority, background-click behaviour and the row of
 * buttons the popup builds from. The legacy constructors take confirm and cancel text and
 * callbacks, then turn them into Buttons straight away, so consumers can read Buttons on every
 * path. The builder path copies the builder's list instead. It leaves ConfirmText, CancelText,
 * ShowCancelButton, OnConfirm and OnCancel at their initial values, which are not derived from
 * Buttons. Alert and Confirm are shortcuts over the full constructor.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DialogRequest
{
    public string Title { get; private set; }
    public string Message { get; private set; }

    // Legacy API fields (still supported)
    public string ConfirmText { get; private set; } = "OK";
    public string CancelText { get; private set; } = "Cancel";
    public bool ShowCancelButton { get; private set; } = true;

    // New API fields
    /// <summary>Dynamic button list for DialogPopup (new builder API).</summary>
    public List<DialogButtonConfig> Buttons { get; private set; } = new List<DialogButtonConfig>();

    public PopupPriority Priority { get; private set; } = PopupPriority.Normal;
    public bool CloseOnBackgroundClick { get; private set; } = true;
    /// <summary>
    /// Only the builder path sets this; every legacy constructor leaves it null.
    /// </summary>
    public Action OnBackgroundClick { get; private set; }

    /// <summary>Legacy confirm callback. Use Buttons with onClick in new builder API.</summary>
    public Action OnConfirm { get; private set; }

    /// <summary>Legacy cancel callback. Use Buttons with onClick in new builder API.</summary>
    public Action OnCancel { get; private set; }

    /// <summary>
    /// Gives a purple "OK" button and a red "Cancel" button, both with null callbacks.
    /// </summary>
    public DialogRequest(string title, string message)
    {
        Title   = title;
        Message = message;
        BuildLegacyButtons();
    }

    public DialogRequest(string title, string message, PopupPriority priority)
    {
        Title    = title;
        Message  = message;
        Priority = priority;
        BuildLegacyButtons();
    }

    /// <summary>
    /// BuildLegacyButtons runs last because it reads the properties assigned just above. Called
    /// earlier, it would build buttons from the initial values instead.
    /// </summary>
    public DialogRequest(
        string title, string message,
        string confirmText = "OK", string cancelText = "Cancel",
        Action onConfirm = null, Action onCancel = null,
        bool showCancelButton = true, bool closeOnBackgroundClick = true,
        PopupPriority priority = PopupPriority.Normal)
    {
        Title               = title;
        Message             = message;
        ConfirmText         = confirmText;
        CancelText          = cancelText;
        OnConfirm           = onConfirm;
        OnCancel            = onCancel;
        ShowCancelButton    = showCancelButton;
        CloseOnBackgroundClick = closeOnBackgroundClick;
        Priority            = priority;
        BuildLegacyButtons();
    }

    /// <summary>
    /// Converts legacy ConfirmText/CancelText/callbacks into Buttons list.
    /// Called in constructor so old API is transparently converted at zero cost to new path.
    /// </summary>
    private void BuildLegacyButtons()
    {
        // Clearing first means the list holds exactly the buttons built here, with nothing
        // duplicated.
        Buttons.Clear();
        // Null texts fall back to the defaults, but empty strings are kept as given. The confirm
        // button always comes first and is purple; the cancel button is second and red.
        Buttons.Add(new DialogButtonConfig(ConfirmText ?? "OK", DialogButtonStyle.Purple, OnConfirm));
        if (ShowCancelButton)
            Buttons.Add(new DialogButtonConfig(CancelText ?? "Cancel", DialogButtonStyle.Red, OnCancel));
    }

    /// <summary>
    /// The empty cancel text is never shown because showCancelButton is false, so there is one
    /// button. Background clicks do not close the dialog.
    /// </summary>
    public static DialogRequest Alert(string title, string message, string buttonText = "OK", Action onConfirm = null)
    {
        return new DialogRequest(
            title, message, buttonText, "", onConfirm, null,
            showCancelButton: false, closeOnBackgroundClick: false);
    }

    public static DialogRequest Confirm(string title, string message, Action onConfirm = null,
        Action onCancel = null, string confirmText = "Confirm", string cancelText = "Cancel")
    {
        // Everything else uses the constructor defaults: the cancel button is shown, a background
        // click closes the dialog, and priority is Normal. The confirm label defaults to "Confirm"
        // here but to "OK" in the constructor.
        return new DialogRequest(title, message, confirmText, cancelText, onConfirm, onCancel);
    }

    #region Builder Entry Point

    public static DialogRequestBuilder Create(string title, string message)
    {
        return new DialogRequestBuilder(title, message);
    }

    /// <summary>
    /// Title stays null on this path.
    /// </summary>
    public static DialogRequestBuilder Create(string message)
    {
        return new DialogRequestBuilder(message);
    }

    #endregion

    internal DialogRequest(DialogRequestBuilder builder)
    {
        Title                  = builder.Title;
        Message                = builder.Message;
        Priority               = builder.Priority;
        CloseOnBackgroundClick = builder.CloseOnBackgroundClick;
        OnBackgroundClick      = builder.OnBackgroundClick;
        // Copying the list means later AddButton calls on the same builder do not change this
        // request. The DialogButtonConfig entries themselves are shared. Because of the builder's
        // cap, the count here is 0 to 3.
        Buttons                = new List<DialogButtonConfig>(builder.Buttons);

        // Safety: if no buttons defined via builder, add a default OK
        if (Buttons.Count == 0)
            Buttons.Add(new DialogButtonConfig("OK", DialogButtonStyle.Purple));
    }
}
