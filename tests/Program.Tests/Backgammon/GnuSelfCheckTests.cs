using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests.Backgammon
{
    public sealed class GnuSelfCheckTests
    {
        // G3: the self-check program, run as the README says, finds gnubg.weights in its current folder: six nets in
        // GNU's ASCII layout (header "in hidden out trained betaH betaO", then one weight a line), made small here.
        [Fact]
        public void G3_self_check_runs_on_a_weights_file_of_GNUs_layout()
        {
            string dir = Directory.CreateTempSubdirectory("gnubg-").FullName;
            try
            {
                var rnd = new Random(7);
                using (var w = new StreamWriter(Path.Combine(dir, "gnubg.weights")))
                {
                    w.WriteLine("GNU Backgammon 1.0");
                    foreach (int inputs in new[] { 250, 214, 250, 200, 200, 200 })
                    {
                        w.WriteLine(inputs + " 4 5 1 0.1 1");
                        for (int i = 0; i < inputs * 4 + 4 * 5 + 4 + 5; i++) w.WriteLine((rnd.NextDouble() - 0.5).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                var run = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "CyriDexDemo.dll"))
                { WorkingDirectory = dir, RedirectStandardOutput = true, UseShellExecute = false });
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();
                Assert.Equal(0, run.ExitCode);
                Assert.Equal(4, Regex.Matches(output, "clicks are legal").Count);
                Assert.Contains("bar closed 6-5 has move: False", output);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
