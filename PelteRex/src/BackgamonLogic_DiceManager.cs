using System.Collections.Generic;

/// <summary>
/// Dice and move rules of BackgamonLogic: rolls for the player on turn, rates the dice and lines
/// through the activity classes, moves nuts (bar entry, hits, bearing off), keeps the undo stack
/// and passes the turn. Line indexes: 0-23 board, -1/24 the mover's bar or borne-off line.
/// </summary>
public class BackgamonLogic_DiceManager
{
    public BackgamonLogic head;
    public List<BackgamonLogic_Dice> Player_0_Dice = new List<BackgamonLogic_Dice>();
    public List<BackgamonLogic_Dice> Player_1_Dice = new List<BackgamonLogic_Dice>();
    /// <summary>
    /// The rolled dice not used yet this turn.
    /// </summary>
    public List<BackgamonLogic_Dice> Active_Dices = new List<BackgamonLogic_Dice>();
    public BackgamonLogic_Dice SelectedDice;
    /// <summary>
    /// On until the first move of a turn: while on, lines whose move leaves the other die without a
    /// move are blocked (BackgamonLogic_DiceBlockerInNextMove).
    /// </summary>
    public bool CheckDiceTest = true;
    /// <summary>
    /// The undo stack, one record per nut moved this turn.
    /// </summary>
    public List<BackgamonLogic_Undo_Data> Selected_Nut = new List<BackgamonLogic_Undo_Data>();

    private BackgammonLogic_DicesActivity _diceActivity;
    private BackgammonLogic_LinesActivity _lineActivity;
    private BackgamonLogic_DiceBlockerInNextMove _blocker;

    public BackgamonLogic_DiceManager(BackgamonLogic head)
    {
        this.head = head;
    }

    private List<BackgamonLogic_Dice> Dices(int chair) => chair == 0 ? Player_0_Dice : Player_1_Dice;

    /// <summary>
    /// Rolls for chair when it is on turn and has not rolled yet; values other than -1 force the
    /// dice. A double gives four active dice. Returns false when the roll is refused.
    /// </summary>
    public bool ClickDice(int chair, int first = -1, int second = -1)
    {
        var dices = Dices(chair);
        if (chair != head.turn || Active_Dices.Count > 0 || dices[0].Mode != BackgamonLogic_Dice.DiceMode.EndTurn)
            return false;

        int a = dices[0].GetDice(first), b = dices[1].GetDice(second);
        Active_Dices.Add(dices[0]);
        Active_Dices.Add(dices[1]);
        if (a == b)
        {
            dices[2].GetDice(a);
            dices[3].GetDice(a);
            Active_Dices.Add(dices[2]);
            Active_Dices.Add(dices[3]);
        }
        Active_Dices.ForEach(d => d.Mode = BackgamonLogic_Dice.DiceMode.Active);
        Selected_Nut.Clear();
        CheckDiceTest = true;
        head.UpdateBotsLogic_ClickDice(chair, a, b);
        Check_Dice_Mode(Active_Dices.Count);
        return true;
    }

    /// <summary>
    /// Rates every active die for the current position, selects the largest movable one and then
    /// checks for a pass.
    /// </summary>
    public void Check_Dice_Mode(int DiceNumbers)
    {
        if (_diceActivity == null)
            _diceActivity = new BackgammonLogic_DicesActivity(new BackgamonLogicDiceActivityContext(this));
        _diceActivity.Check_Dice_Mode();
    }

    /// <summary>
    /// Activates the lines whose top nut may move by dice. With test, while CheckDiceTest is on
    /// and two dice are left, the selected die's lines that would strand the other die are blocked.
    /// </summary>
    public void Active_Lines(int dice, bool test)
    {
        if (_lineActivity == null)
            _lineActivity = new BackgammonLogic_LinesActivity(new BackgamonLogicLineActivityContext(this));
        _lineActivity.Active_Lines(dice);

        if (test && CheckDiceTest && Active_Dices.Count == 2 && SelectedDice != null && Active_Dices.Contains(SelectedDice) && SelectedDice.dice == dice)
        {
            if (_blocker == null)
                _blocker = new BackgamonLogic_DiceBlockerInNextMove(this, head);
            Active_Dices.ForEach(d => d.blockedline.Clear());
            _blocker.run_checkdice_inNextmove();
        }
    }

    /// <summary>
    /// With no move made this turn and no die able to move, the turn passes to the other player.
    /// The client sees the pass as head.turn changing.
    /// </summary>
    public void checkPass()
    {
        if (Selected_Nut.Count == 0 && Active_Dices.Count > 0 && !Active_Dices.Exists(CanUse))
        {
            Active_Dices.Clear();
            head.SetTurn();
        }
    }

    private static bool CanUse(BackgamonLogic_Dice d) => d.Mode == BackgamonLogic_Dice.DiceMode.Active || d.Mode == BackgamonLogic_Dice.DiceMode.ActiveAndSelected;

    private BackgamonLogic_Line BoardOr(int index, BackgamonLogic_Line other) => index >= 0 && index < 24 ? head.board_lines[index] : other;

