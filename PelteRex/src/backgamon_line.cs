/*
 * Models one backgammon point as a stack of nuts, which are placed into the point's slot
 * transforms and spaced upward from the first slot. A click goes through RequestToClick. Offline,
 * the server dice manager checks the move and then ClickBox moves the top nut locally. Online,
 * only a move request is sent. ClickBox picks the target by the selected die and the line's
 * colour, and falls back to the current player's victory line when the target is off the board. It
 * hands the nut over, records the move on the shared DiceManager and refreshes line_Mode.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class backgamon_line : MonoBehaviour
{
	/// <summary>
	/// Ordered bottom to top, and nut i sits in Nuts_Place[i], so Nuts_Place needs at least as many
	/// entries as nuts.
	/// </summary>
	public List<backgamon_nut> nuts = new List<backgamon_nut>();
	public backgamon_manager.NutState state;
	public backgamon_manager.Nutmode line_Mode = backgamon_manager.Nutmode.none;
	public List<RectTransform> Nuts_Place = new List<RectTransform>();
	public RectTransform Line_Parent;
	public RectTransform Button_Trans;
	public GameObject Click_Button;
	public int index;
	public bool Active;

	public void Set_Nuts_At_Line()
	{
		for (var Nut = 0; Nut < nuts.Count; Nut++)
		{
			nuts[Nut].trans.SetParent(Nuts_Place[Nut]);
			nuts[Nut].trans.localPosition = Vector3.zero;
			nuts[Nut].trans.localScale = new Vector3(1f, 1f, 1f);
		}

		Set_Mode();
		if (state != backgamon_manager.NutState.Win)
		{
			SetNutPositionsSpace();
		}
	}

	/// <summary>
	/// Each nut starts a 0.2 s tween 0.1 s after the one before. After the loop there is a further
	/// wait of count*0.3+0.1 s (for example 3 nuts wait 1.0 s) before the mode and spacing are
	/// refreshed.
	/// </summary>
	public IEnumerator Set_Nuts_At_Line_WithDoTween()
	{
		for (var Nut = 0; Nut < nuts.Count; Nut++)
		{
			nuts[Nut].trans.SetParent(Nuts_Place[Nut]);
			nuts[Nut].trans.DOLocalMove(Vector3.zero, 0.2f, false).SetEase(Ease.InBack);
			nuts[Nut].trans.localScale = new Vector3(1f, 1f, 1f);
			yield return new WaitForSeconds(.1f);
		}

		var time = (nuts.Count * 0.3f) + .1f;
		yield return new WaitForSeconds(time);
		Set_Mode();
		if (state != backgamon_manager.NutState.Win)
		{
			SetNutPositionsSpace();
		}
	}

	/// <summary>
	/// Deactivating turns off every nut. Activating enables only the top nut, and online only when
	/// it is this client's turn.
	/// </summary>
	public void ActiveLine(bool active, bool diceblocker = false)
	{
		Active = active;
		Click_Button.SetActive(active);
		if (nuts.Count > 0)
		{
			if (!active)
			{
				foreach (var t in nuts)
				{
					t.SetNutMode(active);
				}
			}
			else
			{
				if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline || (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online && backgamon_manager.head.turn == backgamon_manager.head.MyPresent.ChairNumber.Value))
				{
					nuts.Last().SetNutMode(active);
				}
			}
		}
	}

	/// <summary>
	/// A Dead line keeps its mode. Otherwise an empty line becomes none, and a filled line takes
	/// the colour of its bottom nut.
	/// </summary>
	public void Set_Mode()
	{
		if (state != backgamon_manager.NutState.Dead)
		{
			if (nuts.Count == 0)
			{
				line_Mode = backgamon_manager.Nutmode.none;
				return;
			}

			line_Mode = nuts[0].Mode;
		}
	}

	public void ClickBox()
	{
		var l = 0;

		if (nuts.Count > 0 && !backgamon_manager.head.Nut_Movementing)
		{
			ActiveLine(false);
			// White moves toward higher indices and black toward lower ones. For example, white on
			// 20 with a die of 5 reaches 25, which is off the board.
			if (line_Mode == backgamon_manager.Nutmode.white)
				l = index + backgamon_manager.head.DiceManager.SelectedDice.dice;
			else if (line_Mode == backgamon_manager.Nutmode.black)
				l = index - backgamon_manager.head.DiceManager.SelectedDice.dice;

			backgamon_nut Removed_Nut = null;
			var nutmove = nuts.Last();
			backgamon_line line = null;
			var Position = 0;
			if (l < 24 && l > -1)
			{
				// A lone nut of the other colour is hit: the mover takes slot 0 and that nut is
				// passed to Record_Events.
				if (backgamon_manager.head.lines[l].nuts.Count == 1 && backgamon_manager.head.lines[l].line_Mode != line_Mode)
				{
					Position = 0;
					Removed_Nut = backgamon_manager.head.lines[l].nuts[0];
				}
				else
				{
					Position = backgamon_manager.head.lines[l].nuts.Count;
				}

				line = backgamon_manager.head.lines[l];
			}
			else
			{
				var player = backgamon_manager.head.players[backgamon_manager.head.turn];
				line = player.Vectory_line;
				Position = player.Vectory_line.nuts.Count;
			}

			backgamon_manager.head.PlaySound(backgamon_manager.head.movenut_sound, 0.1f);
			backgamon_manager.head.DiceManager.Button_Undo.SetActive(false);
			SetNutPositionsSpace();
			// The nut joins the target list before Move so that it is counted there. This line is
			// then relaid out without it.
			line.nuts.Add(nutmove);
			nuts.Remove(nutmove);
			Set_Nuts_At_Line();
			nutmove.Move(line, line.Nuts_Place[Position]);
			backgamon_manager.head.DiceManager.Record_Events(this, nutmove.MyLine, nutmove, Removed_Nut, backgamon_manager.head.DiceManager.SelectedDice);
			Set_Mode();
		}
	}

	public void RequestToClick()
	{
		if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
		{
			if (!backgamon_manager.head.Nut_Movementing)
			{
				if (backgamon_manager.head.server.dice_manager.MoveNut(backgamon_manager.head.DiceManager.SelectedDice.index, index))
				{
					ClickBox();
					backgamon_manager.head.GetPlayersStates();
				}
			}
		}
		else
		{
			if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
			{
				if (!backgamon_manager.head.Nut_Movementing)
				{
					// The bottom nut's mode is compared with the chair number cast to Nutmode, so
					// the player can only move their own colour.
					if (nuts.Count > 0 && nuts[0].Mode == (backgamon_manager.Nutmode)backgamon_manager.head.MyPresent.ChairNumber.Value)
					{
						if (backgamon_manager.head.turn == backgamon_manager.head.MyPresent.ChairNumber.Value)
						{
							backgamon_manager.head.network.SendNutMoveRequest(index, nuts.Last().Index, backgamon_manager.head.DiceManager.SelectedDice.index);
						}
					}
				}
			}
		}
	}

	public void SetNutPositionsSpace()
	{
		var count = nuts.Count;
		float y;
		if (count >= 5)
		{
			// Integer division: 7 nuts give 50 and 6 nuts give 58. This keeps a tall stack within
			// about 350 units.
			y = 350 / count;
		}
		else
		{
			y = 70f;
		}

		float New_Y;
		for (var i = 1; i < count; i++)
		{
			// Each slot is offset from the one below it, so slot 0 keeps its own position.
			New_Y = Nuts_Place[i - 1].anchoredPosition.y + y;
			Nuts_Place[i].anchoredPosition = new Vector3(0, New_Y, 0);
		}
	}
}
