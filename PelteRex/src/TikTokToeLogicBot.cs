/*
 * Chooses moves for a computer player in a three-in-a-row game where each side keeps at most three
 * pieces, and placing a fourth removes that side's oldest. Cells hold 0 for the opponent, 1 for
 * the bot's searched pieces, 2 for empty and 3 for a piece just removed during search. Play opens
 * with random moves (PickCell, timed by SetRandomNumber), then scores each empty cell with MiniMax
 * against the server's win lines. Board and piece lists are changed in place and restored after
 * each try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
public class TikTokToeLogicBot
{
    public TikTokToeLogic server;
    /// <summary>
    /// Counts MiniMax calls; reset before each search.
    /// </summary>
    public int MiniMaxnumber;
    public List<int> MiniMaxnumberlist = new List<int>();
    public byte dethpvalue;
    public byte Maximomdepth;
    /// <summary>
    /// Search starts once the bot has this many pieces on the board; below that, its moves are
    /// random.
    /// </summary>
    public byte RandomPlayTime = 1;
    public byte BotMoveMode = 1;
    private Random rnd = new Random();
    public TikTokToeLogicBot(byte Mode, byte dificulty, TikTokToeLogic Logic)
    {
        Maximomdepth = dificulty;
        BotMoveMode = Mode;
        server = Logic;
    }

    public byte PickCell(List<byte> CellsValue)
    {
        List<byte> canMoveCells = new List<byte>();
        for (byte i = 0; i < CellsValue.Count; i++)
        {
            // Expects at least one empty cell; each empty cell is equally likely.
            if (CellsValue[i] == 2)
            {
                canMoveCells.Add(i);
            }
        }
        byte id = (byte)rnd.Next(0, canMoveCells.Count);
        return canMoveCells[id];
    }
    public void SetRandomNumber(List<byte> Board)
    {
        byte enemyMode = 0;
        if (BotMoveMode == 0)
        {
            enemyMode = 1;
        }
        bool IsModeMove = Board.Contains(BotMoveMode);
        bool IsEnemyMove = Board.Contains(enemyMode);
        // On an empty board the bot is starting, so its first two moves are random. If only the
        // opponent has played, one random move is made. If only the bot has played, the value is
        // left unchanged.
        if (!IsModeMove && !IsEnemyMove)
        {
            RandomPlayTime = 2;
            return;
        }
        if (!IsModeMove && IsEnemyMove)
        {
            RandomPlayTime = 1;
            return;
        }
    }
    public byte Play(List<byte> Board, List<int> playercells, List<int> enemycells)
    {
        int bestScore = -999;
        byte bestMove = 0;
        List<byte> board = new List<byte>(Board);
        List<int> botcells = new List<int>(playercells);

        // Reset only while one side has not yet played, so the opening value keeps applying
        // afterwards.
        if (!Board.Contains(0) || !Board.Contains(1))
        {
            SetRandomNumber(Board);
        }
        // For example, when the bot starts, RandomPlayTime is 2: with 0 or 1 bot pieces the move
        // is random, and search begins at 2.
        if (RandomPlayTime > Board.Where(x => x == BotMoveMode).ToList().Count)
        {
            return PickCell(Board);
        }
        MiniMaxnumber = 0;
        for (int i = 0; i < board.Count; i++)
        {
            dethpvalue = 0;
            if (board[i] == 2)
            {
                // Candidate bot move. If this is its fourth piece, the oldest is marked 3 and
                // dropped from the list.
                board[i] = 1;
                playercells.Add(i);
                if (playercells.Count == 4)
                {
                    board[playercells[0]] = 3;
                    playercells.RemoveAt(0);
                    MiniMaxnumberlist.Add(dethpvalue);
                }
                dethpvalue++;
                int score = MiniMax(board, playercells, enemycells, dethpvalue, false);
                board[i] = 2;
                playercells.Clear();
                // Undo: restore the piece list from the copy and put back the oldest piece the
                // candidate may have removed.
                playercells.AddRange(botcells);
                if (playercells.Count > 0)
                {
                    board[playercells[0]] = 1;
                }
                if (score >= bestScore)
                {
                    bestScore = score;
                    bestMove = (byte)i;
                }
            }
        }
        MiniMaxnumberlist.Clear();
        return bestMove;
    }

    public int MiniMax(List<byte> Board, List<int> playercells, List<int> enemycells, int depth, bool isMaximom)
    {
        MiniMaxnumber++;
        int result = Checkwinner(Board);
        int bestscore = 0;
        // A complete line ends the search: -1 when the opponent (0) has three, and 1 when the bot
        // has. There is no depth discount, so a quick win and a slow win score the same.
        if (result != 2)
        {
            if (result == 0)
            {
                return -1;
            }
            return 1;
        }
        for (int i = 0; i < Board.Count; i++)
        {
            // Pieces marked 3 by the parent move are freed here, after the win check, so the
            // removed cell counts as empty for the moves below.
            if (Board[i] == 3)
            {
                Board[i] = 2;
            }
        }

        // Nodes expand while depth <= Maximomdepth. For example, with 3, the opponent moves at
        // depths 1 and 3 and the bot at 2, while depth 4 scores 0 unless a line is complete.
        if (depth <= Maximomdepth)
        {
            bestscore = -999;
            if (isMaximom)
            {
                List<int> botcells = new List<int>(playercells);
                for (int i = 0; i < Board.Count; i++)
                {
                    if (Board[i] == 2)
                    {
                        Board[i] = 1;
                        playercells.Add(i);
                        if (playercells.Count == 4)
                        {
                            Board[playercells[0]] = 3;
                            playercells.RemoveAt(0);
                            MiniMaxnumberlist.Add(depth);
                        }
                        // Each tried cell is searched one level deeper than this node, so all
                        // siblings get the same depth left.
                        bestscore = Math.Max(MiniMax(Board, playercells, enemycells, depth + 1, false), bestscore);
                        Board[i] = 2;
                        playercells.Clear();
                        playercells.AddRange(botcells);
                        if (playercells.Count > 0)
                        {
                            // Rewrites the oldest piece, which the child call may have turned from
                            // 3 into 2.
                            Board[playercells[0]] = 1;
                        }
                    }
                }
                return bestscore;
            }
            bestscore = 999;
            List<int> humancells = new List<int>(enemycells);
            for (int i = 0; i < Board.Count; i++)
            {
                if (Board[i] == 2)
                {
                    Board[i] = 0;
                    enemycells.Add(i); 
                    if (enemycells.Count == 4)
                    {
                        Board[enemycells[0]] = 3;
                        enemycells.RemoveAt(0);
                        MiniMaxnumberlist.Add(depth);
                    }
                    // Opponent's turn: the same place, trim and restore steps with value 0,
                    // keeping the lowest score.
                    bestscore = Math.Min(MiniMax(Board, playercells, enemycells, depth + 1, true), bestscore);
                    Board[i] = 2;
                    enemycells.Clear();
                    enemycells.AddRange(humancells);
                    if (enemycells.Count > 0)
                    {
                        Board[enemycells[0]] = 0;
                    }
                }
            }
            return bestscore;
        }
        return 0;
    }

    public int Checkwinner(List<byte> Board)
    {
        byte result = 2;
        for (int i = 0; i < server.winModles.Count; i++)
        {
            result = MiniMaxLikeSame(server.winModles[i], Board);
            if (result != 2)
            {
                return result;
            }
        }
        return result;
    }
    public byte MiniMaxLikeSame(List<byte> cells, List<byte> Board)
    {
        // A line counts only if no cell is 2 or 3. Then a sum of 0 means three opponent pieces,
        // and a sum of 3 means three bot pieces.
        int value = Board[cells[0]] + Board[cells[1]] + Board[cells[2]];
        if (Board[cells[0]] < 2 && Board[cells[1]] < 2 && Board[cells[2]] < 2)
        {
            if (value == 0 || value == 3)
            {
                return Board[cells[0]];
            }
        }
        return 2;
    }
}
