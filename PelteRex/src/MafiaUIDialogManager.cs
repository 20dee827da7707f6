/*
 * Shows the current game phase on two board text fields. The list overload of Fillboardlogs queues
 * one line per player in turn order; UpdateBoardText shows the first two queued lines, and
 * removelog advances the queue. The other overload writes the current and next turn straight to
 * the fields. Both choose a phase-specific pair of texts: one is followed by the player's number,
 * the other is used when that player is the local owner. Night shows the night text with a day
 * number instead.
 */
using System.Collections.Generic;
using static MafiaLogic;
using RTLTMPro;
using TMPro;
using UnityEngine;

public class MafiaUIDialogManager : MonoBehaviour
{
    [SerializeField] RTLTextMeshPro FirstBoardText;
    [SerializeField] RTLTextMeshPro SecondBoardText;
    /// <summary>
    /// Rebuilds boardlogs from PlayersIndexByTurn, looking up each player by index in the game
    /// manager's player list; the board changes only when UpdateBoardText runs.
    /// </summary>
    public void Fillboardlogs(List<byte> PlayersIndexByTurn, MafiaLogic.GameState state)
    {
        boardlogs.Clear();

        string TalkTurn = "";
        string TalkTurnOwner = "";

        switch (state)
        {

            case MafiaLogic.GameState.Inquiry:
                // Inquiry queues this one fixed line and leaves both phase texts empty for the
                // loop.
                boardlogs.Add("روز");
                break;

            case MafiaLogic.GameState.DayTalking:
                TalkTurn = playerTalkingTurn;
                TalkTurnOwner = YourTurnToTalk;
                break;

            case MafiaLogic.GameState.Vote:
                TalkTurn = PlayerVote;
                TalkTurnOwner = PlayerOwnerVote;
                break;

            case MafiaLogic.GameState.Vindication:
                TalkTurn = PlayerVindication;
                TalkTurnOwner = YourTurnVindication;
                break;

            case MafiaLogic.GameState.FinalVote:
                TalkTurn = PlayerFinalVote;
                TalkTurnOwner = PlayerOwnerFinalVote;
                break;

            case MafiaLogic.GameState.Execution:
                TalkTurn = PlayerLastTalk;
                TalkTurnOwner = YourTurnLastTalk;
                break;

            case MafiaLogic.GameState.Night:
                // Writes the board directly and skips the player loop; a dayCount of 0 shows night
                // 1.
                FirstBoardText.text = NightText + " " + (1 + MafiaUIGameManager.head.network.dayCount);
                return;

            default:
                return;
        }

        for (int i = 0; i < PlayersIndexByTurn.Count; i++)
        {
            byte playerIndex = PlayersIndexByTurn[i];
            MafiaUIPlayer Player = MafiaUIGameManager.head.players.Find(p => p.index == playerIndex);
            bool IsOwner = Player != null && Player.IsOwner;

            // In DayTalking, the first player in the order gets the start-of-talk line instead of
            // a turn line.
            if (i == 0 && state == MafiaLogic.GameState.DayTalking)
            {
                boardlogs.Add(StartTalkFrom + " " + Player.indexInUI);
                continue;
            }

            // The owner line has no number after it; any other player gets the phase text followed
            // by their indexInUI.
            boardlogs.Add(IsOwner ? TalkTurnOwner : TalkTurn + " " + Player.indexInUI);

        }
    }
    /// <summary>
    /// Clears the queue and then writes the current and next turns straight to the two fields,
    /// using the raw index plus one as the shown number.
    /// </summary>
    public void Fillboardlogs(byte? CurrentTurn, byte? NextTurn, MafiaLogic.GameState state)
    {
        boardlogs.Clear();

        string TalkTurn = "";
        string TalkTurnOwner = "";



        switch (state)
        {

            case MafiaLogic.GameState.DayTalking:
                TalkTurn = playerTalkingTurn;
                TalkTurnOwner = YourTurnToTalk;
                break;

            case MafiaLogic.GameState.Vote:
                TalkTurn = PlayerVote;
                TalkTurnOwner = PlayerOwnerVote;
                break;

            case MafiaLogic.GameState.Vindication:
                TalkTurn = PlayerVindication;
                TalkTurnOwner = YourTurnVindication;
                break;

            case MafiaLogic.GameState.FinalVote:
                TalkTurn = PlayerFinalVote;
                TalkTurnOwner = PlayerOwnerFinalVote;
                break;

            case MafiaLogic.GameState.Execution:
                TalkTurn = PlayerLastTalk;
                TalkTurnOwner = YourTurnLastTalk;
                break;

            case MafiaLogic.GameState.Night:
                boardlogs.Clear();
                FirstBoardText.text = NightText + " " + (1 + MafiaUIGameManager.head.network.dayCount);
                return;

            default:
                return;
        }

        //Current Turn
        if (CurrentTurn != null)
        {

            bool IsOwner = MafiaUIGameManager.head.players.Find(p => p.index == CurrentTurn).IsOwner;

            // dayNumber starts at -1, so the first DayTalking call of a new day shows the
            // start-of-talk line and stores that day. For example, a stored -1 and a dayCount of 0
            // shows the start line and stores 0; later calls on day 0 show the normal turn text.
            if (dayNumber.CompareTo(MafiaUIGameManager.head.network.dayCount) < 0 &&
                state == MafiaLogic.GameState.DayTalking)
            {
                dayNumber = MafiaUIGameManager.head.network.dayCount;
                FirstBoardText.text = StartTalkFrom + " " + (CurrentTurn + 1);
            }
            else
            {
                // Indices are zero-based, so index 2 is shown as 3.
                FirstBoardText.text = IsOwner ? TalkTurnOwner : TalkTurn + " " + (CurrentTurn + 1);
            }


        }
        else
        {
            // With no current turn the first field is cleared; the next-turn field is handled the
            // same way below.
            FirstBoardText.text = "";
        }

        if (NextTurn != null)
        {
            bool IsOwner = MafiaUIGameManager.head.players.Find(p => p.index == NextTurn).IsOwner;
            SecondBoardText.text = IsOwner ? TalkTurnOwner : TalkTurn + " " + (NextTurn + 1);
        }
        else
        {
            SecondBoardText.text = "";
        }

    }
    [ContextMenu("UpdateBoardText Test")]
    public void UpdateBoardText()
    {
        // Joins every queued line into one coloured log entry, then shows at most the first two
        // lines on the board.
        var conn = "";
        foreach (var item in boardlogs)
        {
            conn += "\n" + item;
        }

        SelvoroLog.LogColor(conn, Color.burlywood);
        if (boardlogs.Count > 0)
            FirstBoardText.text = boardlogs[0];

        if (boardlogs.Count > 1)
            SecondBoardText.text = boardlogs[1];
    }
    /// <summary>
    /// Drops the oldest queued line so the next UpdateBoardText shows the following pair.
    /// </summary>
    public void removelog()
    {
        if (boardlogs.Count > 0)
            boardlogs.RemoveAt(0);
    }
    public void CleanBoard()
    {
        FirstBoardText.text = "";
        SecondBoardText.text = "";
    }
    /// <summary>
    /// Filled by the list overload of Fillboardlogs; entry 0 goes to FirstBoardText and entry 1 to
    /// SecondBoardText.
    /// </summary>
    List<string> boardlogs = new List<string>();
    /// <summary>
    /// Last day on which the start-of-talk line was shown; -1 means not yet.
    /// </summary>
    int dayNumber = -1;

