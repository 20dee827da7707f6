using System;

namespace CyriDex
{
    /// <summary>
    /// GnuBG's net inputs for a TanBoard ([0] = opponent, [1] = side to move, 25 slots, slot 24 the
    /// bar). Base (200, the prune nets): per side and point 4 units, "1", "2", "3 or more" and
    /// (n-3)/2 (on the bar "1+", "2+"). Race (214): per side 23 points x 4, 14 men-off units and
    /// crossovers/10. Contact and crashed (250): base plus 25 features per side.
    /// </summary>
    internal static class FeatureInputs
    {
        // Offsets of the 25 features of one side after the base inputs.
        private const int BreakContact = 3, BackChequer = 4, BackAnchor = 5, ForwardAnchor = 6, PipLoss = 7, P1 = 8, P2 = 9,
            BackEscapes = 10, AContain = 11, AContain2 = 12, Contain = 13, Contain2 = 14, Mobility = 15, Moment2 = 16,
            Enter = 17, Enter2 = 18, Timing = 19, Backbone = 20, BackG = 21, BackG1 = 22, FreePip = 23, BackREscapes = 24, More = 25;

        /// <summary>
        /// For each set of made points ahead (bit k = the point k+1 pips away), the rolls out of 36
        /// that get past them; Escapes1 counts only rolls reaching beyond the nearest made point.
        /// </summary>
        private static readonly int[] Escapes0 = new int[0x1000], Escapes1 = new int[0x1000];

        static FeatureInputs()
        {
            for (int i = 0; i < 0x1000; i++)
            {
                int low = 0;
                while (low < 12 && (i & (1 << low)) == 0) low++;
                for (int n0 = 0; n0 <= 5; n0++)
                    for (int n1 = 0; n1 <= n0; n1++)
                        if ((i & (1 << (n0 + n1 + 1))) == 0 && !((i & (1 << n0)) != 0 && (i & (1 << n1)) != 0))
                        {
                            Escapes0[i] += n0 == n1 ? 1 : 2;
                            if (n0 + n1 + 1 > low) Escapes1[i] += n0 == n1 ? 1 : 2;
                        }
            }
        }

        private static float F(bool b) => b ? 1f : 0f;

        private static void Point(float[] into, int k, int nc, bool bar)
        {
            into[k] = F(bar ? nc >= 1 : nc == 1);
            into[k + 1] = F(bar ? nc >= 2 : nc == 2);
            into[k + 2] = F(nc >= 3);
            into[k + 3] = nc > 3 ? (nc - 3) / 2f : 0f;
        }

        public static void BaseInputs(int[][] board, float[] into)
        {
            for (int side = 0; side < 2; side++)
                for (int i = 0; i < 25; i++)
                    Point(into, side * 100 + i * 4, board[side][i], i == 24);
        }

        public static void WriteRace(int[][] board, float[] into)
        {
            for (int side = 0; side < 2; side++)
            {
                int[] b = board[side];
                int o = side * 107, off = 15, cross = 0;
                for (int i = 0; i < 25; i++)
                {
                    off -= b[i];
                    if (i < 23) Point(into, o + i * 4, b[i], false);
                    if (i < 24) cross += b[i] * (i / 6);
                }
                for (int k = 0; k < 14; k++)
                    into[o + 92 + k] = F(off > k);
                into[o + 106] = cross / 10f;
            }
        }

        public static void WriteContact(int[][] board, float[] into) => Write(board, into, false);

        public static void WriteCrashed(int[][] board, float[] into) => Write(board, into, true);

        /// <summary>
        /// The first block describes side 1 and the second side 0. The contact net was trained with
        /// the men-off units of the other side in each block (in thirds); the crashed net with the
        /// block's own side (in fifths).
        /// </summary>
        private static void Write(int[][] board, float[] into, bool crashed)
        {
            BaseInputs(board, into);
            for (int h = 0; h < 2; h++)
            {
                int side = 1 - h, o = 200 + h * More;
                MenOff(board[crashed ? side : h], into, o, crashed ? 5 : 3);
                Half(board[side], board[1 - side], into, o);
            }
        }

        private static void MenOff(int[] b, float[] into, int o, int u)
        {
            int m = 15;
            for (int i = 0; i < 25; i++) m -= b[i];
            into[o] = Math.Min(m, u) / (float)u;
            into[o + 1] = Math.Max(0, Math.Min(m - u, u)) / (float)u;
            into[o + 2] = Math.Max(0, m - 2 * u) / (float)u;
        }

