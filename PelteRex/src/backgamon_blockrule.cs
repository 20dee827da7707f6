using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// For the die about to be played, finds the moves that would leave fewer of the
/// remaining dice playable than the best possible move, and deactivates their lines.
/// `remaining` is the multiset of unspent dice, including the current one.
/// </summary>
public static class backgamon_blockrule
{
    // source index used for "move out through the bar with a captured checker"
    public const int Bar = -1;

    // =====================================================================
    // 1. Board snapshot  (pure data, never touches UI)
    // =====================================================================
    private class Board
    {
        /// <summary>
        /// Checkers per point, indexed 0 to 23.
        /// </summary>
        public int[] cnt = new int[24];
        /// <summary>
        /// Owner per point: 0 or 1, or -1 when empty; CanLand and Apply depend on -1 meaning empty.
        /// </summary>
        public int[] own = new int[24];
        public bool[] locked = new bool[24];   // top checker is a Killer
        public int[] bar = new int[2];         // captured checkers per player
        public int[] off = new int[2];         // borne-off checkers per player

        public Board Clone()
        {
            var b = new Board();
            Array.Copy(cnt, b.cnt, 24);
            Array.Copy(own, b.own, 24);
            Array.Copy(locked, b.locked, 24);
            b.bar[0] = bar[0];
            b.bar[1] = bar[1];
            b.off[0] = off[0];
            b.off[1] = off[1];
            return b;
        }
    }

    private static Board Snapshot()
    {
        backgamon_manager head = backgamon_manager.head;
        var b = new Board();
        for (int i = 0; i < 24; i++)
        {
            backgamon_line L = head.lines[i];
            b.cnt[i] = L.nuts.Count;
            // An empty point always becomes "none" whatever its line_Mode, so the empty value must
            // equal -1.
            b.own[i] = (b.cnt[i] == 0) ? (int)backgamon_manager.Nutmode.none : (int)L.line_Mode;
            b.locked[i] = (b.cnt[i] > 0 && L.nuts[L.nuts.Count - 1].Killer);
        }
        // Die_lines = captured pile (bar), Win_lines = borne-off goal
        for (int p = 0; p < 2; p++)
        {
            b.bar[p] = head.Die_lines[p].nuts.Count;
            b.off[p] = head.Win_lines[p].nuts.Count;
        }
        return b;
    }

    // =====================================================================
    // 2. Move generation
    // =====================================================================
    private struct Move
    {
        public int from;   // 0..23, or Bar (-1)
        public int to;     // 0..23, or <0 / >23 = bear off
    }

    // can player p legally LAND a checker here? (empty, own, or a blot to hit)
    private static bool CanLand(Board b, int p, int idx)
    {
        // A point with exactly one checker can be landed on whoever owns it.
        return b.own[idx] == -1
            || b.own[idx] == p
            || b.cnt[idx] == 1;
    }

    // has player p got the right to bear off? (nothing on the bar, nothing outside home)
    private static bool AllHome(Board b, int p)
    {
        if (b.bar[p] > 0) return false;
        for (int i = 0; i < 24; i++)
        {
            if (b.own[i] != p) continue;
            // Player 0's home is 18 to 23 and player 1's is 0 to 5, matching the two directions of
            // travel.
            bool inHome = (p == 0) ? (i >= 18) : (i <= 5);
            if (!inHome) return false;
        }
        return true;
    }

    // all legal single-die moves for player p on the current board
    private static List<Move> GenMoves(Board b, int p, int dice)
    {
        var moves = new List<Move>();
        int dir = (p == 0) ? 1 : -1;   // player 0 moves toward 23

        // --- re-entry from the bar first ---
        if (b.bar[p] > 0)
        {
            // Entry point for a die value: player 0 enters at dice - 1 (a 3 lands on 2), player 1
            // at 24 - dice (a 3 lands on 21).
            int e = (p == 0) ? (dice - 1) : (24 - dice);
            if (CanLand(b, p, e))
                moves.Add(new Move { from = Bar, to = e });
            // With a checker on the bar no other move is generated, even when entry is blocked.
            return moves;
        }

        bool home = AllHome(b, p);

        for (int i = 0; i < 24; i++)
        {
            if (b.own[i] != p) continue;

            int t = i + dir * dice;

            if (t >= 0 && t < 24)
            {
                // a point whose top checker is a Killer can't move onto its own player's point
                if (b.locked[i] && b.own[t] == p) continue;
                if (CanLand(b, p, t))
                    moves.Add(new Move { from = i, to = t });
            }
            else
            {
                // off the board: bear off when home, or overshoot from the highest occupied point
                if (!home) continue;
                // Exact bear-off is one step past the end: 24 for player 0, -1 for player 1.
                bool exactly = (p == 0 && t == 24) || (p == 1 && t == -1);
                if (!exactly)
                {
                    // overshoot only legal if no checker occupies a higher point
                    bool higher = false;
                    if (p == 0)
                    {
                        // For player 0, points from 18 up to below i lie farther from the exit; a
                        // checker there forbids bearing off with a bigger die.
                        for (int j = 18; j < i; j++) if (b.own[j] == 0) { higher = true; break; }
                    }
                    else
                    {
                        for (int j = 5; j > i; j--) if (b.own[j] == 1) { higher = true; break; }
                    }
                    if (higher) continue;
                }
                moves.Add(new Move { from = i, to = t });
            }
        }
        return moves;
    }