    /// <summary>
    /// Moves the top nut of line lineIndex (the bar for -1/24) by the die with index diceIndex,
    /// if the rules allow it: a lone opposing nut there goes to its owner's bar and the mover
    /// becomes a Killer; a move past the board bears off. Returns false for an illegal move.
    /// </summary>
    public bool MoveNut(int diceIndex, int lineIndex)
    {
        BackgamonLogic_Dice dice = Active_Dices.Find(d => d.index == diceIndex);
        if (dice == null || !CanUse(dice))
            return false;
        int turn = head.turn;
        BackgamonLogic_Player player = head.players[turn];
        BackgamonLogic_Line from = BoardOr(lineIndex, player.DeadLine);
        if (from.index != lineIndex || from.nuts.Count == 0 || from.nuts[from.nuts.Count - 1].Mode != (BackgamonLogic.Nutmode)turn)
            return false;

        // Moving with a die selects it, as the client does when the player swaps dice.
        Active_Dices.ForEach(d => { if (d.Mode == BackgamonLogic_Dice.DiceMode.ActiveAndSelected) d.Mode = BackgamonLogic_Dice.DiceMode.Active; });
        dice.SetDiceState(BackgamonLogic_Dice.DiceMode.ActiveAndSelected);
        Active_Lines(dice.dice, true);
        if (!from.Active)
            return false;

        BackgamonLogic_Nut nut = from.nuts[from.nuts.Count - 1];
        BackgamonLogic_Line to = BoardOr(from.index + (turn == 0 ? 1 : -1) * dice.dice, player.Vectory_line);
        var undo = new BackgamonLogic_Undo_Data() { Active = true, Killer = nut.Killer, Nut_Index = nut.Index, Deadnut_Index = -1, Pass_line_Index = from.index, Front_line_Index = to.index, Dice_Index = dice.index };

        if (to.state == BackgamonLogic.NutState.InBoard && to.nuts.Count == 1 && to.nuts[0].Mode != nut.Mode)
        {
            BackgamonLogic_Nut dead = to.nuts[0];
            undo.Deadnut_Index = dead.Index;
            Put(dead, to, head.players[1 - turn].DeadLine);
            nut.Killer = true;
        }
        Put(nut, from, to);

        dice.SetDiceState(BackgamonLogic_Dice.DiceMode.Useless);
        Active_Dices.Remove(dice);
        Selected_Nut.Add(undo);
        CheckDiceTest = false;
        head.SetPlayersStates();
        head.UpdateBotsLogic_MoveNut(diceIndex, lineIndex);

        int round = head.Round;
        head.ChackFinishGame();
        if (head.Round != round)
            Selected_Nut.Clear();
        else if (Active_Dices.Count > 0)
            Check_Dice_Mode(Active_Dices.Count);
        else
            head.DeActiveLines();
        return true;
    }

    private void Put(BackgamonLogic_Nut nut, BackgamonLogic_Line from, BackgamonLogic_Line to)
    {
        from.nuts.Remove(nut);
        to.nuts.Add(nut);
        nut.MyLine = to;
        if (from.state == BackgamonLogic.NutState.InBoard) from.SetMode();
        if (to.state == BackgamonLogic.NutState.InBoard) to.SetMode();
    }

    /// <summary>
    /// Takes back the last move of this turn: the nut returns, a nut it hit comes back from the bar
    /// and the die is active again. Returns the undone record (Active false when there is none).
    /// </summary>
    public BackgamonLogic_Undo_Data ClickUndo()
    {
        if (Selected_Nut.Count == 0)
            return new BackgamonLogic_Undo_Data() { Nut_Index = -1, Deadnut_Index = -1, Pass_line_Index = -9, Front_line_Index = -9, Dice_Index = -1 };

        BackgamonLogic_Undo_Data undo = Selected_Nut[Selected_Nut.Count - 1];
        Selected_Nut.RemoveAt(Selected_Nut.Count - 1);
        BackgamonLogic_Player player = head.players[head.turn];
        BackgamonLogic_Line to = BoardOr(undo.Front_line_Index, player.Vectory_line);
        BackgamonLogic_Nut nut = head.nuts[undo.Nut_Index];
        Put(nut, to, BoardOr(undo.Pass_line_Index, player.DeadLine));
        nut.Killer = undo.Killer;
        if (undo.Deadnut_Index != -1)
        {
            BackgamonLogic_Nut dead = head.nuts[undo.Deadnut_Index];
            Put(dead, dead.MyLine, to);
        }

        BackgamonLogic_Dice dice = Dices(head.turn).Find(d => d.index == undo.Dice_Index);
        dice.Mode = BackgamonLogic_Dice.DiceMode.Active;
        if (!Active_Dices.Contains(dice))
            Active_Dices.Add(dice);
        CheckDiceTest = Selected_Nut.Count == 0;
        head.SetPlayersStates();
        head.UpdateBotsLogic_ClickUndo();
        Check_Dice_Mode(Active_Dices.Count);
        return undo;
    }

    /// <summary>
    /// Ends chair's turn once it has rolled and no die is left that can move; the turn then passes.
    /// </summary>
    public bool ClickDone(int chair)
    {
        if (chair != head.turn || Dices(chair)[0].Mode == BackgamonLogic_Dice.DiceMode.EndTurn || Active_Dices.Exists(CanUse))
            return false;

        Active_Dices.ForEach(d => d.Mode = BackgamonLogic_Dice.DiceMode.Useless);
        Active_Dices.Clear();
        Selected_Nut.Clear();
        CheckDiceTest = true;
        head.UpdateBotsLogic_ClickDone(chair);
        head.SetTurn();
        return true;
    }
}
