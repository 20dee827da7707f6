using System;
using System.Collections.Generic;

/// <summary>
/// Fluent builder for DialogRequest.
/// Supports up to 3 buttons (1 to 3) with any style combination.
/// Usage:
/// <code>
/// PopupSystem.Dialog(
///     DialogRequest
///         .Create("Title", "Message")
///         .AddButton("Buy Coin", DialogButtonStyle.Purple)
///         .AddButton("Buy Diamond", DialogButtonStyle.Orange)
///         .AddButton("Close", DialogButtonStyle.Red)
///         .Build()
/// );
/// </code>
/// </summary>
public class DialogRequestBuilder
{
    /// <summary>
    /// Title stays null when the message-only constructor is used.
    /// </summary>
    internal string Title     { get; }
    internal string Message   { get; }
    internal PopupPriority Priority { get; private set; } = PopupPriority.Normal;
    internal bool   CloseOnBackgroundClick { get; private set; } = true;
    internal Action OnBackgroundClick { get; private set; }
    /// <summary>
    /// Holds up to 3 buttons in the order they are added.
    /// </summary>
    internal List<DialogButtonConfig> Buttons { get; } = new List<DialogButtonConfig>(3);

    public DialogRequestBuilder(string title, string message)
    {
        Title   = title;
        Message = message;
    }

    public DialogRequestBuilder(string message)
    {
        Message = message;
    }

    /// <summary>
    /// Add a button to the dialog. Buttons are automatically arranged in a row.
    /// Add up to 3 buttons; extra calls are silently ignored.
    /// </summary>
    public DialogRequestBuilder AddButton(
        string text,
        DialogButtonStyle style = DialogButtonStyle.Purple,
        Action onClick = null,
        bool closeOnClick = true)
    {
        // The fourth and later calls are dropped; the builder keeps returning itself so the chain
        // is not broken.
        if (Buttons.Count < 3)
            Buttons.Add(new DialogButtonConfig(text, style, onClick, closeOnClick));
        return this;
    }

    public DialogRequestBuilder SetPriority(PopupPriority priority)
    {
        Priority = priority;
        return this;
    }

    public DialogRequestBuilder SetCloseOnBackground(bool close)
    {
        CloseOnBackgroundClick = close;
        return this;
    }

    public DialogRequestBuilder SetBackgroundAction(Action action)
    {
        OnBackgroundClick = action;
        return this;
    }

    public DialogRequest Build()
    {
        return new DialogRequest(this);
    }
}
