/// <summary>
/// One row of the round score table: both teams' totals before and after the round, the winning
/// bid, and the king's team (0 or 1) for the crown.
/// </summary>
public class ShelemRoundScoreData
{
    public int id;
    public int team0PastTotalScore;
    public int team1PastTotalScore;
    public int team0TotalScore;
    public int team1TotalScore;
    public byte selectedBid;
    public int crownIconTeam;
}
