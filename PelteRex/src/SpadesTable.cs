/*
 * Resolves each trick and keeps the round and game score. setwinner pauses briefly, then picks the
 * highest-Score card on the table, gives its owner the trick and the next lead, clears the table
 * and counts the trick down through CheckToWinRound. After 13 tricks the team scores are totalled;
 * the game then either ends at 200 or a new round is dealt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpadesTable : MonoBehaviour
{
    public SpadesCommitment commitment;
    public ScoresSpades Scores;
    public GameObject VectoryPanel;
    public Text team1txt,team2txt;
    public SpadesCard.CardMode TableMode;
    public List<SpadesPlayers> team_1;
    public List<SpadesPlayers> team_2;
    public List<RectTransform> CardsPlace = new List<RectTransform>();
    public List<SpadesCard> Cards = new List<SpadesCard>();
    public int team_1_score;
    public int team_2_score;
    public int team_1_round;
    public int team_2_round;
    public bool winGame;
    public int DastScore = 5;
    public int win = 13;
    public IEnumerator setwinner()
    {
        yield return new WaitForSeconds(0.8f);
        // Strict > keeps the earliest-played card on a tie; Cards must not be empty here.
        SpadesCard best = Cards[0];
        foreach (SpadesCard card in Cards)
        {
            if (card.Score > best.Score)
            {
                best = card;
                // The first trick won by a card of mode none sets BreakePik, which lets later
                // players lead that mode.
                if (card.mode == SpadesCard.CardMode.none && SpadesManager._head.BreakePik == false)
                {
                    SpadesManager._head.BreakePik = true;
                }
            }
        }
        SpadesManager._head.StarterPlayer = best.Myplayer;
        addScore(best);
        // removeuesedcards iterates over Cards, so the list can only be cleared after it returns.
        SpadesManager._head.removeuesedcards(Cards);
        Cards.Clear();
        TableMode = SpadesCard.CardMode.none;
        SpadesManager._head.SetTurnOnTable();
        CheckToWinRound();
    }
    public void addScore(SpadesCard best)
    {
        best.Myplayer.Dastvalue++;
        // Tricks up to the bid show 10 and extra tricks show 1; with TargetDast 3, the fourth
        // trick shows 1.
        if (best.Myplayer.Dastvalue <= best.Myplayer.TargetDast)
        {
            best.Myplayer.Setdast(10);
        }
        else
        {
            best.Myplayer.Setdast(1);
        }
    }

    /// <summary>
    /// Counts down the tricks left; when it reaches zero, round scores are added and, unless a team
    /// has reached 200 (the end of the game), a new round is dealt.
    /// </summary>
    public void CheckToWinRound()
    {
        win--;
        if (win == 0)
        {
            // HokmeWon stays none, and RestartKing does not read it.
            SpadesManager.king HokmeWon = SpadesManager.king.none;
            team_1_score += Scores.SetTeamScore(team_1[0]);
            team_1_score += Scores.SetTeamScore(team_1[1]);
            team_2_score += Scores.SetTeamScore(team_2[0]);
            team_2_score += Scores.SetTeamScore(team_2[1]);
            team1txt.text = team_1_score.ToString();
            team2txt.text = team_2_score.ToString();
            CheckToWinGame();
            if (!winGame)
            {
                SpadesManager._head.Botsactivity(false);
                SpadesManager._head.RestartCards();
                SpadesManager._head.RestartScores();
                SpadesManager._head.StartNewRound();
                SpadesManager._head.RestartKing(HokmeWon);
                Cards.Clear();
                win = 13;
            }
            team_1[0].sumdast(0);
            team_1[1].sumdast(0);
            team_2[0].sumdast(0);
            team_2[1].sumdast(0);
        }
    }
    /// <summary>
    /// team_1 is checked first; either team reaching 200 sets winGame, which stops the next deal in
    /// CheckToWinRound.
    /// </summary>
    public void CheckToWinGame()
    {
        if (team_1_score >= 200)
        {
            winGame = true;
            VectoryPanel.SetActive(true);
        }
        else if (team_2_score >= 200)
        {
            winGame = true;
            VectoryPanel.SetActive(true);
        }
    }
    
}
