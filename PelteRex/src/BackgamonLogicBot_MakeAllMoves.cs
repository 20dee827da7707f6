/*
 * Lists move chains by a depth-first search over the simulated game. MakeMoves clears the results,
 * resyncs the clone, then recurses up to Dices.Count levels deep. At each level it plays every
 * active die on every reachable line, records the chain built so far, recurses, and then undoes
 * the move. Each recorded chain is copied and scored against the clone as it stands at that
 * moment.
 */
using System.Collections.Generic;

public class BackgamonLogicBot_MakeAllMoves
{
    public BackgamonLogicBot head;
    public List<BackgamonLogicBot_BotMove> Moves = new();
    public void MakeMoves(List<BackgamonLogic_Dice> Dices)
    {
        Moves.Clear();
        head._gamesimulation.UpdateGameClone();
        int count = Dices.Count;
        BackgamonLogicBot_BotMove move = new();
        // The depth is Dices.Count; for example, 2 dice give chains of at most 2 moves. After this
        // point the dice are read again from the clone at each level.
        GenerateMovesRecursive(move, count); 
        head.AddLog("BLB_MakeAllMoves", $"All Moves Created. Total: {Moves.Count}");
    }
    private void GenerateMovesRecursive(BackgamonLogicBot_BotMove currentMove,
                                     int remainingDepth)
    {
        if (Moves.Count > 500)// FOR TEST
        { return; }

        // add the chain we’ve built so far (if it’s not empty)
        if (currentMove.Moves.Count > 0)
            AddToMovesList(currentMove);

        // if we already moved with *both* dice, stop
        if (remainingDepth <= 0)
            return;

        // (re)compute the live dice
        List<BackgamonLogic_Dice> activeDice = head._gamesimulation.GetActiveDices();
        // With no active dice, "0" is logged and the loop below adds nothing.
        if (activeDice.Count == 0)
            head.logs.Add("0");
        for (int d = 0; d < activeDice.Count; d++)
        {
            // Recomputed for each die because GetAccessNuts reruns Active_Lines with that die's
            // value.
            List<BackgamonLogic_Line> accessNuts = head._gamesimulation.GetAccessNuts(activeDice[d].dice);
            if (accessNuts.Count > 0)
            {
                for (int l = 0; l < accessNuts.Count; l++)
                {
                    int diceIndex = activeDice[d].index;
                    int lineIndex = accessNuts[l].index;

                    // Only a move that succeeded is recorded and undone, so a failed MoveNut
                    // leaves nothing to reverse.
                    if (head._gamesimulation.CloneMoveNut(diceIndex, lineIndex))
                    {
                        // add this single move to the buffer
                        currentMove.AddMove(lineIndex, diceIndex);

                        // recurse with the remaining depth
                        GenerateMovesRecursive(currentMove, remainingDepth - 1);

                        // backtrack (undo move)
                        head._gamesimulation.CloneUndoMove(1);
                        // Keeps the shared currentMove buffer in step with the clone after the
                        // undo, so the same buffer can be reused for the next branch.
                        currentMove.RemoveAtLast();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Copies Score and the move list into a new object because currentMove keeps changing during
    /// backtracking. index is the chain's position in Moves, and SetScore sees the clone with this
    /// chain's moves still applied.
    /// </summary>
    public void AddToMovesList(BackgamonLogicBot_BotMove newMove)
    {
        BackgamonLogicBot_BotMove NewMove = new();
        NewMove.Score = newMove.Score;
        NewMove.Moves.AddRange(newMove.Moves);
        if (NewMove.Moves.Count > 0)
        {
            NewMove.index = Moves.Count;
            head._setscoretobotmove.SetScore(NewMove, head._gamesimulation.logicClone);
            Moves.Add(NewMove);
        }
    }
}
