/*
 * Keeps a private copy of the bot's game logic so that candidate moves can be played and undone
 * without touching the live game. The constructor copies the head's logic once, and
 * UpdateGameClone brings the line contents back in step with head.Logic before each search by
 * reusing the clone's own nut objects, matched by Index. The move generator works through
 * GetActiveDices, GetAccessNuts and CloneMoveNut, and backtracks with CloneUndoMove. All of these
 * hand off to the clone's dice_manager.
 */
using System.Collections.Generic;
using System.Linq;
using static BackgamonLogic;
public class BackgamonLogicBot_GameSimulation
{
    /// <summary>
    /// The object returned by Copy() on the logic given to the constructor. Every Clone method and
    /// query in this class acts on it, never on head.Logic.
    /// </summary>
    public BackgamonLogic logicClone;
    public BackgamonLogicBot head;
    public BackgamonLogicBot_GameSimulation(BackgamonLogic backgammonlogicvariable, BackgamonLogicBot Head)
    {
        head = Head;
        // Taken only once, so later changes in the live game reach this copy only through
        // UpdateGameClone.
        logicClone = backgammonlogicvariable.Copy();
    }
    public void UpdateGameClone()
    {
        // Lines are paired by position i, so the clone and live lists must keep the same order,
        // and the live list must have at least as many entries as the clone list.
        for (int i = 0; i < logicClone.board_lines.Count; i++)
        {
            // ✅ Only update if NUTS or LINE MODE have changed
            if (logicClone.board_lines[i].nuts.Count != head.Logic.board_lines[i].nuts.Count || logicClone.board_lines[i].line_Mode != head.Logic.board_lines[i].line_Mode)
            {
                logicClone.board_lines[i].nuts.Clear();
                if (head.Logic.board_lines[i].nuts.Count > 0)
                {
                    for (int j = 0; j < head.Logic.board_lines[i].nuts.Count; j++)
                    {
                        //﹣ Directly link the existing clone nut instead of replacing it
                        logicClone.board_lines[i].nuts.Add(logicClone.nuts.Find(nut => nut.Index == head.Logic.board_lines[i].nuts[j].Index));
                        // MyLine is pointed back at the clone line so that each nut knows where it
                        // sits; scoring reads n.MyLine.index. This only works if every live nut
                        // Index also exists in logicClone.nuts, because Find returns null when
                        // there is no match.
                        logicClone.board_lines[i].nuts.Last().MyLine = logicClone.board_lines[i];
                    }
                }
            }
        }
        // Resyncs the win lines by the same rule as the board lines.
        for (int i = 0; i < logicClone.win_lines.Count; i++)
        {
            // ✅ Only update if NUTS or LINE MODE have changed
            if (logicClone.win_lines[i].nuts.Count != head.Logic.win_lines[i].nuts.Count || logicClone.win_lines[i].line_Mode != head.Logic.win_lines[i].line_Mode)
            {
                logicClone.win_lines[i].nuts.Clear();
                if (head.Logic.win_lines[i].nuts.Count > 0)
                {
                    for (int j = 0; j < head.Logic.win_lines[i].nuts.Count; j++)
                    {
                        //﹣ Directly link the existing clone nut instead of replacing it
                        logicClone.win_lines[i].nuts.Add(logicClone.nuts.Find(nut => nut.Index == head.Logic.win_lines[i].nuts[j].Index));
                        logicClone.win_lines[i].nuts.Last().MyLine = logicClone.win_lines[i];
                    }
                }
            }
        }
        // Resyncs the dead lines by the same rule.
        for (int i = 0; i < logicClone.dead_lines.Count; i++)
        {
            // ✅ Only update if NUTS or LINE MODE have changed
            if (logicClone.dead_lines[i].nuts.Count != head.Logic.dead_lines[i].nuts.Count || logicClone.dead_lines[i].line_Mode != head.Logic.dead_lines[i].line_Mode)
            {
                logicClone.dead_lines[i].nuts.Clear();
                if (head.Logic.dead_lines[i].nuts.Count > 0)
                {
                    for (int j = 0; j < head.Logic.dead_lines[i].nuts.Count; j++)
                    {
                        //﹣ Directly link the existing clone nut instead of replacing it
                        logicClone.dead_lines[i].nuts.Add(logicClone.nuts.Find(nut => nut.Index == head.Logic.dead_lines[i].nuts[j].Index));
                        logicClone.dead_lines[i].nuts.Last().MyLine = logicClone.dead_lines[i];
                    }
                }
            }
        }
    }
    /// <summary>
    /// Runs Active_Lines for one die value on the clone, then reads the lines' Active flags. If the
    /// current player is Dead, the result is that player's DeadLine alone; otherwise it is every
    /// active board line that holds nuts.
    /// </summary>
    public List<BackgamonLogic_Line> GetAccessNuts(int dice)
    {
        logicClone.dice_manager.Active_Lines(dice, true);

        List<BackgamonLogic_Line> NutsAtLines = new();

        // If the player is Dead but the DeadLine is inactive or empty, control falls to the else
        // branch and board lines are returned.
        if (logicClone.players[logicClone.turn].state == NutState.Dead && logicClone.players[logicClone.turn].DeadLine.Active && logicClone.players[logicClone.turn].DeadLine.nuts.Count > 0 && logicClone.players[logicClone.turn].DeadLine.Active)
        {
            NutsAtLines.Add(logicClone.players[logicClone.turn].DeadLine);
        }
        else
        {
            NutsAtLines.AddRange(logicClone.board_lines.Where(line => line.Active && line.nuts.Count > 0).ToList());
        }
        return NutsAtLines;
    }
    /// <summary>
    /// Check_Dice_Mode(0) runs before Active_Dices is read, so the list reflects the clone's
    /// current dice state.
    /// </summary>
    public List<BackgamonLogic_Dice> GetActiveDices()
    {
        logicClone.dice_manager.Check_Dice_Mode(0);
        return logicClone.dice_manager.Active_Dices;
    }

    /// <summary>
    /// turn is set first so that the dice manager acts for ChairNumber.
    /// </summary>
    public void CloneTakeDice(int ChairNumber, int FirstDice, int SecondDice)
    {
        logicClone.turn = ChairNumber;
        logicClone.dice_manager.ClickDice(ChairNumber, FirstDice, SecondDice);
    }
    /// <summary>
    /// Returns MoveNut's result. The search treats true as a move that has been made and must be
    /// undone later.
    /// </summary>
    public bool CloneMoveNut(int dice_index, int LineIndex)
    { return logicClone.dice_manager.MoveNut(dice_index, LineIndex); }
    public void CloneGetUndo()
    {
        logicClone.dice_manager.ClickUndo();
    }
    /// <summary>
    /// Selected_Nut.Count is read once before the loop, because ClickUndo shrinks it.
    /// </summary>
    public void CloneUndoAllMoves()
    {
        int moveCount = logicClone.dice_manager.Selected_Nut.Count;
        for (int i = 0; i < moveCount; i++)
        {
            logicClone.dice_manager.ClickUndo();
        }
    }
    /// <summary>
    /// Calls ClickUndo count times. The search passes 1 to step back over the single move it just
    /// made.
    /// </summary>
    public void CloneUndoMove(int count)
    {
        for (int i = 0; i < count; i++)
        {
            logicClone.dice_manager.ClickUndo();
        }
    }
    /// <summary>
    /// As in CloneTakeDice, turn is set before the call so that ClickDone acts for chairnumber.
    /// </summary>
    public void CloneGetDone(int chairnumber)
    {
        logicClone.turn = chairnumber;
        logicClone.dice_manager.ClickDone(chairnumber);
    }
}
