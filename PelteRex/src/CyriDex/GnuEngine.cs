/*
 * Picks a move for a board position by scoring every legal move with neural-net evaluations and
 * optional dice look-ahead. Choose generates moves, ranks them with a static evaluation, trims the
 * list to a few close candidates and rescores those with up to two plies of search. Evaluate,
 * LookAhead and PlayBest recurse over all 21 distinct dice rolls, and each level swaps the board
 * before evaluating and then maps the result back with Invert. The engine reuses two shared input
 * buffers and a result cache across calls, so one instance handles one evaluation at a time, and
 * the cache grows until ClearCache is called.
 */
using System.Collections.Generic;
using System;

namespace CyriDex
{
    internal sealed class GnuEngine
    {
        /// <summary>
        /// The constructor takes these six nets from fixed positions in its array. Static uses the
        /// first three, and PruneEval, which ranks moves when there are many, uses the last three.
        /// </summary>
        private readonly NeuralNet _contact;
        private readonly NeuralNet _race;
        private readonly NeuralNet _crashed;
        private readonly NeuralNet _pruneContact;
        private readonly NeuralNet _pruneCrashed;
        private readonly NeuralNet _pruneRace;
        /// <summary>
        /// Scratch input buffers that every evaluation overwrites. A call must finish reading one
        /// before the next evaluation fills it again.
        /// </summary>
        private readonly float[] _in250 = new float[250];
        private readonly float[] _in214 = new float[214];
        /// <summary>
        /// Maps Key(board, plies) to a five-value result. Entries stay until ClearCache is called.
        /// </summary>
        private readonly Dictionary<string, float[]> _cache = new Dictionary<string, float[]>();

        public GnuEngine(NeuralNet[] nets)
        {
            // The array needs at least six entries, in this order: contact, race, crashed, then
            // the pruning nets for contact, crashed and race.
            _contact = nets[0];
            _race = nets[1];
            _crashed = nets[2];
            _pruneContact = nets[3];
            _pruneCrashed = nets[4];
            _pruneRace = nets[5];
        }

        public void ClearCache()
        {
            _cache.Clear();
        }

        public LegalMove Choose(int[][] board, int die0, int die1, int plies)
        {
            // Clamps the search depth to 0..2. For example, 5 becomes 2 and -1 becomes 0.
            if (plies < 0)
                plies = 0;
            if (plies > 2)
                plies = 2;

            var moves = MoveGen.Generate(board, die0, die1);
            // With no legal move, the caller gets null instead of a move.
            if (moves.Count == 0)
                return null;
            Score(moves, 0);

            if (plies > 0 && moves.Count > 1)
            {
                // Only the top eight moves scoring within 0.16 of the best survive before the
                // costly search, so look-ahead runs on at most eight candidates.
                KeepClose(moves, 8, 0.16f);
                if (moves.Count > 1)
                    Score(moves, plies);
            }

            LegalMove best = moves[0];
            for (int i = 1; i < moves.Count; ++i)
                if (moves[i].Score > best.Score)
                    best = moves[i];
            return best;
        }

        /// <summary>
        /// Writes Score and Win into each move, seen from the mover's side. The position after the
        /// move is swapped and evaluated, and Invert then flips the result back before Utility
        /// turns it into one number.
        /// </summary>
        private void Score(List<LegalMove> moves, int plies)
        {
            for (int i = 0; i < moves.Count; ++i)
            {
                int[][] after = MoveGen.Clone(moves[i].After);
                MoveGen.Swap(after);
                float[] result = Evaluate(after, plies);
                Invert(result);
                moves[i].Score = Utility(result);
                moves[i].Win = result[0];
            }
        }

