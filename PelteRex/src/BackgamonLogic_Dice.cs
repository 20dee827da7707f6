using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One die. index 0-3 belongs to player 0 and 4-7 to player 1. blockedline lists the lines whose
/// move with this die leaves no follow-up move for the other die.
/// </summary>
public class BackgamonLogic_Dice
{
    #region Variable Things
    //------------------------//
    public enum DiceMode
    {
        CantMove = -1,
        Active = 0, // Active nut Canmove
        ActiveAndSelected = 1,
        Useless = 2,
        EndTurn = 3
    }
    //------------------------//
    public DiceProblem problem_mode;

    public enum DiceProblem
    {
        No_Problem = 0,
        little_Problem = 1,
        Full_Problem = 2
    }
    //------------------------//
    #endregion
    public BackgamonLogic_DiceManager dice_manager;

    #region normal
    public int index = -1;
    public int dice = 0;
    public DiceMode Mode = DiceMode.EndTurn;

    public List<BackgamonLogic_Line> blockedline = new List<BackgamonLogic_Line>();

    public Random rnd = new Random();
    public BackgamonLogic_Dice(int dice_index , BackgamonLogic_DiceManager manager)
    {
        index = dice_index;
        dice_manager = manager;
    }

    /// <summary>
    /// Any value other than -1 forces the roll; otherwise it rolls 1-6, since Next's upper bound is
    /// exclusive.
    /// </summary>
    public int GetDice(int DefultValue = -1) 
    {
        if (DefultValue != -1)
        {
             dice = DefultValue;
        }
        else
        {
             dice  =  rnd.Next(1,7);
        }
       
        return dice;
    }
    public void SetDiceState(DiceMode mode)
    {
        Mode = mode;
        if(Mode == DiceMode.ActiveAndSelected)
        {
            dice_manager.SelectedDice = this;
        }

    }

    /// <summary>
    /// Full_Problem means every active line is blocked, or that there is no active line to play. If
    /// blockedline is non-empty but larger than the active count, no branch matches and the previous
    /// mode is kept.
    /// </summary>
    public void Check_Problem_Mode()
    {
        //ما میدانیم لاین های ممکن چقدر میباشند
        var PossibleValueLine = dice_manager.head.board_lines.Where(x => x.Active).ToList().Count;
        //اگر بلاک ما نسبت به لاین فعال چیزی کمتر باشد پس هیچ مشکلی وجود ندارد
        if (blockedline.Count == 0 && PossibleValueLine > 0)
        {
            problem_mode = DiceProblem.No_Problem;
        }
        else if (PossibleValueLine > blockedline.Count && blockedline.Count > 0)
        {
            problem_mode = DiceProblem.little_Problem;
        }
        //ولی اگر برابر باشند
        else if (PossibleValueLine == blockedline.Count)
        {
            problem_mode = DiceProblem.Full_Problem;
        }
    }
    /// <summary>
    /// Blocked lines are deactivated only while the manager's CheckDiceTest is on.
    /// </summary>
    public void block_badlines()
    {
        if (dice_manager.CheckDiceTest)
        {
            foreach (BackgamonLogic_Line item in blockedline)
            {
                item.ActiveLine(false);
            }
        }
    }
    #endregion

    

    public BackgamonLogic_Dice Copy(BackgamonLogic_DiceManager newManager)
    {
        var copy = new BackgamonLogic_Dice(index, newManager)
        {
            dice = dice,
            Mode = Mode,
            problem_mode = problem_mode
        };

        return copy;
    }
}
