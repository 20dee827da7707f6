/*
 * Holds one recorded room action as plain public fields, with no logic or checks of its own. It
 * has identifiers and bot flags, nullable dice, selection, flag, state and score values that may
 * be absent, nested integer lists, and undo data.
 */
using System;
using System.Collections.Generic;


public class BackGamonAction
{
    public long Id;
    public long RoomId;
    public int UserId;
    public byte? ChairNumber;
    public DateTime? ActionDateTime;
    public int? Turn;
    public int? DiceValue0;
    public int? DiceValue1;
    public int? SelectedLineForClick;
    public int? SelectedNutForClick;
    public bool? UndoActivity;
    public bool? DoneActivity;
    public int? Player0State;
    public int? Player1State;

    public int? SelectedDiceIndex;
    public int? DouveCoefficient;
    public int? DouveTurn;
    public int? Player0Score;
    public int? Player1Score;

    public bool IsBotMove;
    public bool IsBotMoveForPlayer;

    /// <summary>
    /// The four nested lists are never created here, so each stays null until a caller assigns it.
    /// </summary>
    public List<List<int>> BoardLines_Nuts_ListIndex;
    public List<List<int>> WinLines_Nuts_ListIndex;
    public List<List<int>> DeadLines_Nuts_ListIndex;
    public List<List<int>> Dices_Data;

    public BackgamonLogic_Undo_Data UndoData;

} // public class BackGamonAction
