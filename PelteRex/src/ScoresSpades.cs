/*
 * Keeps the two teams' running totals, applies round outcomes to them and shows each team's change
 * for the round as a signed, coloured label. kingwin, kingShelam and kingshelemPlus each adjust
 * the totals and labels, then call addtoTexts, which redraws both totals, runs the history hook
 * and then the target check. SetTeamScore stands apart: it turns one player's bid and tricks into
 * a points value and clears that player's counters for the next hand.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// انجام و مدیریت امتیازات کاربران
/// </summary>
public class ScoresSpades : MonoBehaviour
{
    public GameObject arrey, VectoryPanle;

    public int TargetScore,team1Score, team2Score, team1Dast, team2Dast;

    public Text txt_team1, txt_team2, PassScore_team1, PassScore_team2;
    public RectTransform HestoryScroll;
    public void kingwin(int king, int score, bool iswin, int kingscore)
    {
        // The team without the king gains 200 minus the king's score, on a win or a loss; for
        // example, a kingscore of 130 gives the other side 70.
        int Losescore = 200 - kingscore;
        if (iswin)
        {
            if (king == 1)
            {
                team1Score += score;
                team2Score += Losescore;
                PassScore(1, score, PassScore_team1);
                PassScore(1, Losescore, PassScore_team2);
            }
            else if (king == 2)
            {
                team2Score += score;
                team1Score += Losescore;
                PassScore(1, score, PassScore_team2);
                PassScore(1, Losescore, PassScore_team1);
            }
        }
        else
        {
            // On a loss the king's team has score taken off and its label shows a red minus, while
            // the other team still gains Losescore.
            if (king == 1)
            {
                team1Score -= score;
                team2Score += Losescore;
                PassScore(-1, score, PassScore_team1);
                PassScore(1, Losescore, PassScore_team2);
            }
            else if (king == 2)
            {
                team2Score -= score;
                team1Score += Losescore;
                PassScore(-1, score, PassScore_team2);
                PassScore(1, Losescore, PassScore_team1);
            }

        }

        // This runs even when king is neither 1 nor 2, so the texts refresh and the target check
        // repeats without any change.
        addtoTexts();

    }//void kingwin()

    public void kingShelam(int king, int zarib, bool iswin)
    {
        // The multiplier scales a base of 200; for example, a zarib of 3 gives 600, and the other
        // team gains nothing, with its label reset to +0.
        int winScore = 200 * zarib;


        if (iswin)
        {
            if (king == 1)
            {
                this.team1Score += winScore;
                PassScore(1, winScore, PassScore_team1);
                PassScore(1, 0, PassScore_team2);
            }
            else if (king == 2)
            {
                team2Score += (200 * zarib);
                PassScore(1, winScore, PassScore_team2);
                PassScore(1, 0, PassScore_team1);
            }
        }
        else
        {
            if (king == 1)
            {
                this.team1Score -= (200 * zarib);
                // The display here shows a minus sign as the score goes down.
                PassScore(-1, winScore, PassScore_team1);
                PassScore(1, 0, PassScore_team2);
            }
            else if (king == 2)
            {
                team2Score -= (200 * zarib);
                PassScore(-1, winScore, PassScore_team2);
                PassScore(1, 0, PassScore_team1);
            }

        }
        addtoTexts();

    }//void kingShelam()

    /// <summary>
    /// Adds 200 to the team's score; the shown gain is 200.
    /// </summary>
    public void kingshelemPlus(int king)
    {
        if (king == 1)
        {
            this.team1Score += 200;
            PassScore(1, 200, PassScore_team1);
            PassScore(1, 0, PassScore_team2);
        }
        else if (king == 2)
        {
            team2Score += 200;
            PassScore(1, 200, PassScore_team2);
            PassScore(1, 0, PassScore_team1);
        }
        addtoTexts();

    }//void kingshelemPlus()

    //-------------------------------------------------------------
    public void addtoTexts()
    {
        txt_team1.text = team1Score.ToString();
        txt_team2.text = team2Score.ToString();
        AddHestoryScores();
        Checkwin();
    }
    /// <summary>
    /// The sign comes only from mode: 1 prints "+" in green and any other value prints "-" in red,
    /// so callers pass the amount as a positive number.
    /// </summary>
    public void PassScore(int mode, int value, Text t)
    {
        if (mode == 1)
        {
            t.text = "+" + value.ToString();
            t.color = Color.green;
        }
        else
        {
            t.text = "-" + value.ToString();
            t.color = Color.red;
        }


    }
    public void Checkwin()
    {

        // Team 1 is tested first, but both branches show the same panel; nothing in this method
        // hides it again.
        if (team1Score >= TargetScore)
        {
            VectoryPanle.SetActive(true);
        }
        else if (team2Score >= TargetScore)
        {
            VectoryPanle.SetActive(true);
        }


    }
    public void AddHestoryScores()
    {
    }
    /// <summary>
    /// حدس گروهی بازیکنان را بررسی می کند و بر اساس آن برای گروه مورد نظر امتیاز محاسبه می کند.
    /// </summary>
    /// <param name="p"> حدس هایی گروهی و امتیازات آنان </param>
    /// <returns></returns>
    public int SetTeamScore(SpadesPlayers p)
    {
        // For example, bidding 4 and taking 4 gives 40, and bidding 0 and taking 0 gives 50.
        // Taking 2 gives -40, and taking 6 gives 40 + 2 = 42, with 2 added to IllegalValue.
        int allscore = 0;
        if (p.TargetDast == p.Dastvalue)
        {
            allscore = p.TargetDast * 10;
            if (p.TargetDast == 0)
            {
                allscore = 50;
            }
        }
        else if (p.Dastvalue < p.TargetDast)
        {
            allscore = -p.TargetDast * 10;
        }
        else if (p.Dastvalue > p.TargetDast)
        {
            allscore = p.TargetDast * 10;
            allscore += p.Dastvalue - p.TargetDast;
            // Overtricks build up in IllegalValue across hands; once the total reaches 10, a
            // 100-point penalty is applied and the count restarts at 0.
            p.IllegalValue += p.Dastvalue - p.TargetDast;
            if (p.IllegalValue >= 10)
            {
                allscore += -100;
                p.IllegalValue = 0;
            }

        }
        SelvoroLog.Log($"Player[{p.index}] = {p.TargetDast} but Get:{p.Dastvalue}" + "Score = " + allscore);
        // Bid and trick count are cleared after scoring, but IllegalValue is kept.
        p.Dastvalue = p.TargetDast = 0;
        return allscore;
    }
}