        /// <summary>
        /// Rolls that get a checker n pips from home (24 = the bar) past the made points of board.
        /// </summary>
        private static int Escapes(int[] board, int n, int[] table)
        {
            int af = 0;
            for (int i = 0; i < Math.Min(n, 12); i++)
                if (board[24 + i - n] >= 2) af |= 1 << i;
            return table[af];
        }

        /// <summary>
        /// The ways a roll hits from d0 and d1 (d0 &gt;= d1), nearest first: {distance, all
        /// intermediate points needed (1) or either one (0), intermediate distances...}.
        /// </summary>
        private static int[][] Shots(int d0, int d1)
        {
            if (d0 != d1)
                return new[] { new[] { d1, 1 }, new[] { d0, 1 }, new[] { d0 + d1, 0, d1, d0 } };
            var shots = new int[4][];
            for (int k = 1; k <= 4; k++)
            {
                shots[k - 1] = new int[k + 1];
                shots[k - 1][0] = k * d0;
                shots[k - 1][1] = 1;
                for (int x = 1; x < k; x++) shots[k - 1][x + 1] = x * d0;
            }
            return shots;
        }

        /// <summary>
        /// Bit j set when our checker on j can hit an opponent blot with this shot (the blot at most
        /// on the opponent's point maxBlot; a checker of a two-checker home point does not hit).
        /// </summary>
        private static int Hitters(int[] b, int[] opp, int[] shot, int maxBlot)
        {
            int mask = 0;
            for (int j = 0; j < 25; j++)
            {
                int i = shot[0] + 23 - j;
                if (i < 0 || i > maxBlot || opp[i] != 1 || b[j] == 0 || (j < 6 && b[j] == 2)) continue;
                int blocked = 0;
                for (int x = 2; x < shot.Length; x++)
                    if (opp[i - shot[x]] > 1) blocked++;
                if (shot[1] == 1 ? blocked == 0 : blocked < 2) mask |= 1 << j;
            }
            return mask;
        }

