/*
 * Chooses the bot's move from the generated list and supplies random noise. PickMove keeps only
 * chains of the greatest length, and PickByDifficulty takes one from the upper half of them when
 * sorted by score. HumanMistakeChance is asked by the scorer whether to drop a term, with
 * humanMistake as a percent. With ScoreRange set, every weight is scaled once at construction by a
 * random factor between 0.8 and 1.2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class BackgamonLogicBot_PickMoves
{
    private BackgamonLogicBot head;
    private float difficulty;
    private float humanMistake;
    private bool scoreRange;
    private Random _random = new();
    public BackgamonLogicBot_PickMoves(BackgamonLogicBot Head, float Difficulty = 100f, float HumanMistake = 0f, bool ScoreRange = false)
    {
        head = Head;
        difficulty = Difficulty;
        humanMistake = HumanMistake;
        scoreRange = ScoreRange;
        // Reads head._setscoretobotmove.Weights, so the scorer must exist before this object is
        // constructed.
        if (ScoreRange)
            SetRangeTo_SetScoreToBotMove_Weights_Scores();
    }
    public void PickMove()
    {
        if (head._botmakeallmoves.Moves.Count > 0)
        {
            // The longest chain length. For example, with chains of 1 and 2 moves this is 2, and
            // the next line drops every single-move chain.
            int MaximomMoves = head._botmakeallmoves.Moves.OrderBy(m => m.Moves.Count).Last().Moves.Count;
            head._botmakeallmoves.Moves = head._botmakeallmoves.Moves.OrderBy(m => m.Score).Where(m => m.Moves.Count == MaximomMoves).ToList();
            head.SelectedMove = PickByDifficulty(head._botmakeallmoves.Moves);
        }
        else
            head.AddLog("Errore!", "Moves Are Null ;( !");
    }
    public bool HumanMistakeChance()
    {
        if (humanMistake == 0f)
            return false;

        // Next(0, 100) yields 0 to 99, so humanMistake 25 returns true for 25 of the 100 values;
        // 100 or more always returns true.
        if (_random.Next(0, 100) < humanMistake)
            return true;

        return false;
    }
    private BackgamonLogicBot_BotMove PickByDifficulty(List<BackgamonLogicBot_BotMove> Moves)
    {
        if (Moves.Count == 1)
        { return Moves[0]; }
        if (Moves == null || Moves.Count == 0) return null;

        // Order the list from worst → best
        List<BackgamonLogicBot_BotMove> ordered = Moves.OrderBy(m => m.Score).ToList();

        // Indices of the hard-band boundaries
        int lowerBound = (ordered.Count - 1) / 2;      // floor(midpoint)
        // Example: 5 moves give lowerBound 2 and upperBound 4. Difficulty 50 gives 2 + 2 × 0.5 =
        // 3, and difficulty 0 gives index 2, the median, so no difficulty picks below the middle.
        int upperBound = ordered.Count - 1;         // last move

        // Difficulty 0 → lowerBound ; Difficulty 100 → upperBound
        int finalIndex = (int)Math.Round(
                             lowerBound + (upperBound - lowerBound) * (difficulty / 100.0));

        // Clamp to valid range (defensive)
        finalIndex = Math.Max(0, Math.Min(finalIndex, ordered.Count - 1));

        // Math.Round rounds halves to even by default, so a value of 2.5 becomes index 2.
        return ordered[finalIndex];
    }
    private void SetRangeTo_SetScoreToBotMove_Weights_Scores()
    {
        foreach (var entry in head._setscoretobotmove.Weights.Values.ToList())
        {
            entry.Early = ChangeBy20Percent(entry.Early);
            entry.Mid = ChangeBy20Percent(entry.Mid);
            entry.Late = ChangeBy20Percent(entry.Late);
        }
    }
    private int ChangeBy20Percent(int value)
    {
        // The factor lies in [0.8, 1.2). For example, 30 × 1.1 = 33, and -12 × 0.8 = -9.6, which
        // rounds to -10.
        float randomPercent = 0.8f + (float)(_random.NextDouble() * 0.4);
        return (int)Math.Round(value * randomPercent);
    }
}
