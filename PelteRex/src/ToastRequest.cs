/*
 * Describes one toast: the message, the display duration in seconds that ToastPopup's timer waits,
 * a ToastType starting at Default, and an optional custom icon that overrides the type's icon. The
 * Set* methods change and return the same instance, and Success, Error, Warning and Info create a
 * request and set its type in one call.
 */
using UnityEngine;

/// <summary>
/// Data structure for showing a toast popup with a message
/// </summary>
public class ToastRequest
{
    public string Message { get; private set; }
    public float Duration { get; private set; }
    public ToastType Type { get; private set; }
    public Sprite CustomIcon { get; private set; }

    public ToastRequest(string message, float duration = 2f)
    {
        Message  = message;
        Duration = duration;
        Type     = ToastType.Default;
    }

    public ToastRequest SetType(ToastType type)
    {
        Type = type;
        return this;
    }

    /// <summary>
    /// Duration is stored as given, with no clamping.
    /// </summary>
    public ToastRequest SetDuration(float duration)
    {
        Duration = duration;
        return this;
    }

    public ToastRequest SetIcon(Sprite icon)
    {
        CustomIcon = icon;
        return this;
    }

    /// <summary>
    /// Success, Error, Warning and Info differ only in the type they set. Each defaults to 2
    /// seconds, like the constructor.
    /// </summary>
    public static ToastRequest Success(string message, float duration = 2f)
    {
        return new ToastRequest(message, duration).SetType(ToastType.Success);
    }

    public static ToastRequest Error(string message, float duration = 2f)
    {
        return new ToastRequest(message, duration).SetType(ToastType.Error);
    }

    public static ToastRequest Warning(string message, float duration = 2f)
    {
        return new ToastRequest(message, duration).SetType(ToastType.Warning);
    }

    public static ToastRequest Info(string message, float duration = 2f)
    {
        return new ToastRequest(message, duration).SetType(ToastType.Info);
    }
}
