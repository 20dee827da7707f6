/// <summary>
/// Adapts the dice manager's head state to the interface used by the line activity logic, reading
/// the current turn on every call. Board lines are addressed by slot, which is their position in
/// board_lines, while moves are computed on line indexes. FindBoardSlot converts an index back to a
/// slot. Activation is written directly onto the board lines, onto the current player's dead line
/// and onto the current player's WinLine entries.
/// </summary>
public class BackgamonLogicLineActivityContext : IBackgammonLineActivityContext
{
    private readonly BackgamonLogic_DiceManager _diceManager;

    public BackgamonLogicLineActivityContext(BackgamonLogic_DiceManager diceManager)
    {
        _diceManager = diceManager;
    }

    public BackgammonDicePlayState PlayerState
    {
        get
        {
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

    public int BoardLineCount => _diceManager.head.board_lines.Count;
    public int GetBoardIndex(int slot) => _diceManager.head.board_lines[slot].index;
    public int GetBoardNutCount(int slot) => _diceManager.head.board_lines[slot].nuts.Count;
    public bool IsBoardLineMine(int slot) => _diceManager.head.board_lines[slot].line_Mode == MyMode;
    public bool IsBoardLineNone(int slot) => _diceManager.head.board_lines[slot].line_Mode == BackgamonLogic.Nutmode.none;
    public bool IsBoardTopKiller(int slot)
    {
        var line = _diceManager.head.board_lines[slot];
        // The last nut in the list is the top one; an empty line never reports a killer.
        return line.nuts.Count > 0 && line.nuts[line.nuts.Count - 1].Killer;
    }
    public void SetBoardLineActive(int slot, bool active) => _diceManager.head.board_lines[slot].ActiveLine(active);

    /// <summary>
    /// Linear search that returns -1 when no board line has the index, for example an index past
    /// either end of the board.
    /// </summary>
    public int FindBoardSlot(int index)
    {
        for (int i = 0; i < _diceManager.head.board_lines.Count; i++)
        {
            if (_diceManager.head.board_lines[i].index == index) return i;
        }
        return -1;
    }
    public void DeactivateBoardLines() => _diceManager.head.DeActiveLines();

    /// <summary>
    /// Each player's dead line sits at the list position equal to their turn number.
    /// </summary>
    public int GetDeadLineIndex() => _diceManager.head.dead_lines[Turn].index;
    public void SetDeadLineActive(bool active) => _diceManager.head.dead_lines[Turn].ActiveLine(active);

    private BackgamonLogic_Player CurrentPlayer => _diceManager.head.players[Turn];
    /// <summary>
    /// Same turn-to-mode mapping as the dice context: 0 is wite, otherwise black.
    /// </summary>
    private BackgamonLogic.Nutmode MyMode => Turn == 0 ? BackgamonLogic.Nutmode.wite : BackgamonLogic.Nutmode.black;

    public int HomeLineCount => CurrentPlayer.WinLine.Count;
    public int GetHomeIndex(int slot) => CurrentPlayer.WinLine[slot].index;
    public int GetHomeNutCount(int slot) => CurrentPlayer.WinLine[slot].nuts.Count;
    public bool IsHomeLineMine(int slot) => CurrentPlayer.WinLine[slot].line_Mode == MyMode;
    /// <summary>
    /// Same top-of-stack rule as IsBoardTopKiller, applied to the current player's home line.
    /// </summary>
    public bool IsHomeTopKiller(int slot)
    {
        var line = CurrentPlayer.WinLine[slot];
        return line.nuts.Count > 0 && line.nuts[line.nuts.Count - 1].Killer;
    }
    public void SetHomeLineActive(int slot, bool active) => CurrentPlayer.WinLine[slot].ActiveLine(active);
}
