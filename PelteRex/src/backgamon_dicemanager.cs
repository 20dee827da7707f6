/*
 * Drives the client side of a backgammon turn: rolling dice, highlighting playable lines, using up
 * dice as pieces move, undoing moves, ending the turn and showing a panel when a player cannot
 * move. In offline mode the roll, undo and done decisions come from
 * backgamon_manager.head.server.dice_manager, and in online mode from
 * backgamon_manager.head.network; this class mirrors the results on the dice, lines and buttons.
 * Line and dice-mode checks go to lazily created BackgammonLogic_LinesActivity and
 * BackgammonLogic_DicesActivity objects that wrap this instance. Each move is pushed onto the
 * parallel history lists through Record_Events, and undo pops one entry from each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UIKit;
using UnityEngine;
using UnityEngine.UI;

public class backgamon_dicemanager : MonoBehaviour
{
    public backgamon_nut Temp_nut;
    public Text PassPanelTitle;

    #region "Class Objects"
    public backgamon_FeutureLineActivity test_dice;
    public backgamon_dice SelectedDice;
    public Button DiceButton;
    public GameObject Dice_btn;
    public GameObject panelCantMove;

    private BackgammonLogic_DicesActivity _diceActivity;
    private BackgammonLogic_LinesActivity _lineActivity;
    #endregion

    #region "Change Dice Game Objects"
    public GameObject ChangeDiceBtnPlayer, ChangeDiceBtnEnemy, ShowPanelDiceClick;
    #endregion

    #region "Conatiners"
    /// <summary>
    /// Four slots per player: the first two show the rolled pair, and the last two are filled only
    /// on a double.
    /// </summary>
    [SerializeField] public backgamon_dice[] Player_0_Dices = new backgamon_dice[4];
    [SerializeField] public backgamon_dice[] Player_1_Dices = new backgamon_dice[4];
    /// <summary>
    /// Filled in Start with player 0's four dice followed by player 1's; undo looks dice up here by
    /// their index field.
    /// </summary>
    [SerializeField] public List<backgamon_dice> Players_Dices = new();
    /// <summary>
    /// The current player's dice that are still usable this turn; EndUseDice removes each die as it
    /// is spent.
    /// </summary>
    [SerializeField] public List<backgamon_dice> Active_Dices = new();
    [SerializeField] public List<backgamon_nut> LastMovedNuts = new();
    [SerializeField] public List<backgamon_DiceAnimationHandler> DicesAnimation = new();
    [SerializeField] public List<Sprite> Dice_Icons = new();
    [SerializeField] public List<int> DiceValues = new();

    //object list for undo activity
    [SerializeField] public List<backgamon_line> Pass_Line = new(), Front_Line = new();
    [SerializeField] public List<backgamon_nut> Selected_Nut = new(), Front_Nut = new();
    [SerializeField] public List<backgamon_dice> PassDice = new();
    #endregion

    #region "Undo Activity Data"
    [UnityEngine.Header("This Variables Use For Undo Click")]
    public GameObject Button_Undo;
    public GameObject Button_Done;
    public Image Image_Undo, Image_Done;
    /// <summary>
    /// Number of dice handed to Check_Dice_Mode for this turn; it is reset to 0 when a turn ends or
    /// a player cannot move.
    /// </summary>
    public int DiceCounters;
    /// <summary>
    /// Set to false once a die is spent and back to true when no moves remain recorded.
    /// </summary>
    public bool CheckDiceTest = true;
    #endregion

    #region "Conditions"
    /// <summary>
    /// Set by SetBiggestState.
    /// </summary>
    public bool biggest;
    #endregion

    private void Start()
    {
        // Player 0's dice come first, so Players_Dices positions 0-3 are player 0 and 4-7 are
        // player 1.
        Players_Dices = new List<backgamon_dice>() { Player_0_Dices[0], Player_0_Dices[1], Player_0_Dices[2], Player_0_Dices[3], Player_1_Dices[0], Player_1_Dices[1], Player_1_Dices[2], Player_1_Dices[3] };
    }

    #region "Region Manage Dice And Reatled Object For Play Normaly"
    public void ClickDice()
    {
        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {
            Active_Dices.Clear();
            ShowPanelDiceClick.SetActive(false);
            // The test panel's next dice (-1: rolled) are used for this roll only.
            backgamon_manager.head.server.dice_manager.ClickDice(backgamon_manager.head.server.turn, backgamon_manager.head.dice_0, backgamon_manager.head.dice_1);
            // Setting both values back to -1 after the call means the next roll is random again.
            backgamon_manager.head.dice_0 = backgamon_manager.head.dice_1 = -1;

            // The dice counter comes from the server's list of active dice, not from this object's
            // list.
            DiceCounters = backgamon_manager.head.server.dice_manager.Active_Dices.Count;
            
            if (backgamon_manager.head.turn == 0)
            {
                Active_Dices.AddRange(Player_0_Dices);
                Active_Dices[0].GetDice(backgamon_manager.head.server.dice_manager.Player_0_Dice[0].dice);
                Active_Dices[1].GetDice(backgamon_manager.head.server.dice_manager.Player_0_Dice[1].dice);
            }
            else if (backgamon_manager.head.turn == 1)
            {
                Active_Dices.AddRange(Player_1_Dices);
                Active_Dices[0].GetDice(backgamon_manager.head.server.dice_manager.Player_1_Dice[0].dice);
                Active_Dices[1].GetDice(backgamon_manager.head.server.dice_manager.Player_1_Dice[1].dice);
            }
            // On a double the two extra dice take the same value, so a roll of 4 and 4 shows four
            // dice of 4, and each extra value is also appended to DiceValues.
            if (Active_Dices[0].dice == Active_Dices[1].dice)
            {
                backgamon_manager.head.PlaySound(backgamon_manager.head.JoftTass_sound, 0.1f);
                DiceValues.Add(Active_Dices[2].GetDice(Active_Dices[0].dice));
                DiceValues.Add(Active_Dices[3].GetDice(Active_Dices[0].dice));
            }
            else
            {
                // Without a double the extra two dice are hidden and Active_Dices is cut down to
                // the first two, so a roll of 3 and 5 leaves exactly two usable dice.
                Active_Dices[2].SetDiceState(backgamon_dice.DiceMode.Remove);
                Active_Dices[3].SetDiceState(backgamon_dice.DiceMode.Remove);
                Active_Dices = new List<backgamon_dice>() { Active_Dices[0], Active_Dices[1] };
            }
            // The opponent's dice from the previous turn are hidden before the dice mode is
            // evaluated.
            RemovePassDices();
            DiceButton.interactable = false;
            Check_Dice_Mode(DiceCounters);
        }
        else if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
        {
            SelvoroLog.Log("ClickDice");
            if (backgamon_manager.head.turn == 0)
                Active_Dices.AddRange(Player_0_Dices);
            else if (backgamon_manager.head.turn == 1)
                Active_Dices.AddRange(Player_1_Dices);

            // Counted after the current player's four dice are added and before a non-double roll
            // trims the list.
            DiceCounters = Active_Dices.Count;
            
            Active_Dices[0].GetDice(backgamon_manager.head.network.DiceValue_0);
            Active_Dices[1].GetDice(backgamon_manager.head.network.DiceValue_1);

            if (Active_Dices[0].dice == Active_Dices[1].dice)
            {
                backgamon_manager.head.PlaySound(backgamon_manager.head.JoftTass_sound, 0.1f);
                DiceValues.Add(Active_Dices[2].GetDice(Active_Dices[0].dice));
                DiceValues.Add(Active_Dices[3].GetDice(Active_Dices[0].dice));
            }
            else
            {
                Active_Dices[2].SetDiceState(backgamon_dice.DiceMode.Remove);
                Active_Dices[3].SetDiceState(backgamon_dice.DiceMode.Remove);
                Active_Dices = new List<backgamon_dice>() { Active_Dices[0], Active_Dices[1] };
            }

            DiceButton.interactable = false;

            RemovePassDices();

            Check_Dice_Mode(DiceCounters);
        }
        // Runs in both modes once the roll has been applied.
        backgamon_manager.head.PlayBot();
    }

    /// <summary>
    /// Clears every blue glow, then hides all four dice of the player whose turn it is not. It
    /// works on a local list, so the PassDice history is left unchanged.
    /// </summary>
    public void RemovePassDices()
    {
        ActiveBlueGlows(new List<backgamon_nut>());
        List<backgamon_dice> PassDice = new();
        if (backgamon_manager.head.turn == 0)
            PassDice.AddRange(Player_1_Dices);
        else if (backgamon_manager.head.turn == 1)
            PassDice.AddRange(Player_0_Dices);
        for (int i = 0; i < PassDice.Count; i++)
        {
            PassDice[i].SetDiceState(backgamon_dice.DiceMode.Remove);
        }
    }

    /// <summary>
    /// Marks every remaining die as used and empties the list; an empty list is left as it is.
    /// </summary>
    public void DeActiveAllActiveDices()
    {
        if (Active_Dices.Count > 0)
        {
            for (int i = 0; i < Active_Dices.Count; ++i)
            {
                Active_Dices[i].SetDiceState(backgamon_dice.DiceMode.Useless);
            }
            Active_Dices.Clear();
        }
    }

    /// <summary>
    /// Creates the dice-activity logic on the first call and reuses it afterwards; that logic
    /// decides the dice modes through a context that wraps this manager.
    /// </summary>
    public void Check_Dice_Mode(int DiceNumbers)
    {
        if (_diceActivity == null)
        {
            _diceActivity = new BackgammonLogic_DicesActivity(new BackgamonClientDiceActivityContext(this));
        }

        _diceActivity.Check_Dice_Mode();
    }
    /// <summary>
    /// Highlights the lines reachable with the given die value through the lazily created line
    /// logic. While the current player is not in the Win state, it then narrows those lines with
    /// the block rule using the values of all active dice, and finally rescales the lines.
    /// </summary>
    public void Active_Lines(int dice, bool test = true)
    {
        if (_lineActivity == null)
            _lineActivity = new BackgammonLogic_LinesActivity(new BackgamonClientLineActivityContext(this));
        _lineActivity.Active_Lines(dice);
        //////////////////////////// new reule for game /////////////////////////////////

        if (backgamon_manager.head.players[backgamon_manager.head.turn].state != backgamon_manager.NutState.Win)
        {
            //////////////////////////  filter dices and active and inactive every line one to one /////////////////////////////
            List<int> list = backgamon_manager.head.DiceManager.Active_Dices.Select(d => d.dice).ToList();
            backgamon_blockrule.FilterActiveLines(dice, list);
        }
        backgamon_manager.head.ResizeLinesScale(true);
    }
    /// <summary>
    /// Swaps the selected die between the first two, and only when at least two usable dice have
    /// different values and no piece is moving; on a double there is nothing to swap. The
    /// highlighted lines are then rebuilt for SelectedDice.
    /// </summary>
    public void Change_DiceSelect()
    {
        List<backgamon_dice> tmp = Active_Dices.Where(x => x.Mode == backgamon_dice.DiceMode.Active || x.Mode == backgamon_dice.DiceMode.ActiveAndSelected).ToList();
        if (tmp.Count > 1 && tmp[0].dice != tmp[1].dice && !backgamon_manager.head.Nut_Movementing)
        {
            if (Active_Dices[0].Mode == backgamon_dice.DiceMode.ActiveAndSelected)
            {
                Active_Dices[0].SetDiceState(backgamon_dice.DiceMode.Active);
                Active_Dices[1].SetDiceState(backgamon_dice.DiceMode.ActiveAndSelected);
            }
            else
            {
                Active_Dices[1].SetDiceState(backgamon_dice.DiceMode.Active);
                Active_Dices[0].SetDiceState(backgamon_dice.DiceMode.ActiveAndSelected);
            }
            Active_Lines(SelectedDice.dice);
        }
    }
    /// <summary>
    /// Returns true if any of the current player's six win lines, from index 5 down to die value
    /// minus one, holds a piece of that player. For example, a die of 3 checks indices 5, 4, 3 and
    /// 2.
    /// </summary>
    public bool SetBiggestStateForDices(backgamon_dice dice)
    {
        bool canPass = false;
        List<backgamon_line> win_lines = new List<backgamon_line>(backgamon_manager.head.players[backgamon_manager.head.turn].WinLine);
        if (backgamon_manager.head.turn == 0)
            win_lines.Reverse();
        for (int i = 5; i >= dice.dice - 1; i--)
        {
            if (win_lines[i].nuts.Count > 0 && win_lines[i].nuts[0].Mode == (backgamon_manager.Nutmode)backgamon_manager.head.turn)
            {
                canPass = true;
                break;
            }
        }
        return canPass;
    }
    /// <summary>
    /// Same scan as SetBiggestStateForDices, but it tests each line's line_Mode and stores the
    /// answer in biggest.
    /// </summary>
    public void SetBiggestState(int dice)
    {
        biggest = false;
        List<backgamon_line> win_lines = backgamon_manager.head.players[backgamon_manager.head.turn].WinLine;
        for (int i = 5; i >= dice - 1; i--)
        {
            var actual_i = backgamon_manager.head.turn == 0 ? 5 - i:i;
            if (win_lines[actual_i].line_Mode == (backgamon_manager.Nutmode)backgamon_manager.head.turn)
            {
                biggest = true;
                return;
            }
        }
    }
    #endregion

    /// <summary>
    /// Called after a piece lands on Targetline using SelectedDice. It spends the die, resolves a
    /// hit, then chooses between offering Done when no dice remain and re-evaluating the dice
    /// otherwise.
    /// </summary>
    public void EndUseDice(backgamon_line Targetline)
    {
        SelectedDice.SetDiceState(backgamon_dice.DiceMode.Useless);
        Active_Dices.Remove(SelectedDice);
        Targetline.nuts.Last().MoveWithOutDice = false;
        CheckDiceTest = false;
        // Two pieces of different modes on the target line means the moved piece landed on a
        // single opposing piece, which KillNut handles.
        if (Targetline.nuts.Count == 2 && Targetline.nuts[0].Mode != Targetline.nuts[1].Mode)
        {
            backgamon_manager.head.KillNut(Targetline);
            Button_Done.SetActive(false);
        }
        // When the last die is spent the lines are switched off and Done is shown; otherwise Undo
        // is shown and the remaining dice are re-checked.
        if (Active_Dices.Count == 0)
        {
            CheckUndoActivity();
            Button_Done.SetActive(true);
            backgamon_manager.head.DeActiveLines();
        }
        else
        {
            Button_Undo.SetActive(true);
            Check_Dice_Mode(DiceCounters);
        }
        Targetline.Set_Nuts_At_Line();
        backgamon_manager.head.CheckEndGame();
        backgamon_manager.head.PlayBot();

        // Runs last, so in online mode it hides the buttons shown above whenever it is not the
        // local seat's turn.
        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
        {
            if (backgamon_manager.head.turn != backgamon_manager.head.MyPresent.ChairNumber.Value)
            {
                Button_Undo.SetActive(false);
                Button_Done.SetActive(false);
            }
        }
    }

    #region "Region For Ctrl-Z Operate"
    /// <summary>
    /// Offline, the server's dice manager decides whether an undo is possible and returns the
    /// indices to restore. Online, only a request is sent, and the reply is applied by
    /// DoUndo_In_OnlineMode. In both modes nothing happens while a piece is moving.
    /// </summary>
    public void Click_Undo()
    {
        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {

            if (!backgamon_manager.head.Nut_Movementing)
            {
                BackgamonLogic_Undo_Data UndoData = backgamon_manager.head.server.dice_manager.ClickUndo();
                if (UndoData.Active)
                {
                    backgamon_manager.head.PlaySound(backgamon_manager.head.Undo_sound, 0.1f);
                    backgamon_nut nut = null;
                    backgamon_nut dead_nut = null;
                    backgamon_line pass_line = null;
                    backgamon_line front_line = null;
                    backgamon_dice dice = null;
                    // -1 marks an absent piece or die index, while -9 marks an absent line index.
                    if (UndoData.Nut_Index != -1)
                    {
                        nut = backgamon_manager.head.nuts[UndoData.Nut_Index];
                    }
                    if (UndoData.Deadnut_Index != -1)
                    {
                        dead_nut = backgamon_manager.head.nuts[UndoData.Deadnut_Index];
                    }
                    if (UndoData.Pass_line_Index != -9)
                    {
                        // The source line is searched among the board lines and the Die_lines, and
                        // the destination line among the board lines and the Win_lines.
                        List<backgamon_line> lines = new();
                        lines.AddRange(backgamon_manager.head.lines);
                        lines.AddRange(backgamon_manager.head.Die_lines);
                        pass_line = lines.Find(x => x.index == UndoData.Pass_line_Index);
                    }
                    if (UndoData.Front_line_Index != -9)
                    {
                        List<backgamon_line> lines = new();
                        lines.AddRange(backgamon_manager.head.lines);
                        lines.AddRange(backgamon_manager.head.Win_lines);
                        front_line = lines.Find(x => x.index == UndoData.Front_line_Index);
                    }
                    if (UndoData.Dice_Index != -1)
                    {
                        dice = Players_Dices.Find(x => x.index == UndoData.Dice_Index);
                    }

                    // Setting this flag before the move lets BackDeadNut wait until this piece's
                    // move has finished.
                    nut.MoveWithOutDice = true;
                    front_line.nuts.Remove(nut);
                    pass_line.nuts.Add(nut);
                    Front_Nut.Remove(dead_nut);
                    // After the Add, the piece is the top of the line, so the slot is Count - 1; a
                    // line that held 2 pieces now holds 3, and the piece goes to slot 2.
                    nut.Move(pass_line, pass_line.Nuts_Place[pass_line.nuts.Count - 1]);

                    // A captured piece is taken off its current line and returned to the
                    // destination line only after the undone piece has moved away.
                    if (dead_nut != null && dead_nut.Index != -1)
                    {
                        dead_nut.MyLine.nuts.Remove(dead_nut);
                        StartCoroutine(BackDeadNut(dead_nut, nut, front_line));
                    }

                    if (!Active_Dices.Contains(dice))
                        Active_Dices.Add(dice);
                    // The die's state is restored in a coroutine once movement stops.
                    StartCoroutine(SetDicesStateAfterUndo(dice));
                    pass_line.nuts.Last().Killer = false;
                    // Each history list drops its last entry, so the lists stay the same length.
                    Selected_Nut.RemoveAt(Selected_Nut.Count - 1);
                    Pass_Line.RemoveAt(Pass_Line.Count - 1);
                    Front_Line.RemoveAt(Front_Line.Count - 1);
                    PassDice.RemoveAt(PassDice.Count - 1);
                    Button_Undo.SetActive(false);
                    Button_Done.SetActive(false);
                }
            }
        }
        else if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
        {
            if (!backgamon_manager.head.Nut_Movementing)
            {
                backgamon_manager.head.network.SendUndoRequest();
            }
        }
    }

    /// <summary>
    /// Same steps as the offline undo, driven by data from the network, including clearing the
    /// killer flag on the returned piece.
    /// </summary>
    public void DoUndo_In_OnlineMode(BackgamonLogic_Undo_Data UndoData)
    {
        if (UndoData.Active)
        {
            backgamon_manager.head.PlaySound(backgamon_manager.head.Undo_sound, 0.1f);
            backgamon_nut nut = null;
            backgamon_nut dead_nut = null;
            backgamon_line pass_line = null;
            backgamon_line front_line = null;
            backgamon_dice dice = null;
            if (UndoData.Nut_Index != -1)
            {
                nut = backgamon_manager.head.nuts[UndoData.Nut_Index];
            }
            if (UndoData.Deadnut_Index != -1)
            {
                dead_nut = backgamon_manager.head.nuts[UndoData.Deadnut_Index];
            }
            if (UndoData.Pass_line_Index != -9)
            {
                List<backgamon_line> lines = new();
                lines.AddRange(backgamon_manager.head.lines);
                lines.AddRange(backgamon_manager.head.Die_lines);
                pass_line = lines.Find(x => x.index == UndoData.Pass_line_Index);
            }
            if (UndoData.Front_line_Index != -9)
            {
                List<backgamon_line> lines = new();
                lines.AddRange(backgamon_manager.head.lines);
                lines.AddRange(backgamon_manager.head.Win_lines);
                front_line = lines.Find(x => x.index == UndoData.Front_line_Index);
            }
            if (UndoData.Dice_Index != -1)
            {
                dice = Players_Dices.Find(x => x.index == UndoData.Dice_Index);
            }

            nut.MoveWithOutDice = true;
            front_line.nuts.Remove(nut);
            pass_line.nuts.Add(nut);
            Front_Nut.Remove(dead_nut);
            nut.Move(pass_line, pass_line.Nuts_Place[pass_line.nuts.Count - 1]);

            if (dead_nut != null && dead_nut.Index != -1)
            {
                dead_nut.MyLine.nuts.Remove(dead_nut);
                StartCoroutine(BackDeadNut(dead_nut, nut, front_line));
            }

            if (!Active_Dices.Contains(dice))
                Active_Dices.Add(dice);
            StartCoroutine(SetDicesStateAfterUndo(dice));
            pass_line.nuts.Last().Killer = false;
            Selected_Nut.RemoveAt(Selected_Nut.Count - 1);
            Pass_Line.RemoveAt(Pass_Line.Count - 1);
            Front_Line.RemoveAt(Front_Line.Count - 1);
            PassDice.RemoveAt(PassDice.Count - 1);
            Button_Undo.SetActive(false);
            Button_Done.SetActive(false);
        }
    }

    /// <summary>
    /// Once no piece is moving, a restored die becomes Active and the dice mode is re-evaluated if
    /// two or more dice are usable. If it is the only usable die, it is selected directly.
    /// </summary>
    public IEnumerator SetDicesStateAfterUndo(backgamon_dice dice)
    {
        yield return new WaitUntil(() => !backgamon_manager.head.Nut_Movementing);
        if (Active_Dices.Count >= 2)
        {
            dice.SetDiceState(backgamon_dice.DiceMode.Active);
            Check_Dice_Mode(Active_Dices.Count);
        }
        else if (Active_Dices.Count == 1)
            dice.SetDiceState(backgamon_dice.DiceMode.ActiveAndSelected);
    }

    /// <summary>
    /// Undo is offered only when moves are recorded, and in online mode only on the local seat's
    /// turn.
    /// </summary>
    public void CheckUndoActivity()
    {
        if (Selected_Nut.Count == 0)
        {
            Button_Undo.SetActive(false);
            CheckDiceTest = true;
        }
        else
        {
            if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline ||
                backgamon_manager.head.GameMode == backgamon_manager.Mode.Online && backgamon_manager.head.turn == backgamon_manager.head.MyPresent.ChairNumber.Value)
            {
                Button_Undo.SetActive(true);
            }
        }
    }
    #endregion

    /// <summary>
    /// Offline, the turn ends only if the server accepts Done for the current turn; online, only a
    /// request is sent.
    /// </summary>
    public void Click_Done()
    {
        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {
            if (backgamon_manager.head.server.dice_manager.ClickDone(backgamon_manager.head.turn))
            {
                Active_Dices.Clear();
                // The pieces moved this turn are copied into LastMovedNuts before Selected_Nut is
                // cleared, so they keep glowing into the next turn.
                ActiveBlueGlows(Selected_Nut);
                backgamon_manager.head.SetTurn(backgamon_manager.head.server.turn);
                DiceCounters = 0;
                Pass_Line.Clear();
                Front_Line.Clear();
                Selected_Nut.Clear();
                Front_Nut.Clear();
                PassDice.Clear();
                Button_Done.SetActive(false);
                Button_Undo.SetActive(false);
            }
        }
        else if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
        {
            ActiveBlueGlows(Selected_Nut);
            backgamon_manager.head.network.SendDoneRequest();
        }
    }

    /// <summary>
    /// Turns off the glow of the previously marked pieces and turns it on for the given ones; an
    /// empty list clears all glows.
    /// </summary>
    public void ActiveBlueGlows(List<backgamon_nut> nuts)
    {
        for (int i = 0; i < LastMovedNuts.Count; i++)
        {
            LastMovedNuts[i].BlueGlow.enabled = false;
        }
        LastMovedNuts.Clear();
        LastMovedNuts.AddRange(nuts);
        for (int i = 0; i < LastMovedNuts.Count; i++)
        {
            LastMovedNuts[i].BlueGlow.enabled = true;
        }
    }

    /// <summary>
    /// Finds a spent die in this turn's history and any die still usable. If the authoritative turn
    /// has moved on while dice remain and none was spent, the player could not move: the dice are
    /// cleared, the turn is synced and the panel is shown. If dice were spent and none remain
    /// usable, Done and Undo are offered instead.
    /// </summary>
    public void CheckPass()
    {
        backgamon_dice PassDice = this.PassDice.Find(x => x.Mode == backgamon_dice.DiceMode.Useless);
        backgamon_dice activeDice = Active_Dices.Find(x => x.Mode == backgamon_dice.DiceMode.ActiveAndSelected || x.Mode == backgamon_dice.DiceMode.Active);

        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {
            if (Active_Dices.Count > 0 && backgamon_manager.head.server.turn != backgamon_manager.head.turn)
            {
                if (PassDice == null)
                {
                    Active_Dices.Clear();
                    backgamon_manager.head.SetTurn(backgamon_manager.head.server.turn);
                    StartCoroutine(CantMovePanelActivity());
                    ActiveBlueGlows(new List<backgamon_nut>());
                }
            }
            else if (PassDice != null && activeDice == null)
            {
                Button_Done.SetActive(true);
                Button_Undo.SetActive(true);
                backgamon_manager.head.DeActiveLines();
            }
        }
        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
        {
            // Viewers are excluded from the cannot-move handling.
            if (Active_Dices.Count > 0 && backgamon_manager.head.network.Turn != backgamon_manager.head.turn && !backgamon_manager.head.Veiwer)
            {
                if (PassDice == null)
                {
                    Active_Dices.Clear();
                    backgamon_manager.head.SetTurn(backgamon_manager.head.network.Turn);
                    StartCoroutine(CantMovePanelActivity());
                    ActiveBlueGlows(new List<backgamon_nut>());
                }
            }
            else if (PassDice != null && activeDice == null)
            {
                Button_Done.SetActive(true);
                Button_Undo.SetActive(true);
                backgamon_manager.head.DeActiveLines();
            }
        }
    }

    /// <summary>
    /// Offline, it plays the roll animation for the current player's index; online, it asks the
    /// network for the roll.
    /// </summary>
    public void StartTakeDiceAnimation()
    {
        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {
            ShowPanelDiceClick.SetActive(false);
            DicesAnimation[backgamon_manager.head.turn].StartDiceAnimation();
        }
        else
        {
            backgamon_manager.head.network.SendDiceRequest();
        }
    }

    /// <summary>
    /// Each non-null argument is pushed onto its history list.
    /// </summary>
    public void Record_Events(backgamon_line pass_line = null, backgamon_line target_line = null, backgamon_nut selected_nut = null, backgamon_nut Front_nut = null, backgamon_dice dice = null)
    {
        if (pass_line != null)
            Pass_Line.Add(pass_line);

        if (target_line != null)
            Front_Line.Add(target_line);

        if (selected_nut != null)
            Selected_Nut.Add(selected_nut);

        if (Front_nut != null)
            Front_Nut.Add(Front_nut);
        else if (Front_nut == null && selected_nut != null)
        {
            // A move recorded without a captured piece adds Temp_nut, so Front_Nut still gains one
            // entry for every recorded piece.
            Front_Nut.Add(Temp_nut);
        }

        if (dice != null)
            PassDice.Add(dice);
    }

    public void Button_Undo_Activity(bool avtive)
    {
        Button_Undo.SetActive(avtive);
    }

    /// <summary>
    /// A piece flagged as Killer may not move onto a Win line or onto a line whose line_Mode
    /// matches its current line; every other move is allowed.
    /// </summary>
    public bool KillerNutMove_Activity(backgamon_nut nut, backgamon_line target_line)
    {
        if (nut.Killer) // THIS IF USE FOR WHEN THIS NUT KILL OTHER NUT 
        {
            if (target_line.state == backgamon_manager.NutState.Win || target_line.line_Mode == nut.MyLine.line_Mode)
                return false;             // not allow to move between red and blue
            else
                return true;
        }
        else
            return true;
    }

    /// <summary>
    /// Picks one of two titles. The first is used when it is player 0's turn offline or the local
    /// seat's turn online, and the second otherwise. It then spends the remaining dice, clears the
    /// move history and shows the panel for half a second.
    /// </summary>
    public IEnumerator CantMovePanelActivity()
    {
        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline && backgamon_manager.head.turn == 0 ||
            backgamon_manager.head.GameMode == backgamon_manager.Mode.Online && backgamon_manager.head.turn == backgamon_manager.head.MyPresent.ChairNumber.Value)
            PassPanelTitle.text = "حریف نمی تواند حرکت کند";
        else
            PassPanelTitle.text = "نمی توانید حرکت کنید";

        for (int i = 0; i < Active_Dices.Count; i++)
        {
            Active_Dices[i].SetDiceState(backgamon_dice.DiceMode.Useless);
        }

        DiceCounters = 0;
        Pass_Line.Clear();
        Front_Line.Clear();
        Selected_Nut.Clear();
        Front_Nut.Clear();
        PassDice.Clear();
        backgamon_manager.head.PlaySound(backgamon_manager.head.Nochoice_sound, 0.1f);
        Button_Undo.SetActive(false);
        panelCantMove.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        panelCantMove.SetActive(false);
    }

    /// <summary>
    /// Waits until the moving piece's MoveWithOutDice flag is cleared, then puts the captured piece
    /// back on the destination line at slot 0.
    /// </summary>
    public IEnumerator BackDeadNut(backgamon_nut deadnut, backgamon_nut selectednut, backgamon_line frontedline)
    {
        yield return new WaitUntil(() => !selectednut.MoveWithOutDice);
        frontedline.nuts.Add(deadnut);
        deadnut.MoveWithOutDice = true;
        deadnut.Move(frontedline, frontedline.Nuts_Place[0]);
    }


}
