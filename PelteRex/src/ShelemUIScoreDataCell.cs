/*
 * Fills one row of the round score board from a ShelemRoundScoreData: each team's previous and new
 * totals on either side of the selected bid, with the crown icon on one side.
 */
using UnityEngine;
using RTLTMPro;
using UnityEngine.UI;

public class ShelemUIScoreDataCell : MonoBehaviour
{
    public int id;

    [Header("---   Left Board   ---")]
    public RTLTextMeshPro team0PastTotalScore;
    public RTLTextMeshPro team0NewScore;
    public Image team0CrownIcon;
    [Header("---   Mid Board   ---")]
    [Space(10)]
    public RTLTextMeshPro selectedBid;
    [Header("---   Right Board   ---")]
    [Space(10)]
    public RTLTextMeshPro team1PastTotalScore;
    public RTLTextMeshPro team1NewScore;
    public Image team1CrownIcon;

    public void Setup(ShelemRoundScoreData data)
    {
        id = data.id;
        team0PastTotalScore.text = data.team0PastTotalScore.ToString();
        team0NewScore.text = data.team0TotalScore.ToString();

        selectedBid.text = data.selectedBid.ToString();

        team1PastTotalScore.text = data.team1PastTotalScore.ToString();
        team1NewScore.text = data.team1TotalScore.ToString();

        // Any crownIconTeam other than 0 puts the crown on team 1's side, so exactly one of the
        // two icons is ever enabled.
        if (data.crownIconTeam == 0)
        {
            team0CrownIcon.enabled = true;
            team1CrownIcon.enabled = false;
        }
        else
        {
            team0CrownIcon.enabled = false;
            team1CrownIcon.enabled = true;
        }
    }
}
