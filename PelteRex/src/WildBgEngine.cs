/*
 * Picks a backgammon move for the side to roll. It generates every legal play, scores each
 * resulting position with one of two small neural networks read from ONNX data, and returns the
 * chosen steps as the game's own line numbers. Choose turns the white/black arrays into one signed
 * 26-slot array seen from the mover, then into the two-array form MoveGen takes, and back again
 * for each candidate. Each candidate is scored from the opponent's side after the move, so the
 * lowest score is best for the mover. The networks are installed once, by EnsureNets or
 * UseWeights, under Gate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CyriDex;
using UnityEngine;

/// <summary>
/// بازیکن بات: تنها وزن‌های BackGammonBotTrain_wild با همان مقداردهی.
/// Hard → دقیقا بهترین حرکت. Medium/Easy → نمونه‌گیری با دمای کم/زیاد.
/// بدون هیچ منطق جمع‌وجوری/چاشنی/صحنه‌سازی عمدی و بدون حافظه یا نقشه بین دست‌ها.
/// </summary>
public static class WildBgEngine
{
    /// <summary>
    /// Subfolder that Resolve looks for under StreamingAssets and the application base directory,
    /// and that it names in its not-found error.
    /// </summary>
    public const string WeightsFolder = "BackGammonBotTrain_wild";

    /// <summary>
    /// One lock guards both the draws from Roll and the installing of the networks, so a sampling
    /// call and a network load can briefly wait on each other.
    /// </summary>
    static readonly object Gate = new object();
    /// <summary>
    /// System.Random is not thread-safe, so every draw goes through Gate.
    /// </summary>
    static readonly System.Random Roll = new System.Random();
    /// <summary>
    /// Network for positions where the sides can still meet; its first layer must take 202 inputs.
    /// It is null until EnsureNets or UseWeights runs.
    /// </summary>
    static Mlp _contact;
    /// <summary>
    /// Network for pure races; its first layer must take 186 inputs.
    /// </summary>
    static Mlp _race;

    /// <summary>
    /// difficulty صرفا انتخاب حریصانه/نمونه‌گیری است.
    /// </summary>
    public static Play Choose(int[] whitePoints, int whiteBar, int[] blackPoints,
        int blackBar, int die1, int die2, bool whiteToMove,
        BackgamonLogicBot.Difficulty difficulty = BackgamonLogicBot.Difficulty.Hard)
    {
        // Default Play has HasMove false and null step arrays. It is returned for dice outside
        // 1..6 or when the generator yields no move list.
        Play none = new Play();
        if (die1 < 1 || die1 > 6 || die2 < 1 || die2 > 6) return none;

        int[] pips = ToPips(whitePoints, whiteBar, blackPoints, blackBar, whiteToMove);
        List<LegalMove> all = MoveGen.Generate(PipsToGnu(pips), die1, die2);
        if (all == null || all.Count == 0) return none;

        // Networks load only after a legal move exists, so invalid dice never cause a disk read.
        EnsureNets();

        // همه حرکت‌های قانونی را با پایان نوبت، از دید حریف ارزیابی می‌کنیم.
        float[] equity = new float[all.Count];
        float[] win = new float[all.Count];
        int best = 0;
        // bestEq starts at float.MaxValue so the first candidate always becomes best; on ties the
        // earlier index is kept.
        float bestEq = float.MaxValue;
        for (int i = 0; i < all.Count; i++)
        {
            // Each candidate position is rebuilt as a mover-view array and its borne-off counts
            // are derived. Switch then flips it so the opponent is the positive side.
            int[] after = GnuToPips(all[i].After);
            int xOff, oOff;
            Off(after, out xOff, out oOff);
            int[] opponent = Switch(after);
            // The off counts are passed in swapped order because, after Switch, the opponent is
            // the side being scored.
            Evaluate(opponent, oOff, xOff, out equity[i], out win[i]);
            if (equity[i] < bestEq) { bestEq = equity[i]; best = i; }
        }

        // Any difficulty other than Hard goes through PickWithinGap, which may return a slightly
        // weaker move.
        int pick = difficulty == BackgamonLogicBot.Difficulty.Hard
            ? best
            : PickWithinGap(equity, bestEq, difficulty);

        LegalMove chosen = all[pick];
        float chosenWin = win[pick];
        float chosenEq = equity[pick];
        Play play = new Play();
        play.HasMove = chosen.Count > 0;
        play.Equity = -chosenEq; // مقدار مثبت بهتر است
        // win[pick] is the opponent's win chance, so the mover's chance is its complement. For
        // example, 0.35 for the opponent gives 0.65.
        play.Win = 1f - chosenWin;
        play.Die = new int[chosen.Count];
        play.FromLine = new int[chosen.Count];
        play.ToLine = new int[chosen.Count];
        for (int j = 0; j < chosen.Count; j++)
        {
            // Step holds each checker move as a from/to pair in the generator's indexing, where 24
            // is the bar and a negative target means bearing off.
            int fromG = chosen.Step[j * 2];
            int toG = chosen.Step[j * 2 + 1];
            int fromApi, toApi;
            ToApiPoint(fromG, toG, whiteToMove, out fromApi, out toApi);
            // Die is the distance between the two generator indices; entering from the bar (24)
            // onto index 20 gives 4.
            play.Die[j] = fromG - toG;
            play.FromLine[j] = ToGameLine(fromApi, true, whiteToMove);
            play.ToLine[j] = ToGameLine(toApi, false, whiteToMove);
        }
        return play;
    }

    /// <summary>
    /// Medium/Easy: نمونه‌گیری وزندار در پنجره کوچک بالای بهترین حرکت (بدون هیچ اصلاح/چاشنی).
    /// </summary>
    static int PickWithinGap(float[] equity, float bestEquity, BackgamonLogicBot.Difficulty difficulty)
    {
        // A move is eligible only if its equity is within the window above the best, and it is
        // then weighted exp(-diff/temp). For Medium, a move 0.02 worse weighs exp(-1) ≈ 0.37
        // against the best's 1; for easy, a move 0.06 worse weighs the same.
        const float windowMedium = 0.04f;
        const float windowEasy = 0.12f;
        const float tempMedium = 0.02f; // دما (اختلاف برتری حرکت‌ها کوچک است)
        const float tempEasy = 0.06f;
        // Only Difficulty.easy gets the wider window and higher temperature; every other value
        // that reaches here uses the Medium settings.
        float window = difficulty == BackgamonLogicBot.Difficulty.easy ? windowEasy : windowMedium;
        float temp = difficulty == BackgamonLogicBot.Difficulty.easy ? tempEasy : tempMedium;

        double[] w = new double[equity.Length];
        double total = 0;
        for (int i = 0; i < equity.Length; i++)
        {
            float diff = equity[i] - bestEquity;
            if (diff < 0f) diff = 0f;
            // Moves outside the window keep weight 0 and can never be drawn.
            if (diff > window) continue;
            w[i] = Math.Exp(-diff / temp);
            total += w[i];
        }
        if (total <= 0) return 0;

        double r;
        // r is uniform in [0, total). The loop below subtracts weights until r is used up, so move
        // i is picked with probability w[i]/total.
        lock (Gate) { r = Roll.NextDouble() * total; }
        for (int i = 0; i < w.Length; i++)
        {
            r -= w[i];
            if (r <= 0) return i;
        }
        return equity.Length - 1;
    }

    /// <summary>
    /// مختصات backgammonapp: 0 بار، 1..24 نقاط، -1 خروج مهره.
    /// آرایه pips همان شکل wildbg است: ایندکس 25 بار بازیکن نوبت، 1..24 از دید همان بازیکن، 0 بار حریف (منفی).
    /// </summary>
    static int[] ToPips(int[] whitePoints, int whiteBar, int[] blackPoints, int blackBar, bool whiteToMove)
    {
        // The mover's checkers are positive and the opponent's negative in this one array, so a
        // point's sign tells whose checkers it holds.
        int[] pips = new int[26];
        if (whiteToMove)
        {
            for (int p = 0; p < 24; p++)
            {
                int wild = 24 - p;
                pips[wild] += whitePoints[p];
                pips[wild] -= blackPoints[p];
            }
            // Index 25 holds the mover's bar as a positive count, and index 0 holds the opponent's
            // bar as a negative count.
            pips[25] = whiteBar;
            pips[0] = -blackBar;
        }
        else
        {
            for (int p = 0; p < 24; p++)
            {
                int wild = p + 1;
                pips[wild] += blackPoints[p];
                pips[wild] -= whitePoints[p];
            }
            pips[25] = blackBar;
            pips[0] = -whiteBar;
        }
        return pips;
    }

    /// <summary>b[24] بار، b[i] نقطه i+1.<br /> a[24] بار، a[i] نقطه 24-i.</summary>
    static int[][] PipsToGnu(int[] pips)
    {
        // Despite the names, blackGnu (result index 1) holds the mover and whiteGnu (result index
        // 0) holds the opponent. Each is indexed from its own side, so index 0 is that side's
        // 1-point. For example, 2 mover checkers on wild 24 land in blackGnu[23], and an opponent
        // checker on wild 1 lands in whiteGnu[23].
        int[] whiteGnu = new int[25];
        int[] blackGnu = new int[25];
        for (int wild = 1; wild <= 24; wild++)
        {
            if (pips[wild] > 0) blackGnu[wild - 1] = pips[wild];
            else if (pips[wild] < 0) whiteGnu[24 - wild] = -pips[wild];
        }
        blackGnu[24] = pips[25];
        if (pips[0] < 0) whiteGnu[24] = -pips[0];
        return new int[][] { whiteGnu, blackGnu };
    }

    /// <summary>
    /// Inverse of PipsToGnu: mover counts come from gnu[1], opponent counts from gnu[0] read
    /// mirrored, and the bars go back to 25 and 0.
    /// </summary>
    static int[] GnuToPips(int[][] gnu)
    {
        int[] pips = new int[26];
        for (int gnuPoint = 1; gnuPoint <= 24; gnuPoint++)
        {
            int black = gnu[1][gnuPoint - 1];
            int white = gnu[0][24 - gnuPoint];
            pips[gnuPoint] = black - white;
        }
        pips[25] = gnu[1][24];
        pips[0] = -gnu[0][24];
        return pips;
    }

    /// <summary>
    /// Each side's borne-off count is 15 minus its checkers on board or bar; for example, 13
    /// positive checkers leave xOff = 2. Empty points fall into the else branch and add nothing.
    /// </summary>
    static void Off(int[] pips, out int xOff, out int oOff)
    {
        xOff = 15;
        oOff = 15;
        for (int i = 0; i < 26; i++)
        {
            if (pips[i] > 0) xOff -= pips[i];
            else oOff += pips[i];
        }
    }

    /// <summary>
    /// Mirrors the board and flips signs so the other side becomes the positive mover. Index i
    /// moves to 25-i, so the old opponent bar at 0 becomes a positive bar at 25.
    /// </summary>
    static int[] Switch(int[] pips)
    {
        int[] result = new int[26];
        for (int i = 0; i < 26; i++) result[25 - i] = -pips[i];
        return result;
    }

    static void Evaluate(int[] pips, int xOff, int oOff, out float equity, out float win)
    {
        // Once either side has all 15 off the game is decided, and Exact returns the fixed result
        // instead of asking a network.
        if (xOff >= 15 || oOff >= 15)
        {
            Exact(pips, xOff, oOff, out equity, out win);
            return;
        }
        // Contact and race positions use separate networks with different input layouts.
        bool contact = IsContact(pips);
        float[] input = contact ? ContactInputs(pips, xOff, oOff) : RaceInputs(pips, xOff, oOff);
        Mlp net = contact ? _contact : _race;
        float[] o = net.Run(input);
        float win1v1 = o[0];
        float white1v1 = o[1];
        float gammonWhite = o[2];
        float black1v1 = o[3];
        float gammonBlack = o[4];
        float backGammonBlack = o[5];
        // The six softmax outputs become wins minus losses at one, two and three points: o[0],
        // o[1], o[2] count +1, +2, +3 and o[3], o[4], o[5] count -1, -2, -3. For example, [0.5,
        // 0.1, 0, 0.4, 0, 0] gives equity 0.5 - 0.4 + 0.2 = 0.3 and win 0.6.
        equity = win1v1 - black1v1 + 2f * (white1v1 - gammonBlack) + 3f * (gammonWhite - backGammonBlack);
        win = win1v1 + white1v1 + gammonWhite;
    }

    /// <summary>
    /// Scores a finished game on Evaluate's scale. The side with all 15 off wins 1 if the loser has
    /// any checker off, 3 if the loser still has a checker at indices 0..6, and 2 otherwise.
    /// </summary>
    static void Exact(int[] pips, int xOff, int oOff, out float equity, out float win)
    {
        if (xOff >= 15)
        {
            if (oOff > 0) { equity = 1f; win = 1f; return; }
            for (int i = 0; i < 7; i++)
                if (pips[i] < 0) { equity = 3f; win = 1f; return; }
            equity = 2f;
            win = 1f;
            return;
        }
        // The losing case mirrors this: -1 if the positive side has any checker off, -3 if it
        // still has a checker at indices 19..25, else -2.
        if (xOff > 0) { equity = -1f; win = 0f; return; }
        for (int i = 19; i <= 25; i++)
            if (pips[i] > 0) { equity = -3f; win = 0f; return; }
        equity = -2f;
        win = 0f;
    }

    /// <summary>
    /// Contact means the mover's farthest checker (highest positive index) lies beyond the
    /// opponent's nearest (lowest negative index). For example, mover at 13 and opponent nearest at
    /// 12 is contact. With no opponent checkers, nearestWhite stays 99 and the result is race.
    /// </summary>
    static bool IsContact(int[] pips)
    {
        int farthestBlack = -1;
        int nearestWhite = 99;
        for (int i = 0; i < 26; i++)
        {
            if (pips[i] > 0) farthestBlack = i;
            if (pips[i] < 0 && i < nearestWhite) nearestWhite = i;
        }
        return farthestBlack > nearestWhite;
    }

    /// <summary>
    /// 202 = 2 off counts + 25 mover slots (bar 25, then 1..24) + 25 opponent slots (0..24, negated
    /// to positive), each 4 floats wide. WriteTd skips non-positive counts, so each loop encodes
    /// only its own side.
    /// </summary>
    static float[] ContactInputs(int[] pips, int xOff, int oOff)
    {
        float[] input = new float[202];
        input[0] = xOff;
        input[1] = oOff;
        int at = 2;
        at = WriteTd(input, at, pips[25]);
        for (int i = 1; i <= 24; i++) at = WriteTd(input, at, pips[i]);
        for (int i = 0; i <= 24; i++) at = WriteTd(input, at, -pips[i]);
        return input;
    }

    /// <summary>
    /// 186 = 2 + 23 + 23 slots of 4. In a race the mover's farthest checker lies below the
    /// opponent's nearest and neither side is fully off, so the dropped slots (both bars, mover
    /// index 24, opponent index 1) are always empty.
    /// </summary>
    static float[] RaceInputs(int[] pips, int xOff, int oOff)
    {
        float[] input = new float[186];
        input[0] = xOff;
        input[1] = oOff;
        int at = 2;
        for (int i = 1; i <= 23; i++) at = WriteTd(input, at, pips[i]);
        for (int i = 2; i <= 24; i++) at = WriteTd(input, at, -pips[i]);
        return input;
    }

    /// <summary>
    /// Each point takes four floats: one checker sets the first, two set the second, and three or
    /// more set the third with the surplus in the fourth. For example, 5 checkers give [0, 0, 1,
    /// 2], and zero or a negative count leaves all four at 0.
    /// </summary>
    static int WriteTd(float[] input, int at, int count)
    {
        if (count == 1) input[at] = 1f;
        else if (count == 2) input[at + 1] = 1f;
        else if (count >= 3)
        {
            input[at + 2] = 1f;
            input[at + 3] = count - 3;
        }
        return at + 4;
    }

    /// <summary>
    /// Generator index 24 is the bar (API 0) and a negative target is bearing off (API -1). Other
    /// indices become API points 1..24: index+1 for white, mirrored as 24-index for black.
    /// </summary>
    static void ToApiPoint(int fromG, int toG, bool whiteToMove, out int fromApi, out int toApi)
    {
        if (whiteToMove)
        {
            fromApi = fromG == 24 ? 0 : fromG + 1;
            toApi = toG < 0 ? -1 : toG + 1;
        }
        else
        {
            fromApi = fromG == 24 ? 0 : 24 - fromG;
            toApi = toG < 0 ? -1 : 24 - toG;
        }
    }

    static int ToGameLine(int gnuPoint, bool isSource, bool whiteToMove)
    {
        if (isSource && gnuPoint == 0) return whiteToMove ? -1 : 24;
        if (!isSource && gnuPoint < 0) return whiteToMove ? 24 : -1;
        return 24 - gnuPoint;
    }

    /// <summary>
    /// True once both networks are installed, by either EnsureNets or UseWeights.
    /// </summary>
    public static bool IsReady
    {
        get { return _contact != null && _race != null; }
    }

    /// <summary>
    /// همان وزن‌های ONNX به صورت بایت، برای کلاینت WebGL/AOT بدون خواندن فایل.
    /// </summary>
    public static void UseWeights(byte[] contact, byte[] race)
    {
        // Both networks are parsed before the lock, so a parse error throws and leaves any earlier
        // networks in place. Only when both succeed are they assigned together.
        if (contact == null || contact.Length == 0 || race == null || race.Length == 0) throw new ArgumentException("بایت\u200Cهای شبکه wildbg خالی است.");
        // The labels appear only in error messages; 202 and 186 are checked against the first
        // layer's input width.
        Mlp c = Mlp.Load(contact, "contact.onnx", 202);
        Mlp r = Mlp.Load(race, "race.onnx", 186);
        lock (Gate)
        {
            _contact = c;
            _race = r;
        }
    }

    static void EnsureNets()
    {
        // Checked once without the lock for the loaded case, and again inside it so two first
        // callers don't both load. If race fails after contact loaded, _race stays null and the
        // next call reloads both.
        if (_contact != null && _race != null) return;
        lock (Gate)
        {
            if (_contact != null && _race != null) return;
            _contact = Mlp.Load(Resolve("contact.onnx"), 202);
            _race = Mlp.Load(Resolve("race.onnx"), 186);
        }
    }

    static string Resolve(string fileName)
    {
        List<string> candidates = new List<string>();
        try
        {
            // streamingAssetsPath is skipped when it contains "://", since a URL can't be opened
            // with File.Exists. Any exception from reading it is ignored, so the base-directory
            // paths are still tried.
            string sa = Application.streamingAssetsPath;
            if (!string.IsNullOrEmpty(sa) && sa.IndexOf("://", StringComparison.Ordinal) < 0)
                candidates.Add(Path.Combine(sa, WeightsFolder, fileName));
        }
        catch (Exception) { }

        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        candidates.Add(Path.Combine(baseDir, WeightsFolder, fileName));
        candidates.Add(Path.Combine(baseDir, fileName));
        // Candidates are tried in order and the first existing file wins; if none exists,
        // FileNotFoundException reports the folder-relative name.
        for (int i = 0; i < candidates.Count; i++)
            if (File.Exists(candidates[i])) return candidates[i];
        throw new FileNotFoundException(
            "شبکه wildbg پیدا نشد. کلاینت: StreamingAssets/BackGammonBotTrain_wild. سرور: کنار برنامه.",
            Path.Combine(WeightsFolder, fileName));
    }

    /// <summary>
    /// Activation applied after a Gemm layer; None passes the sum through unchanged.
    /// </summary>
    enum ActKind
    {
        None,
        Tanh,
        Relu,
        HardSigmoid,
    }

    /// <summary>
    /// One fully connected layer: W is row-major Out×In with row o starting at o*In, and B has Out
    /// entries. Alpha and Beta scale the product and bias as in ONNX Gemm; HardAlpha and HardBeta
    /// apply only to HardSigmoid.
    /// </summary>
    sealed class Layer
    {
        public float[] W;
        public float[] B;
        public int In;
        public int Out;
        public ActKind Act;
        public float Alpha = 1f;
        public float Beta = 1f;
        public float HardAlpha = 1f / 6f;
        public float HardBeta = 0.5f;
    }

    sealed class Mlp
    {
        readonly Layer[] _layers;

        Mlp(Layer[] layers) { _layers = layers; }

        public static Mlp Load(string path, int expectedInputs)
        {
            return Load(File.ReadAllBytes(path), path, expectedInputs);
        }

        /// <summary>
        /// Each Gemm node, in file order, becomes a layer, and its activation comes from the node
        /// directly after it; any other op is skipped. transB=1 is required so the weight tensor is
        /// shaped [out, in] and Run can read it row by row.
        /// </summary>
        public static Mlp Load(byte[] data, string label, int expectedInputs)
        {
            OnnxGraph graph = OnnxGraph.Read(data, label);
            List<Layer> layers = new List<Layer>();
            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                OnnxNode n = graph.Nodes[i];
                if (n.Op != "Gemm") continue;
                if (n.Inputs.Count < 3)
                    throw new InvalidDataException("Gemm شبکه wildbg وزن یا بایاس ندارد: " + label);
                if (n.TransB != 1)
                    throw new InvalidDataException("Gemm شبکه wildbg باید transB=1 باشد: " + label);
                OnnxTensor weightTensor = graph.Tensor(n.Inputs[1]);
                OnnxTensor biasTensor = graph.Tensor(n.Inputs[2]);
                if (weightTensor.Dims.Count != 2)
                    throw new InvalidDataException("شکل وزن wildbg نامشخص است: " + n.Inputs[1]);
                int outCount = (int)weightTensor.Dims[0];
                int inCount = (int)weightTensor.Dims[1];
                if (weightTensor.Values.Length != outCount * inCount ||
                    biasTensor.Values.Length != outCount)
                    throw new InvalidDataException("اندازه وزن wildbg با شکلش یکی نیست: " + n.Inputs[1]);
                Layer layer = new Layer();
                layer.W = weightTensor.Values;
                layer.B = biasTensor.Values;
                layer.In = inCount;
                layer.Out = outCount;
                layer.Alpha = n.Alpha;
                layer.Beta = n.Beta;
                if (i + 1 < graph.Nodes.Count)
                {
                    string next = graph.Nodes[i + 1].Op;
                    if (next == "Tanh") layer.Act = ActKind.Tanh;
                    else if (next == "Relu") layer.Act = ActKind.Relu;
                    else if (next == "HardSigmoid")
                    {
                        layer.Act = ActKind.HardSigmoid;
                        layer.HardAlpha = graph.Nodes[i + 1].Alpha;
                        layer.HardBeta = graph.Nodes[i + 1].Beta;
                    }
                }
                layers.Add(layer);
            }
            // The chain must start at expectedInputs and end at 6 outputs, which Evaluate reads as
            // o[0]..o[5], and each layer's input width must match the previous layer's output.
            if (layers.Count == 0 || layers[0].In != expectedInputs || layers[layers.Count - 1].Out != 6)
                throw new InvalidDataException("ورودی یا خروجی شبکه wildbg با تخته یکی نیست: " + label);
            for (int i = 1; i < layers.Count; i++)
                if (layers[i].In != layers[i - 1].Out)
                    throw new InvalidDataException("لایه\u200Cهای wildbg به هم وصل نیستند: " + label);
            return new Mlp(layers.ToArray());
        }

        public float[] Run(float[] input)
        {
            float[] current = input;
            for (int layerIndex = 0; layerIndex < _layers.Length; layerIndex++)
            {
                Layer layer = _layers[layerIndex];
                float[] next = new float[layer.Out];
                for (int o = 0; o < layer.Out; o++)
                {
                    // Each output is Beta*B[o] + Alpha*Σ current[j]*W[o*In+j], then the layer's
                    // activation.
                    float sum = layer.Beta * layer.B[o];
                    int wAt = o * layer.In;
                    for (int j = 0; j < layer.In; j++)
                        sum += layer.Alpha * current[j] * layer.W[wAt + j];
                    next[o] = Activate(layer, sum);
                }
                current = next;
            }
            // The final values go through softmax, shifted by their maximum so Math.Exp cannot
            // overflow, and the outputs then sum to 1. For example, six equal values each become
            // 1/6.
            float maxValue = float.MinValue;
            for (int i = 0; i < current.Length; i++)
                if (current[i] > maxValue) maxValue = current[i];
            float sumExp = 0f;
            for (int i = 0; i < current.Length; i++)
            {
                current[i] = (float)Math.Exp(current[i] - maxValue);
                sumExp += current[i];
            }
            if (sumExp > 0f)
                for (int i = 0; i < current.Length; i++) current[i] /= sumExp;
            return current;
        }

        static float Activate(Layer layer, float sum)
        {
            if (layer.Act == ActKind.Tanh) return (float)Math.Tanh(sum);
            if (layer.Act == ActKind.Relu) return sum > 0f ? sum : 0f;
            if (layer.Act == ActKind.HardSigmoid)
            {
                // HardSigmoid is clamp(HardAlpha*sum + HardBeta, 0, 1); with the ONNX defaults 0.2
                // and 0.5, a sum of 1 gives 0.7.
                float value = layer.HardAlpha * sum + layer.HardBeta;
                if (value < 0f) return 0f;
                if (value > 1f) return 1f;
                return value;
            }
            return sum;
        }
    }

    /// <summary>
    /// Values is filled only from the tensor's raw data field, so a tensor stored another way keeps
    /// null Values and Tensor() rejects it.
    /// </summary>
    sealed class OnnxTensor
    {
        public float[] Values;
        public List<long> Dims = new List<long>();
    }

    /// <summary>
    /// Alpha and Beta default to 1 to match Gemm's defaults, and ReadNode replaces them with
    /// HardSigmoid's defaults when that op lacks them. TransB stays 0 unless its attribute is
    /// present.
    /// </summary>
    sealed class OnnxNode
    {
        public string Op = "";
        public List<string> Inputs = new List<string>();
        public float Alpha = 1f;
        public float Beta = 1f;
        public int TransB;
    }

    /// <summary>
    /// Minimal protobuf reader for the ONNX fields used here: the model's graph (7), its nodes (1)
    /// and initializers (5), node inputs (1), op type (4) and attributes (5), and tensor dims (1),
    /// name (8) and raw data (9).
    /// </summary>
    sealed class OnnxGraph
    {
        readonly Dictionary<string, OnnxTensor> _tensors = new Dictionary<string, OnnxTensor>();
        public List<OnnxNode> Nodes = new List<OnnxNode>();

        public OnnxTensor Tensor(string name)
        {
            OnnxTensor t;
            if (!_tensors.TryGetValue(name, out t) || t.Values == null)
                throw new InvalidDataException("وزن wildbg پیدا نشد: " + name);
            return t;
        }

        public static OnnxGraph Read(string path)
        {
            return Read(File.ReadAllBytes(path), path);
        }

        /// <summary>
        /// Scans top-level fields and parses every graph field, stopping at a wire type it cannot
        /// skip; a result with no nodes or no tensors is rejected.
        /// </summary>
        public static OnnxGraph Read(byte[] data, string label)
        {
            OnnxGraph graph = new OnnxGraph();
            int i = 0;
            while (i < data.Length)
            {
                int field, start, stop;
                if (!Slice(data, ref i, out field, out start, out stop)) break;
                if (field == 7) graph.ReadGraph(data, start, stop);
            }
            if (graph.Nodes.Count == 0 || graph._tensors.Count == 0)
                throw new InvalidDataException("فایل شبکه wildbg خوانده نشد: " + label);
            return graph;
        }

        void ReadGraph(byte[] b, int i, int end)
        {
            while (i < end)
            {
                int field, start, stop;
                if (!Slice(b, ref i, out field, out start, out stop)) break;
                if (field == 1) Nodes.Add(ReadNode(b, start, stop));
                else if (field == 5) ReadTensor(b, start, stop);
            }
        }

        static OnnxNode ReadNode(byte[] b, int i, int end)
        {
            OnnxNode node = new OnnxNode();
            // مقدار پیش‌فرض ONNX در صورت نبود attribute همین است؛ ولی
            // اگر alpha/beta صراحتا آمده باشد مقدار داده شده استفاده می‌شود.
            bool sawAlpha = false;
            bool sawBeta = false;
            while (i < end)
            {
                ulong key = Var(b, ref i);
                int field = (int)(key >> 3);
                int wire = (int)(key & 7);
                // Wire types 0, 5 and 1 are varint, 4-byte and 8-byte values that are skipped
                // here. Only length-delimited fields (2) carry the strings and attributes kept,
                // and any other wire type ends the node.
                if (wire == 0) { Var(b, ref i); continue; }
                if (wire == 5) { i += 4; continue; }
                if (wire == 1) { i += 8; continue; }
                if (wire != 2) break;
                int len = (int)Var(b, ref i);
                if (field == 1) node.Inputs.Add(Encoding.UTF8.GetString(b, i, len));
                else if (field == 4) node.Op = Encoding.UTF8.GetString(b, i, len);
                else if (field == 5) ReadAttribute(b, i, i + len, node, ref sawAlpha, ref sawBeta);
                i += len;
            }
            if (node.Op == "HardSigmoid")
            {
                if (!sawAlpha) node.Alpha = 0.2f;
                if (!sawBeta) node.Beta = 0.5f;
            }
            return node;
        }

        /// <summary>
        /// Collects the attribute's name (field 1), float (field 2) and int (field 3), then applies
        /// only alpha, beta or transB. Any other name, or a missing value of the matching type,
        /// changes nothing.
        /// </summary>
        static void ReadAttribute(byte[] b, int i, int end, OnnxNode node, ref bool sawAlpha, ref bool sawBeta)
        {
            string name = "";
            float floatValue = 0f;
            int intValue = 0;
            bool hasFloat = false;
            bool hasInt = false;
            while (i < end)
            {
                ulong key = Var(b, ref i);
                int field = (int)(key >> 3);
                int wire = (int)(key & 7);
                if (wire == 0)
                {
                    int value = (int)Var(b, ref i);
                    if (field == 3) { intValue = value; hasInt = true; }
                    continue;
                }
                if (wire == 5)
                {
                    float value = BitConverter.ToSingle(b, i);
                    if (field == 2) { floatValue = value; hasFloat = true; }
                    i += 4;
                    continue;
                }
                if (wire == 1) { i += 8; continue; }
                if (wire != 2) break;
                int len = (int)Var(b, ref i);
                if (field == 1) name = Encoding.UTF8.GetString(b, i, len);
                i += len;
            }
            if (name == "alpha" && hasFloat) { node.Alpha = floatValue; sawAlpha = true; }
            else if (name == "beta" && hasFloat) { node.Beta = floatValue; sawBeta = true; }
            else if (name == "transB" && hasInt) node.TransB = intValue;
        }

        void ReadTensor(byte[] b, int i, int end)
        {
            OnnxTensor t = new OnnxTensor();
            string name = null;
            while (i < end)
            {
                ulong key = Var(b, ref i);
                int field = (int)(key >> 3);
                int wire = (int)(key & 7);
                if (wire == 0)
                {
                    ulong value = Var(b, ref i);
                    // Unpacked dims arrive as one varint per field.
                    if (field == 1) t.Dims.Add((long)value);
                    continue;
                }
                if (wire == 5) { i += 4; continue; }
                if (wire == 1) { i += 8; continue; }
                if (wire != 2) break;
                int len = (int)Var(b, ref i);
                // Dims can arrive packed as a length-delimited block; this reads them as varint
                // values.
                if (field == 1)
                {
                    int j = i;
                    while (j < i + len && j < b.Length) t.Dims.Add((long)Var(b, ref j));
                }
                else if (field == 8) name = Encoding.UTF8.GetString(b, i, len);
                else if (field == 9 && len % 4 == 0) t.Values = Floats(b, i, len / 4);
                i += len;
            }
            // Tensors without a name are dropped, and a later tensor with the same name replaces
            // the earlier one.
            if (name != null) _tensors[name] = t;
        }

        static float[] Floats(byte[] b, int at, int count)
        {
            float[] values = new float[count];
            for (int i = 0; i < count; i++) values[i] = BitConverter.ToSingle(b, at + i * 4);
            return values;
        }

        /// <summary>
        /// Reads one field key. For a length-delimited field it returns the payload range [start,
        /// stop) and moves i past it; for other wire types it skips the value and leaves start =
        /// stop = 0. It returns false at end of data or on a wire type it cannot skip.
        /// </summary>
        static bool Slice(byte[] b, ref int i, out int field, out int start, out int stop)
        {
            field = 0;
            start = 0;
            stop = 0;
            if (i >= b.Length) return false;
            ulong key = Var(b, ref i);
            field = (int)(key >> 3);
            int wire = (int)(key & 7);
            if (wire == 0) { Var(b, ref i); return true; }
            if (wire == 5) { i += 4; return true; }
            if (wire == 1) { i += 8; return true; }
            if (wire != 2) return false;
            int len = (int)Var(b, ref i);
            start = i;
            stop = i + len;
            i = stop;
            return true;
        }

        /// <summary>
        /// Decodes a base-128 varint: seven bits per byte, lowest group first, continuing while the
        /// top bit is set. For example, bytes 0xAC 0x02 give 44 + 2*128 = 300. Running off the end
        /// returns the bits read so far.
        /// </summary>
        static ulong Var(byte[] b, ref int i)
        {
            ulong v = 0;
            int s = 0;
            while (i < b.Length)
            {
                byte c = b[i++];
                v |= (ulong)(c & 0x7F) << s;
                if ((c & 0x80) == 0) return v;
                s += 7;
            }
            return v;
        }
    }

    /// <summary>
    /// Result of Choose. Die, FromLine and ToLine are parallel, one entry per checker step, with
    /// lines as given by ToGameLine. Equity and Win are from the mover's side, higher being better.
    /// </summary>
    public struct Play
    {
        public bool HasMove;
        public float Equity;
        public float Win;
        public int[] Die;
        public int[] FromLine;
        public int[] ToLine;
    }
}