        /// <summary>
        /// Sorts by Score from highest to lowest, then keeps moves from the top while they stay
        /// within threshold of the best, up to extra of them. For scores 0.5, 0.4, 0.3 and
        /// threshold 0.16, the cut-off is 0.34, so 0.5 and 0.4 stay. The best move always passes
        /// its own test, so at least one move remains.
        /// </summary>
        private void KeepClose(List<LegalMove> moves, int extra, float threshold)
        {
            moves.Sort(delegate(LegalMove a, LegalMove b)
                {
                    if (a.Score > b.Score)
                        return -1;
                    return a.Score < b.Score ? 1 : 0;
                });
            int target = Math.Min(moves.Count, extra);
            int split = 0;
            while (split < target && moves[split].Score >= moves[0].Score - threshold)
                ++split;
            if (split < moves.Count)
                moves.RemoveRange(split, moves.Count - split);
        }

        private float[] Evaluate(int[][] board, int plies)
        {
            string key = Key(board, plies);
            float[] cached;
            // Callers get a copy, so Invert in Score cannot change the stored entry.
            if (_cache.TryGetValue(key, out cached))
                return (float[])cached.Clone();

            // Finished games and depth 0 use the static evaluation. Otherwise the position is
            // searched one roll deeper.
            float[] result = plies <= 0 || Classify(board) == PosClass.Over ? Static(board) : LookAhead(board, plies);
            // The cache stores its own copy, because the returned array may be changed in place by
            // the caller.
            _cache[key] = (float[])result.Clone();
            return result;
        }

        private float[] LookAhead(int[][] board, int plies)
        {
            // Averages over all 36 rolls by visiting the 21 distinct ones. Doubles count once and
            // mixed rolls count twice, for 6 + 15*2 = 36.
            float[] result = new float[5];
            for (int d0 = 1; d0 <= 6; ++d0)
            {
                for (int d1 = 1; d1 <= d0; ++d1)
                {
                    int scale = d0 == d1 ? 1 : 2;
                    int[][] next = MoveGen.Clone(board);
                    // PlayBest changes next in place to the best reply. When that roll has no
                    // legal move, next stays as it was.
                    PlayBest(next, d0, d1);
                    MoveGen.Swap(next);
                    float[] child = Evaluate(next, plies - 1);
                    for (int i = 0; i < 5; ++i)
                        result[i] += scale * child[i];
                }
            }
            for (int i = 0; i < 5; ++i)
                result[i] /= 36.0f;
            // The children were evaluated from the other side, so the averaged result is flipped
            // back to this board's side.
            Invert(result);
            return result;
        }

        /// <summary>
        /// Replaces board in place with the position after the best move for this roll, found with
        /// a depth-0 evaluation.
        /// </summary>
        private void PlayBest(int[][] board, int die0, int die1)
        {
            var moves = MoveGen.Generate(board, die0, die1);
            if (moves.Count == 0)
                return;
            // When there are more than ten moves and all of them lead to the same kind of
            // position, the cheaper pruning nets first cut the list to ten.
            if (moves.Count > 10 && CanPrune(moves))
                moves = Prune(moves);
            Score(moves, 0);
            LegalMove best = moves[0];
            for (int i = 1; i < moves.Count; ++i)
                if (moves[i].Score > best.Score)
                    best = moves[i];
            MoveGen.Copy(best.After, board);
        }

        /// <summary>
        /// Returns true only when every resulting position, after swapping, has the same class and
        /// none of them is Over. An empty list returns false.
        /// </summary>
        private bool CanPrune(List<LegalMove> moves)
        {
            PosClass first = PosClass.Over;
            bool hasFirst = false;
            for (int i = 0; i < moves.Count; ++i)
            {
                int[][] after = MoveGen.Clone(moves[i].After);
                MoveGen.Swap(after);
                PosClass cls = Classify(after);
                if (cls == PosClass.Over)
                    return false;
                if (!hasFirst)
                {
                    first = cls;
                    hasFirst = true;
                }
                else if (cls != first)
                    return false;
            }
            return hasFirst;
        }

