using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Talnelio.Common.Db;
using Talnelio.DE2.BusinessLogic;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// Deployer.exe (002) started from bin/ under Mono, as ./start.sh does, on the tests' X display: without
    /// arguments it opens its windows; with command-line arguments TzDE2App.Main shows the usage in a message box
    /// (read from the window list), or commits a saved project without a window.
    /// </summary>
    public class DeployerCommandLineTests : IDisposable
    {
        private static readonly string Bin = Path.GetDirectoryName(typeof(DeployerCommandLineTests).Assembly.Location);
        // A folder whose name has capitals, as a user's may: the paths given on the command line keep their case.
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "CmdLine-" + Guid.NewGuid().ToString("N"));

        public DeployerCommandLineTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static Process Start(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Deployer.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, WorkingDirectory = Bin };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        // The names of the windows on the display once one of them has the given name (a message box stays
        // until closed), or those at the end of the wait.
        private static string WindowsOnceShown(string name, params string[] args)
        {
            using (Process deployer = Start(args))
            {
                try
                {
                    string names = "";
                    for (var until = DateTime.Now.AddSeconds(90); DateTime.Now < until && !deployer.HasExited && !names.Contains(name); System.Threading.Thread.Sleep(500))
                    {
                        var list = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true });
                        names = list.StandardOutput.ReadToEnd();
                        list.WaitForExit();
                    }
                    Assert.False(deployer.HasExited);
                    return names;
                }
                finally
                {
                    if (!deployer.HasExited)
                        deployer.Kill();
                }
            }
        }

        private static string UsageWindow(params string[] args) => WindowsOnceShown("USAGE: Deployer.exe", args);

        // A saved project (the program's own empty project database) holding, as a project made under a licence
        // does, a file-system folder store as its source.
        private string SavedProject()
        {
            var file = Path.Combine(_dir, "project.tde");
            File.Copy(Path.Combine(Bin, "Db", "skeleton_Sqlite.tde"), file);
            var db = DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite);
            using (var insert = db.CreateDataCommand("INSERT INTO InfoStores (Location, StoreType) VALUES ('Source', @storeType)"))
            {
                insert.Parameters.Add(db.CreateDataParameter("@storeType", "FileSystemInfoStore"));
                insert.ExecuteNonQuery();
            }
            db.CloseConnection();
            return file;
        }

        [Fact]
        public void WithoutArgumentsTheMainWindowAndTheGettingStartedWizardOpen()
        {
            string names = WindowsOnceShown("\"Getting Started - Deployer\"");
            Assert.Contains("\"Talnelio Deployer\"", names);
            Assert.Contains("\"1. Create a new project (choose its source and target)\"", names);
        }

        [Fact]
        public void HelpShowsTheUsage()
        {
            string names = UsageWindow("/help");
            Assert.Contains("USAGE: Deployer.exe [/commit <DeployerProjectFile> [/nogui|/minigui]", names);
            Assert.Contains("\"OK\"", names);
        }

        [Fact]
        public void TwoProjectFilesShowTheUsageWithItsMessage()
        {
            string first = Path.Combine(_dir, "first.tde"), second = Path.Combine(_dir, "second.tde");
            File.WriteAllText(first, "");
            File.WriteAllText(second, "");
            Assert.Contains("\"Two project files have been supplied.\n\nUSAGE: Deployer.exe", UsageWindow("/commit", first, second).Replace("\r", ""));
        }

        [Fact]
        public void NoGuiWithMiniGuiShowsTheUsageWithItsMessage()
        {
            Assert.Contains("\"Please supply only one [/nogui|/minigui] command.\n\nUSAGE: Deployer.exe", UsageWindow("/commit", "/nogui", "/minigui").Replace("\r", ""));
        }

        [Fact]
        public void CommitWithoutGuiOfASavedProjectIsRefusedWithoutALicence()
        {
            string project = SavedProject();
            using (Process deployer = Start("/commit", project, "/nogui"))
            {
                bool exited = deployer.WaitForExit(120000);
                if (!exited)
                    deployer.Kill();
                Assert.True(exited);
            }
            // Without a window the refusal is written to the project's log (an HTML page beside the project).
            Assert.Contains("License restrictions do not allow to open a project\nwith 'File System' as a source.", ProjectLog().Replace("\r", ""));
        }

        // The mail switches the usage names, each with its value, go with the commit: it runs as without them.
        [Fact]
        public void CommitWithoutGuiWithTheMailSwitchesRunsTheCommit()
        {
            string project = SavedProject();
            using (Process deployer = Start("/commit", project, "/nogui", "/SMTP", "mail.example.com", "/From", "deployer@example.com", "/To", "admin@example.com", "/PORT", "25", "/SSL"))
            {
                bool exited = deployer.WaitForExit(120000);
                if (!exited)
                    deployer.Kill();
                Assert.True(exited);
            }
            Assert.Contains("License restrictions do not allow to open a project", ProjectLog());
        }

        // The project's logs (HTML pages in Log beside the project), which the open command starts.
        private string ProjectLog()
        {
            string log = Path.Combine(_dir, "Log");
            return Directory.Exists(log) ? System.Net.WebUtility.HtmlDecode(string.Concat(Directory.GetFiles(log).Select(File.ReadAllText))) : "";
        }

        [Fact]
        public void OpenProjectOpensTheSavedProjectAtItsPathAndIsRefusedWithoutALicence()
        {
            string project = SavedProject();
            using (Process deployer = Start("/openproject", project))
            {
                try
                {
                    string log = "";
                    for (var until = DateTime.Now.AddSeconds(90); DateTime.Now < until && !log.Contains("License restrictions"); System.Threading.Thread.Sleep(500))
                        log = ProjectLog();
                    Assert.Contains("License restrictions do not allow to open a project", log);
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
