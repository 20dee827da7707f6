/*
 * Record of one move in a board game room: the seat, roll, piece, turn and a snapshot of every
 * piece's state.
 */
using System;
using System.Collections.Generic;

public class MenschAction
{
    public long Id;
    public long RoomId;
    public int UserId;
    public byte? ChairNumber;
    public DateTime? ActionDateTime;
    public int? NutIndex;
    public int? Dice;
    public int Turn;

    public List<MenschLogicNut_DataForSend> Nuts_Data;

    public MenschAction()
    {
        // NutIndex starts at -1 rather than null.
        NutIndex = -1;
    }

}
