/*
 * Runs the example program as a separate dotnet process, with the self-test variables set in its
 * environment. The test then checks the process output and the report file it writes. Three runs
 * cover the three cases: with a report folder and -savedir, the self test starts and ends in a
 * passing report; without -savedir, it prints a notice instead; and with the variable set to "",
 * it does not start.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DoubleBeds.Tests
{
    public class SelfTestStartTests
    {
        // The self test reads the process's own environment and command line, so it is tried in the start example.
        private static string RunExample(string selfTest, string args)
        {
            // The example assembly's path is quoted so a path with spaces stays one argument, and
            // the test's arguments follow it.
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(DoubleBeds.Examples.Program).Assembly.Location + "\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // The selfTest value names the folder where report.txt is expected.
            start.Environment["DOUBLEBEDS_SELFTEST"] = selfTest;
            start.Environment["DOUBLEBEDS_SELFTEST_WORLD"] = "1";
            using (Process host = Process.Start(start))
            {
                // Only the example's own play reads this; the self test runs by itself until it quits the game.
                host.StandardInput.WriteLine("quit");
                // Reading to the end blocks until the process closes its output, then WaitForExit
                // lets the process finish.
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Self_test_runs_to_its_report_only_with_the_variable_and_savedir()
        {
            string root = Path.Combine(Path.GetTempPath(), "doublebeds-tests", Path.GetRandomFileName());
            string report = Path.Combine(root, "report");
            const string started = "self test: started";

            Assert.Contains(started, RunExample(report, "-savedir " + Path.Combine(root, "saves")));
            string[] lines = File.ReadAllLines(Path.Combine(report, "report.txt"));
            // The last report line must be the overall result, starting "RESULT pass ".
            Assert.StartsWith("RESULT pass ", lines.Last());
            Assert.Contains(lines, l => l.StartsWith("PASS eight beds registered"));

            // With no -savedir, the output must lack the start line and carry the -savedir notice.
            string noSaveDir = RunExample(report, "");
            Assert.DoesNotContain(started, noSaveDir);
            Assert.Contains("Self test needs -savedir", noSaveDir);

            Assert.DoesNotContain(started, RunExample("", "-savedir " + Path.Combine(root, "saves")));
        }
    }
}
