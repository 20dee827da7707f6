/*
 * Simulates snakes and ladders on a 100-cell board. GetFirstTurn picks a random starter once. Each
 * TakeDice_And_MovePlayer call rolls, moves the current player and follows at most one cell link.
 * It then ends the game on the last cell or advances the turn. With Gift_6_Active, a 6 gives the
 * same player one more roll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SnakeAndLaddersLogic
{
    public List<SnakeAndLaddersLogicPlayer> players = new List<SnakeAndLaddersLogicPlayer>();
    public List<SnakeAndLaddersLogicCell> cells = new List<SnakeAndLaddersLogicCell>();
    public int[] SnakesAndLadders_CellsIndex = new int[100];
    public List<int> Players_Cell_Index = new List<int>();
    public int Dice;
    public bool finishGame = false;
    public bool Gift_6_Active = false;
    bool Gift_turn = false;
    public System.Random random = new System.Random();
    /// <summary>
    /// Stays -1 until GetFirstTurn runs; moving indexes players[turn] directly, so that call comes
    /// first.
    /// </summary>
    public int turn = -1;
    byte cellscount = 100;
    public SnakeAndLaddersLogic(int playersCount, bool Gift_6_Active = false)
    {
        this.Gift_6_Active = Gift_6_Active;
        CreateCells();
        CreatePlayers(playersCount);
    }
    public void CreatePlayers(int count)
    {
        players.Clear();
        for (byte i = 0; i < count; i++)
        {
            SnakeAndLaddersLogicPlayer player = new SnakeAndLaddersLogicPlayer() { index = i };
            players.Add(player);
        }
    }

    public void CreateCells()
    {
        cells.Clear();
        for (byte i = 0; i < cellscount; i++)
        {
            SnakeAndLaddersLogicCell cell = new SnakeAndLaddersLogicCell() { index = i };
            cells.Add(cell);

        }
        // A player landing on a linked cell is sent to its target, forward when the index is
        // higher and back when lower; for example, 27 goes to 83 and 48 goes to 10.
        cells[3].nextcell = cells[13];
        cells[8].nextcell = cells[30];
        cells[19].nextcell = cells[36];
        cells[20].nextcell = cells[41];
        cells[27].nextcell = cells[83];
        cells[35].nextcell = cells[56];
        cells[46].nextcell = cells[25];
        cells[48].nextcell = cells[10];
        cells[50].nextcell = cells[72];
        cells[35].nextcell = cells[56];
        cells[57].nextcell = cells[40];
        cells[60].nextcell = cells[18];
        cells[70].nextcell = cells[91];
        cells[79].nextcell = cells[98];
        cells[85].nextcell = cells[23];
        cells[92].nextcell = cells[72];
        cells[94].nextcell = cells[74];
        cells[97].nextcell = cells[77];
    }




    /// <summary>
    /// A pending gift keeps the same player and is consumed; otherwise turn wraps to 0 after the
    /// last player.
    /// </summary>
    public void ChangeTurn()
    {

        if (Gift_6_Active && Gift_turn)
        {
            Gift_turn = false;
            return;
        }
        turn++;
        if (turn >= players.Count)
        {
            turn = 0;
        }

    }

    public void Fill_Players_Cell_Index()
    {
        Players_Cell_Index = new List<int>();
        foreach (var item in players)
        {
            if (item.Mycell != null)
            {
                Players_Cell_Index.Add(item.Mycell.index);
            }
            else
            {
                Players_Cell_Index.Add(-1);
            }

        }
    }

    public int GetFirstTurn()
    {
        if (turn == -1)
            turn = random.Next(0, players.Count);
        return turn;
    }

    /// <summary>
    /// Returns the roll when Dice was 0, then the cell reached before any link. A player off the
    /// board enters at cell Dice - 1. A roll past the last cell leaves the player in place; for
    /// example, from cell 96 a roll of 4 gives 100, which is out of range.
    /// </summary>
    public List<int> TakeDice_And_MovePlayer()
    {
        List<int> TargetCellsIndex = new List<int>();
        if (Dice == 0)
        {
            Dice = random.Next(1, 7);
            if (Dice == 6 && Gift_6_Active)
            {
                Gift_turn = true;

            }
            TargetCellsIndex.Add(Dice);
        }

        // The snapshot is taken before the move; -1 marks a player not yet on the board.
        Fill_Players_Cell_Index();

        if (players[turn].Mycell != null && players[turn].Mycell.index + Dice < cells.Count)
        {
            players[turn].Mycell = cells[players[turn].Mycell.index + Dice];
        }
        else
        {
            if (players[turn].Mycell == null)
                players[turn].Mycell = cells[(byte)Dice - 1];

        }

        TargetCellsIndex.Add(players[turn].Mycell.index);
        if (players[turn].Mycell.nextcell != null)
        {
            players[turn].Mycell = players[turn].Mycell.nextcell;
        }



        if (players[turn].Mycell.index == cells.Count - 1)
        {
            finishGame = true;
            // Sorting furthest first means players indexes no longer follow seat order after the
            // game ends.
            players = players.OrderByDescending(x => x.Mycell?.index ?? -1).ToList();
        }
        else
        {
            ChangeTurn();
        }

        Dice = 0;
        return TargetCellsIndex;
    }


    /// <summary>
    /// When the current player has no cell, zeros are returned for everyone.
    /// </summary>
    public List<int> GetPlayersCell()
    {
        List<int> cellsindex = new List<int>();
        if (players[turn].Mycell != null)
        {

            for (int i = 0; i < players.Count; i++)
            {
                cellsindex.Add(players[i].Mycell?.index ?? -1);
            }
        }
        else
        {
            for (int i = 0; i < players.Count; i++)
            {
                cellsindex.Add(0);
            }
        }
        return cellsindex;
    }

}

public class SnakeAndLaddersLogicCell
{
    public List<SnakeAndLaddersLogicPlayer> Myplayers = new List<SnakeAndLaddersLogicPlayer>();
    public SnakeAndLaddersLogicCell nextcell;
    public int index;
}


public class SnakeAndLaddersLogicPlayer
{
    public int index;
    public SnakeAndLaddersLogicCell Mycell;
    public bool Bot;
}
