/*
 * Adapts the client's dice manager and the game manager, reached through the static head, to the
 * dice-activity interface. Shared rules use it to read dice values, to switch dice between Active,
 * CantMove and ActiveAndSelected, and to query board, dead and home lines. Turn-dependent members
 * read Head.turn on every call, so each answer follows whichever player is current. Colour comes
 * from the turn: turn 0 is white and any other turn is black.
 */
using System.Linq;

/// <summary>
/// Exposes the client's dice and line objects to the shared dice activity rules.
/// </summary>
public class BackgamonClientDiceActivityContext : IBackgammonDiceActivityContext
{
    private readonly backgamon_dicemanager _diceManager;

    public BackgamonClientDiceActivityContext(backgamon_dicemanager diceManager)
    {
        _diceManager = diceManager;
    }

    /// <summary>
    /// Any player state other than Dead or Win is reported as InBoard.
    /// </summary>
    public BackgammonDicePlayState PlayerState => Head.players[Head.turn].state switch
    {
        backgamon_manager.NutState.Dead => BackgammonDicePlayState.Dead,
        backgamon_manager.NutState.Win => BackgammonDicePlayState.Win,
        _ => BackgammonDicePlayState.InBoard
    };

    public int Turn => Head.turn;
    public int ActiveDiceCount => _diceManager.Active_Dices.Count;

    public int GetDiceValue(int index) => _diceManager.Active_Dices[index].dice;
    public bool IsDiceActive(int index) => _diceManager.Active_Dices[index].Mode == backgamon_dice.DiceMode.Active;

    public void SetDiceCanMove(int index, bool canMove)
    {
        // Passing false puts the die in CantMove, not in an inactive mode.
        _diceManager.Active_Dices[index].SetDiceState(canMove ? backgamon_dice.DiceMode.Active : backgamon_dice.DiceMode.CantMove);
    }

    public void SelectDice(int index)
    {
        _diceManager.Active_Dices[index].SetDiceState(backgamon_dice.DiceMode.ActiveAndSelected);
    }

    public void ActiveLines(int dice) => _diceManager.Active_Lines(dice, true);

    public bool AnyOccupiedBoardLineActive()
    {
        // Only a line that is both active and holds at least one nut counts; active empty lines
        // are ignored.
        return Head.lines.Any(line => line.Active && line.nuts.Count > 0);
    }

    public bool AnyOccupiedDeadLineActive()
    {
        // Die_lines holds one dead line per player, indexed by turn.
        backgamon_line deadLine = Head.Die_lines[Head.turn];
        return deadLine.Active && deadLine.nuts.Count > 0;
    }

    public void CheckPass() => _diceManager.CheckPass();
    public int HomeLineCount => CurrentPlayer.WinLine.Count;
    public int GetHomeLineIndex(int index) => CurrentPlayer.WinLine[index].index;
    public int GetHomeLineNutCount(int index) => CurrentPlayer.WinLine[index].nuts.Count;
    public bool IsHomeLineMine(int index) => CurrentPlayer.WinLine[index].line_Mode == MyMode;

    public bool IsBoardTargetOpen(int boardIndex)
    {
        backgamon_line line = Head.lines[boardIndex];
        // A target is open when it holds zero or one nut of any colour, or already belongs to the
        // current player. For example, a single black nut leaves the line open for white, while
        // two black nuts block it.
        return line.nuts.Count <= 1 || line.line_Mode == MyMode;
    }

    private backgamon_manager Head => backgamon_manager.head;
    private backgamon_player CurrentPlayer => Head.players[Head.turn];
    private backgamon_manager.Nutmode MyMode => Head.turn == 0
        ? backgamon_manager.Nutmode.white
        : backgamon_manager.Nutmode.black;
}
