/// <summary>
/// What a night action did to its target. Sent as a byte and used as the animator's
/// NightEffectValue (-1 and -2 are kept for sleep and stopped); None (0) is a result's default.
/// </summary>
public enum NightEffect : byte
{
    None = 0,
    Investigated = 1,
    Healed = 2,
    Killed = 3,
    KilledBySniper = 4,
    Negotiated = 5,
    Reported = 6
}
