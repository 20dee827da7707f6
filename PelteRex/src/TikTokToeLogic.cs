/*
 * Runs tic-tac-toe where each player keeps at most three marks, over matches until one side's
 * score reaches the constructor's Round. Cells hold 0 for O, 1 for X and 2 for empty. GetCellClick
 * places the current mark, drops that player's oldest mark past three, checks the eight lines and
 * flips the turn unless the match ended. A win scores the winner and either ends the game or
 * clears the board with the winner to move.
 */
using System.Collections.Generic;
public class TikTokToeLogic
{
    public enum mode : byte
    {
        O = 0,
        X = 1,
        none = 2,

    }


    public TikTokToeLogicBot bot;
    public mode Turn = 0;
    public List<byte> Cells = new List<byte>();
    /// <summary>
    /// Rows, columns, then diagonals; a line's position here becomes Win_Arrow.
    /// </summary>
    public List<List<byte>> winModles;
    public List<TikTokToePlayerLogic> Players = new List<TikTokToePlayerLogic>();
    public System.Random rnd;
    /// <summary>
    /// 2 means unfinished; 0 or 1 names the winning side.
    /// </summary>
    public byte FinishMatch = 2;
    public byte FinishGame = 2;
    public byte MatchRound = 0;
    public byte WinRound = 0;
    public byte Win_Arrow = 10;
    public byte PassRoundArrow = 10;

    public TikTokToeLogic(byte Round)
    {
        Turn = mode.none;
        Cells = new List<byte>();
        winModles = new List<List<byte>>()
        {
                new(){ 0, 1, 2 },
                new(){ 3, 4, 5 },
                new(){ 6, 7, 8 },
                new(){ 0, 3, 6 },
                new(){ 1, 4, 7 },
                new(){ 2, 5, 8 },
                new(){ 0, 4, 8 },
                new(){ 2, 4, 6 }
        };
        Players = new List<TikTokToePlayerLogic>();
        rnd = new System.Random();
        FinishMatch = 2;
        FinishGame = 2;
        Win_Arrow = 10;
        PassRoundArrow = 10;
        WinRound = Round;
        Cells = new List<byte>() { 2, 2, 2, 2, 2, 2, 2, 2, 2 };
        bot = new TikTokToeLogicBot(1, 1, this);
        CreatePlayers();
    }

    public void CreatePlayers()
    {
        Players = new()
        {
                new TikTokToePlayerLogic {PlayerCells = new (), playermode = mode.O, ChairNumber = 0 },
                new TikTokToePlayerLogic {PlayerCells = new (), playermode = mode.X,ChairNumber = 1 }

        };
    }

    public byte GetStartTurn()
    {
        if (Turn == mode.none)
        {
            Turn = (mode)(byte)rnd.Next(0, 2);
        }
        return (byte)Turn;
    }

    /// <summary>
    /// Returns the placed mark, or 2 when the game is over or the cell is taken.
    /// </summary>
    public byte GetCellClick(byte cellindex)
    {
        byte cellSe = 2;
        if (FinishGame == 2 && Cells[cellindex] == 2)
        {
            Cells[cellindex] = (byte)Turn;
            AddCell(Players[(byte)Turn], cellindex);
            cellSe = Cells[cellindex];
            CheckWinRound();
            if (FinishMatch == 2)
            {
                ChangeTurn();
            }
        }

        return cellSe;
    }

    /// <summary>
    /// From none, Turn is left unchanged.
    /// </summary>
    public void ChangeTurn()
    {
        if ((byte)Turn == 0)
        {
            Turn = mode.X;
        }
        else
        {
            if (Turn == mode.X)
            {
                Turn = mode.O;
            }
        }
    }
    public byte CheckWinRound()
    {
        // The first mark on a fresh board clears FinishMatch and Win_Arrow left by the previous
        // match.
        if (Players[0].PlayerCells.Count + Players[1].PlayerCells.Count == 1)
        {
            FinishMatch = 2;
            Win_Arrow = 10;
        }
        byte winmode = 2;

        for (byte i = 0; i < winModles.Count; i++)
        {
            winmode = LikeSame(winModles[i]);
            if (winmode != 2)
            {
                Win_Arrow = i;
                PassRoundArrow = i;
                FinishMatch = winmode;
                Players[winmode].Score++;
                MatchRound++;
                FinishGame = CheckWinGame();
                return winmode;
            }
        }
        return winmode;
    }

    /// <summary>
    /// All three cells must be marked; a sum of 0 means three O and a sum of 3 means three X.
    /// </summary>
    public byte LikeSame(List<byte> cells)
    {
        int sum = Cells[cells[0]] + Cells[cells[1]] + Cells[cells[2]];
        if (Cells[cells[0]] < 2 && Cells[cells[1]] < 2 && Cells[cells[2]] < 2)
        {
            if (sum == 0 || sum == 3)
                return Cells[cells[0]];
        }
        return 2;
    }


    /// <summary>
    /// Runs before the win check, so the erased mark no longer counts; for example, O on 0, 1 and
    /// 5, then 3, frees cell 0.
    /// </summary>
    public void AddCell(TikTokToePlayerLogic player, int cell)
    {
        player.PlayerCells.Add(cell);
        if (player.PlayerCells.Count > 3)
        {
            Cells[player.PlayerCells[0]] = 2;
            player.PlayerCells.RemoveAt(0);
        }
    }



    public void RestartRound()
    {
        Players[0].PlayerCells.Clear();
        Players[1].PlayerCells.Clear();
        Cells = new List<byte>() { 2, 2, 2, 2, 2, 2, 2, 2, 2 };
        Turn = (mode)FinishMatch;

    }

    /// <summary>
    /// O is checked first; with no winner, the board is cleared for the next match.
    /// </summary>
    public byte CheckWinGame()
    {
        //O WIN
        if (Players[0].Score >= WinRound)
        {
            return 0;//0 win
        }
        //X WIN
        if (Players[1].Score >= WinRound)
        {
            return 1;//1 win
        }
        RestartRound();
        return 2;
    }


}