    // apply one move to a board and return the resulting board
    private static Board Apply(Board src, int p, Move m)
    {
        Board nb = src.Clone();

        // lift from source
        if (m.from == Bar)
        {
            nb.bar[p]--;
        }
        else
        {
            nb.cnt[m.from]--;
            // Emptied points must return to -1 or later calls treat them as still owned.
            if (nb.cnt[m.from] == 0) nb.own[m.from] = -1;
        }

        // land at target
        if (m.to < 0 || m.to > 23)
        {
            nb.off[p]++;                     // borne off
            return nb;
        }

        if (nb.own[m.to] != -1 && nb.own[m.to] != p)
        {
            // hit -- the victim goes to the bar
            nb.bar[1 - p]++;
            // A hit clears the whole point; CanLand lets only single checkers be hit, so this
            // moves one checker.
            nb.cnt[m.to] = 0;
        }
        nb.own[m.to] = p;
        nb.cnt[m.to]++;
        return nb;
    }

    // Exhaustive check: given dice still to be played, what is the largest number
    // of them this player can actually play out?
    // Each distinct die value is explored only once per level.
    private static int MaxPlayable(Board b, int p, List<int> dice)
    {
        if (dice.Count == 0) return 0;

        int best = 0;
        var tried = new HashSet<int>();
        for (int k = 0; k < dice.Count; k++)
        {
            int d = dice[k];
            // Each distinct value is tried once per level: with 4,4,4 only one branch is searched,
            // not three.
            if (!tried.Add(d)) continue;            // same die value explores identically

            List<Move> gen = GenMoves(b, p, d);
            if (gen.Count == 0) continue;

            var rest = new List<int>(dice);
            rest.RemoveAt(k);
            foreach (Move m in gen)
            {
                int sub = 1 + MaxPlayable(Apply(b, p, m), p, rest);
                if (sub > best) best = sub;
                // Stops early once every die is used, which keeps doubles from searching every
                // ordering.
                if (best == dice.Count) return best; // can't do better
            }
        }
        return best;
    }

    // =====================================================================
    // 3. Public API
    // =====================================================================

    /// <summary>One blocked move: which checker, and with which die value.</summary>
    public struct DisabledMove
    {
        public int From;   // 0..23, or backgamon_blockrule.Bar (-1)
        public int Dice;   // the die value this exact move costs (1..6)
        public override string ToString() => From + " / dice " + Dice;
    }

    /// <summary>
    /// Moves with this die value after which fewer of the remaining dice can be
    /// played than after the best move. Returns an empty list when the value is not
    /// in <paramref name="remaining"/> or fewer than two moves exist.
    /// </summary>
    public static List<DisabledMove> GetDisabledMoves(int dice, IList<int> remaining)
    {
        var result = new List<DisabledMove>();
        int p = backgamon_manager.head.turn;

        // snapshot so the search never mutates the live board
        Board b = Snapshot();

        // dice still in hand after spending this one
        var others = new List<int>(remaining);
        // Removes only one copy, so with doubles 5,5,5,5 the other three stay in hand.
        if (!others.Remove(dice)) return result;   // value not actually in hand

        // all single-die moves for this value from the current snapshot
        List<Move> gen = GenMoves(b, p, dice);
        // With no moves or a single move there is nothing to rank, so nothing is disabled.
        if (gen.Count < 2) return result;          // 0 = nothing legal, 1 = nothing to compare

        var best = new int[gen.Count];             // per move: dice that can still be played
        int overall = 0;

        for (int i = 0; i < gen.Count; i++)
        {
            Board nb = Apply(b, p, gen[i]);        // Apply() clones -- live board untouched
            // Score counts this die too: if a move leaves one of two remaining dice playable, the
            // score is 2.
            best[i] = 1 + MaxPlayable(nb, p, others);
            if (best[i] > overall) overall = best[i];
        }

        // Disable every move that misses the best score.
        for (int i = 0; i < gen.Count; i++)
        {
            // Only moves below the best score are blocked; ties stay allowed.
            if (best[i] < overall)
                result.Add(new DisabledMove { From = gen[i].from, Dice = dice });
        }
        return result;
    }

    /// <summary>True if this exact move (checker + die) is one the optimal play forbids.</summary>
    public static bool IsMoveDisabled(int from, int dice, IList<int> remaining)
    {
        var list = GetDisabledMoves(dice, remaining);
        for (int i = 0; i < list.Count; i++)
            if (list[i].From == from) return true;
        return false;
    }

    /// <summary>
    /// Deactivates the lines whose moves with this die are disabled.
    /// </summary>
    public static void FilterActiveLines(int dice, IList<int> remaining)
    {
        backgamon_manager head = backgamon_manager.head;
        var disabled = GetDisabledMoves(dice, remaining);
        for (int i = 0; i < disabled.Count; i++)
        {
            // Bar moves grey out the current player's captured pile rather than a board point.
            if (disabled[i].From == Bar)
                head.Die_lines[head.turn].ActiveLine(false, false);
            else
                head.lines[disabled[i].From].ActiveLine(false, false);
        }
    }
}
