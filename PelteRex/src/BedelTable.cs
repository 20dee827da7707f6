/*
 * Unity table that resolves tricks and mirrors logic scores. setwinner waits 0.8 s, then takes the
 * highest-Score card on the table. Because the comparison is strict, the earliest card wins a tie.
 * That card's owner becomes the starter; the cards are removed and the suit is reset before round
 * and game checks run and the turn is handed on. UpdateScore copies trick counts and scores from
 * the logic players by index, so PlayerList order must match server.Players.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BedelTable : MonoBehaviour
{
    [SerializeField]
    public GameObject VectoryPanel;

    [SerializeField]
    public Text VictoryPlayer1Score;

    [SerializeField]
    public Text VictoryPlayer2Score;

    [SerializeField]
    public Text VictoryPlayer3Score;

    [SerializeField]
    public Text VictoryPlayer4Score;

    public List<RectTransform> CardsPlace = new List<RectTransform>();

    public BedelCard.CardMode TableMode;

    public List<BedelPlayer> team_1;

    public List<BedelPlayer> team_2;

    public List<BedelCard> Cards = new List<BedelCard>();

    public int win = 13;

    public int player1Score;

    public int player2Score;

    public int player3Score;

    public int player4Score;

    public bool winGame;


    public IEnumerator setwinner()
    {
        yield return new WaitForSeconds(0.8f);
        BedelCard bedelCard = Cards[0];
        foreach (BedelCard Card in Cards)
        {
            if (Card.Score > bedelCard.Score)
            {
                bedelCard = Card;
            }
        }

        BeDelManager._head.StarterPlayer = bedelCard.Myplayer;
        addScore();
        BeDelManager._head.removeuesedcards(Cards);
        Cards.Clear();
        TableMode = BedelCard.CardMode.none;
        CheckToWinRound();
        CheckToWinGame();
        BeDelManager._head.SetTurnOnTable();
    }

    public void addScore()
    {
        UpdateScore();
    }

    public void CheckToWinRound()
    {
        // An empty UselessCards offline means the logic already ran RestartMatch, so the view is
        // reset and redealt here.
        if (BeDelManager._head.Game_Mode == BeDelManager.GameMode.Offline && BeDelManager._head.server.UselessCards.Count == 0)
        {
            if (BeDelManager._head.server.FinishGame)
            {
                CheckToWinGame();
                return;
            }

            BeDelManager._head.RestartKing();
            BeDelManager._head.ResetBots(false);
            BeDelManager._head.RestartCards();
            BeDelManager._head.RestartScores();
            BeDelManager._head.StartNewRound();
            BeDelManager._head.SetPlayersCard();
            // At GiveCardTurn 3, play starts directly; on the other turns BedelRotationPlayersCard
            // starts it once the passing finishes.
            if (BeDelManager._head.server.GiveCardTurn == 3)
            {
                BeDelManager._head.StartwithGhishNiz();
            }
        }
    }

    public void CheckToWinGame()
    {
        if (BeDelManager._head.Game_Mode == BeDelManager.GameMode.Offline)
        {
            foreach (BedelPlayer player in BeDelManager._head.PlayerList)
            {
                // The victory panel opens if any player's Score is at or above MaxScore.
                if (player.Score >= BeDelManager._head.server.MaxScore)
                {
                    BeDelManager._head.ResetBots(false);
                    VectoryPanel.SetActive(value: true);
                }
            }
        }
    }

    public void KoutCheck()
    {
        int num = 0;
        new BedelPlayer();
        foreach (BedelPlayer player in BeDelManager._head.PlayerList)
        {
            if (!player.Isgetdel)
            {
                num++;
            }
        }

        // Applies only when exactly three players have Isgetdel false: each of them gets 26 added
        // and the remaining player gets 0.
        if (num == 3)
        {
            foreach (BedelPlayer player2 in BeDelManager._head.PlayerList)
            {
                if (player2.Isgetdel)
                {
                    player2.SetScoreOnFinishRound(0);
                }
                else
                {
                    player2.SetScoreOnFinishRound(26);
                }
            }

            UpdateScore();
        }
    }

    public void UpdateScore()
    {
        if (BeDelManager._head.Game_Mode == BeDelManager.GameMode.Offline)
        {
            for (int i = 0; i < BeDelManager._head.PlayerList.Count; i++)
            {
                BeDelManager._head.PlayerList[i].Dastvalue = BeDelManager._head.server.Players[i].Dast;
                BeDelManager._head.PlayerList[i].Setdast(BeDelManager._head.PlayerList[i].Dastvalue);
                BeDelManager._head.PlayerList[i].SetScore(BeDelManager._head.server.Players[i].Score);
            }

            VictoryPlayer1Score.text = BeDelManager._head.server.Players[0].Score.ToString();
            VictoryPlayer2Score.text = BeDelManager._head.server.Players[1].Score.ToString();
            VictoryPlayer3Score.text = BeDelManager._head.server.Players[2].Score.ToString();
            VictoryPlayer4Score.text = BeDelManager._head.server.Players[3].Score.ToString();
        }
    }
}
