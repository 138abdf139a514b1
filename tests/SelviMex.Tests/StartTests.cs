/*
 * Runs the host program as its own process twice on one new data folder. The first run must print
 * the onboarding page with its WEITER button. The second run, on the same folder, must print the
 * home page with Nachrichten starred as the first of the four tabs.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SelviMex.Tests
{
    /// <summary>
    /// The start as the phone runs it: the host program, twice on one fresh data folder.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void FirstLaunchShowsOnboardingAndTheNextStartTheShell()
        {
            // A new folder, so neither run sees data from other tests.
            var dataFolder = Directory.CreateTempSubdirectory("selvimex-start-").FullName;

            var first = RunHost(dataFolder);
            var second = RunHost(dataFolder);

            Assert.Contains("== OnboardingPage ==", first);
            Assert.Contains("[Button: WEITER]", first);
            Assert.Contains("== HomePage ==", second);
            Assert.Contains("tabs: *Nachrichten* | Favoriten | Suche | Einstellungen", second);
        }

        static string RunHost(string dataFolder)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "SelviMex.Host.dll"))
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // Points the host's data at this folder.
            start.Environment["XDG_DATA_HOME"] = dataFolder;
            // Drops the API address this test process set for itself, so the host does not inherit
            // it.
            start.Environment.Remove("SELVIMEX_API_URL");
            using (var host = Process.Start(start))
            {
                // Reads all output before waiting, so a full output pipe cannot stall the host.
                var output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                // A nonzero exit fails the test even if the output matched.
                Assert.Equal(0, host.ExitCode);
                return output;
            }
        }
    }
}
