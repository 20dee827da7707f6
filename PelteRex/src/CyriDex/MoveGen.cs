/*
 * Enumerates every complete legal play for one dice roll on a two-row board array, where row 1 is
 * the mover and row 0 the opponent, each with 24 points plus a bar at index 24. Generate runs the
 * recursive Walk once per dice order; Walk clones the board and uses IsLegal and Apply for each
 * step, and Save filters finished sequences into a shared State that keeps those using the most
 * dice and then the most pips, with one entry per resulting position.
 */
using System.Collections.Generic;

namespace CyriDex
{
    /// <summary>A complete legal move-sequence available to the side on roll.</summary>
    internal sealed class LegalMove
    {
        /// <summary>Source0,destination0,source1,... TanBoard indices (24=bar, negative=bearoff). Unused slots are -1.</summary>
        public readonly int[] Step = new int[8];
        /// <summary>
        /// Number of checker steps recorded in Step, 1 to 4; Pips is the sum of the dice those
        /// steps used.
        /// </summary>
        public int Count;
        public int Pips;
        /// <summary>
        /// Score and Win stay zero here; GnuBgBot.Choose reads them as the decision's equity and
        /// win probability.
        /// </summary>
        public float Score;
        public float Win;
        /// <summary>Board AFTER the sequence, in the mover's own orientation.</summary>
        public readonly int[][] After;
        public LegalMove(int[] steps, int count, int pips, int[][] after)
        {
            // Pre-filled with -1 so slots past Count read as unused when fewer than four steps are
            // copied from the shared steps buffer.
            for (int i = 0; i < 8; i++) Step[i] = -1;
            for (int i = 0; i < count * 2; i++) Step[i] = steps[i];
            if (count < 4) Step[count * 2] = -1;
            Count = count;
            Pips = pips;
            After = after;
        }
    }

    /// <summary>
    /// Enumerates the legal move sequences in the manner of GnuBG's backgammon.c
    /// (<c>GenerateMovesSub</c> + <c>LegalMove</c>), keeping only the complete
    /// sequences that use the most dice and pips.
    ///
    /// When the dice differ, both orders of the dice are walked.
    /// </summary>
    internal static class MoveGen
    {
        public static List<LegalMove> Generate(int[][] board, int die0, int die1)
        {
            State state = new State();
            int[] steps = new int[8];
            for (int i = 0; i < 8; i++) steps[i] = -1;
            int[] roll = new int[4];
            roll[0] = die0; roll[1] = die1;
            // Only doubles fill slots 2 and 3; a zero there stops Walk after two steps. 4-4 gives
            // {4,4,4,4}, 6-1 gives {6,1,0,0}.
            roll[2] = roll[3] = (die0 == die1 && die1 != 0) ? die0 : 0;

            Walk(state, roll, 0, 23, 0, board, steps);
            if (die0 != die1)
            {
                // The same State is reused, so plays reached by both dice orders are merged by
                // their final board in Save.
                roll[0] = die1; roll[1] = die0; roll[2] = roll[3] = 0;
                Walk(state, roll, 0, 23, 0, board, steps);
            }
            return state.Moves;
        }

        private sealed class State
        {
            public readonly List<LegalMove> Moves = new List<LegalMove>();
            public int MaxMoves;
            public int MaxPips;
        }