        /// <summary>
        /// The 25 features of side b against opp, written from into[o].
        /// </summary>
        private static void Half(int[] b, int[] opp, float[] f, int o)
        {
            int i, j, k, n;
            int oppBack = 24;
            while (oppBack >= 0 && opp[oppBack] == 0) oppBack--;
            oppBack = 23 - oppBack;

            for (n = 0, i = oppBack + 1; i < 25; i++) n += (i + 1 - oppBack) * b[i];
            f[o + BreakContact] = n / (15 + 152f);
            for (n = 0, i = 0; i < oppBack; i++) n += (i + 1) * b[i];
            f[o + FreePip] = n / 100f;

            int t = 24 * b[24], no = b[24];
            for (i = 23; i >= 12 && i > oppBack; i--)
                if (b[i] != 0 && b[i] != 2)
                {
                    n = b[i] > 2 ? b[i] - 2 : 1;
                    no += n;
                    t += i * n;
                }
            for (; i >= 6; i--)
            {
                no += b[i];
                t += i * b[i];
            }
            for (i = 5; i >= 0; i--)
                if (b[i] > 2)
                {
                    t += i * (b[i] - 2);
                    no += b[i] - 2;
                }
                else if (b[i] < 2 && no >= 2 - b[i])
                {
                    t -= i * (2 - b[i]);
                    no -= 2 - b[i];
                }
            f[o + Timing] = Math.Max(t, 0) / 100f;

            int back = 24;
            while (back >= 0 && b[back] == 0) back--;
            f[o + BackChequer] = back / 24f;
            i = back == 24 ? 23 : back;
            while (i >= 0 && b[i] < 2) i--;
            f[o + BackAnchor] = i / 24f;
            n = 0;
            for (j = 18; j <= i && n == 0; j++) if (b[j] >= 2) n = 24 - j;
            for (j = 17; j >= 12 && n == 0; j--) if (b[j] >= 2) n = 24 - j;
            f[o + ForwardAnchor] = n == 0 ? 2f : n / 6f;

            // Shots: for each of the 21 rolls (non-doubles count twice), whether it hits one or two
            // checkers and the most pips the opponent loses.
            int homePoints = 0;
            for (i = 0; i < 6; i++) if (b[i] != 0) homePoints++;
            int n1 = 0, n2 = 0, pipLoss = 0;
            for (int d0 = 1; d0 <= 6; d0++)
                for (int d1 = 1; d1 <= d0; d1++)
                {
                    int hit = 0, pips = 0, last = -1;
                    foreach (int[] shot in Shots(d0, d1))
                    {
                        int mask = Hitters(b, opp, shot, homePoints > 2 ? 23 : 21);
                        if (mask == 0) continue;
                        if (shot.Length == 2)
                        {
                            for (k = 23; k > 0; k--)
                                if ((mask & (1 << k)) != 0)
                                {
                                    // The most advanced blot; a second hit needs another checker there.
                                    if (last != k || b[k] > 1) hit++;
                                    last = k;
                                    pips = Math.Max(pips, k - shot[0] + 1);
                                    if (d0 == d1 && (mask & ~(1 << k)) != 0) hit++;
                                    break;
                                }
                        }
                        else
                        {
                            if (hit == 0) hit = 1;
                            for (k = 23; k >= 0 && (mask & (1 << k)) == 0; k--) { }
                            pips = Math.Max(pips, k - shot[0] + 1);
                            for (int x = 2; x < shot.Length && k >= 0; x++)
                                if (opp[23 - k + shot[x]] == 1)
                                {
                                    hit++;
                                    break;
                                }
                        }
                    }
                    int w = d0 == d1 ? 1 : 2;
                    if (hit > 0)
                    {
                        n1 += w;
                        if (hit > 1) n2 += w;
                        pipLoss += w * pips;
                    }
                }
            f[o + PipLoss] = pipLoss / (12f * 36f);
            f[o + P1] = n1 / 36f;
            f[o + P2] = n2 / 36f;

            f[o + BackEscapes] = Escapes(b, 23 - oppBack, Escapes0) / 36f;
            f[o + BackREscapes] = Escapes(b, 23 - oppBack, Escapes1) / 36f;
            for (n = 36, i = 15; i < 24 - oppBack; i++) n = Math.Min(n, Escapes(b, i, Escapes0));
            f[o + AContain] = (36 - n) / 36f;
            f[o + AContain2] = f[o + AContain] * f[o + AContain];
            if (oppBack < 0)
            {
                // The opponent is on the bar: the 24 point is not counted again.
                i = 15;
                n = 36;
            }
            for (; i < 24; i++) n = Math.Min(n, Escapes(b, i, Escapes0));
            f[o + Contain] = (36 - n) / 36f;
            f[o + Contain2] = f[o + Contain] * f[o + Contain];

            for (n = 0, i = 6; i < 25; i++) n += (i - 5) * b[i] * Escapes(opp, i, Escapes0);
            f[o + Mobility] = n / 3600f;

            // One-sided second moment of the checkers behind their mean.
            int count = 0;
            for (n = 0, i = 0; i < 25; i++)
            {
                count += b[i];
                n += i * b[i];
            }
            if (count > 0) n = (n + count - 1) / count;
            for (count = 0, k = 0, i = n + 1; i < 25; i++)
            {
                count += b[i];
                k += b[i] * (i - n) * (i - n);
            }
            if (count > 0) k = (k + count - 1) / count;
            f[o + Moment2] = k / 400f;

            int loss = 0;
            bool two = b[24] > 1;
            for (i = 0; i < 6 && b[24] > 0; i++)
                if (opp[i] > 1)
                {
                    loss += 4 * (i + 1);
                    for (j = i + 1; j < 6; j++) loss += opp[j] > 1 ? 2 * (i + j + 2) : two ? 2 * (i + 1) : 0;
                }
                else if (two)
                    for (j = i + 1; j < 6; j++) if (opp[j] > 1) loss += 2 * (j + 1);
            f[o + Enter] = loss / (36f * (49f / 6f));
            for (n = 0, i = 0; i < 6; i++) if (opp[i] > 1) n++;
            f[o + Enter2] = (36 - (n - 6) * (n - 6)) / 36f;

            int anchor = -1, weight = 0, total = 0;
            for (i = 23; i > 0; i--)
                if (b[i] >= 2)
                {
                    if (anchor == -1)
                    {
                        anchor = i;
                        continue;
                    }
                    int d = anchor - i;
                    weight += (d <= 6 ? 11 : d <= 11 ? 13 - d : 0) * b[anchor];
                    total += b[anchor];
                }
            f[o + Backbone] = total > 0 ? 1 - weight / (total * 11f) : 0f;

            int anchors = 0;
            for (i = 18, total = 0; i < 25; i++)
            {
                total += b[i];
                if (i < 24 && b[i] > 1) anchors++;
            }
            f[o + BackG] = anchors > 1 ? (total - 3) / 4f : 0f;
            f[o + BackG1] = anchors == 1 ? total / 8f : 0f;
        }
    }
}
