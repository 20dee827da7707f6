/*
 * Runs the bidding phase. Each bid from the panel is stored on the current seat, and the seat
 * index then advances with wrap-around. When the turn comes back to the manager's StarterPlayer,
 * that seat becomes KingPlayer and gets the first move.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class SpadesCommitment : MonoBehaviour
{
    public Text score;
    public GameObject panel;
    public GameObject Blocker;
    public RectTransform FirstDast;
    public List<SpadesPlayers> PlayerList = new List<SpadesPlayers>();
    public int minimomValue = 100;
    /// <summary>
    /// Wraps past 3 back to 0 so four seats cycle; the log call reads the getter before the
    /// assignment and so records the previous value.
    /// </summary>
    public int PlayerNumber { get { return number; } set { SelvoroLog.Log(PlayerNumber); number = value; if (number > 3) { number = 0; } } }
    public int TargetValue = 100;
    public int shelemZarib = 1;
    public int number;
    public int FirstDastNumbers;
    public SpadesManager.king kingteam;
    public SpadesTable table;
    public SpadesStarterPlayer starter;
    void Start()
    {
    }
    public void playerbid(int value)
    {
        panel.SetActive(false);
        PlayerList[PlayerNumber].TargetDast = value;
        PlayerList[PlayerNumber].Bid.text = value.ToString();
        PlayerNumber++;
        NextPlayerCommitment();
    }
    public void NextPlayerCommitment()
    {
        panel.SetActive(true);
        // After four bids the index is back on the starter: with the starter at seat 2, bids from
        // seats 2, 3, 0 and 1 leave number at 2.
        if (PlayerList[number] == SpadesManager._head.StarterPlayer)
        {
            SpadesManager._head.KingPlayer = PlayerList[PlayerNumber];
            SetKing();
        }
    }
    public void SetKing()
    {
        SpadesManager._head.KingPlayer.SortingCards();
        SpadesManager._head.KingPlayer.activecards();
        SpadesManager._head.KingPlayer.isused = false;
        SpadesManager._head.KingPlayer.move();
        panel.SetActive(false);
        Blocker.SetActive(false);
    }
    public void restartcommitment()
    {
        PlayerNumber++;
        SpadesManager._head.StarterPlayer = PlayerList[number];
        panel.SetActive(true);
        Blocker.SetActive(true);
    }
}
