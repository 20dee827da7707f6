
/// <summary>
/// Accumulates one team's score across rounds. WinMatch adds a match's points and counts the match,
/// while GetExtraCardsScore adds points only. CalculateRoundScore then sets the round result and
/// adds it to TotalScore. A king team short of its bid loses the bid (bid 120 with 90 points gives
/// -120), or twice the bid with no match won. Winning 12 matches gives 400 to either team.
/// </summary>
public class ShelemTeam
{
    public byte id;
    public int SelectedBid;
    public int PreviousTotalScore { get; private set; }
    public int TotalScore { get; private set; }
    public int CurrentRoundScore { get; private set; }
    public int MatchCount { get; private set; }
    public bool IsKing = false;
    #region methods
    public void CalculateRoundScore()
    {
        if (IsKing && (CurrentRoundScore < SelectedBid) && MatchCount > 0)
        {
            CurrentRoundScore = SelectedBid * -1;
        }

        if (IsKing && MatchCount == 12)
        {
            CurrentRoundScore = 400;
        }

        if (IsKing && MatchCount == 0)
        {
            CurrentRoundScore = SelectedBid * -2;
        }
        if (!IsKing && MatchCount == 12)
        {
            CurrentRoundScore = 400;
        }
        PreviousTotalScore = TotalScore;
        TotalScore += CurrentRoundScore;

    }

    public void ResetRound()
    {
        IsKing = false;
        CurrentRoundScore = 0;
        MatchCount = 0;
        SelectedBid = 0;
    }

    public void SetTeamKing(int bidValue)
    {
        IsKing = true;
        SelectedBid = bidValue;
    }

    public void WinMatch(int score)
    {
        CurrentRoundScore += score;
        MatchCount++;
    }

    public void GetExtraCardsScore(int score)
    {
        CurrentRoundScore += score;
    }
    #endregion
}