        /// <summary>
        /// Overwrites each move's Score with the pruning-net utility, sorts by Score from lowest
        /// up, and returns the first ten.
        /// </summary>
        private List<LegalMove> Prune(List<LegalMove> moves)
        {
            var kept = new List<LegalMove>(moves.Count);
            for (int i = 0; i < moves.Count; ++i)
            {
                int[][] after = MoveGen.Clone(moves[i].After);
                MoveGen.Swap(after);
                float[] ar = PruneEval(after);
                moves[i].Score = Utility(ar);
                kept.Add(moves[i]);
            }
            kept.Sort(delegate(LegalMove a, LegalMove b)
                {
                    if (a.Score < b.Score)
                        return -1;
                    return a.Score > b.Score ? 1 : 0;
                });
            if (kept.Count > 10)
                kept.RemoveRange(10, kept.Count - 10);
            return kept;
        }

        private float[] PruneEval(int[][] board)
        {
            // Only the first 200 inputs are cleared before BaseInputs fills the buffer.
            Array.Clear(_in250, 0, 200);
            FeatureInputs.BaseInputs(board, _in250);
            PosClass cls = Classify(board);
            // Race is the default net. Over never reaches here, because CanPrune rejects it.
            NeuralNet net = _pruneRace;
            if (cls == PosClass.Crashed)
                net = _pruneCrashed;
            else if (cls == PosClass.Contact)
                net = _pruneContact;
            float[] ar = new float[5];
            net.Evaluate(_in250, ar);
            Sanity(board, ar);
            return ar;
        }

        /// <summary>
        /// Finished positions get exact values from EvalOver. Other positions go through the net
        /// for their class, using that net's own input size (214 for race, 250 otherwise), and then
        /// through Sanity.
        /// </summary>
        private float[] Static(int[][] board)
        {
            float[] ar = new float[5];
            PosClass cls = Classify(board);
            if (cls == PosClass.Over)
            {
                EvalOver(board, ar);
                return ar;
            }
            if (cls == PosClass.Race)
            {
                Array.Clear(_in214, 0, _in214.Length);
                FeatureInputs.WriteRace(board, _in214);
                _race.Evaluate(_in214, ar);
            }
            else if (cls == PosClass.Crashed)
            {
                Array.Clear(_in250, 0, _in250.Length);
                FeatureInputs.WriteCrashed(board, _in250);
                _crashed.Evaluate(_in250, ar);
            }
            else
            {
                Array.Clear(_in250, 0, _in250.Length);
                FeatureInputs.WriteContact(board, _in250);
                _contact.Evaluate(_in250, ar);
            }
            Sanity(board, ar);
            return ar;
        }

        /// <summary>
        /// Returns the cached or computed result for board as given, without the swap and Invert
        /// that Score applies.
        /// </summary>
        public float[] EvaluateSide(int[][] board, int plies)
        {
            return Evaluate(board, plies);
        }

        /// <summary>
        /// The key holds 51 characters: the ply digit, then 25 counts for each side, each shifted
        /// by 32 so it can be printed. For example, plies 1 gives '1', and a count of 2 gives the
        /// character with code 34.
        /// </summary>
        private static string Key(int[][] board, int plies)
        {
            char[] key = new char[51];
            key[0] = (char)('0' + plies);
            int k = 1;
            for (int p = 0; p < 2; ++p)
                for (int i = 0; i < 25; ++i)
                    key[k++] = (char)(board[p][i] + 32);
            return new string(key);
        }

        /// <summary>
        /// Folds the five outputs into one expected value: 2*win - 1, plus the gains minus the
        /// losses in the two pairs. With win 0.6, ar[1] 0.2 and ar[3] 0.1, the result is 0.2 + 0.1
        /// = 0.3.
        /// </summary>
        private static float Utility(float[] ar)
        {
            return ar[0] * 2.0f - 1.0f + (ar[1] - ar[3]) + (ar[2] - ar[4]);
        }

        /// <summary>
        /// Switches the result to the other side's view: the win value becomes 1 - win, and the
        /// pairs 1/3 and 2/4 trade places. Applying it twice gives the original values back.
        /// </summary>
        private static void Invert(float[] ar)
        {
            ar[0] = 1.0f - ar[0];
            float swap = ar[1];
            ar[1] = ar[3];
            ar[3] = swap;
            swap = ar[2];
            ar[2] = ar[4];
            ar[4] = swap;
        }