        private static bool Walk(State state, int[] roll, int depth, int iPip, int pipSum, int[][] board, int[] steps)
        {
            // Returning true tells the caller that no further die can be played, so the sequence
            // built so far is complete and should be saved.
            if (depth > 3 || roll[depth] == 0) return true;

            if (board[1][24] != 0)
            {
                // Our entry index 24 - die mirrors to opponent index die - 1; two or more opposing
                // checkers there block entry, and the caller saves the partial sequence.
                if (board[0][roll[depth] - 1] >= 2) return true;
                steps[depth * 2] = 24;
                // In TanBoard coordinates the entry point is (24 - die):
                // a 1 enters on 23, a 2 on 22, etc.
                steps[depth * 2 + 1] = 24 - roll[depth];
                int[][] after = Clone(board);
                Apply(after, 24, roll[depth]);
                if (Walk(state, roll, depth + 1, 23, pipSum + roll[depth], after, steps))
                    Save(state, depth + 1, pipSum + roll[depth], steps, after);
                // Only the bar entry is tried at this depth, since no other checker may move while
                // one is on the bar.
                return false;
            }

            bool moved = false;
            for (int i = iPip; i >= 0; i--)
            {
                if (board[1][i] == 0 || !IsLegal(board, i, roll[depth])) continue;
                steps[depth * 2] = i;
                steps[depth * 2 + 1] = i - roll[depth];
                int[][] after = Clone(board);
                Apply(after, i, roll[depth]);
                // For doubles the next step may only start at or below this point, so the same
                // checkers moved in another order are not walked twice; with different dice both
                // orders are walked by Generate instead.
                int nextIPip = roll[0] == roll[1] ? i : 23;
                if (Walk(state, roll, depth + 1, nextIPip, pipSum + roll[depth], after, steps))
                    Save(state, depth + 1, pipSum + roll[depth], steps, after);
                moved = true;
            }
            return !moved;
        }

        private static void Save(State state, int count, int pips, int[] steps, int[][] board)
        {
            // A sequence below either maximum is dropped and one above either resets the list.
            // Example: after a lone 6 (count 1, pips 6), a 6-5 play with count 2 and pips 11
            // clears the list and raises both maxima.
            if (count < state.MaxMoves || pips < state.MaxPips) return;
            if (count > state.MaxMoves || pips > state.MaxPips)
            {
                state.Moves.Clear();
                state.MaxMoves = count;
                state.MaxPips = pips;
            }
            for (int i = 0; i < state.Moves.Count; i++)
            {
                LegalMove previous = state.Moves[i];
                // Plays ending on the same position are kept once, whichever checkers or order
                // reached it.
                if (Same(previous.After, board))
                {
                    if (count > previous.Count || pips > previous.Pips)
                        state.Moves[i] = new LegalMove(steps, count, pips, board);
                    return;
                }
            }
            state.Moves.Add(new LegalMove(steps, count, pips, board));
        }

        public static bool IsLegal(int[][] board, int src, int pips)
        {
            int dest = src - pips;
            if (dest >= 0)
            {
                // The rows are mirrored, so our index d is the opponent's index 23 - d.
                int idx = 23 - dest;
                return board[0][idx] < 2;
            }
            int outfield = 24;
            for (; outfield > 0; outfield--)
                if (board[1][outfield] > 0) break;
            // Bearing off needs the farthest checker, bar included, within indices 0..5, and an
            // overshoot is allowed only from that farthest point. Checkers on 3 and 1 with a 6:
            // moving from 3 is legal, from 1 is not.
            return outfield <= 5 && (src == outfield || dest == -1);
        }

        public static void Apply(int[][] board, int src, int roll)
        {
            // Assumes IsLegal already passed; a single opposing checker on the destination is hit
            // and moved to the opponent's bar slot 24.
            int dest = src - roll;
            board[1][src]--;
            if (dest < 0) return;
            int opponentIndex = 23 - dest;
            if (board[0][opponentIndex] != 0)
            {
                board[1][dest] = 1;
                board[0][opponentIndex] = 0;
                board[0][24]++;
            }
            else
            {
                board[1][dest]++;
            }
        }

        public static int[][] Clone(int[][] board)
        {
            return new int[][] { (int[])board[0].Clone(), (int[])board[1].Clone() };
        }

        /// <summary>
        /// Overwrites the 25 entries of each row in place; both destination rows must already
        /// exist.
        /// </summary>
        public static void Copy(int[][] src, int[][] dst)
        {
            System.Array.Copy(src[0], dst[0], 25);
            System.Array.Copy(src[1], dst[1], 25);
        }

        /// <summary>Perspective swap — pure reference swap, no array copy.</summary>
        public static void Swap(int[][] board)
        {
            int[] t = board[0]; board[0] = board[1]; board[1] = t;
        }

        private static bool Same(int[][] a, int[][] b)
        {
            for (int side = 0; side < 2; side++)
                for (int i = 0; i < 25; i++)
                    if (a[side][i] != b[side][i]) return false;
            return true;
        }
    }
}
