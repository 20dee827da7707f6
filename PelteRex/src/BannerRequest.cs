/*
 * Holds the settings for one banner popup: its image, an optional title and description, click and
 * close callbacks, a queue priority, and whether a click on the banner or its background closes
 * it. A request can be filled in two ways. One is the constructor followed by Set* calls on that
 * same instance. The other is Create, which returns a BannerRequestBuilder whose With* calls
 * collect values until Build copies them into a new request through the internal constructor. Both
 * paths start from the same defaults: Normal priority and both close flags true.
 */
using System;
using UnityEngine;

/// <summary>
/// Data structure for showing a banner popup with an image
/// </summary>
[Serializable]
public class BannerRequest
{
    public Sprite Image { get; private set; }
    public string Title { get; private set; }
    public string Description { get; private set; }
    public Action OnClick { get; private set; }
    public Action OnClose { get; private set; }
    /// <summary>
    /// BannerSubManager inserts a queued request ahead of the first one with a lower numeric
    /// priority, so requests of equal priority keep their arrival order.
    /// </summary>
    public PopupPriority Priority { get; private set; } = PopupPriority.Normal;
    public bool CloseOnClick { get; private set; } = true;
    public bool CloseOnBackgroundClick { get; private set; } = true;

    /// <summary>
    /// Title and Description stay null unless set later. Nothing here checks image for null.
    /// </summary>
    public BannerRequest(Sprite image, Action onClick = null)
    {
        Image = image;
        OnClick = onClick;
    }

    #region Fluent API (Backwards Compatible)

    /// <summary>
    /// Every Set* method changes this instance and returns it for chaining. A request already
    /// passed to Show and waiting in the queue is the same object, so a later Set* call changes
    /// what will be shown.
    /// </summary>
    public BannerRequest SetTitle(string title)
    {
        Title = title;
        return this;
    }

    public BannerRequest SetDescription(string description)
    {
        Description = description;
        return this;
    }

    public BannerRequest SetOnClick(Action onClick)
    {
        OnClick = onClick;
        return this;
    }

    public BannerRequest SetOnClose(Action onClose)
    {
        OnClose = onClose;
        return this;
    }

    public BannerRequest SetPriority(PopupPriority priority)
    {
        Priority = priority;
        return this;
    }

    public BannerRequest SetCloseOnClick(bool close)
    {
        CloseOnClick = close;
        return this;
    }

    public BannerRequest SetCloseOnBackgroundClick(bool close)
    {
        CloseOnBackgroundClick = close;
        return this;
    }

    #endregion

    #region Builder Entry Point

    /// <summary>
    /// Create a new BannerRequest using the fluent Builder API
    /// </summary>
    public static BannerRequestBuilder Create(Sprite image)
    {
        return new BannerRequestBuilder(image);
    }

    #endregion

    /// <summary>
    /// Build from BannerRequestBuilder
    /// </summary>
    internal BannerRequest(BannerRequestBuilder builder)
    {
        // Each builder value is copied once. Building again from the same builder gives a separate
        // request with the same values and the same delegate references.
        Image = builder.Image;
        Title = builder.Title;
        Description = builder.Description;
        OnClick = builder.OnClick;
        OnClose = builder.OnClose;
        Priority = builder.Priority;
        CloseOnClick = builder.CloseOnClick;
        CloseOnBackgroundClick = builder.CloseOnBackgroundClick;
    }
}

/// <summary>
/// Fluent builder for BannerRequest - clean, readable API for creating banners
/// </summary>
public class BannerRequestBuilder
{
    /// <summary>
    /// Image is get-only and fixed by the builder's constructor, so it cannot be swapped after
    /// Create.
    /// </summary>
    internal Sprite Image { get; }
    internal string Title { get; private set; }
    internal string Description { get; private set; }
    internal Action OnClick { get; private set; }
    internal Action OnClose { get; private set; }
    internal PopupPriority Priority { get; private set; } = PopupPriority.Normal;
    internal bool CloseOnClick { get; private set; } = true;
    internal bool CloseOnBackgroundClick { get; private set; } = true;

    public BannerRequestBuilder(Sprite image)
    {
        Image = image;
    }

    public BannerRequestBuilder WithTitle(string title)
    {
        Title = title;
        return this;
    }

    public BannerRequestBuilder WithDescription(string description)
    {
        Description = description;
        return this;
    }

    public BannerRequestBuilder WithOnClick(Action onClick)
    {
        OnClick = onClick;
        return this;
    }

    public BannerRequestBuilder WithOnClose(Action onClose)
    {
        OnClose = onClose;
        return this;
    }

    public BannerRequestBuilder WithPriority(PopupPriority priority)
    {
        Priority = priority;
        return this;
    }

    /// <summary>
    /// The parameter defaults to true, so calling this with no argument keeps the initial
    /// behaviour. Pass false to keep the banner open after a click.
    /// </summary>
    public BannerRequestBuilder CloseAfterClick(bool close = true)
    {
        CloseOnClick = close;
        return this;
    }

    public BannerRequestBuilder CloseOnBackground(bool close = true)
    {
        CloseOnBackgroundClick = close;
        return this;
    }

    /// <summary>
    /// Build the BannerRequest from this builder
    /// </summary>
    public BannerRequest Build()
    {
        // Each call makes a new request, so one builder can produce several independent requests.
        return new BannerRequest(this);
    }
}
