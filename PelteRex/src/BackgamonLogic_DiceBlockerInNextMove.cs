/*
 * For the player to move, tests each of the two active dice to find origin lines whose move would
 * leave the other die unplayable. For each active line, it makes a trial move on a copy of the
 * board, checks the other die, and then moves the nut back. The copy's lines share their nut lists
 * with the real board lines, so each trial move must be undone by BackNut. Finally, each die's
 * problem mode is rated, and the selected die's bad lines are switched off unless both dice are
 * fully blocked.
 */
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BackgamonLogic_DiceBlockerInNextMove
{
    //public
    public BackgamonLogic_DiceManager dicemanager;
    public BackgamonLogic head;

    /// <summary>
    /// Holds new line objects, so Active and line_Mode edits stay on the copy, but each copy holds
    /// the same nuts list as its real line.
    /// </summary>
    public List<BackgamonLogic_Line> LinesCopy = new List<BackgamonLogic_Line>();
    public List<BackgamonLogic_Line> activeline = new List<BackgamonLogic_Line>();
    public List<BackgamonLogic_Line> blockedline = new List<BackgamonLogic_Line>();

    public List<BackgamonLogic_Dice> dices = new List<BackgamonLogic_Dice>();

    public BackgamonLogic_DiceBlockerInNextMove(BackgamonLogic_DiceManager DiceManager ,BackgamonLogic Head)
    {
        dicemanager = DiceManager;
        head = Head;
    }
    /// <summary>
    /// Runs only while the mover is InBoard. It needs at least two entries in Active_Dices and a
    /// SelectedDice.
    /// </summary>
    public void run_checkdice_inNextmove() //هر دستوری که در سرور میزنیم سرور ئاید بلد باشد خطاهایی که باید نمایش داده شوند را محاسبه کند
    {
        if (head.players[head.turn].state == BackgamonLogic.NutState.InBoard)
        {
            // At first this aliases Active_Dices. The swap at the end of each pass replaces it
            // with a new list, so Active_Dices itself is never reordered.
            dices = dicemanager.Active_Dices;
            CopyBoardData();

            //ما هر دو تاس را انجام میدهیم
            for (int j = 0; j < 2; j++)
            {
                // Marks the real lines movable with the current first die; the copy taken next
                // picks up those Active flags.
                dicemanager.Active_Lines(dices[0].dice, false);

                CopyBoardData();
                activeline = LinesCopy.Where(x => x.Active && x.nuts.Count > 0).ToList();
                // چون تاس همیشه در هر حالت برعکس میشود

                for (int i = 0; i < activeline.Count; i++)
                {
                    // The nut is captured before the move so that BackNut can find where it went
                    // through nut.MyLine.
                    BackgamonLogic_Nut nut = activeline[i].nuts.Last();
                    movenut(activeline[i], dices[0].dice);
                    // If, after moving with the first die, no line of the mover's colour can use
                    // the second die, the origin line goes on the first die's blocked list. For
                    // dice 3 and 5, pass one tests 3-then-5 and pass two tests 5-then-3.
                    if (!check_board_lines_mode((BackgamonLogic.Nutmode)head.turn, dices[1].dice))
                    {
                        // Stores the real board line, not the copy, because block_badlines
                        // deactivates the stored line objects.
                        dices[0].blockedline.Add(head.board_lines[activeline[i].index]);
                    }
                    BackNut(nut.MyLine, dices[0].dice);
                    // Rebuilds the copy from the real lines so the mode changes from this trial do
                    // not carry into the next one.
                    CopyBoardData();
                }
                dices = new List<BackgamonLogic_Dice>() { dices[1], dices[0] };

            }
            // Restores the active lines for the die the player really selected after the trial
            // moves, then takes the bad ones away (restoring them last would undo the block).
            dicemanager.Active_Lines(dicemanager.SelectedDice.dice, false);
            block_lines_in_dices();
        }
    }

    /// <summary>
    /// White targets index + dice and black index - dice. The origin loses its colour when emptied,
    /// and the target takes the nut's colour.
    /// </summary>
    public void movenut(BackgamonLogic_Line clicked_line,int dice)
    {
        BackgamonLogic_Nut nut = clicked_line.nuts.Last();
        BackgamonLogic_Line target_line;
        if (nut.Mode == BackgamonLogic.Nutmode.wite)
        {
            target_line = LinesCopy[clicked_line.index + dice];
        }
        else
        {
            target_line = LinesCopy[clicked_line.index - dice];
        }

        nut.MyLine = target_line;
        clicked_line.nuts.Remove(nut);
        target_line.nuts.Add(nut);
        if (clicked_line.nuts.Count == 0)
        {
            clicked_line.line_Mode = BackgamonLogic.Nutmode.none;
        }
        target_line.line_Mode = (BackgamonLogic.Nutmode)nut.Mode;
    }

    /// <summary>
    /// Undoes movenut. MyLine is pointed back at the real board line rather than the copy,
    /// restoring what it held before the trial.
    /// </summary>
    public void BackNut(BackgamonLogic_Line target_line ,int dice)
    {
        BackgamonLogic_Nut nut = target_line.nuts.Last();
        BackgamonLogic_Line Back_line;
       
        if (nut.Mode == BackgamonLogic.Nutmode.wite)
        {
            Back_line = LinesCopy[target_line.index - dice];
        }
        else
        {
            Back_line = LinesCopy[target_line.index + dice];
        }

        nut.MyLine = head.board_lines[Back_line.index];
        target_line.nuts.Remove(nut);
        Back_line.nuts.Add(nut);

        if (target_line.nuts.Count == 0)
        {
            target_line.line_Mode = BackgamonLogic.Nutmode.none;
        }
        Back_line.line_Mode = (BackgamonLogic.Nutmode)nut.Mode;
    }

    public void CopyBoardData()
    {
        LinesCopy.Clear();
        for (int i = 0; i < head.board_lines.Count; i++)
        {
            BackgamonLogic_Line new_line = new BackgamonLogic_Line(dicemanager)
            {
                index = head.board_lines[i].index,
                nuts = head.board_lines[i].nuts,
                line_Mode = head.board_lines[i].line_Mode,
                Active = head.board_lines[i].Active,
            };
            LinesCopy.Add(new_line);
        }
    }

    public void CheckDiceStateAfterNextMove()
    {
    }

    /// <summary>
    /// Works on the real board: the line is marked Active when its target has the same colour or
    /// holds at most one nut.
    /// </summary>
    public void CheckSingleLineActivity(BackgamonLogic_Line line, int dice)
    {
        BackgamonLogic_Line target_line;
        if (line.line_Mode == BackgamonLogic.Nutmode.wite)
        {
            target_line = head.board_lines[line.index + dice];
        }
        else
        {
            target_line = head.board_lines[line.index - dice];
        }

        if (target_line.line_Mode == line.line_Mode || target_line.nuts.Count <= 1)
        {
            line.Active = true;
        }
        else
        {
            line.Active = false;
        }
    }
    /// <summary>
    /// The turn is cast to a colour, so chair 0 maps to white and chair 1 to black. The method
    /// returns true at the first line whose top nut is that colour and that can use the die.
    /// </summary>
    public bool check_board_lines_mode(BackgamonLogic.Nutmode turn, int dice)
    {
        List<BackgamonLogic_Line> Activeline = new List<BackgamonLogic_Line>();
        // ما لاین های فعالی که مهره با فرمان نوبت بازیکن دارند را قرار میدهیم
        Activeline = LinesCopy.Where(x => x.nuts.Count > 0 && x.nuts.Last().Mode == turn).ToList();
        for (int i = 0; i < Activeline.Count; i++)
        {
            if (CheckCanMoveInAffter(Activeline[i], dice))
            {
                //اگر کاملا باز باشد مهره های خود میتوانند حرکت کنند
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// A target outside 0–23 returns false, so bearing off never counts as a way to play the die. A
    /// target is open when it has the same colour or at most one nut.
    /// </summary>
    public bool CheckCanMoveInAffter(BackgamonLogic_Line line, int dice) // دستوری که چک میکند کنه بازیکن روی لاینی مورد نظر حرکت می کند
    {
        BackgamonLogic_Line target_line;
        int nut_targe_index;
        if (line.line_Mode == BackgamonLogic.Nutmode.wite)
        {
            nut_targe_index = line.index + dice;
        }
        else
        {
            nut_targe_index = line.index - dice;
        }

        if (nut_targe_index < 0 || nut_targe_index > 23)
        {
            return false;
        }
        else
        {
            target_line = LinesCopy[nut_targe_index];
        }

        if (target_line.line_Mode == line.line_Mode || target_line.nuts.Count <= 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// After two swaps, dices is back in its original order.
    /// </summary>
    public void block_lines_in_dices()
    {
        // Each die is rated against its own active lines, then the selected die's lines are put
        // back for the block.
        for (int i = 0; i < dices.Count; i++)
        {
            dicemanager.Active_Lines(dices[i].dice, false);
            dices[i].Check_Problem_Mode();
        }
        dicemanager.Active_Lines(dicemanager.SelectedDice.dice, false);

        // When both dice are Full_Problem, no line is switched off. Otherwise, the selected die's
        // blocked lines are deactivated, but only when CheckDiceTest is set.
        if(dices.Count >= 2 && dices[0].problem_mode == BackgamonLogic_Dice.DiceProblem.Full_Problem && dices[1].problem_mode == BackgamonLogic_Dice.DiceProblem.Full_Problem)
        {
           
        }
        else
        {
            dicemanager.SelectedDice.block_badlines();
        }
    }
}
