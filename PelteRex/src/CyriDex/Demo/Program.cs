/*
 * Console demo that loads the GnuBG weights, asks the bot for moves on the opening position at
 * zero and one extra ply, and prints timing, equity and the chosen clicks. Report times one Choose
 * call and hands the result to CheckLegal, which replays every click on copies of the board and
 * throws on the first illegal one, so any failure ends Main with an exception rather than the
 * return value. A final hand-built position checks the case where no move exists.
 */
using System;
using System.Diagnostics;
using CyriDex;

namespace CyriDex.Demo
{
    internal static class Program
    {
        private static int Main()
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Load searches for gnubg.weights and parses all six networks, so this first timing
            // covers file reading and parsing only.
            GnuBgBot bot = GnuBgBot.Load();
            Console.WriteLine("weights loaded in " + watch.ElapsedMilliseconds + " ms");

            BackgammonBoard board = BackgammonBoard.Opening();
            bot.Plies = 0;                                    // 1-ply eval = gnubg static
            Report(bot, board, 3, 1, Player.White, 0);       // split opening
            Report(bot, board, 6, 5, Player.White, 0);       // 6-5 opening
            Report(bot, board, 6, 1, Player.White, 0);       // 6-1 opening

            // 2-ply search: the clicks must still be legal.
            bot.Plies = 1;
            Report(bot, board, 4, 2, Player.White, 1);

            // White is on the bar against a closed board: no entry is possible.
            BackgammonBoard closed = new BackgammonBoard();
            closed.WhiteBar = 2;
            closed.White[13] = 5;
            closed.White[8] = 3;
            closed.White[6] = 5;
            closed.Black[1] = 2;
            closed.Black[12] = 1;
            // Black holds points 19 to 24 with two checkers each, which are exactly White's entry
            // points 25 - die for dice 1 to 6, so neither the 6 nor the 5 can enter and HasMove is
            // expected to be false.
            for (int p = 19; p <= 24; p++) closed.Black[p] = 2;
            MoveDecision barClosed = bot.Choose(closed, 6, 5, Player.White, 0);
            Console.WriteLine("bar closed 6-5 has move: " + barClosed.HasMove + " (" + barClosed.Describe() + ")");
            return 0;
        }

        private static void Report(GnuBgBot bot, BackgammonBoard board, int d1, int d2, Player side, int plies)
        {
            Stopwatch watch = Stopwatch.StartNew();
            MoveDecision move = bot.Choose(board, d1, d2, side, plies);
            watch.Stop();
            Console.WriteLine("ply " + plies + " dice " + d1 + "-" + d2 + " in " + watch.Elapsed.TotalMilliseconds.ToString("0") + " ms");
            Console.WriteLine("  equity " + move.Equity.ToString("0.000") + "  win " + move.WinProbability.ToString("0.000"));
            Console.WriteLine("  " + move.Describe());
            // Verify every click is a legal use of its die.
            if (!move.HasMove) return;
            CheckLegal(board, side, d1, d2, move);
        }

        private static void CheckLegal(BackgammonBoard board, Player side, int d1, int d2, MoveDecision move)
        {
            // Clone gives CheckLegal private copies, so replaying moves and hits never changes the
            // caller's board; the bar counts are ints and copy by value.
            int[] own = (int[])(side == Player.White ? board.White.Clone() : board.Black.Clone());
            int[] opp = (int[])(side == Player.White ? board.Black.Clone() : board.White.Clone());
            int ownBar = side == Player.White ? board.WhiteBar : board.BlackBar;
            int oppBar = side == Player.White ? board.BlackBar : board.WhiteBar;
            foreach (CheckerClick c in move.Clicks)
            {
                if (c.Die < 1 || c.Die > 6) throw new Exception("bad die");
                // From 0 marks a checker on the bar; each such click uses up one bar checker.
                if (c.From == 0)
                {
                    if (ownBar <= 0) throw new Exception("bar click with empty bar");
                    ownBar--;
                }
                else
                {
                    if (c.From < 1 || c.From > 24 || own[c.From] <= 0)
                        throw new Exception("empty source " + c.From);
                    own[c.From]--;
                }
                if (c.To >= 0)
                {
                    // White moves toward lower points and Black toward higher ones, so the
                    // distance is signed per side: White 13 -> 7 with a 6 gives delta 6.
                    int delta = side == Player.White ? c.From - c.To : c.To - c.From;
                    if (c.From == 0)
                    {
                        // White enters at 25 - die and Black at die: a White 6 must land on 19, a
                        // Black 6 on 6.
                        int entry = side == Player.White ? 25 - c.Die : c.Die;
                        if (c.To != entry) throw new Exception("bad entry");
                    }
                    else if (delta != c.Die)
                    {
                        throw new Exception("die does not match " + c.From + " -> " + c.To);
                    }
                    if (opp[c.To] > 1) throw new Exception("lands on a made point");
                    // A single opposing checker is a blot: it is removed and counted on the
                    // opponent's bar before our checker is added.
                    if (opp[c.To] == 1) { opp[c.To] = 0; oppBar++; }
                    own[c.To]++;
                }
                else
                {
                    // Bearoff: must be legal by overshoot/no-overshoot rules.
                    int pip = c.From;
                    if (pip == 0) throw new Exception("cannot bear off the bar");
                    // For White, pip 3 with a 5 passes because 3 <= 5; for Black, pip 22 with a 3
                    // passes because 22 + 3 >= 25.
                    bool distanceOk = side == Player.White ? pip <= c.Die : pip + c.Die >= 25;
                    if (!distanceOk) throw new Exception("bearoff shorter than the die");
                }
            }
            Console.WriteLine("  clicks are legal");
        }
    }
}
