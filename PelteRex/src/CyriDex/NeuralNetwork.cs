/*
 * Evaluates GnuBG's neural networks and reads their weights from a text file. WeightFile.Load
 * parses six networks in sequence, each sized by its own header line, and checks their input and
 * output counts; NeuralNet.Evaluate then runs one forward pass per call, using the Sigmoid lookup
 * for both the hidden and the output layer. The networks must appear in the fixed order checked by
 * Expect, because one shared line index carries each read on from where the previous one stopped.
 */
using System;
using System.IO;
using System.Globalization;

namespace CyriDex
{
    /// <summary>
    /// Logistic sigmoid with GnuBG's 101-entry exp lookup. This is the function
    /// used by all neural network activation units.
    /// </summary>
    internal static class Sigmoid
    {
        public static float Eval(float xin)
        {
            float xout;
            if (xin < 0f)
            {
                // The table is indexed by tenths of the magnitude of xin, so only magnitudes below
                // 10 are looked up; beyond that a fixed value is returned.
                if (xin > -10.0f)
                {
                    float x = -10.0f * xin;
                    int i = (int)x;
                    // Mirror of the positive branch: the result is 1 minus the value for -xin, so
                    // xin = -0.25 gives 1 - 0.438 = 0.562.
                    xout = 1.0f - 1.0f / (1.0f + E[i] * (10 - i + x));
                }
                else
                {
                    xout = 0.9999498f;
                }
            }
            else
            {
                if (xin < 10.0f)
                {
                    float x = 10.0f * xin;
                    int i = (int)x;
                    // E[i] * (10 - i + x) equals E[i] * 10 * (1 + (x - i) / 10), a linear step
                    // from the table point i/10 toward xin, so the result approximates 1 / (1 +
                    // e^xin) and falls as xin grows. xin = 0 gives 1 / (1 + 1) = 0.5; xin = 0.25
                    // gives x = 2.5, i = 2, 0.12214027 * 10.5 = 1.282, result 0.438.
                    xout = 1.0f / (1.0f + E[i] * (10 - i + x));
                }
                else
                {
                    xout = 5.0172162e-05f;
                }
            }
            return xout;
        }

        // exp(i / 10) / 10 for i = 0..99; the last entry repeats.
        private static readonly float[] E = new float[]
        {
            0.1f, 0.11051709f, 0.12214027f, 0.13498588f, 0.14918247f, 0.16487212f,
            0.18221188f, 0.20137528f, 0.22255409f, 0.24596031f, 0.27182817f, 0.3004166f,
            0.3320117f, 0.36692968f, 0.40552f, 0.4481689f, 0.49530324f, 0.54739475f,
            0.60496473f, 0.6685895f, 0.7389056f, 0.816617f, 0.90250134f, 0.9974182f,
            1.1023177f, 1.2182494f, 1.3463738f, 1.4879732f, 1.6444647f, 1.8174145f,
            2.0085537f, 2.2197952f, 2.453253f, 2.711264f, 2.99641f, 3.3115451f,
            3.6598234f, 4.0447307f, 4.4701185f, 4.9402447f, 5.459815f, 6.0340285f,
            6.668633f, 7.3699794f, 8.145087f, 9.001713f, 9.948432f, 10.994718f,
            12.151042f, 13.428978f, 14.841316f, 16.402191f, 18.127224f, 20.033682f,
            22.140642f, 24.469193f, 27.04264f, 29.88674f, 33.029957f, 36.503746f,
            40.34288f, 44.585777f, 49.274902f, 54.45719f, 60.184505f, 66.51416f,
            73.50952f, 81.240585f, 89.78473f, 99.22747f, 109.663315f, 121.19671f,
            133.94307f, 148.03f, 163.59845f, 180.80424f, 199.8196f, 220.8348f,
            244.0602f, 269.72824f, 298.0958f, 329.4468f, 364.09503f, 402.38724f,
            444.70667f, 491.4769f, 543.16595f, 600.2912f, 663.4244f, 733.1973f,
            810.3084f, 895.5293f, 989.7129f, 1093.8019f, 1208.838f, 1335.9727f,
            1476.4781f, 1631.7607f, 1803.3745f, 1993.037f, 1993.037f
        };
    }

    /// <summary>
    /// A fully connected GnuBG network with one hidden layer.
    /// Layer 1 applies the sigmoid after accumulating the weighted inputs;
    /// layer 2 applies the sigmoid to each output.
    /// </summary>
    internal sealed class NeuralNet
    {
        public readonly int Inputs;
        public readonly int Hidden;
        public readonly int Outputs;
        public readonly float BetaHidden;
        public readonly float BetaOutput;
        public readonly float[] HiddenWeight;     // Inputs x Hidden, row = input
        public readonly float[] OutputWeight;     // Hidden x Outputs, row = hidden
        public readonly float[] HiddenThreshold;
        public readonly float[] OutputThreshold;

        /// <summary>
        /// One scratch buffer per instance: every Evaluate call overwrites it, so two evaluations
        /// running at the same time on one net would mix their hidden values.
        /// </summary>
        private readonly float[] _hidden;         // scratch

        public NeuralNet(int inputs, int hidden, int outputs, float betaHidden, float betaOutput)
        {
            Inputs = inputs; Hidden = hidden; Outputs = outputs;
            BetaHidden = betaHidden; BetaOutput = betaOutput;
            HiddenWeight = new float[inputs * hidden];
            OutputWeight = new float[hidden * outputs];
            HiddenThreshold = new float[hidden];
            OutputThreshold = new float[outputs];
            _hidden = new float[hidden];
        }

