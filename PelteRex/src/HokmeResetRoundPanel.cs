/*
 * Shows how many round points a team gained since the panel last looked. GetScores picks team 1
 * when PlayerTurnIndex is 0 or 2 (otherwise team 2), shows the difference between the table's
 * round count and the panel's stored total, and starts the animator. StopAnimation hides the label
 * and pauses the animator again.
 */
using UnityEngine;

public class HokmeResetRoundPanel : MonoBehaviour
{
    [Header("| (^__^)")]
    [Space(50f)]
    public Animator anim;
    public UnityEngine.UI.Text AddScore;
    public UnityEngine.UI.Text Team_1_Score_txt;
    public UnityEngine.UI.Text Team_2_Score_txt;

    public RectTransform AddScore_trans;
    public RectTransform Team_1;
    public RectTransform Team_2;

    public int Score;
    public int team_1_Score;
    public int team_2_Score;

    void Start() 
    {
        // The animator stays paused until GetScores sets its speed to 1.
        anim.speed = 0f;
        AddScore.gameObject.SetActive(false);
    }

    public void GetScores()
    {
        int scoreSaveForAddWinRound = 0;
        int team_FindScore = 1;

        if(HokmeManager._head.PlayerTurnIndex == 0 || HokmeManager._head.PlayerTurnIndex == 2)
        {
            team_FindScore = 1;
            // Example: team_1_round 5 and team_1_Score 3 give "+2". team_1_Score then becomes 5,
            // so the next call counts only newer rounds.
            scoreSaveForAddWinRound = HokmeManager._head.table.team_1_round-team_1_Score;
        }
        else
        {
            team_FindScore = 2;
            scoreSaveForAddWinRound = HokmeManager._head.table.team_2_round-team_2_Score;
        }

        AddScore.text = "+" + scoreSaveForAddWinRound.ToString();

        if (team_FindScore == 1)
        {
            AddScore_trans.SetParent(Team_1);
            team_1_Score += scoreSaveForAddWinRound;
        }
        else if (team_FindScore == 2)
        {
            AddScore_trans.SetParent(Team_2);
            team_2_Score += scoreSaveForAddWinRound;
        }

        // The position is reset after SetParent so the label sits at the chosen team's origin.
        AddScore_trans.localPosition = Vector3.zero;
        AddScore.gameObject.SetActive(true);

        anim.speed = 1f;
    }

    public void StopAnimation()
    {
        AddScore.gameObject.SetActive(false);
        anim.speed = 0;
    }
}
