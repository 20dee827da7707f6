/*
 * Shows the local team's and the other team's total scores, and each team's round score against
 * the target it must reach. It swaps team 0 and team 1 into the owner or enemy labels according to
 * the owner's team.
 */
using UnityEngine;
using RTLTMPro;

public class ShelemUIOwnerPanel : MonoBehaviour
{
    public RTLTextMeshPro ownerTotalScore;
    public RTLTextMeshPro ownerScoreToWinRound;
    public RTLTextMeshPro enemyTotalScore;
    public RTLTextMeshPro enemyScoreToWinRound;

    public int maxOwnerToWinRound = 0;
    public int maxEnemyToWinRound = 0;

    public void UpdateScores(int team0TotalScore, int team1TotalScore, int team0RoundScore, int team1RoundScore, byte ownerTeam, bool isOwnerTeamKing, int bid)
    {

        CalculteMaximumScoreToWin(isOwnerTeamKing, bid);
        // An ownerTeam other than 0 or 1 leaves every label unchanged, although the targets above
        // were still recalculated.
        if (ownerTeam == 0)
        {
            ownerTotalScore.text = "امتیاز شما" + team0TotalScore;
            enemyTotalScore.text = "امتیاز آنها" + team1TotalScore;
            ownerScoreToWinRound.text = team0RoundScore + "/" + maxOwnerToWinRound;
            enemyScoreToWinRound.text = team1RoundScore + "/" + maxEnemyToWinRound;
        }

        else if (ownerTeam == 1)
        {
            enemyTotalScore.text = "امتیاز آنها" + team0TotalScore;
            ownerTotalScore.text = "امتیاز شما" + team1TotalScore;
            enemyScoreToWinRound.text = team0RoundScore + "/" + maxEnemyToWinRound;
            ownerScoreToWinRound.text = team1RoundScore + "/" + maxOwnerToWinRound;
        }
    }

    void CalculteMaximumScoreToWin(bool isOwnerTeamKing, int bid)
    {
        // The two targets always add to 205. The king's team must reach the bid and the other team
        // 205 minus it, so a bid of 120 gives targets of 120 and 85.
        if (isOwnerTeamKing)
        {
            maxOwnerToWinRound = bid;
            maxEnemyToWinRound = 205 - bid;
        }
        else
        {
            maxEnemyToWinRound = bid;
            maxOwnerToWinRound = 205 - bid;
        }
    }
}
