/*
 * A single die in the dice bar. It rolls or receives a value and shows the sprite for that value.
 * SetDiceState is the one place its look changes among six states, and choosing ActiveAndSelected
 * also makes it the dice manager's selected die. Check_Problem_Mode grades the lines held in
 * blockedline against the active board lines. SetModeAfterTestDice then uses that grade to disable
 * this die and move the selection to another die.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static backgamon_dice;

public class backgamon_dice : MonoBehaviour
{

    public enum DiceMode
    {
        CantMove = -1,
        Active = 0,
        ActiveAndSelected = 1,
        Useless = 2,
        EndTurn = 3,
        Remove = 4,


    }
    /// <summary>
    /// Starts hidden; Awake reapplies Remove so the visuals match this state.
    /// </summary>
    public DiceMode Mode = DiceMode.Remove;

    public Image Icon;
    public Image Glow;
    public Image CantMove;
    public RectTransform Trans;
    public int index;
    public int dice;
    public List<backgamon_line> blockedline = new List<backgamon_line>();
    public DiceProblem problem_mode = DiceProblem.No_Problem;

    public enum DiceProblem
    {
        No_Problem,
        little_Problem,
        Full_Problem,

    }
    public void Awake()
    {
        SetDiceState(DiceMode.Remove);
    }
    /// <summary>
    /// With -1 it rolls 1 to 6, since the upper bound of integer Random.Range is exclusive. Any
    /// other argument is used as is, so Dice_Icons needs an entry at that index.
    /// </summary>
    public int GetDice(int Defultdice = -1)
    {
        if (Defultdice == -1)
        {
            dice = Random.Range(1, 7);
        }
        else
        {
            dice = Defultdice;
        }
        Icon.sprite = backgamon_manager.head.DiceManager.Dice_Icons[dice];
        return dice;
    }
    public void SetDiceState(DiceMode mode)
    {
        Mode = mode;
        switch (Mode)
        {
            case DiceMode.CantMove:
                Trans.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                Glow.enabled = false;
                Icon.enabled = true;
                CantMove.enabled = true;
                Icon.color = new Color(255, 0, 0, 0.5f);
                break;
            case DiceMode.Active:
                Trans.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                Glow.enabled = false;
                Icon.enabled = true;
                CantMove.enabled = false;
                Icon.color = new Color(255, 255, 255, 1);
                break;
            case DiceMode.ActiveAndSelected:
                // The die is registered as selected even during the opponent's online turn; only
                // its scale and glow are reduced then.
                backgamon_manager.head.DiceManager.SelectedDice = this;
                Trans.localScale = new Vector3(1f, 1f, 1f);
                Glow.enabled = true;
                Icon.enabled = true;
                CantMove.enabled = false;
                Icon.color = new Color(255, 255, 255, 1);
                if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
                {
                    if (backgamon_manager.head.turn != backgamon_manager.head.MyPresent.ChairNumber.Value)
                    {
                        Trans.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                        Glow.enabled = false;
                    }
                }

                break;
            case DiceMode.Useless:
                Trans.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                Glow.enabled = false;
                Icon.enabled = true;
                CantMove.enabled = false;
                // Keeps the current tint and sets alpha to 0.5, so the die fades without changing
                // colour.
                Icon.color = new Color(Icon.color.r, Icon.color.g, Icon.color.b,0.5f);

                break;

            // Same fade as Useless, but at full scale.
            case DiceMode.EndTurn:
                Trans.localScale = new Vector3(1f, 1f, 1f);
                Glow.enabled = false;
                Icon.enabled = true;
                CantMove.enabled = false;
                Icon.color = new Color(Icon.color.r, Icon.color.g, Icon.color.b, 0.5f); break;
                
               

            case DiceMode.Remove:
                Trans.localScale = new Vector3(1f, 1f, 1f);
                Glow.enabled = false;
                // Hidden and fully transparent.
                Icon.enabled = false;
                CantMove.enabled = false;
                Icon.color = new Color(255, 255, 255, 0);

                break;

        }
    }

    public void Check_Problem_Mode()
    {

        // Counts active lines over the board lines only. For example, 5 active and 2 blocked gives
        // little_Problem, and 2 and 2 gives Full_Problem. If more lines are blocked than active,
        // problem_mode keeps its previous value.
        int Active_Lines_Count = backgamon_manager.head.lines.Where(x => x.Active == true).ToList().Count;

        if (blockedline.Count == 0)
        {
            problem_mode = DiceProblem.No_Problem;
        }
        else if (Active_Lines_Count > blockedline.Count && blockedline.Count > 0)
        {
            problem_mode = DiceProblem.little_Problem;
        }
        else if (Active_Lines_Count == blockedline.Count && blockedline.Count > 0)
        {
            problem_mode = DiceProblem.Full_Problem;
        }
    }
    public void block_badlines()
    {
        // Lines are deactivated only when the manager's CheckDiceTest flag is set.
        if (backgamon_manager.head.DiceManager.CheckDiceTest)
        {
            foreach (var item in blockedline)
            {
                item.ActiveLine(false);
            }
        }

    }

    public void SetModeAfterTestDice()
    {
        // A fully blocked die becomes CantMove. The first die in Active_Dices that is still Active
        // or ActiveAndSelected is then selected if it is not fully blocked. If that die is also
        // fully blocked, this die is set back to Active and the other die is selected. If no such
        // die exists, this one stays CantMove.
        if (problem_mode == DiceProblem.Full_Problem)
        {
            SetDiceState(DiceMode.CantMove);
            var active_Dice = backgamon_manager.head.DiceManager.Active_Dices.Find(x => x.Mode == DiceMode.Active || x.Mode == DiceMode.ActiveAndSelected);
            if (active_Dice != null && active_Dice.problem_mode != DiceProblem.Full_Problem)
            {
                active_Dice.SetDiceState(DiceMode.ActiveAndSelected);
            }
            else if (active_Dice != null)
            {
                SetDiceState(DiceMode.Active);
                active_Dice.SetDiceState(DiceMode.ActiveAndSelected);

            }
        }
        else
        {
            // When this die is usable, only the first active die found is checked; if that die is
            // fully blocked, it is marked CantMove.
            var active_Dice = backgamon_manager.head.DiceManager.Active_Dices.Find(x => x.Mode == DiceMode.Active || x.Mode == DiceMode.ActiveAndSelected);

            if (active_Dice != null && active_Dice.problem_mode == DiceProblem.Full_Problem)
            {
                active_Dice.SetDiceState(DiceMode.CantMove);
            }
        }
    }
}
