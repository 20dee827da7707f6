/*
 * Holds one player's state in a Mensch board game: four nuts, the cells they travel, and a counter
 * of turns in which no move was possible. Once Nuts_Path is filled, AddWin_Path appends four win
 * cells and only then gives every nut its start cell, so until that call the nuts carry a null
 * DefultCell. Each turn CanPlayerMove asks every nut about the dice and updates CantMoveTime, and
 * CheckFinishGame writes the winner and the ranking back into the shared MenschLogic.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System.Linq;

public class MenschLogicPlayer
{
    public int index;
    public int Nut_Win_Number;
    public int CantMoveTime;
    public bool IsBot;
    public MenschLogicCell DefultCell;
    public List<MenschLogicNut> Nuts = new List<MenschLogicNut>();
    public List<MenschLogicCell> Nuts_Path = new List<MenschLogicCell>();
    public List<MenschLogicCell> Win_Path = new List<MenschLogicCell>();
    public MenschLogic head;

    public MenschLogicPlayer(int index, MenschLogic Logic)
    {
        this.index = index;
        this.head = Logic;
        // CreateNuts runs before any path exists, so each nut receives the still-null DefultCell;
        // SetNutsStartCell replaces it later.
        CreateNuts();
    }
    public void CreateNuts()
    {
        // Fills the list up to exactly four nuts, each numbered by its position in the list.
        while (Nuts.Count != 4)
        {
            Nuts.Add(new MenschLogicNut(Nuts.Count,DefultCell, this));
        }
    }
    public void AddWin_Path()
    {
        // Win cells continue the numbering after the last path cell: if that cell's index is 39,
        // the win cells are 40, 41, 42 and 43. Nuts_Path must hold at least one cell, or Last
        // throws.
        for (int i = 1; i <= 4; i++)
        {
            MenschLogicCell win_cell = new MenschLogicCell(Nuts_Path.Last().index + i);
            win_cell.win = true;
            Win_Path.Add(win_cell);
        }

        Nuts_Path.AddRange(Win_Path);
        SetNutsStartCell();
    }
    public void SetNutsStartCell()
    {
        // The start cell sits one below the first path cell, so a first cell of 10 gives 9. All
        // nuts share this one object, which the reference comparison in CantMoveTimeContor relies
        // on.
        DefultCell = new MenschLogicCell(Nuts_Path[0].index - 1);

        foreach (var n in Nuts)
        {
            n.DefultCell = DefultCell;
            n.My_Cell = DefultCell;
        }
    }
    public bool CanPlayerMove(int Dice)
    {
        bool CanMove_bool = false;
        // Every nut is asked, with no early exit, so the result is true if any nut may move.
        foreach (var Nut in Nuts)
        {
            if (Nut.PermissionToMove(Dice))
            {
                CanMove_bool = true;
            }
        }
        CantMoveTimeContor(CanMove_bool);

        return CanMove_bool;
    }
    public void DeActiveNuts()
    {
        foreach (var Nut in Nuts)
        {
            Nut.CanMove = false;
            Nut.Dice = 0;
        }
    }
    public bool CheckFinishGame()
    {
        // Counts nuts with Win set. When all four have won, this player becomes the winner and
        // MenschLogic's player list is re-sorted by win count, highest first.
        Nut_Win_Number = Nuts.Where(x=> x.Win == true).ToList().Count;
        bool ok = true;

        if (Nut_Win_Number >= Nuts.Count)
        {
            ok = true;
            head.Winner_Chairnumber = index;
            head.players= head.players.OrderByDescending(x => x.Nut_Win_Number).ToList();
        }
        else
        {
            ok = false;
        }


        return ok;
    }
    public void CantMoveTimeContor(bool CanMove)
    {
        if (!CanMove)
        {
            // Compares references, so it matches only nuts still sitting on the shared start cell
            // object. With no such nut, the counter stays unchanged.
            if (Nuts.Find(x => (object)x.My_Cell == (object)DefultCell) != null)
            {
                CantMoveTime += 2;
            }
        }
        else
        {
            CantMoveTime = 0;
        }
    }


}
