/*
 * Carries the data for one notification popup: title, message, display duration, a type from the
 * nested enum, and an optional icon plus click and hide callbacks. The constructor sets the text,
 * duration and type, and each Set* method changes and returns the same instance for chaining.
 */
using System;
using UnityEngine;

/// <summary>
/// Data structure for showing a notification popup with icon and message
/// </summary>
public class NotificationRequest
{
    public string Title { get; private set; }
    public string Message { get; private set; }
    public float Duration { get; private set; }
    public NotificationType Type { get; private set; }
    public Sprite Icon { get; private set; }
    public Action OnClick { get; private set; }
    public Action OnHide { get; private set; }

    /// <summary>
    /// Duration defaults to 4 and type to Attention. No value is clamped, so a zero or negative
    /// duration is stored unchanged.
    /// </summary>
    public NotificationRequest(string title, string message, float duration = 4f,
        NotificationType type = NotificationType.Attention)
    {
        Title    = title;
        Message  = message;
        Duration = duration;
        Type     = type;
    }

    public NotificationRequest SetIcon(Sprite icon)
    {
        Icon = icon;
        return this;
    }

    public NotificationRequest SetType(NotificationType type)
    {
        Type = type;
        return this;
    }

    public NotificationRequest SetOnClick(Action onClick)
    {
        OnClick = onClick;
        return this;
    }

    public NotificationRequest SetOnHide(Action onHide)
    {
        OnHide = onHide;
        return this;
    }

    public NotificationRequest SetDuration(float duration)
    {
        Duration = duration;
        return this;
    }

    /// <summary>
    /// This enum is nested, so outside code refers to it as NotificationRequest.NotificationType.
    /// </summary>
    public enum NotificationType
    {
        Attention,
        Error,
        Warning
    }
}
