/*
 * Chooses a backgammon move for one bot player by one of three routes: the wildbg engine, the
 * GNUbg engine, or the in-house move generator and picker. The engine routes read the live board
 * into 24-point checker counts plus bar counts and pass them to an engine. They convert the reply
 * into a GnuBgAnswer, then map its steps onto the actual dice list to fill SelectedMove. Any
 * exception on an engine route leaves an empty move, with the exception message kept in
 * LastGnuPlay. The in-house helpers are built only when neither engine flag is set.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using CyriDex;
using System.Text;

public class BackgamonLogicBot
{
    public Difficulty _difficulty;
    public BackgamonLogic_Player MyPlayer;
    public BackgamonLogic Logic;
    public BackgamonLogicBot_PickMoves _pickmoves;
    /// <summary>
    /// Grows with every AddLog call; nothing in this class clears it.
    /// </summary>
    public List<string> logs = new List<string>() { "BLB logs : "};
    public BackgamonLogicBot_MakeAllMoves _botmakeallmoves;
    public BackgamonLogicBot_GameSimulation _gamesimulation;
    public BackgamonLogicBot_SetScoreToBotMove _setscoretobotmove;
    /// <summary>
    /// On the engine routes this is replaced on each BestPlay call, and it holds no moves when
    /// there is no legal play or an exception occurs.
    /// </summary>
    public BackgamonLogicBot_BotMove SelectedMove = new BackgamonLogicBot_BotMove();

    public bool use_GNUbg { get; private set; }
    public bool use_wildbg { get; private set; }
    /// <summary>
    /// Keeps the last engine reply; after an exception only Text is set, to the exception message.
    /// </summary>
    public GnuBgAnswer LastGnuPlay;

    /// <summary>
    /// wildbg is on by default. If either engine flag is set, the constructor returns early and the
    /// in-house helpers stay null, which is harmless because BestPlay only reaches them when both
    /// flags are false.
    /// </summary>
    public BackgamonLogicBot(BackgamonLogic_Player botplayer,BackgamonLogic logic, Difficulty _difficulty = Difficulty.Normal
        , bool Use_GNUbg = false , bool Use_wildbg = true)
    {
        
        this.MyPlayer = botplayer;
        this.Logic = logic;
        this.use_GNUbg = Use_GNUbg;
        this.use_wildbg = Use_wildbg;
        this._difficulty = _difficulty;

        if (this.use_wildbg || this.use_GNUbg)
            return;

        _botmakeallmoves = new BackgamonLogicBot_MakeAllMoves() { head = this };
        _gamesimulation = new BackgamonLogicBot_GameSimulation(this.Logic, this);
        _setscoretobotmove = new BackgamonLogicBot_SetScoreToBotMove(this
            , this.MyPlayer, logic.players.Find(p => p != this.MyPlayer));
        _pickmoves = new BackgamonLogicBot_PickMoves(this, (int)this._difficulty);
    }

    public void BestPlay(List<BackgamonLogic_Dice> Dices)
    {

        // wildbg is tested first, so when both flags are true GNUbg is never used.
        if (use_wildbg)
        {
            try
            {
                ReadBoard(out int[] white, out int whiteBar, out int[] black, out int blackBar);
                // With one die both values are that die, for example [3] gives 3 and 3; with no
                // dice both are 0. Only the first two entries are read, even when doubles add
                // more.
                int die1 = Dices.Count > 0 ? Dices[0].dice : 0;
                int die2 = Dices.Count > 1 ? Dices[1].dice : die1;
                bool whiteToMove = MyPlayer.mode == BackgamonLogic.Nutmode.wite;
                LastGnuPlay = _Use_wildbg(white, whiteBar, black, blackBar, die1, die2, whiteToMove);
                SelectedMove = ToSelectedMove(LastGnuPlay, Dices);
                AddLog("wildbg", LastGnuPlay != null ? LastGnuPlay.Text : "null");
            }
            catch (Exception ex)
            {
                // Resetting here means callers see an empty move rather than a stale one from an
                // earlier turn.
                SelectedMove = new BackgamonLogicBot_BotMove();
                LastGnuPlay = new GnuBgAnswer() { Text = ex.Message };
                AddLog("wildbg", ex.Message);
            }
        }
        else if (use_GNUbg)
        {
            try
            {
                ReadBoard(out int[] white, out int whiteBar, out int[] black, out int blackBar);
                int die1 = Dices.Count > 0 ? Dices[0].dice : 0;
                int die2 = Dices.Count > 1 ? Dices[1].dice : die1;
                bool whiteToMove = MyPlayer.mode == BackgamonLogic.Nutmode.wite;
                // Passes 4 plies instead of the default of 1.
                LastGnuPlay = _Use_GNUbg(white, whiteBar, black, blackBar, die1, die2, whiteToMove, 4);
                SelectedMove = ToSelectedMove(LastGnuPlay, Dices);
                AddLog("GNUbg", LastGnuPlay != null ? LastGnuPlay.Text : "null");
            }
            catch (Exception ex)
            {
                SelectedMove = new BackgamonLogicBot_BotMove();
                LastGnuPlay = new GnuBgAnswer() { Text = ex.Message };
                AddLog("GNUbg", ex.Message);
            }
        }
        else
        {
            _botmakeallmoves.MakeMoves(Dices);
            _pickmoves.PickMove();
        }
    }

    public void AddLog(string PlaceName, string log)
    {
        logs.Add("\n >" + PlaceName + " : " + log + ".");
    }

    public GnuBgAnswer _Use_GNUbg(
        int[] whitePoints,
        int whiteBar,
        int[] blackPoints,
        int blackBar,
        int die1,
        int die2,
        bool whiteToMove,
        int plies = 1)
    {
        GnuBgAnswer result = new GnuBgAnswer();

        // Bad input returns an answer with HasMove false and a fixed message, without touching the
        // engine.
        if (whitePoints == null || whitePoints.Length != 24 || blackPoints == null || blackPoints.Length != 24)
        {
            result.Text = "آرایه خانه‌ها باید ۲۴ خانه باشد.";
            return result;
        }

        BackgammonBoard board = new BackgammonBoard();

        for (int gameLine = 0; gameLine < 24; gameLine++)
        {
            int gnuPoint = 24 - gameLine;
            board.White[gnuPoint] = whitePoints[gameLine];
            board.Black[gnuPoint] = blackPoints[gameLine];
        }

        board.WhiteBar = whiteBar;
        board.BlackBar = blackBar;

        Player side = whiteToMove ? Player.White : Player.Black;
        // The engine instance is shared by every bot in the process.
        GnuBgBot bot = GetGnu();
        MoveDecision decision = bot.Choose(board, die1, die2, side, plies);

        result.HasMove = decision.HasMove;
        result.Equity = decision.Equity;
        result.WinProbability = decision.WinProbability;
        result.Text = decision.Describe();

        for (int i = 0; i < decision.Clicks.Count; i++)
        {
            CheckerClick click = decision.Clicks[i];
            // From is converted as a source and To as a destination, because a point 0 source and
            // a negative destination map differently.
            result.Steps.Add(new GnuBgStep()
            {
                Die = click.Die,
                FromLine = ToGameLine(click.From, true, whiteToMove),
                ToLine = ToGameLine(click.To, false, whiteToMove)
            });
        }

        // Replaces the engine's own description with one that uses game-line numbers.
        result.Text = Describe(result);
        return result;
    }

    public GnuBgAnswer _Use_wildbg(int[] whitePoints, int whiteBar, int[] blackPoints, int blackBar,
                             int die1, int die2, bool whiteToMove)
    {
        GnuBgAnswer result = new GnuBgAnswer();
        if (whitePoints == null || whitePoints.Length != 24 || blackPoints == null || blackPoints.Length != 24)
        { result.Text = "آرایه خانه‌ها باید ۲۴ خانه باشد."; return result; }

        // wildbg takes game-line indices and the difficulty directly, so its steps are copied
        // without renumbering.
        WildBgEngine.Play play = WildBgEngine.Choose(whitePoints, whiteBar, blackPoints, blackBar,
                                                     die1, die2, whiteToMove, _difficulty);
        result.HasMove = play.HasMove;
        result.Equity = play.Equity;
        result.WinProbability = play.Win;
        if (!play.HasMove || play.FromLine == null) { result.Text = Describe(result); return result; }

        for (int i = 0; i < play.FromLine.Length; i++)
            result.Steps.Add(new GnuBgStep() { Die = play.Die[i], FromLine = play.FromLine[i], ToLine = play.ToLine[i] });
        result.Text = Describe(result);
        return result;
    }

    private static int ToGameLine(int gnuPoint, bool isSource, bool whiteToMove)
    {
        if (isSource && gnuPoint == 0)
            return whiteToMove ? -1 : 24;

        if (!isSource && gnuPoint < 0)
            return whiteToMove ? 24 : -1;

        return 24 - gnuPoint;
    }

    /// <summary>
    /// Joins the steps with " | ", each showing its die and from/to lines, and returns a fixed
    /// no-move text when there are no steps.
    /// </summary>
    private static string Describe(GnuBgAnswer answer)
    {
        if (!answer.HasMove || answer.Steps.Count == 0)
            return "حرکت قانونی وجود ندارد.";

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < answer.Steps.Count; i++)
        {
            GnuBgStep step = answer.Steps[i];
            if (i > 0)
                sb.Append(" | ");
            sb.Append("تاس ")
              .Append(step.Die)
              .Append(": خانه ")
              .Append(step.FromLine)
              .Append(" -> ")
              .Append(step.ToLine);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Lines outside 0..23 are skipped, and lines owned by neither colour stay 0. For the bar, each
    /// matching dead line overwrites the count, so if there are several the last one of each colour
    /// wins.
    /// </summary>
    private void ReadBoard(out int[] whitePoints, out int whiteBar, out int[] blackPoints, out int blackBar)
    {
        whitePoints = new int[24];
        blackPoints = new int[24];
        whiteBar = 0;
        blackBar = 0;

        for (int i = 0; i < Logic.board_lines.Count; i++)
        {
            BackgamonLogic_Line line = Logic.board_lines[i];
            if (line.index < 0 || line.index > 23)
                continue;

            if (line.line_Mode == BackgamonLogic.Nutmode.wite)
                whitePoints[line.index] = line.nuts.Count;
            else if (line.line_Mode == BackgamonLogic.Nutmode.black)
                blackPoints[line.index] = line.nuts.Count;
        }

        for (int i = 0; i < Logic.dead_lines.Count; i++)
        {
            BackgamonLogic_Line line = Logic.dead_lines[i];
            if (line.line_Mode == BackgamonLogic.Nutmode.wite)
                whiteBar = line.nuts.Count;
            else if (line.line_Mode == BackgamonLogic.Nutmode.black)
                blackBar = line.nuts.Count;
        }
    }

    /// <summary>
    /// Each step takes the index of the first unused dice entry with the same value. For example,
    /// dice (5, index 0) and (5, index 1) with two steps of 5 give indices 0 and 1. If no unused
    /// entry matches, the die value itself is stored as the index.
    /// </summary>
    private static BackgamonLogicBot_BotMove ToSelectedMove(GnuBgAnswer answer, List<BackgamonLogic_Dice> dices)
    {
        BackgamonLogicBot_BotMove result = new BackgamonLogicBot_BotMove();
        if (answer == null || !answer.HasMove)
            return result;

        bool[] used = new bool[dices.Count];

        for (int i = 0; i < answer.Steps.Count; i++)
        {
            int diceIndex = answer.Steps[i].Die;
            for (int j = 0; j < dices.Count; j++)
            {
                if (used[j])
                    continue;

                if (dices[j].dice == answer.Steps[i].Die)
                {
                    used[j] = true;
                    diceIndex = dices[j].index;
                    break;
                }
            }

            // Only the source line and dice index are kept; the destination follows from them.
            result.AddMove(answer.Steps[i].FromLine, diceIndex);
        }

        return result;
    }

    private static readonly object _gnuGate = new object();
    private static GnuBgBot _gnuBot;
    /// <summary>
    /// Load runs only under the lock, and only while nothing is cached, so concurrent first calls
    /// share one loaded bot.
    /// </summary>
    private static GnuBgBot GetGnu()
    {
        if (_gnuBot != null) return _gnuBot;
        lock (_gnuGate) { if (_gnuBot == null) _gnuBot = CyriDex.GnuBgBot.Load(); return _gnuBot; }
    }

    bool IsOpponent(BackgamonLogic_Player p) { return p != MyPlayer; }

    /// <summary>
    /// These values reach the picker as the integers 0, 50 or 100 and are passed to wildbg
    /// unchanged.
    /// </summary>
    public enum Difficulty
    {
        easy = 0,
        Normal = 50,
        Hard = 100
    }
}

/// <summary>
/// Moves are (source line, dice index) pairs in play order.
/// </summary>
public class BackgamonLogicBot_BotMove
{
    public List<(int, int)> Moves = new List<(int, int)>();
    public int Score = 0;
    public int index = 0;

    public BackgamonLogicBot_GameState State;
    public string ScoreState = "State : ";

    public void AddMove(int LineIndex, int Dice)
    {
        Moves.Add((LineIndex, Dice));
    }
    /// <summary>
    /// Does nothing on an empty list.
    /// </summary>
    public void RemoveAtLast()
    {
        if (Moves.Count > 0)
            Moves.RemoveAt(Moves.Count - 1);
    }
}