        /// <summary>
        /// Finds the highest occupied index for each side. If either side has no checkers the
        /// position is Over. If the two highest indices sum to 22 or less, for example 10 and 12,
        /// it is Race. Otherwise it is Crashed or Contact, decided by the count checks below.
        /// </summary>
        private static PosClass Classify(int[][] board)
        {
            int top0 = -1;
            int top1 = -1;
            for (int i = 24; i >= 0; --i)
                if (board[0][i] != 0)
                {
                    top0 = i;
                    break;
                }
            for (int i = 24; i >= 0; --i)
                if (board[1][i] != 0)
                {
                    top1 = i;
                    break;
                }
            if (top0 < 0 || top1 < 0)
                return PosClass.Over;
            if (top0 + top1 <= 22)
                return PosClass.Race;

            for (int p = 0; p < 2; ++p)
            {
                int[] b = board[p];
                int total = 0;
                for (int i = 0; i < 25; ++i)
                    total += b[i];
                if (total <= 6)
                    return PosClass.Crashed;
                if (b[0] > 1)
                {
                    if (total <= 6 + b[0])
                        return PosClass.Crashed;
                    if (b[1] > 1 && 1 + total - (b[0] + b[1]) <= 6)
                        return PosClass.Crashed;
                }
                else if (total <= 6 + (b[1] - 1))
                    return PosClass.Crashed;
            }
            return PosClass.Contact;
        }

