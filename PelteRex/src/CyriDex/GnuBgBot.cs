using System;
using System.Collections.Generic;
using System.IO;
#if UNITY_2017_3_OR_NEWER
using UnityEngine;
#endif

namespace CyriDex
{
    /// <summary>
    /// Stockfish-style entry point for the GNU Backgammon bot: load once, then
    /// ask for the best move. OurChecker = the side to move's checkers.
    /// </summary>
    public sealed class GnuBgBot
    {
        private readonly GnuEngine _engine;
        private readonly object _gate = new object();

        /// <summary>Plies read ahead by <see cref="Choose(BackgammonBoard,int,int,Player)"/>. Default 1.</summary>
        public int Plies
        {
            get { return _plies; }
            set { _plies = value < 0 ? 0 : (value > 2 ? 2 : value); }
        }
        private int _plies = 1;

        private GnuBgBot(GnuEngine engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Optional explicit path to gnubg.weights. Set this before the first
        /// Load if your host loads the file from a special location.
        /// </summary>
        public static string WeightsPathOverride { get; set; }

        /// <summary>Load gnubg.weights shipped next to the Cyridex sources.</summary>
        public static GnuBgBot Load()
        {
            return Load(null);
        }

        /// <summary>
        /// Load gnubg.weights from an explicit path. Reuse one instance.
        /// </summary>
        public static GnuBgBot Load(string weightsPath)
        {
            return new GnuBgBot(new GnuEngine(WeightFile.Load(Resolve(weightsPath))));
        }

        /// <summary>
        /// Best legal move for the side to move with the board and the two dice
        /// already rolled, using the instance's <see cref="Plies"/>.
        /// </summary>
        public MoveDecision Choose(BackgammonBoard board, int die1, int die2, Player sideToMove)
        {
            return Choose(board, die1, die2, sideToMove, _plies);
        }

        /// <summary>
        /// Best legal move for <paramref name="sideToMove"/> with its two dice
        /// already rolled, reading ahead <paramref name="plies"/> plies (0 =
        /// 1-ply / static, 1 = 2-ply, 2 = 3-ply). OurChecker = <paramref name="sideToMove"/>'s
        /// checkers; coordinates are the logic "point + 1" convention documented
        /// on <see cref="MoveDecision.Clicks"/>.
        /// </summary>
        public MoveDecision Choose(BackgammonBoard board, int die1, int die2, Player sideToMove, int plies)
        {
            if (board == null) throw new ArgumentNullException("board");
            if (die1 < 1 || die1 > 6 || die2 < 1 || die2 > 6)
                throw new ArgumentOutOfRangeException("dice", "Each die must be from 1 to 6.");
            Validate(board);

            lock (_gate)
            {
                _engine.ClearCache();
                int[][] tan = ToTan(board, sideToMove);
                LegalMove best = _engine.Choose(tan, die1, die2, plies);
                if (best == null) return new MoveDecision(false, 0f, 0f, new CheckerClick[0]);
                CheckerClick[] clicks = ToClicks(best, sideToMove, die1, die2);
                return new MoveDecision(true, best.Score, best.Win, clicks);
            }
        }

        /// <summary>
        /// One die value per position slot are not unique per die when both dice
        /// are equal, so dice are matched to slots by value single-use.
        /// </summary>
        private static CheckerClick[] ToClicks(LegalMove move, Player side, int die1, int die2)
        {
            int dieSlots = die1 == die2 ? 4 : 2;
            int[] dieVals = new int[dieSlots];
            bool[] dieUsed = new bool[dieSlots];
            for (int i = 0; i < dieSlots; i++) dieVals[i] = ((i % 2 == 0) ? die1 : die2);

            CheckerClick[] result = new CheckerClick[move.Count];
            for (int s = 0; s < move.Count; s++)
            {
                int fromG = move.Step[s * 2];
                int toG = move.Step[s * 2 + 1];
                int die = fromG - toG;
                int slot = 0;
                for (int d = 0; d < dieSlots; d++)
                {
                    if (!dieUsed[d] && dieVals[d] == die)
                    {
                        slot = d;
                        dieUsed[d] = true;
                        break;
                    }
                }
                result[s] = ToClick(side, fromG, toG, die, slot);
            }
            return result;
        }

        /// <summary>
        /// Translate a TanBoard step (die value, white-away orientation) into a
        /// game-facing click. TanBoard index i = point i+1 for White; index 24 is
        /// the bar.
        /// </summary>
        private static CheckerClick ToClick(Player side, int fromG, int toG, int die, int slot)
        {
            int from, to;
            if (side == Player.White)
            {
                from = (fromG == 24) ? 0 : fromG + 1;
                to = (toG < 0) ? -1 : toG + 1;
            }
            else
            {
                from = (fromG == 24) ? 0 : 24 - fromG;
                to = (toG < 0) ? -1 : 24 - toG;
            }
            return new CheckerClick(die, slot, from, to);
        }

        /// <summary>
        /// Build the engine's orientation: [0] = opponent, [1] = side to move on
        /// its own 1-24 points (own 1 = our 24), with both bars in slot 24.
        /// </summary>
        private static int[][] ToTan(BackgammonBoard board, Player side)
        {
            int[] our = new int[25];
            int[] opp = new int[25];
            if (side == Player.White)
            {
                for (int i = 1; i <= 24; i++)
                {
                    our[i - 1] = board.White[i];
                    opp[24 - i] = board.Black[i];
                }
                our[24] = board.WhiteBar;
                opp[24] = board.BlackBar;
            }
            else
            {
                for (int i = 1; i <= 24; i++)
                {
                    our[24 - i] = board.Black[i];
                    opp[i - 1] = board.White[i];
                }
                our[24] = board.BlackBar;
                opp[24] = board.WhiteBar;
            }
            return new int[][] { opp, our };
        }

        private static void Validate(BackgammonBoard board)
        {
            if (board.White == null || board.White.Length != 25 ||
                board.Black == null || board.Black.Length != 25)
                throw new ArgumentException("White and Black must be length 25 (index 0 unused, points 1..24).");
            if (board.White[0] != 0 || board.Black[0] != 0)
                throw new ArgumentException("Index 0 is unused. Put checkers on points 1..24.");
            if (board.WhiteBar < 0 || board.BlackBar < 0)
                throw new ArgumentException("Bar counts cannot be negative.");
            int white = board.WhiteBar;
            int black = board.BlackBar;
            for (int point = 1; point <= 24; point++)
            {
                if (board.White[point] < 0 || board.Black[point] < 0)
                    throw new ArgumentException("Checker counts cannot be negative.");
                if (board.White[point] > 0 && board.Black[point] > 0)
                    throw new ArgumentException("Point " + point + " has both colors.");
                white += board.White[point];
                black += board.Black[point];
            }
            if (white > 15 || black > 15)
                throw new ArgumentException("A player cannot have more than 15 checkers on the board and the bar.");
        }

        /// <summary>
        /// Locate gnubg.weights: an explicit or override path first, then
        /// locations around the running process, then Unity project locations.
        /// </summary>
        private static string Resolve(string weightsPath)
        {
            if (string.IsNullOrEmpty(weightsPath)) weightsPath = WeightsPathOverride;
            if (!string.IsNullOrEmpty(weightsPath))
            {
                string full = Path.GetFullPath(weightsPath);
                if (!File.Exists(full)) throw new FileNotFoundException("gnubg.weights was not found.", full);
                return full;
            }

            List<string> candidates = new List<string>();
            AddProcessCandidates(candidates);
            AddUnityCandidates(candidates);

            for (int i = 0; i < candidates.Count; i++)
                if (File.Exists(candidates[i])) return candidates[i];

            throw new FileNotFoundException(
                "gnubg.weights was not found. Server: ensure gnubg.weights is next to the app DLL. Unity Editor: keep it under Assets/**/Cyridex/. Unity Player: copy it to StreamingAssets/gnubg.weights. Or set GnuBgBot.WeightsPathOverride / pass a path to Load.");
        }

        private static void AddProcessCandidates(List<string> candidates)
        {
            AddCandidate(candidates, Path.Combine(AppContext.BaseDirectory, "gnubg.weights"));

            string asmLoc = typeof(GnuBgBot).Assembly.Location;
            if (!string.IsNullOrEmpty(asmLoc))
            {
                string asmDir = Path.GetDirectoryName(asmLoc);
                if (!string.IsNullOrEmpty(asmDir))
                    AddCandidate(candidates, Path.Combine(asmDir, "gnubg.weights"));
            }

            string cwd = Directory.GetCurrentDirectory();
            if (!string.IsNullOrEmpty(cwd))
            {
                AddCandidate(candidates, Path.Combine(cwd, "gnubg.weights"));
                AddAncestors(candidates, cwd);
            }

            AddAncestors(candidates, AppContext.BaseDirectory);
        }

        private static void AddUnityCandidates(List<string> candidates)
        {
#if UNITY_2017_3_OR_NEWER
            try
            {
                string streaming = Application.streamingAssetsPath;
                if (!string.IsNullOrEmpty(streaming))
                    AddCandidate(candidates, Path.Combine(streaming, "gnubg.weights"));

                string dataPath = Application.dataPath;
                if (string.IsNullOrEmpty(dataPath) || !Directory.Exists(dataPath))
                    return;

                string[] selvoro = Directory.GetDirectories(dataPath, "Cyridex", SearchOption.AllDirectories);
                for (int i = 0; i < selvoro.Length; i++)
                    AddCandidate(candidates, Path.Combine(selvoro[i], "gnubg.weights"));

                if (Application.isEditor)
                {
                    string[] hits = Directory.GetFiles(dataPath, "gnubg.weights", SearchOption.AllDirectories);
                    for (int i = 0; i < hits.Length; i++)
                        AddCandidate(candidates, hits[i]);
                }
            }
            catch (Exception)
            {
            }
#endif
        }

        private static void AddCandidate(List<string> candidates, string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                string full = Path.GetFullPath(path);
                if (!candidates.Contains(full)) candidates.Add(full);
            }
            catch (Exception)
            {
            }
        }

        private static void AddAncestors(List<string> candidates, string startDir)
        {
            if (string.IsNullOrEmpty(startDir)) return;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Path.GetFullPath(startDir));
                for (int depth = 0; dir != null && depth < 8; depth++, dir = dir.Parent)
                {
                    AddCandidate(candidates, Path.Combine(dir.FullName, "gnubg.weights"));
                    AddCandidate(candidates, Path.Combine(dir.FullName, "Cyridex", "gnubg.weights"));
                    AddCandidate(candidates, Path.Combine(dir.FullName, "Backgamon", "AIBot", "Cyridex", "gnubg.weights"));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
