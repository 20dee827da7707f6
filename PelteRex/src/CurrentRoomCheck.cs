using System;
using System.Collections.Generic;

/// <summary>
/// Maps the current-room envelope to what the player should do right now.
/// A missed or empty poll tick is never read as "room closed".
/// </summary>
public static class CurrentRoomCheck
{
    /// <summary>Poll cadence while the player is attached to a room (waiting or playing).</summary>
    public const int IntervalMilliseconds = 3000;

    public enum Decision
    {
        /// <summary>Nothing changed; keep polling.</summary>
        Stay,

        /// <summary>The room was closed (envelope inRoom=false, or phase closed).</summary>
        Leave,

        /// <summary>The room entered play; open the game.</summary>
        Start,

        /// <summary>Request failure or incomplete body; keep polling without tearing down.</summary>
        Retry,
    }

    /// <summary>
    /// Checks run in a fixed order: a failed or empty result wins, then leaving, then starting, so
    /// a dropped tick never tears down the room.
    /// </summary>
    public static Decision Decide(ApiResult<CurrentRoomResponse> result)
    {
        if (!result.IsSuccess || result.Value == null)
        {
            return Decision.Retry;
        }

        CurrentRoomResponse env = result.Value;
        // A closed phase means leave even when the envelope still reports the player as in the
        // room.
        bool noLongerInRoom = !env.InRoom || IsPhase(env.Phase, "closed");
        if (noLongerInRoom)
        {
            return Decision.Leave;
        }

        if (IsPhase(env.Phase, "playing"))
        {
            // Playing without a room object yields Retry, not Start, so the game never opens with
            // no room data.
            return env.Room != null ? Decision.Start : Decision.Retry;
        }

        return Decision.Stay;
    }

    /// <summary>
    /// The envelope says the match is playing but the room object is missing. The caller
    /// must not enter the game yet; a subsequent poll is expected to carry the room.
    /// </summary>
    public static bool IsPlayingWithoutRoom(ApiResult<CurrentRoomResponse> result)
    {
        // Reads Value before checking success; the later null check on env keeps a failed result
        // from reaching its fields.
        CurrentRoomResponse env = result.Value;
        return result.IsSuccess && env != null && env.InRoom && IsPhase(env.Phase, "playing") && env.Room == null;
    }

    /// <summary>
    /// Carries the locally known presents into an incoming room state that does not ship them.
    /// Only the Presents list is carried over; nothing else is touched.
    /// </summary>
    public static void KeepPresents(Room previous, Room incoming)
    {
        if (incoming == null)
        {
            return;
        }

        List<Present> known = previous != null ? previous.Presents : null;
        // Only an absent or empty incoming list is replaced; a non-empty incoming list always
        // wins, and a null previous room leaves incoming unchanged.
        if ((incoming.Presents == null || incoming.Presents.Count == 0) && known != null)
        {
            // The list instance is shared with the previous room rather than copied.
            incoming.Presents = known;
        }
    }

    /// <summary>
    /// Null phase never matches, so an envelope without a phase falls through to Stay.
    /// </summary>
    private static bool IsPhase(string phase, string expected) => string.Equals(phase, expected, StringComparison.OrdinalIgnoreCase);
}
