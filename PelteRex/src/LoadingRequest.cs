using System;
using UnityEngine;

/// <summary>
/// Data structure for showing a loading popup with text
/// </summary>
public class LoadingRequest
{
    /// <summary>Unique request ID for tracking</summary>
    public int RequestId { get; private set; }

    /// <summary>Time to show the popup after request (in seconds)</summary>
    public float ShowTime { get; private set; } = .4f;

    /// <summary>Message text to display</summary>
    public string MessageText { get; private set; } = "Loading...";

    /// <summary>Callback when user clicks cancel button</summary>
    public Action OnCancel { get; private set; }

    /// <summary>Callback when popup is hidden</summary>
    public Action OnHide { get; private set; }

    /// <summary>Whether the loading popup can be cancelled by user</summary>
    public bool IsCancellable { get; private set; }

    /// <summary>Auto-incrementing ID for unique request tracking</summary>
    private static int nextId;

    public LoadingRequest(string messageText = "Loading...")
    {
        // Ids come from a static counter that is shared by both constructors and increases by one
        // per request.
        RequestId   = nextId++;
        MessageText = messageText;
    }

    #region Fluent API (Backwards Compatible)

    public LoadingRequest SetShowTime(float showTime)
    {
        // Negative values clamp to 0, which means the popup shows without delay.
        ShowTime = Mathf.Max(0, showTime);
        return this;
    }

    public LoadingRequest SetMessageText(string messageText)
    {
        // Null or empty falls back to "Loading..." here, but the constructor stores the argument
        // as given.
        MessageText = string.IsNullOrEmpty(messageText) ? "Loading..." : messageText;
        return this;
    }

    public LoadingRequest SetCancelCallback(Action onCancel)
    {
        OnCancel = onCancel;
        return this;
    }

    public LoadingRequest SetOnHide(Action onHide)
    {
        OnHide = onHide;
        return this;
    }

    public LoadingRequest SetCancellable(bool cancellable)
    {
        IsCancellable = cancellable;
        return this;
    }

    #endregion

    #region Builder Entry Point

    /// <summary>
    /// Create a new LoadingRequest using the fluent Builder API
    /// </summary>
    public static LoadingRequestBuilder Create(string messageText = "Loading...")
    {
        return new LoadingRequestBuilder(messageText);
    }

    #endregion

    /// <summary>
    /// Build from LoadingRequestBuilder
    /// </summary>
    internal LoadingRequest(LoadingRequestBuilder builder)
    {
        // Draws an id from the same counter, so direct and built requests never share an id while
        // the counter stays in range.
        RequestId    = nextId++;
        ShowTime     = builder.ShowTime;
        MessageText  = builder.MessageText;
        OnCancel     = builder.OnCancel;
        OnHide       = builder.OnHide;
        IsCancellable = builder.IsCancellable;
    }
}

/// <summary>
/// Fluent builder for LoadingRequest - clean, readable API for creating loading requests
/// </summary>
public class LoadingRequestBuilder
{
    internal float  ShowTime     { get; private set; } = .4f;
    internal string MessageText  { get; private set; } = "Loading...";
    internal Action OnCancel     { get; private set; }
    internal Action OnHide       { get; private set; }
    internal bool   IsCancellable { get; private set; }

    public LoadingRequestBuilder(string messageText = "Loading...")
    {
        // Unlike WithMessage, this takes null or empty without falling back.
        MessageText = messageText;
    }

    public LoadingRequestBuilder WithShowTime(float showTime)
    {
        ShowTime = Mathf.Max(0, showTime);
        return this;
    }

    public LoadingRequestBuilder WithMessage(string messageText)
    {
        MessageText = string.IsNullOrEmpty(messageText) ? "Loading..." : messageText;
        return this;
    }

    public LoadingRequestBuilder WithCancelCallback(Action onCancel)
    {
        OnCancel = onCancel;
        return this;
    }

    public LoadingRequestBuilder WithOnHide(Action onHide)
    {
        OnHide = onHide;
        return this;
    }

    public LoadingRequestBuilder AsCancellable(bool cancellable = true)
    {
        IsCancellable = cancellable;
        return this;
    }

    /// <summary>
    /// Build the LoadingRequest from this builder
    /// </summary>
    public LoadingRequest Build()
    {
        return new LoadingRequest(this);
    }
}
