/*
 * Holds one player's nuts, lines, score and bot helpers, and derives the player's play state from
 * where the nuts sit. SetState checks the dead line first and then checks whether every nut has
 * reached a win line or the Vectory_line.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackgamonLogic_Player{
	public BackgamonLogic.NutState state;
	public BackgamonLogic.Nutmode mode;
	public PlayerState playerState= PlayerState.NotTurn;
	public BackgamonLogic_Line Vectory_line;
	public BackgamonLogic_Line DeadLine;
	public List<BackgamonLogic_Nut> nuts=new List<BackgamonLogic_Nut> ();
	public BackgamonLogicplayer_bot bot;
 	public BackgamonLogicBot _AiBot;
	public List<BackgamonLogic_Line> WinLine= new List<BackgamonLogic_Line>();
	public int SpaceToWin = 167;
	public int index;
	public bool DouveTurn=true;
	public int Score=0;
	public void SetState ()
	{
		// Dead is set first, but the Win check below overrides it when the counts match.
		if (DeadLine.nuts.Count > 0) {
			state = BackgamonLogic.NutState.Dead;
		} else {
			state = BackgamonLogic.NutState.InBoard;
		}
		int count = 0;
		foreach (var item in WinLine) {
			// Compares the line's mode as an int with the player index, so a line counts only when
			// its mode number equals this player's index.
			if ((int)item.line_Mode == index) {
				count += item.nuts.Count;
			}
		}
		count += Vectory_line.nuts.Count;
		// Example: 15 nuts, with 12 on own win lines and 3 on the Vectory_line, sum to 15, so the
		// state becomes Win.
		if (nuts.Count ==count) {
			state = BackgamonLogic.NutState.Win;
		}
	}
	public void SetSpaceValue ()
	{

	}
	/// <summary>
	/// Copies only index, mode, state, SpaceToWin and Score; in the copy, line and bot references
	/// stay null and the lists start empty.
	/// </summary>
	public BackgamonLogic_Player Copy (BackgamonLogic newHead)
	{
		var ret= new BackgamonLogic_Player ();
		ret.index = index;
		ret.mode = mode;
		ret.state = state;
		ret.SpaceToWin = SpaceToWin;
		ret.Score = Score;	
		return ret;
	}
	public enum PlayerState
	{
		CanTakeDice,
		CanPlayNut,
		CanClickDone,
		NotTurn
	}
}
