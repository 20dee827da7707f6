using System.Collections.Generic;

/// <summary>
/// One seat's state as sent to the UI: flags packed as bit 0 turn, bit 1 king, bit 2 passed bid,
/// bits 3-4 team.
/// </summary>
public class ShelemPlayerData
{
    public byte id;
    public byte bidValue;
    public List<byte> cards;
    public byte IsTurn_IsKing_IsPassBid_Team;
}