        /// <summary>Fully connected feed-forward evaluation (EvaluateSigmoid).</summary>
        public void Evaluate(float[] input, float[] output)
        {
            float[] hidden = _hidden;
            // The thresholds seed the sums and act as biases added before the weighted inputs.
            for (int i = 0; i < Hidden; i++) hidden[i] = HiddenThreshold[i];

            int iweight = 0;
            for (int in_ = 0; in_ < Inputs; in_++)
            {
                float inv = input[in_];
                // Many inputs are exactly 0 or 1, so a zero input skips its row of Hidden weights
                // by advancing the index, and a one input adds the row without multiplying; both
                // give the same sums as the general branch.
                if (inv == 0f)
                {
                    iweight += Hidden;
                }
                else if (inv == 1f)
                {
                    for (int i = 0; i < Hidden; i++) hidden[i] += HiddenWeight[iweight++];
                }
                else
                {
                    for (int i = 0; i < Hidden; i++) hidden[i] += HiddenWeight[iweight++] * inv;
                }
            }

            for (int i = 0; i < Hidden; i++)
                hidden[i] = Sigmoid.Eval(-BetaHidden * hidden[i]);

            // The loop reads OutputWeight as consecutive runs of Hidden weights, one run per
            // output, so output i uses entries i * Hidden through i * Hidden + Hidden - 1.
            iweight = 0;
            for (int i = 0; i < Outputs; i++)
            {
                float sum = OutputThreshold[i];
                for (int j = 0; j < Hidden; j++)
                    sum += hidden[j] * OutputWeight[iweight++];
                output[i] = Sigmoid.Eval(-BetaOutput * sum);
            }
        }
    }

    /// <summary>
    /// Parser for GnuBG's ASCII weight format. An optional first line starting
    /// with "GNU" is skipped. Each network starts with one header line
    /// "inputs hidden outputs trained beta_hidden beta_output", followed by
    /// input-to-hidden weights, hidden-to-output weights, then hidden and
    /// output thresholds, one value per line.
    /// </summary>
    internal static class WeightFile
    {
        /// <summary>Returns the six networks in GnuBG order.</summary>
        public static NeuralNet[] Load(string path)
        {
            string[] lines = File.ReadAllLines(path);
            int i = 0;
            // Only the first line is checked for the GNU marker; any other first line is read as
            // the first network header.
            if (lines.Length > 0 && lines[0].StartsWith("GNU", StringComparison.Ordinal)) i = 1;

            NeuralNet[] nets = new NeuralNet[6];
            for (int n = 0; n < 6; n++)
                nets[n] = ReadNet(lines, ref i);

            // Structural contract: NN_CONTACT, NN_RACE, NN_CONTACT_CRASHED,
            // NN_CONTACT_TRAINING, NN_CRASHED_TRAINING, NN_RACE_TRAINING.
            Expect(nets[0], 250, "contact");
            // Expect checks the input and output counts only; each hidden size comes from its
            // header.
            Expect(nets[1], 214, "race");
            Expect(nets[2], 250, "crashed");
            Expect(nets[3], 200, "prune-contact");
            Expect(nets[4], 200, "prune-crashed");
            Expect(nets[5], 200, "prune-race");
            return nets;
        }

        private static void Expect(NeuralNet net, int inputs, string name)
        {
            if (net.Inputs != inputs || net.Outputs != 5)
                throw new InvalidDataException("Unexpected " + name + " network shape " +
                    net.Inputs + "x" + net.Hidden + "x" + net.Outputs + ".");
        }

        /// <summary>
        /// Read a network header and weights.
        /// </summary>
        private static NeuralNet ReadNet(string[] lines, ref int i)
        {
            while (i < lines.Length && lines[i].Trim().Length == 0) i++;
            // Blank lines before a header are skipped; running out of lines here means the file
            // holds fewer than six networks.
            if (i >= lines.Length) throw new InvalidDataException("Weight file ended before a network header.");

            string[] head = lines[i++].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (head.Length < 6) throw new InvalidDataException("Bad network header: " + lines[i - 1]);
            // InvariantCulture keeps '.' as the decimal point whatever the host locale; a
            // non-numeric field makes Parse throw FormatException.
            int inputs = int.Parse(head[0], CultureInfo.InvariantCulture);
            int hidden = int.Parse(head[1], CultureInfo.InvariantCulture);
            int outputs = int.Parse(head[2], CultureInfo.InvariantCulture);
            // head[3] = trained flag; head[4] = beta_hidden; head[5] = beta_output
            float betaH = float.Parse(head[4], CultureInfo.InvariantCulture);
            float betaO = float.Parse(head[5], CultureInfo.InvariantCulture);

            NeuralNet net = new NeuralNet(inputs, hidden, outputs, betaH, betaO);
            // The four blocks must follow in this order and their lengths come from the header:
            // 250 inputs and H hidden units make the first block 250 * H values.
            ReadBlock(lines, ref i, net.HiddenWeight);
            ReadBlock(lines, ref i, net.OutputWeight);
            ReadBlock(lines, ref i, net.HiddenThreshold);
            ReadBlock(lines, ref i, net.OutputThreshold);
            return net;
        }

        private static void ReadBlock(string[] lines, ref int i, float[] dest)
        {
            for (int n = 0; n < dest.Length; n++)
            {
                while (i < lines.Length && lines[i].Trim().Length == 0) i++;
                if (i >= lines.Length) throw new InvalidDataException("Weight file ended early.");
                // Each non-blank line must hold exactly one number; a line carrying two values
                // fails to parse.
                dest[n] = float.Parse(lines[i++].Trim(), CultureInfo.InvariantCulture);
            }
        }
    }
}
