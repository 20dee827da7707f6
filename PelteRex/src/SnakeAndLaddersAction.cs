/*
 * Data record of one snakes-and-ladders move: who acted, when, the dice, landing cells, players'
 * cells and game end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SnakeAndLaddersAction
{
    public long Id;
    public long RoomId;
    public int UserId;
    public byte? ChairNumber;
    public DateTime? ActionDateTime;

    public int Turn;
    public int Dice;
    public bool FinishGame;
    public List<int> TargetCellsIndex;
    public List<int> Players_Cell_Index;
}
