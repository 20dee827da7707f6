/*
 * Runs a board race game on a ring of 40 cells. Each seat's pieces follow their own path, which
 * starts at cell 10×seat and skips the other seats' entry cells. The constructor builds cells,
 * then players and pieces, then paths, then bots, in that order, because each step reads what the
 * earlier ones made. Play moves through TakeDice, which rolls for the seat whose turn it is and
 * passes the turn when no piece can move, and through MenschLogicNut.Move, which places a piece,
 * captures an opposing piece on the landing cell and calls NextPlayerTurn. A roll of 6 keeps the
 * turn with the same seat. MenschLogicBot chooses which piece to move by a fixed list of
 * preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class MenschLogic
{

    public int Dice;
    /// <summary>
    /// -1 means no seat has been chosen yet. GetTurn must be called before TakeDice or
    /// NextPlayerTurn: with -1, TakeDice returns 0 for every seat and NextPlayerTurn would index
    /// players[-1].
    /// </summary>
    public int Turn = -1;
    public bool FinishGame;
    public int Winner_Chairnumber = -1;
    System.Random rnd = new System.Random();
    public List<MenschLogicCell> Cells = new List<MenschLogicCell>();
    public List<MenschLogicPlayer> players = new List<MenschLogicPlayer>();
    public List<MenschLogicNut> Nuts = new List<MenschLogicNut>();
    public List<MenschLogicBot> PlayerBots = new List<MenschLogicBot>();
    public MenschLogic(int playerNumbers)
    {
        CreateCells(40);
        CreatePlayersAndNuts(playerNumbers);
        FillPlayers_Nuts_Path();
        CreateBots();
    }
    public int GetTurn()
    {
        if (Turn == -1)
        {
            Turn = rnd.Next(0, players.Count);
        }
        return Turn;
    }
    public void NextPlayerTurn()
    {
        players[Turn].DeActiveNuts();
        // Any roll other than 6 advances the seat. Resetting Dice to 0 is what lets TakeDice roll
        // again.
        if (Dice != 6) { Turn++; }
        Dice = 0;

        if (Turn >= players.Count)
        {
            Turn = 0;
        }
    }
    public int TakeDice(int PlayerIndex)
    {
        // A non-zero Dice means a roll is still waiting for a move, so the same value is returned
        // and no new roll is made.
        if (Dice == 0&&FinishGame==false)
        {
            if (PlayerIndex == Turn)
            {
                // rnd.Next excludes the upper bound, so the roll ranges from 1 to 6+CantMoveTime.
                // Anything above 6 counts as 6. Example: with CantMoveTime 2 the raw range is
                // 1..8, so 7 and 8 also give 6.
                int intervalMax = players[Turn].CantMoveTime + 7;
                if (Dice == 0)
                {
                    Dice = rnd.Next(1, intervalMax);
                    if (Dice > 6)
                    {
                        Dice = 6;
                        players[Turn].CantMoveTime = 0;
                    }
                }
            }
            else { Dice = 0; return Dice; }
            // When no piece can move, the turn passes at once, and the roll is still returned so
            // the caller can show it.
            if (players[Turn].CanPlayerMove(Dice) == false)
            {
                int remeberDice = Dice;
                NextPlayerTurn();
                return remeberDice;
            }
        }
        return  Dice;
    }
    public List<MenschLogicNut_DataForSend> GetNutsData(List<MenschLogicNut> NutsData)
    {
        List<MenschLogicNut_DataForSend> Nuts_Data_ToSend = new List<MenschLogicNut_DataForSend>();
        for (int i = 0; i < NutsData.Count; i++)
        {
            MenschLogicNut_DataForSend nut_DataForSend = new MenschLogicNut_DataForSend
            {
                Nutindex = NutsData[i].Nutindex,
                Defult_Cell_Index = NutsData[i].DefultCell.index,
                My_Cell_Index = NutsData[i].My_Cell.index,
                My_Cell_PlayerList_Index = NutsData[i].Myplayer.Nuts_Path.IndexOf(NutsData[i].My_Cell),
                inBoard = NutsData[i].inBoard,
                CanMove = NutsData[i].CanMove,
                Win = NutsData[i].Win
            };
            Nuts_Data_ToSend.Add(nut_DataForSend);
        }
        return Nuts_Data_ToSend;
    }
    public void FillPlayers_Nuts_Path()
    {
        // Each non-zero seat's path is the ring rotated to start at that seat's entry cell.
        // Example for seat 1: cells 10..39 are copied first, then cells 0..9.
        MenschLogicCell[] ArrayMenschLogicCell = new MenschLogicCell[Cells.Count];
        if (players.Count > 0)
        {
            players[0].Nuts_Path.AddRange(Cells);
            players[0].Nuts_Path.AddRange(players[0].Win_Path);
            players[0].AddWin_Path();
            // Removing the other seats' entry cells 10, 20 and 30 leaves seat 0 with 37 ring cells
            // before its own added cells.
            players[0].Nuts_Path.Remove(Cells[10]);
            players[0].Nuts_Path.Remove(Cells[20]);
            players[0].Nuts_Path.Remove(Cells[30]);
        }
        if (players.Count > 1)
        {
            Cells.CopyTo(10, ArrayMenschLogicCell, 0, Cells.Count - 10);
            Cells.CopyTo(0, ArrayMenschLogicCell, Cells.Count - 10, 10);
            players[1].Nuts_Path.AddRange(ArrayMenschLogicCell);
            players[1].AddWin_Path();
            players[1].Nuts_Path.Remove(Cells[0]);
            players[1].Nuts_Path.Remove(Cells[20]);
            players[1].Nuts_Path.Remove(Cells[30]);
        }
        if (players.Count > 2)
        {
            ArrayMenschLogicCell = new MenschLogicCell[Cells.Count];
            Cells.CopyTo(20, ArrayMenschLogicCell, 0, Cells.Count - 20);
            Cells.CopyTo(0, ArrayMenschLogicCell, Cells.Count - 20, 20);
            players[2].Nuts_Path.AddRange(ArrayMenschLogicCell);
            players[2].AddWin_Path();
            players[2].Nuts_Path.Remove(Cells[10]);
            players[2].Nuts_Path.Remove(Cells[0]);
            players[2].Nuts_Path.Remove(Cells[30]);
        }
        // Seats beyond the fourth get no path, so this layout supports at most four players.
        if (players.Count > 3)
        {
            ArrayMenschLogicCell = new MenschLogicCell[Cells.Count];
            Cells.CopyTo(30, ArrayMenschLogicCell, 0, Cells.Count - 30);
            Cells.CopyTo(0, ArrayMenschLogicCell, Cells.Count - 30, 30);
            players[3].Nuts_Path.AddRange(ArrayMenschLogicCell);
            players[3].AddWin_Path();
            players[3].Nuts_Path.Remove(Cells[10]);
            players[3].Nuts_Path.Remove(Cells[20]);
            players[3].Nuts_Path.Remove(Cells[0]);
        }
    }
    public void CreateCells(int value)
    {
        for (int i = 0; i < value; i++)
        {
            MenschLogicCell cell = new MenschLogicCell(i);
            Cells.Add(cell);
        }
    }
    public void CreatePlayersAndNuts(int value)
    {
        for (int i = 0; i < value; i++)
        {
            players.Add(new MenschLogicPlayer(i, this));
            Nuts.AddRange(players[i].Nuts);
        }
        for (int i = 0; i < Nuts.Count; i++)
        {
            // List_Index is a piece's position across all seats' pieces. Bot moves return it.
            Nuts[i].List_Index = i;
        }
    }
    public void CreateBots()
    {
        for (int i = 0; i < players.Count; i++)
        {
            MenschLogicBot newbot = new MenschLogicBot(players[i], this);
            PlayerBots.Add(newbot);
        }
    }



}

public class MenschLogicBot
{
    public MenschLogic logic;
    public MenschLogicPlayer Player;
    public int dice;
    public List<MenschLogicNut> AllowedNuts = new List<MenschLogicNut>();

    public MenschLogicBot(MenschLogicPlayer player, MenschLogic logicMensch )
    {
        Player = player;
        logic = logicMensch;
    }
    public int ClickDice()
    {
        // The roll is stored so that the Move methods can test pieces against it. It is 0 when it
        // is not this seat's turn.
        dice = logic.TakeDice(Player.index);
        return dice;
    }
    public int MoveRandomNut()
    {
        MenschLogicNut SelectedNut = null;
        if (logic.Turn == Player.index && dice != 0)
        {
            // Runs CanPlayerMove with the stored roll before the CanMove flags are read.
            Player.CanPlayerMove(dice);
            SelectedNut = Player.Nuts.FirstOrDefault(x => x.CanMove == true);
            if(SelectedNut == null) { return -1; }
            SelectedNut.Move();
            return SelectedNut.List_Index;
        }
        return -1;
    }

    public int MoveBestNut()
    {
        MenschLogicNut SelectedNut = null;
        if (logic.Turn == Player.index && dice != 0)
        {
            Player.CanPlayerMove(dice);
            AllowedNuts = Player.Nuts.Where(x => x.CanMove == true).ToList();
            // With more than one legal piece, the bot tries in turn: capture a piece in the back
            // half of its own path, flee a threat in the back half of this seat's path, land on a
            // cell flagged win, capture any piece, flee any threat, bring a piece in on a 6, and
            // finally move the frontmost piece.
            if (AllowedNuts.Count>1)
            {
                SelectedNut = killNut(true);
                if (SelectedNut == null)
                {
                     SelectedNut = EscapeFromTheEnemy(true);
                }
                if (SelectedNut == null)
                {
                    SelectedNut = GoToSafeCell();
                }
                if (SelectedNut == null)
                {
                     SelectedNut = killNut(false);
                }
                if (SelectedNut == null)
                {
                    SelectedNut = EscapeFromTheEnemy(false);
                }
                if (SelectedNut == null && dice == 6)
                {
                     SelectedNut = InsertingNut();
                }
                if (SelectedNut==null)
                {
                    SelectedNut = MoveFrontMostNut();
                }
            }
            else
            {
                // If no piece can move, TakeDice passes the turn, but after a 6 the turn stays with
                // this player, so nothing is moved here.
                if (AllowedNuts.Count == 0) { return -1; }
                SelectedNut = AllowedNuts[0];
            }
            AllowedNuts.Clear();
            // SelectedNut is never null here. The last fallback, MoveFrontMostNut, always returns
            // a piece when the list is not empty.
            SelectedNut.Move();
            return SelectedNut.List_Index;
        }
        return -1;
    }

    public MenschLogicNut killNut(bool InSecondHalfBoard)
    {
        List<MenschLogicNut> AllowedNutToKill = new List<MenschLogicNut>();
        int AllowelNutCellIndex;
        MenschLogicCell map;
        for (int i = 0; i < AllowedNuts.Count; i++)
        {
            AllowelNutCellIndex = Player.Nuts_Path.IndexOf(AllowedNuts[i].My_Cell);
            // The landing cell is found by adding the roll to the piece's index on this seat's
            // path. Example: index 12 with roll 4 checks Nuts_Path[16].
            map = Player.Nuts_Path[AllowelNutCellIndex + dice];
            if (map.MyNut != null && map.MyNut.Myplayer != Player)
            {
                if (InSecondHalfBoard == true)
                {
                    // With InSecondHalfBoard set, the victim counts only if it sits at or beyond
                    // half of its owner's path. Example: with a path of 41 cells, 41/2 = 20, so
                    // index 20 or later qualifies.
                    if (map.MyNut.Myplayer.Nuts_Path.IndexOf(map) >= map.MyNut.Myplayer.Nuts_Path.Count / 2)
                    {
                        AllowedNutToKill.Add(AllowedNuts[i]);
                    }
                }
                else if (InSecondHalfBoard == false)
                {
                    AllowedNutToKill.Add(AllowedNuts[i]);
                }
            }
            // The check runs inside the loop, so the first allowed piece that qualifies is
            // returned.
            if(AllowedNutToKill.Count>0)
            {
                return AllowedNutToKill.Last();
            }
        }
            return null;
    }

    public MenschLogicNut EscapeFromTheEnemy(bool InSecondHalfBoard) {
        List<MenschLogicNut> AllowedNutToCanDie = new List<MenschLogicNut>();
        int maximumNumber;
        int distance;
        MenschLogicCell[] CellArray;
        for (int i = 0; i < AllowedNuts.Count; i++)
        {
            // The window covers up to six path entries ending just before the piece's board cell
            // index. Example: on cell 15 the window is Nuts_Path[9..14]. On cell 0 the window is
            // empty and the piece is skipped.
            maximumNumber = Math.Max(0, AllowedNuts[i].My_Cell.index - 6);
            distance = AllowedNuts[i].My_Cell.index - maximumNumber;
            if (distance > 0)
            {
                CellArray = new MenschLogicCell[distance];
                Player.Nuts_Path.CopyTo(maximumNumber, CellArray, 0, distance);
                if (CellArray.Where(cell => cell.MyNut != null && cell.MyNut.Myplayer != Player).FirstOrDefault() != null)
                {
                    int c = Player.Nuts_Path.IndexOf(AllowedNuts[i].My_Cell);
                    if (InSecondHalfBoard == true && c >= Player.Nuts_Path.Count / 2 || InSecondHalfBoard == false)
                    {
                        AllowedNutToCanDie.Add(AllowedNuts[i]);
                    }
                }
            }
        }
        if (AllowedNutToCanDie.Count > 0)
        {
            // Among the threatened pieces, the one furthest along this seat's path is chosen.
            AllowedNutToCanDie = AllowedNutToCanDie.OrderBy(x => Player.Nuts_Path.IndexOf(x.My_Cell)).ToList();
            return AllowedNutToCanDie.Last();
        }
        return null;
    }
    public MenschLogicNut GoToSafeCell()
    {
        int AllowelNutCellIndex;
        for (int i = 0; i < AllowedNuts.Count; i++)
        {
            AllowelNutCellIndex = Player.Nuts_Path.IndexOf(AllowedNuts[i].My_Cell);
            AllowelNutCellIndex += dice;
            // The bound check stops rolls that would overrun the path.
            if (AllowelNutCellIndex < Player.Nuts_Path.Count && Player.Nuts_Path[AllowelNutCellIndex].win)
            {
                return AllowedNuts[i];
            }
        }
        return null;
    }
    public MenschLogicNut InsertingNut()
    {
        // Only called on a roll of 6, the only roll that lets a piece outside the board enter.
        for (int i = 0; i < AllowedNuts.Count; i++)
        {
            if (!AllowedNuts[i].inBoard)
            {
                return AllowedNuts[i];
            }
        }
        return null;
    }
    public MenschLogicNut MoveFrontMostNut()
    {
        // Picks the piece with the highest index on this seat's path.
        return AllowedNuts.OrderByDescending(nut => Player.Nuts_Path.IndexOf(nut.My_Cell)).First();
    }
}

public class MenschLogicCell
{
    public int index;
    public bool win;
    public MenschLogicNut MyNut;
    public MenschLogicCell(int index)
    {
        this.index = index;
    }
    public void SitNut(MenschLogicNut nut)
    {
        // A piece already on the cell is sent home first. PermissionToMove only allows moves onto
        // empty cells or cells held by another seat's piece.
        if (this.MyNut != null)
        {
            this.MyNut.Die();
        }
        this.MyNut = nut;
        nut.My_Cell = this;
    }
}

public class MenschLogicNut
{
    public int Dice;
    public int Nutindex;
    public int List_Index;
    public bool inBoard;
    public bool CanMove;
    public bool GoToWinBoard;
    public bool Win;
    public bool YourTurnToMove;
    public MenschLogicCell DefultCell;
    public MenschLogicCell My_Cell;
    public MenschLogicPlayer Myplayer;
    public MenschLogicNut(int index, MenschLogicCell defultcell, MenschLogicPlayer myplayer)
    {
        Nutindex = index;
        DefultCell = defultcell;
        My_Cell = defultcell;
        Myplayer = myplayer;


    }
    public bool PermissionToMove(int Dice)
    {
        // The roll and CanMove are cleared before any check, so a refused piece cannot reuse a
        // stale value.
        this.Dice = 0;
        CanMove = false;
        if (inBoard == false && Dice == 6)
        {
            // A piece enters on the seat's start cell, Nuts_Path[0]. Entry is refused only when
            // one of the seat's own pieces already sits there.
            if (Myplayer.Nuts_Path[0].MyNut == null || Myplayer.Nuts_Path[0].MyNut.Myplayer != Myplayer)
            {
                this.Dice = Dice;
                CanMove = true;
            }
        }
        if (inBoard == true)
        {
            int nutCellIndex = Myplayer.Nuts_Path.IndexOf(My_Cell);
            nutCellIndex += Dice;
            // A move that would pass the end of the path is refused, so the last steps need an
            // exact roll.
            if (nutCellIndex < Myplayer.Nuts_Path.Count)
            {
                MenschLogicCell map = Myplayer.Nuts_Path[nutCellIndex];
                if (map.MyNut == null || map.MyNut.Myplayer != Myplayer)
                {
                    this.Dice = Dice;
                    CanMove = true;
                }
            }
        }

        return CanMove;
    }

   public void Move()
    {
        if (CanMove ==true&&Myplayer.head.FinishGame==false)
        {
            if (inBoard == false)
            {
                Myplayer.Nuts_Path[0].SitNut(this);
                inBoard = true;
            }
            else
            {
                // The old cell is emptied before moving, so it no longer points at this piece.
                My_Cell.MyNut = null;
                int Cell_Index = Myplayer.Nuts_Path.IndexOf(My_Cell);
                Myplayer.Nuts_Path[Cell_Index + Dice].SitNut(this);
            }
           
                Myplayer.DeActiveNuts();

                // The turn is handed on before Win and FinishGame are updated. On a 6 the seat
                // keeps the turn, because NextPlayerTurn reads head.Dice.
                Myplayer.head.NextPlayerTurn();
                Win = My_Cell.win;
                Myplayer.head.FinishGame = Myplayer.CheckFinishGame();
           
        }
       
    }
    
    public void Die()
    {
        My_Cell.MyNut = null;
        inBoard = false;
        // The piece goes back to its home cell, but that cell's MyNut is not set to it.
        My_Cell = DefultCell;
    }
   
}
