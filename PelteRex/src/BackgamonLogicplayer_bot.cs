/*
 * Drives a computer-controlled player by making the same clicks a person would make through the
 * head's dice manager. Play_Bot takes the dice or presses done when no dice are active.
 * _Bot_ClickLine picks a line to move from for a dice value. SetBotState returns a numeric code
 * for the next action and may call SetDiceModeSingle to re-check a dice by scanning the board
 * directly. The flags ClickDices and PlayerCantPlayAnyNut carry state between these calls, and
 * BotBehaviour records each decision as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BackgamonLogicplayer_bot
{
  public BackgamonLogic_Player player;
  public BackgamonLogic head;
  public bool ClickDices;
  public bool PlayerCantPlayAnyNut;
  public List<string> BotBehaviour = new List<string>();
  public int SelectedDiceIndex;
  public int SelectedLineForClick;
  public BackgamonLogicplayer_bot(BackgamonLogic_Player player, BackgamonLogic head)
  {
	this.player = player;
	this.head = head;
  }
  public void Play_Bot()
  {
	// Acts only on this player's turn with no active dice. The first such call takes the dice and
	// sets ClickDices, so later such calls press done instead.
	if (head.turn == player.index && head.dice_manager.Active_Dices.Count == 0) {
			
				if (ClickDices) {
					// clickDone
					 
					_Bot_ClickDone ();
				} else {
				
					// clickDice
					 
					 _Bot_ClickDice ();
				}

			
		}

  }
	public bool _Bot_ClickDice ()
	{
		ClickDices = true;
		return head.dice_manager.ClickDice(player.index);
	}

	public int _Bot_ClickLine (int dice = -1)
	{
		if (dice == -1) {
			// Without a dice value, the first dice in Active or ActiveAndSelected mode is used;
			// First throws when there is none.
			BackgamonLogic_Dice activeDice = head.dice_manager.Active_Dices.Where (x => x.Mode == BackgamonLogic_Dice.DiceMode.ActiveAndSelected || x.Mode == BackgamonLogic_Dice.DiceMode.Active).First ();
			dice = activeDice.dice;
			SelectedDiceIndex = activeDice.index;
		}
		var allLines = new List<BackgamonLogic_Line> ();
		allLines.AddRange (head.board_lines);
		allLines.AddRange (head.dead_lines);

		// SetLinesState
		head.dice_manager.Active_Lines (dice, true);

		if (player.index == 0) {
			// White checks its own occupied lines in list order, so board lines come before dead
			// lines.
			allLines = allLines.Where (x => x.nuts.Count > 0 && x.line_Mode == BackgamonLogic.Nutmode.wite).ToList ();
			for (int i = 0; i < allLines.Count; i++) {
				if (allLines [i].Active == true) {
					SelectedLineForClick = allLines[i].index;
					return allLines [i].index;
				}
			}

		} else {
			allLines = allLines.Where (x => x.nuts.Count > 0 && x.line_Mode == BackgamonLogic.Nutmode.black).ToList ();
			// Black scans from the end, so dead lines are checked before board lines and later
			// board lines before earlier ones.
			for (int i = allLines.Count-1; i >=0; i--) {
				if (allLines [i].Active == true) {
					SelectedLineForClick = allLines[i].index;
					return allLines [i].index;
				}
			}
		}




 	// No own occupied line was activated, so the flag records that the player cannot move.
 	PlayerCantPlayAnyNut = true;
	return -1;


	}



	public bool _Bot_ClickDone ()
	{
		return head.dice_manager.ClickDone (player.index);

	}

	public void _Bot_MoveNut(int line_index)
	{
		var allLines = new List<BackgamonLogic_Line>();
		allLines.AddRange(head.board_lines);
		allLines.AddRange(head.dead_lines);

		var line = allLines.Find(l => l.index == line_index);

	}

  		
  /// <summary>
  /// Codes: 1902 take the dice, 1904 move a nut, 1906 press done, and 1999 once FinishGame is no
  /// longer -1.
  /// </summary>
  public  int SetBotState()
  {
		var active_dices=new List<BackgamonLogic_Dice>();
		var useless_dices=new  List<BackgamonLogic_Dice>();
		if (player.index ==head.turn && head.FinishGame==-1 ) {
			active_dices.AddRange(head.dice_manager.Active_Dices);
			if (head.turn == 0) {
				useless_dices.AddRange (head.dice_manager.Player_0_Dice);
			} else if (head.turn == 1) {
				useless_dices.AddRange (head.dice_manager.Player_1_Dice);
			}

			// With no active dice, the mode of the player's first own dice shows whether the roll
			// is still to be taken or has already been used up.
			if (active_dices.Count == 0) {
				// 1-- TakeDice & start_play
				if (useless_dices [0].Mode != BackgamonLogic_Dice.DiceMode.Useless) {
					BotBehaviour.Add("0_TakeDice[start play] 1902");
					PlayerCantPlayAnyNut=false;
					return  1902;
				}else 
				// 2
				if(useless_dices[0].Mode==BackgamonLogic_Dice.DiceMode.Useless )
				{
					BotBehaviour.Add("2_ClickDone [active dice was ended] 1906");
					PlayerCantPlayAnyNut=false;
					return 1906;
				}
			} else {
				// Nut Count > 0
				var allLines=new List<BackgamonLogic_Line>();
				allLines.AddRange(head.board_lines);
				allLines.AddRange(head.dead_lines);

				var diceCanMove=active_dices.Find(x=>x.Mode==BackgamonLogic_Dice.DiceMode.Active || x.Mode==BackgamonLogic_Dice.DiceMode.ActiveAndSelected);





				// When the first dice is CantMove on the board and no dice can move, that dice is
				// re-checked by direct board scanning and the search is repeated.
				if (active_dices[0].Mode==BackgamonLogic_Dice.DiceMode.CantMove 
					&& head.players [head.turn].state== BackgamonLogic.NutState.InBoard 
					&& diceCanMove==null ) {
					SetDiceModeSingle (active_dices[0]);
					diceCanMove=active_dices.Find(x=>x.Mode==BackgamonLogic_Dice.DiceMode.Active || x.Mode==BackgamonLogic_Dice.DiceMode.ActiveAndSelected);



				}
					// The if below guards only the log entry; 1904 is returned whenever a dice can
					// move and the flag is clear.
					if (diceCanMove != null && PlayerCantPlayAnyNut == false) {
							head.dice_manager.Active_Lines(diceCanMove.dice, true);
							var LinExist =allLines.Where (x => x.Active).FirstOrDefault();
							if (LinExist!=null)
							BotBehaviour.Add("1_MoveNut 1904");
							return 1904;
					} else {
							PlayerCantPlayAnyNut=false;
							BotBehaviour.Add("2_ClickDone[ Player Cant Play Any Nut ] 1906");
							return 1906;
					}
             }
			BotBehaviour.Add("2_ClickDone[Code doesnt post logical code] 1906");
			PlayerCantPlayAnyNut=false;
			return 1906;


		}else if (head.FinishGame == -1)
		{
			
			// Not this bot's turn while the game is still running, so the answer is 1906.
			BotBehaviour.Add("3_Error But we change state to 1906");
			return 1906;
		}
		BotBehaviour.Add("3_Error 1999");

	 return 1999;
	
  }
	public void SetDiceModeSingle (BackgamonLogic_Dice dice)
	{
		
		var allLines = new List<BackgamonLogic_Line> ();
		if (head.turn == 0) {
			
		// Lines in wite mode count as white's, and turn 0 moves up by the dice value.
		allLines = head.board_lines.Where (x => x.line_Mode == BackgamonLogic.Nutmode.wite).ToList ();


			// Starts as CantMove and becomes Active on any reachable target.
			dice.SetDiceState (BackgamonLogic_Dice.DiceMode.CantMove);
			for (int i = 0; i < allLines.Count; i++) {
				int index = allLines [i].index + dice.dice;

				// Targets past the last board position are skipped, and the list position is used
				// as the board index.
				if (index < head.board_lines.Count) {
				    
					// Reachable means own, no owner, or fewer than two nuts; for example, a white
					// line at 10 with dice 3 checks board_lines[13].
					if (head.board_lines [index].line_Mode == BackgamonLogic.Nutmode.wite ||head.board_lines [index].line_Mode == BackgamonLogic.Nutmode.none || head.board_lines [index].nuts.Count < 2) {
						dice.SetDiceState (BackgamonLogic_Dice.DiceMode.Active);
					}
				}

			}


	

    
		}else
		{
			allLines = head.board_lines.Where (x => x.line_Mode == BackgamonLogic.Nutmode.black).ToList ();
	
			dice.SetDiceState (BackgamonLogic_Dice.DiceMode.CantMove);
			for (int i = 0; i < allLines.Count; i++) {
				int index = allLines [i].index - dice.dice;

				// Black moves down, so targets below 0 are skipped.
				if (index >= 0) {

					if (head.board_lines [index].line_Mode == BackgamonLogic.Nutmode.black ||head.board_lines [index].line_Mode == BackgamonLogic.Nutmode.none || head.board_lines [index].nuts.Count < 2) {
						
						dice.SetDiceState (BackgamonLogic_Dice.DiceMode.Active);
					}
				}

			}

		}

	}
}
