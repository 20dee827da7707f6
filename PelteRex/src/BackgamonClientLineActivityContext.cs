/// <summary>
/// Reads client line activation state and delegates line visibility/highlight to the existing UI.
/// </summary>
public class BackgamonClientLineActivityContext : IBackgammonLineActivityContext
{
    /// <summary>
    /// Gives the shared line-activity rules read and write access to the board lines, the current
    /// player's dead line and the current player's home lines. Each member reads the static manager
    /// and the live turn on every call, so results follow the current player. Slots are positions
    /// in the manager's lists, while a line's index field is its board number. FindBoardSlot
    /// converts a board number back to a slot, and colour ownership is compared against white for
    /// turn 0 and black otherwise.
    /// </summary>
    private readonly backgamon_dicemanager _diceManager;

    public BackgamonClientLineActivityContext(backgamon_dicemanager diceManager)
    {
        _diceManager = diceManager;
    }

    public BackgammonDicePlayState PlayerState => Head.players[Head.turn].state switch
    {
        backgamon_manager.NutState.Dead => BackgammonDicePlayState.Dead,
        backgamon_manager.NutState.Win => BackgammonDicePlayState.Win,
        _ => BackgammonDicePlayState.InBoard
    };

    public int Turn => Head.turn;
    public int BoardLineCount => Head.lines.Count;
    /// <summary>
    /// Returns the line's own board number, which need not equal its slot position.
    /// </summary>
    public int GetBoardIndex(int slot) => Head.lines[slot].index;
    public int GetBoardNutCount(int slot) => Head.lines[slot].nuts.Count;
    public bool IsBoardLineMine(int slot) => Head.lines[slot].line_Mode == MyMode;
    /// <summary>
    /// True when no colour owns the line.
    /// </summary>
    public bool IsBoardLineNone(int slot) => Head.lines[slot].line_Mode == backgamon_manager.Nutmode.none;

    public bool IsBoardTopKiller(int slot)
    {
        backgamon_line line = Head.lines[slot];
        // Only the top, last-added nut is checked for the Killer flag. An empty line returns false
        // before any element is read.
        return line.nuts.Count > 0 && line.nuts[line.nuts.Count - 1].Killer;
    }

    public void SetBoardLineActive(int slot, bool active) => Head.lines[slot].ActiveLine(active, false);

    /// <summary>
    /// This is a linear search from slot 0 that returns the first slot whose index matches, or -1
    /// when none does. For example, with indexes [5, 3, 7], asking for 7 returns 2.
    /// </summary>
    public int FindBoardSlot(int index)
    {
        for (int i = 0; i < Head.lines.Count; i++)
        {
            if (Head.lines[i].index == index) return i;
        }

        return -1;
    }

    public void DeactivateBoardLines() => Head.DeActiveLines();
    /// <summary>
    /// Die_lines is indexed by Turn, so this is the current player's dead line.
    /// </summary>
    public int GetDeadLineIndex() => Head.Die_lines[Turn].index;
    public void SetDeadLineActive(bool active) => Head.Die_lines[Turn].ActiveLine(active, false);
    public int HomeLineCount => CurrentPlayer.WinLine.Count;
    public int GetHomeIndex(int slot) => CurrentPlayer.WinLine[slot].index;
    public int GetHomeNutCount(int slot) => CurrentPlayer.WinLine[slot].nuts.Count;
    public bool IsHomeLineMine(int slot) => CurrentPlayer.WinLine[slot].line_Mode == MyMode;

    public bool IsHomeTopKiller(int slot)
    {
        backgamon_line line = CurrentPlayer.WinLine[slot];
        // This is the same top-nut Killer check as the board version, applied to the current
        // player's home lines.
        return line.nuts.Count > 0 && line.nuts[line.nuts.Count - 1].Killer;
    }

    public void SetHomeLineActive(int slot, bool active) => CurrentPlayer.WinLine[slot].ActiveLine(active, false);

    private backgamon_manager Head => backgamon_manager.head;
    private backgamon_player CurrentPlayer => Head.players[Turn];
    private backgamon_manager.Nutmode MyMode => Turn == 0
        ? backgamon_manager.Nutmode.white
        : backgamon_manager.Nutmode.black;
}
