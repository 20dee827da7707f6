using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client-side limit on how many stickers can be sent within a time window.
/// </summary>
public static class StickerSendGate
{
    private const int MaxSendsInWindow = 20;
    private const float WindowSeconds = 10f;

    /// <summary>
    /// Holds unscaled timestamps of accepted sends, oldest first.
    /// </summary>
    private static readonly Queue<float> Sends = new Queue<float>();

    public static bool TryConsume()
    {
        // Unscaled time keeps the window running while the game is paused or time-scaled.
        var now = Time.unscaledTime;
        while (Sends.Count > 0 && now - Sends.Peek() > WindowSeconds)
            Sends.Dequeue();

        // Example: 20 sends at t=0 block further sends until t is past 10 seconds; rejected
        // attempts are not recorded.
        if (Sends.Count >= MaxSendsInWindow)
            return false;

        Sends.Enqueue(now);
        return true;
    }
}