    /// <summary>
    /// Unity does not serialize readonly fields, so these texts are set only here and cannot be
    /// edited in the Inspector.
    /// </summary>
    [Space(50)]
    [Header("Daily Talking")]
    public readonly string VoteForInquiry = "رای گیری برای استعلام وضعیت";
    public readonly string StartTalkFrom = "شروع صحبت از بازیکن شماره";
    public readonly string playerTalkingTurn = "صحبت بازیکن شماره";
    public readonly string PlayerChallengeTurn = "چالش بازیکن شماره";
    public readonly string YourTurnToTalk = "نوبت صحبت شماست";

    [Space(20)]
    [Header("Votting")]
    public readonly string PlayerVote = "رای گیری برای بازیکن شماره";
    public readonly string PlayerOwnerVote = "رای گیری برای شما";

    [Space(20)]
    [Header("Vindication")]
    public readonly string PlayerVindication = "دفاعیه بازیکن شماره";
    public readonly string YourTurnVindication = "نوبت دفاعیه شماست";

    [Space(20)]
    [Header("FinalVote")]
    public readonly string PlayerFinalVote = "رای گیری مجدد برای بازیکن شماره";
    public readonly string PlayerOwnerFinalVote = "رای گیری مجدد برای شما";

    [Space(20)]
    [Header("Execution")]
    public readonly string PlayerLastTalk = "حرف آخر بازیکن شماره";
    public readonly string YourTurnLastTalk = "نوبت حرف آخر شماست";

    [Space(20)]
    [Header("Night")]
    public readonly string NightText = "شب";
}
