/*
 * Adapts the dice manager and its head state to the interface used by the dice activity logic.
 * Every member reads the current turn again on each call, so its answer follows whichever player
 * is to move at that moment. Dice are addressed by position in Active_Dices, board lines through
 * board_lines, and home lines through the current player's WinLine list.
 */
using System;
using System.Linq;

public class BackgamonLogicDiceActivityContext : IBackgammonDiceActivityContext
{
    private readonly BackgamonLogic_DiceManager _diceManager;

    public BackgamonLogicDiceActivityContext(BackgamonLogic_DiceManager diceManager)
    {
        _diceManager = diceManager;
    }

    public BackgammonDicePlayState PlayerState
    {
        get
        {
            // Dead and Win map straight across; every other nut state counts as InBoard.
            var state = _diceManager.head.players[_diceManager.head.turn].state;
            switch (state)
            {
                case BackgamonLogic.NutState.Dead:
                    return BackgammonDicePlayState.Dead;
                case BackgamonLogic.NutState.Win:
                    return BackgammonDicePlayState.Win;
                default:
                    return BackgammonDicePlayState.InBoard;
            }
        }
    }
    public int Turn => _diceManager.head.turn;
    public int ActiveDiceCount => _diceManager.Active_Dices.Count;

    public int GetDiceValue(int index) => _diceManager.Active_Dices[index].dice;

    public bool IsDiceActive(int index) => _diceManager.Active_Dices[index].Mode == BackgamonLogic_Dice.DiceMode.Active;

    public void SetDiceCanMove(int index, bool canMove)
    {
        // Writing Active or CantMove replaces any earlier mode, including ActiveAndSelected.
        _diceManager.Active_Dices[index].SetDiceState(canMove ? BackgamonLogic_Dice.DiceMode.Active : BackgamonLogic_Dice.DiceMode.CantMove);
    }

    public void SelectDice(int index)
    {
        _diceManager.Active_Dices[index].SetDiceState(BackgamonLogic_Dice.DiceMode.ActiveAndSelected);
    }

    public void ActiveLines(int dice)
    {
        // Always passes true as the second argument of Active_Lines.
        _diceManager.Active_Lines(dice, true);
    }

    public bool AnyOccupiedBoardLineActive()
    {
        // True when any board line of either player is active and holds a nut.
        return _diceManager.head.board_lines.Any(line => line.Active && line.nuts.Count > 0);
    }

    public bool AnyOccupiedDeadLineActive()
    {
        var line = _diceManager.head.dead_lines[_diceManager.head.turn];
        return line.Active && line.nuts.Count > 0;
    }

    public void CheckPass() => _diceManager.checkPass();

    private BackgamonLogic_Player CurrentPlayer => _diceManager.head.players[_diceManager.head.turn];
    /// <summary>
    /// Turn 0 plays the wite mode, and every other turn plays black.
    /// </summary>
    private BackgamonLogic.Nutmode MyMode => _diceManager.head.turn == 0 ? BackgamonLogic.Nutmode.wite : BackgamonLogic.Nutmode.black;

    public int HomeLineCount => CurrentPlayer.WinLine.Count;
    public int GetHomeLineIndex(int index) => CurrentPlayer.WinLine[index].index;
    public int GetHomeLineNutCount(int index) => CurrentPlayer.WinLine[index].nuts.Count;
    public bool IsHomeLineMine(int index) => CurrentPlayer.WinLine[index].line_Mode == MyMode;

    public bool IsBoardTargetOpen(int boardIndex)
    {
        // Uses the board index as the list position, so it relies on board_lines being ordered by
        // index.
        var line = _diceManager.head.board_lines[boardIndex];
        // Open means empty, holding a single nut, or the player's own line.
        return line.nuts.Count <= 1 || line.line_Mode == MyMode;
    }
}
