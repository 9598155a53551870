using System.Diagnostics;
using System.IO;
using Xunit;

namespace DoubleBeds.Tests
{
    public class SelfTestStartTests
    {
        // The self test reads the process's own environment and command line, so it is tried in the start example.
        private static string RunExample(string selfTest, string args)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(DoubleBeds.Examples.Program).Assembly.Location + "\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["DOUBLEBEDS_SELFTEST"] = selfTest;
            using (Process host = Process.Start(start))
            {
                host.StandardInput.WriteLine("quit");
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Self_test_starts_only_with_the_variable_and_savedir()
        {
            string root = Path.Combine(Path.GetTempPath(), "doublebeds-tests", Path.GetRandomFileName());
            string report = Path.Combine(root, "report");
            const string started = "self test: started";

            Assert.Contains(started, RunExample(report, "-savedir " + Path.Combine(root, "saves")));
            Assert.True(Directory.Exists(report));

            string noSaveDir = RunExample(report, "");
            Assert.DoesNotContain(started, noSaveDir);
            Assert.Contains("Self test needs -savedir", noSaveDir);

            Assert.DoesNotContain(started, RunExample("", "-savedir " + Path.Combine(root, "saves")));
        }
    }
}
