using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// Starts Deployer.exe (002) from bin/ under Mono, as ./start.sh does, on the tests' X display.
    /// </summary>
    public class DeployerProgramTests
    {
        static string WindowNames()
        {
            var list = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true });
            string names = list.StandardOutput.ReadToEnd();
            list.WaitForExit();
            return names;
        }

        [Fact]
        public void TheProgramStartsWithItsMainWindowAndTheGettingStartedWizard()
        {
            string bin = Path.GetDirectoryName(typeof(DeployerProgramTests).Assembly.Location);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "Deployer.exe") + "\"") { UseShellExecute = false, WorkingDirectory = bin };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process deployer = Process.Start(start))
            {
                try
                {
                    string names = "";
                    for (var until = DateTime.Now.AddSeconds(90); DateTime.Now < until && !deployer.HasExited; System.Threading.Thread.Sleep(500))
                    {
                        names = WindowNames();
                        if (names.Contains("\"Getting Started - Deployer\""))
                            break;
                    }
                    Assert.False(deployer.HasExited);
                    Assert.Contains("\"Talnelio Deployer\"", names);
                    Assert.Contains("\"1. Create a new project (choose its source and target)\"", names);
                }
                finally
                {
                    if (!deployer.HasExited)
                        deployer.Kill();
                }
            }
        }
    }
}
