/*
 * Builds and runs a two-player backgammon rules model: 24 board lines, plus one dead line and one
 * win line per colour, two players, the nuts placed by the nut creator, and four dice per player.
 * Play moves through SetTurn, which flips the turn and arms the mover's dice. ChackFinishGame
 * notices 15 nuts on a victory line and calls ResetGame, which scores the game, clears and
 * re-seeds the board, and passes the turn on. A clone made by Copy has IsClone set, which switches
 * off the finish check and the forwarding of player actions to the bots' simulation clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UIKit;
using Cysharp.Threading.Tasks;

public class BackgamonLogic
{
    public List<BackgamonLogic_Player> players = new List<BackgamonLogic_Player>();
    public List<BackgamonLogic_Nut> nuts = new List<BackgamonLogic_Nut>();
    public List<BackgamonLogic_Line> board_lines = new List<BackgamonLogic_Line>();
    public List<BackgamonLogic_Line> dead_lines = new List<BackgamonLogic_Line>();
    public List<BackgamonLogic_Line> win_lines = new List<BackgamonLogic_Line>();
    private List<BackgamonLogicBot> playersBot = new List<BackgamonLogicBot>();
    /// <summary>
    /// Three levels deep: one list per line group (board, win, dead, in that order), then one list
    /// per line, then the Index of each nut on that line.
    /// </summary>
    public List<List<List<int>>> LinesState_BeforNutMove = new List<List<List<int>>>();
    public List<string> LogicLogs = new List<string>();

    /// <summary>
    /// -1 means no side has been chosen yet; GetFirstTurn and GetTurn replace it with a random 0 or
    /// 1 on first use.
    /// </summary>
    public int turn = -1;
    /// <summary>
    /// Once set, holds the winning chair index, and SetTurn then keeps the turn on that chair.
    /// </summary>
    public int FinishGame = -1; //-1 for not Finished

    public int Round;
    /// <summary>
    /// ResetGame compares a player's accumulated Score against this, so it works as a target score
    /// rather than a count of rounds.
    /// </summary>
    public int MaximomRound;
    public bool NeedToReset;
    /// <summary>
    /// Set only by Copy; a clone skips ChackFinishGame and all UpdateBotsLogic forwarding.
    /// </summary>
    public bool IsClone;
    public BackgamonLogic_DiceManager dice_manager;
    public BackgamonLogic_NutCreator nutcreator;
    public BackgamonLogic_Douve Douve;
    public bool ResetBotTimer;

    public enum Nutmode
    {
        wite = 0, 
        black = 1,
        none = -1
    }
    public enum NutState
    {
        InBoard = 0,
        Dead = -1,
        Win = 1
    }
    /// <summary>
    /// The order matters: every line is built with dice_manager, players index into board_lines and
    /// dead/win lines, and nuts are placed on existing lines. The snapshot is taken only after the
    /// nuts are placed.
    /// </summary>
    public BackgamonLogic(int MaximomRound, bool Player_0_bot = false, bool Player_1_bot = false)
    {
        this.MaximomRound = MaximomRound;
        dice_manager = new BackgamonLogic_DiceManager(this);
        CreateLines();
        CreatePlayers(Player_0_bot, Player_1_bot);
        CreateNuts();
        CreateDices();
 
        LinesState_BeforNutMove.AddRange(GetAllLinesData()); //کپی از جدول بازی قبل حرکت های بازیکن هست
        Douve = new BackgamonLogic_Douve(this);
    }
    /// <summary>
    /// Returns without change if the chair does not exist or already has an AI bot, so the same bot
    /// is never added to playersBot twice.
    /// </summary>
    public void SetPlayerBot(int playerChairNumber, bool use_GNUbg = false,bool use_wildbg = true)
    {
        if (playerChairNumber >= players.Count || players[playerChairNumber]._AiBot != null)
        {
            return;
        }

        players[playerChairNumber]._AiBot = new BackgamonLogicBot(players[playerChairNumber], this, BackgamonLogicBot.Difficulty.Normal, use_GNUbg,use_wildbg);
        playersBot.Add(players[playerChairNumber]._AiBot);
    }
    #region back gammon
    /// <summary>
    /// White's dead line sits at index -1 and its win line at 24, and black's are mirrored. This
    /// matches white moving by index + dice and black by index - dice. Board lines start with no
    /// colour.
    /// </summary>
    public void CreateLines()
    {
        dead_lines = new List<BackgamonLogic_Line>()
        {
            new BackgamonLogic_Line(dice_manager)
            {
                index = -1,
                line_Mode = Nutmode.wite,
                state = NutState.Dead
            },
            new BackgamonLogic_Line(dice_manager)
            {
                index = 24,
                line_Mode = Nutmode.black,
                state = NutState.Dead
            }
        };
        win_lines = new List<BackgamonLogic_Line>()
        {
            new BackgamonLogic_Line(dice_manager)
            {
                index = 24,
                line_Mode = Nutmode.wite,
                state=NutState.Win
            },
            new BackgamonLogic_Line(dice_manager)
            {
                index = -1,
                line_Mode = Nutmode.black,
                state=NutState.Win
            },

        };
        for (int i = 0; i < 24; i++)
        {
            BackgamonLogic_Line Line_0 = new BackgamonLogic_Line(dice_manager) { index = i, state = NutState.InBoard };
            board_lines.Add(Line_0);
        }
    }
    public void CreateNuts()
    {
        nutcreator = new BackgamonLogic_NutCreator(this);
        nutcreator.CreateNuts(board_lines, nutcreator.Nuts_Line_Data, nutcreator.Nut_Line_Value_Data, nutcreator.Nuts_Mode_Data); //نوت سازی

    }
    public void CreatePlayers(bool player_0_bot = false, bool player_1_bot = false)
    {
        players = new List<BackgamonLogic_Player>()
        {
            new BackgamonLogic_Player()
            {
                mode = Nutmode.wite,
                index = 0,
                WinLine = new List<BackgamonLogic_Line>()
                {
                    board_lines[18],
                    board_lines[19],
                    board_lines[20],
                    board_lines[21],
                    board_lines[22],
                    board_lines[23],
                },
                DeadLine = dead_lines[0],
                Vectory_line = win_lines[0]
            },
            new BackgamonLogic_Player()
            {
                mode = Nutmode.black,
                index = 1,
                WinLine = new List<BackgamonLogic_Line>()
                {
                    board_lines[0],
                    board_lines[1],
                    board_lines[2],
                    board_lines[3],
                    board_lines[4],
                    board_lines[5],
                },
                DeadLine = dead_lines[1],
                Vectory_line = win_lines[1]
            }
        };

        players[0].bot = new BackgamonLogicplayer_bot(players[0], this);
        players[1].bot = new BackgamonLogicplayer_bot(players[1], this);

      
        if (player_0_bot)
        {
            players[0]._AiBot = new BackgamonLogicBot(players[0], this, BackgamonLogicBot.Difficulty.Normal, false,true);
            playersBot.Add(players[0]._AiBot);
        }
        if (player_1_bot)
        {
            players[1]._AiBot = new BackgamonLogicBot(players[1], this, BackgamonLogicBot.Difficulty.Normal, false, true);
            playersBot.Add(players[1]._AiBot);
        }
        
    }
    /// <summary>
    /// Dice indices 0–3 belong to player 0 and 4–7 to player 1.
    /// </summary>
    public void CreateDices()
    {
        dice_manager.Player_0_Dice = new List<BackgamonLogic_Dice>()
        {
            new BackgamonLogic_Dice(0,dice_manager),
            new BackgamonLogic_Dice(1,dice_manager),
            new BackgamonLogic_Dice(2,dice_manager),
            new BackgamonLogic_Dice(3,dice_manager)
        };
        dice_manager.Player_1_Dice = new List<BackgamonLogic_Dice>()
        {
            new BackgamonLogic_Dice(4,dice_manager),
            new BackgamonLogic_Dice(5,dice_manager),
            new BackgamonLogic_Dice(6,dice_manager),
            new BackgamonLogic_Dice(7,dice_manager)
        };
      
    }

    public int GetFirstTurn()
    {
        if(turn == -1)
        {
            System.Random rnd = new System.Random();
            turn = rnd.Next(0, 2);
        }
        return turn;
    }

    public void FalseKillers()
    {
        for (int i = 0; i < nuts.Count; i++)
        {
            nuts[i].Killer = false;
        }
    }
    public void DeActiveLines()
    {
        foreach (var Line in board_lines)
        {
            Line.ActiveLine(false);
            Line.SetMode();
        }
    }
    public void SetPlayersStates()
    {
        players[0].SetState();
        players[1].SetState();
    }

    /// <summary>
    /// A side wins when all 15 of its nuts are on its victory line. The same reset is applied to
    /// the simulation clone of each bot that uses neither GNUbg nor wildbg, so those clones stay in
    /// step with the real game.
    /// </summary>
    public void ChackFinishGame()
    {
        if (FinishGame == -1 && !IsClone)
        {
            if (players[0].Vectory_line.nuts.Count == 15)
            {
                ResetGame(0, 1);
                foreach (var item in playersBot)
                {
                    if (!item.use_GNUbg && !item.use_wildbg)
                    {
                        item._gamesimulation.logicClone.ResetGame(0, 1);
                    }
                }
               

            }
            else if (players[1].Vectory_line.nuts.Count == 15)
            {
                ResetGame(1, 1);
                foreach (var item in playersBot)
                {
                    if (!item.use_GNUbg && !item.use_wildbg)
                    {
                        item._gamesimulation.logicClone.ResetGame(1, 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Score = (base + Mars_BlackMars bonus) × Douve.Coefficient. For example, with base 1, a loser
    /// with no nuts borne off and one nut in the winner's home gives 1 + 2 = 3, and a coefficient
    /// of 2 makes it 6. The Find picks the win line whose colour is not the winner's, which is the
    /// loser's.
    /// </summary>
    public void ResetGame(int winner, int Score)
    {
        if (players[winner].Vectory_line.nuts.Count == 15)
        {
            Score += Mars_BlackMars(players[winner].WinLine, win_lines.Find(x => x.line_Mode != (Nutmode)winner));
        }

        // The coefficient is read before Douve.Reset; swapping these two lines would score with
        // the reset value.
        Score *= Douve.Coefficient;
        Douve.Reset();

        //reset
        dice_manager.Active_Dices.Clear();
        var allLines = new List<BackgamonLogic_Line>();
        allLines.AddRange(board_lines);
        allLines.AddRange(win_lines);
        allLines.AddRange(dead_lines);

        // The set visits each line object once, even if one appeared in more than one list.
        HashSet<BackgamonLogic_Line> hashSet = new HashSet<BackgamonLogic_Line>(allLines);
        hashSet.ToList().ForEach(item =>
        {
            item.Active = false;
            item.nuts.Clear();
        });

        // Board lines lose their colour here; ResetNuts then places the nuts again.
        board_lines.ForEach(item => item.line_Mode = BackgamonLogic.Nutmode.none);
        for (int i = 0; i < dice_manager.Player_0_Dice.Count; i++)
        {
            dice_manager.Player_0_Dice[i].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
            dice_manager.Player_1_Dice[i].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
        }
        players[winner].Score += Score;
        turn = winner;
        players[0].state = NutState.InBoard;
        players[1].state = NutState.InBoard;
        players[0].SpaceToWin = 167;
        players[1].SpaceToWin = 167;

        nutcreator.ResetNuts(board_lines, nutcreator.Nuts_Line_Data, nutcreator.Nut_Line_Value_Data, nutcreator.Nuts_Mode_Data);


        // NeedToReset is raised on every reset, including the final one that ends the game.
        Round++;
        NeedToReset = true;
        if (players[winner].Score >= MaximomRound)
        {
            FinishGame = winner;
        }
        else
        {
            // SetTurn is called to reset dice and player states; it passes the turn on, so turn is
            // set to the loser first and SetTurn hands it to the winner.
            turn = 1 - winner;
            this.SetTurn();
        }
    }
    /// <summary>
    /// Clears every Killer flag and advances the turn 0→1→0 (for example, 1 becomes 2 and wraps to
    /// 0). After a finish, the turn is pinned to the winner. The mover gets CanTakeDice and its
    /// four dice are set to EndTurn, while the other side gets NotTurn. A turn of -1 in an
    /// unfinished game becomes 0.
    /// </summary>
    public int SetTurn()
    {
        FalseKillers();
        if (FinishGame == -1)
        {
            turn++;
            if (turn == 2)
            {
                turn = 0;
            }
        }
        else
        {
            turn = FinishGame;
        }
        if (turn == 0)
        {
            players[0].playerState = BackgamonLogic_Player.PlayerState.CanTakeDice;
            players[1].playerState = BackgamonLogic_Player.PlayerState.NotTurn;

            dice_manager.Player_0_Dice[0].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
            dice_manager.Player_0_Dice[1].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
            dice_manager.Player_0_Dice[2].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
            dice_manager.Player_0_Dice[3].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;

        }
        else if (turn == 1)
        {
            players[1].playerState = BackgamonLogic_Player.PlayerState.CanTakeDice;
            players[0].playerState = BackgamonLogic_Player.PlayerState.NotTurn;

            dice_manager.Player_1_Dice[0].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
            dice_manager.Player_1_Dice[1].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
            dice_manager.Player_1_Dice[2].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
            dice_manager.Player_1_Dice[3].Mode = BackgamonLogic_Dice.DiceMode.EndTurn;
        }

        SetPlayersStates();

        return turn;
    }
    public int GetTurn()
    {
        if(turn == -1)
        {
            System.Random rnd = new System.Random();
            turn = rnd.Next(0, 2);
        }
        return turn;
    }
    /// <summary>
    /// Returns 0, 1 or 2. It adds 1 if the loser has borne off nothing. It adds 1 more if any of
    /// the winner's home lines carries the loser's colour, taken from the loser's victory line
    /// mode; only the first such line counts.
    /// </summary>
    public int Mars_BlackMars(List<BackgamonLogic_Line> Winner_winlines, BackgamonLogic_Line Looser_VictoryLine)
    {
        int Plus = 0;
        if (Looser_VictoryLine.nuts.Count == 0)
        {
            Plus++;
            for (int i = 0; i < Winner_winlines.Count; i++)
            {
                if (Winner_winlines[i].line_Mode == Looser_VictoryLine.line_Mode)
                {
                    Plus++;
                    break;
                }
            }
        }

        return Plus;
    }
    #endregion
    #region other
    /// <summary>
    /// Copies nut indices rather than line or nut references, so later moves do not change a
    /// snapshot taken earlier.
    /// </summary>
    public List<List<List<int>>> GetAllLinesData()
    {
        List<List<List<int>>> AllLinesData = new List<List<List<int>>>();
        List<List<BackgamonLogic_Line>> AllLinesList = new List<List<BackgamonLogic_Line>> { board_lines, win_lines, dead_lines};

        for (int i = 0; i < AllLinesList.Count; i++)
        {
            List<List<int>> LinesIndex = new List<List<int>>();
            for (int j = 0; j < AllLinesList[i].Count; j++)
            {
                List<int> LineIndex = new List<int>();
                for (int k = 0; k < AllLinesList[i][j].nuts.Count; k++)
                {
                    LineIndex.Add(AllLinesList[i][j].nuts[k].Index);
                }

                LinesIndex.Add(LineIndex);
            }

            AllLinesData.Add(LinesIndex);
        }

        return AllLinesData;
    }
    /// <summary>
    /// Returns two parallel lists in Active_Dices order: [0] dice indices and [1] face values. With
    /// no active dice, both lists are empty.
    /// </summary>
    public List<List<int>> GetActiveDicesData()
    {
        List<int> ActiveDicesIndex = new List<int>();
        List<int> ActiveDices_Value = new List<int>();
        for (int i = 0; i < dice_manager.Active_Dices.Count; i++)
        {
            ActiveDicesIndex.Add(dice_manager.Active_Dices[i].index);
            ActiveDices_Value.Add(dice_manager.Active_Dices[i].dice);
        }

        List<List<int>> Data = new List<List<int>>();
        Data.Add(ActiveDicesIndex);
        Data.Add(ActiveDices_Value);

        return Data;
    }

    /// <summary>
    /// Mode is not used; only the text is stored.
    /// </summary>
    public void LogSystem(string log, string Mode)
    {
        LogicLogs.Add(log);
    }


    /// <summary>
    /// The clone comes from a fresh constructor run without bots. Only turn, Round, MaximomRound,
    /// FinishGame and NeedToReset are carried over; lines, nuts, dice, players and scores are
    /// whatever that constructor produces.
    /// </summary>
    public BackgamonLogic Copy()
    {
        var LogicCopy = new BackgamonLogic(MaximomRound,false,false);
        LogicCopy.IsClone = true;
        LogicCopy.turn = this.turn;
        LogicCopy.Round = this.Round;
        LogicCopy.MaximomRound = this.MaximomRound;
        LogicCopy.FinishGame = this.FinishGame;
        LogicCopy.NeedToReset = this.NeedToReset;

        return LogicCopy;
    }

    /// <summary>
    /// Each UpdateBotsLogic method replays one player action on the simulation clone of every bot
    /// that uses neither GNUbg nor wildbg. A clone never forwards, so it does not feed other
    /// clones.
    /// </summary>
    public void UpdateBotsLogic_ClickDice(int ChairNumber, int FirstDice,int SecondDice)
    {
        if (!IsClone)
        {
            foreach (var item in playersBot)
            {
                if(!item.use_GNUbg && !item.use_wildbg)
                {
                    item._gamesimulation.CloneTakeDice(ChairNumber, FirstDice, SecondDice);
                }
               
            }
        }
    }
    public void UpdateBotsLogic_MoveNut(int dice_index, int LineIndex)
    {
        if (!IsClone)
        {
            foreach (var item in playersBot)
            {
                if (!item.use_GNUbg && !item.use_wildbg)
                {
                    item._gamesimulation.CloneMoveNut(dice_index, LineIndex);
                }
            }
        }
    }
    public void UpdateBotsLogic_ClickUndo()
    {
        if (!IsClone)
        {
            foreach (var item in playersBot)
            {
                if (!item.use_GNUbg && !item.use_wildbg)
                {
                    item._gamesimulation.CloneGetUndo();
                }
            }
        }
    }

    public void UpdateBotsLogic_ClickDone(int ChairNumber)
    {
        if (!IsClone)
        {
            foreach (var item in playersBot)
            {
                if (!item.use_GNUbg && !item.use_wildbg)
                {
                    item._gamesimulation.CloneGetDone(ChairNumber);
                }
            }
        }
    }
    #endregion
}
