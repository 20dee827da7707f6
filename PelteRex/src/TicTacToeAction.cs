/*
 * Data record of one tic-tac-toe move: who and when, chosen cell, match and game end, both scores,
 * turn, winning line and board cells.
 */
using System;
using System.Collections.Generic;
public class TicTacToeAction
{

    public long Id;
    public long RoomId;
    public int UserId;
    public byte? ChairNumber;
    public DateTime? ActionDateTime;


    public byte CellIndex;
    public byte FinishMatch;
    public byte FinishGame;
    public byte Player1Score;
    public byte Player2Score;
    public byte Turn;
    public byte WinArrow;
    public List<byte> Player1Cells;
    public List<byte> Player2Cells;
    public List<byte> Cells = new List<byte>();
}