        /// <summary>
        /// Writes exact outputs for a finished position. An empty side 0 leaves win at 0 and sets
        /// ar[3], plus ar[4] if side 1 has checkers at 18..24, only while side 1 still holds all
        /// 15. An empty side 1 does the mirror case with win 1.
        /// </summary>
        private static void EvalOver(int[][] board, float[] ar)
        {
            int i = 0;
            for (; i < 25; ++i)
                if (board[0][i] != 0)
                    break;
            if (i == 25)
            {
                int cubelessStake = 0;
                for (i = 0; i < 25; ++i)
                    cubelessStake += board[1][i];
                if (cubelessStake == 15)
                {
                    ar[3] = 1.0f;
                    for (i = 18; i < 25; ++i)
                        if (board[1][i] != 0)
                        {
                            ar[4] = 1.0f;
                            break;
                        }
                }
                return;
            }
            for (i = 0; i < 25; ++i)
                if (board[1][i] != 0)
                    break;
            if (i == 25)
            {
                ar[0] = 1.0f;
                int cubelessStake = 0;
                for (i = 0; i < 25; ++i)
                    cubelessStake += board[0][i];
                if (cubelessStake == 15)
                {
                    ar[1] = 1.0f;
                    for (i = 18; i < 25; ++i)
                        if (board[0][i] != 0)
                        {
                            ar[2] = 1.0f;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Clamps win to 0..1, forces some outputs to 0 or 1 from per-side counts, and then keeps
        /// them ordered: ar[1] ≤ win, ar[3] ≤ 1 - win, ar[2] ≤ ar[1], ar[4] ≤ ar[3]. Values under
        /// 0.0001 become 0.
        /// </summary>
        private static void Sanity(int[][] board, float[] ar)
        {
            if (ar[0] < 0.0f)
                ar[0] = 0.0f;
            else if (ar[0] > 1.0f)
                ar[0] = 1.0f;

            int[] totals = new int[2];
            int[] pips = new int[2];
            int[] cubePips = new int[2];
            int[] avg = new int[2];
            int[] midPointLosses = new int[2];
            int[] oneFour = new int[2];
            avg[0] = avg[1] = 1;

            // The side's points are scanned in bands of six. pips ends as the highest occupied
            // index, and cubePips weights each checker by its band, 1 to 5.
            for (int p = 0; p < 2; ++p)
            {
                int sum = 0;
                for (int i = 0; i < 6; ++i)
                    if (board[p][i] != 0)
                    {
                        pips[p] = i;
                        sum += board[p][i];
                    }
                totals[p] = cubePips[p] = sum;

                sum = 0;
                for (int i = 6; i < 12; ++i)
                    if (board[p][i] != 0)
                    {
                        pips[p] = i;
                        sum += board[p][i];
                    }
                totals[p] += sum;
                cubePips[p] += 2 * sum;
                avg[p] += sum;

                sum = 0;
                for (int i = 12; i < 18; ++i)
                    if (board[p][i] != 0)
                    {
                        pips[p] = i;
                        sum += board[p][i];
                    }
                totals[p] += sum;
                cubePips[p] += 3 * sum;
                avg[p] += 2 * sum;

                sum = 0;
                for (int i = 18; i < 24; ++i)
                    if (board[p][i] != 0)
                    {
                        pips[p] = i;
                        sum += board[p][i];
                    }
                totals[p] += sum;
                cubePips[p] += 4 * sum;
                avg[p] += 3 * sum;
                oneFour[p] = sum;

                if (board[p][24] != 0)
                {
                    pips[p] = 24;
                    totals[p] += board[p][24];
                    cubePips[p] += 5 * board[p][24];
                    avg[p] += 4 * board[p][24];
                    oneFour[p] += 2 * board[p][24];
                }
            }

            // When this holds, the midPointLosses values stay 0 and every band-based override
            // below is skipped.
            bool bothInFirstQuadrant = pips[0] + pips[1] >= 24;
            if (!bothInFirstQuadrant)
            {
                midPointLosses[0] = cubePips[0] * 2;
                midPointLosses[1] = cubePips[1] * 2;
                // Kept at least 1 so that the (midPointLosses[1] - 1) thresholds below never go
                // negative.
                if (midPointLosses[1] == 0)
                    midPointLosses[1] = 1;
            }

            if (!bothInFirstQuadrant && cubePips[0] > 4 * (midPointLosses[1] - 1))
                ar[0] = 1.0f;

            // A side with fewer than 15 checkers left cannot take either of its extra outcomes.
            if (totals[0] < 15)
            {
                ar[1] = ar[2] = 0.0f;
            }
            else if (!bothInFirstQuadrant)
            {
                if (cubePips[1] > 8 * avg[0])
                    ar[1] = 0.0f;
                else if (avg[0] > 4 * (midPointLosses[1] - 1))
                    ar[1] = 1.0f;

                if (cubePips[1] > 8 * oneFour[0])
                    ar[2] = 0.0f;
                else if (oneFour[0] > 4 * (midPointLosses[1] - 1))
                    ar[1] = ar[2] = 1.0f;
            }

            if (!bothInFirstQuadrant && cubePips[1] > 4 * midPointLosses[0])
                ar[0] = 0.0f;

            if (totals[1] < 15)
            {
                ar[3] = ar[4] = 0.0f;
            }
            else if (!bothInFirstQuadrant)
            {
                if (cubePips[0] > 8 * avg[1] - 4)
                    ar[3] = 0.0f;
                else if (avg[1] > 4 * midPointLosses[0])
                    ar[3] = 1.0f;

                if (cubePips[0] > 8 * oneFour[1] - 4)
                    ar[4] = 0.0f;
                else if (oneFour[1] > 4 * midPointLosses[0])
                    ar[3] = ar[4] = 1.0f;
            }

            if (ar[1] > ar[0])
                ar[1] = ar[0];
            float nonDouble = 1.0f - ar[0];
            if (ar[3] > nonDouble)
                ar[3] = nonDouble;
            if (ar[2] > ar[1])
                ar[2] = ar[1];
            if (ar[4] > ar[3])
                ar[4] = ar[3];

            for (int i = 1; i < 5; ++i)
                if (ar[i] < 0.0001f)
                    ar[i] = 0.0f;
        }
    }
}
