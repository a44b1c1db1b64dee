using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DPMT;
using DPMT.Common.Utilities;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.Security;
using Xunit;

namespace Deployer.Tests
{
    public class CoreTests
    {
        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "CoreTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // 018 Log: a line written through Log reaches the log file when the log context flushes.
        [Fact]
        public void Log_WrittenLineIsInTheLogFileAfterFlush()
        {
            string dir = NewTempDir();
            Log.InitializeLog(dir);
            Log.WriteLine(LogLevel.Normal, "CoreTests", "written by {0}", "CoreTests");

            new LogApplicationContext(null).Dispose();

            string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            Assert.Contains(files, f => File.ReadAllText(f).Contains("written by CoreTests"));
        }

        // 018 Log: a line above the configured level is dropped, not queued.
        [Fact]
        public void Log_LineAboveTheLoggingLevelIsNotWritten()
        {
            string dir = NewTempDir();
            Log.InitializeLog(dir);
            LogLevel before = Log.LoggingLevel;
            try
            {
                Log.LoggingLevel = LogLevel.Low;
                Log.WriteLine(LogLevel.Debug, "CoreTests", "debug only line");
                new LogApplicationContext(null).Dispose();
            }
            finally
            {
                Log.LoggingLevel = before;
            }

            string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            Assert.DoesNotContain(files, f => File.ReadAllText(f).Contains("debug only line"));
        }

        // 018 Options: a value set through Options is saved to the user settings and read back
        // after the settings are reloaded from disk.
        [Fact]
        public void Options_MessageBoxAnswerIsSavedAndLoadedBack()
        {
            string key = "CoreTests." + Guid.NewGuid().ToString("N");
            Options.SetMessageBoxResult(key, DialogResult.Yes);

            var settings = (ApplicationSettingsBase)typeof(Options).Assembly.GetType("Talnelio.Common.OptionsFile")
                .GetProperty("Instance").GetValue(null, null);
            settings.Reload();

            Assert.Equal(DialogResult.Yes, Options.GetMessageBoxResult(key));
            Options.ResetMessageBoxResults();
        }

        private class ThrowingCommand : Command
        {
            protected override bool ConcreteExecute()
            {
                throw new InvalidOperationException("failed on purpose");
            }
        }

        // 018 commands: a command that throws reports failure with its exception and is no longer
        // listed as running.
        [Fact]
        public void Command_FailureIsReportedAndTheCommandStopsRunning()
        {
            var cmd = new ThrowingCommand();
            Exception reported = null;
            EventHandler<CommandFailedEventArgs> onFailed = (sender, e) => { if (e.Command == cmd) reported = e.Exception; };
            CommandManager.CommandFailed += onFailed;
            try
            {
                Assert.False(cmd.Execute());
            }
            finally
            {
                CommandManager.CommandFailed -= onFailed;
            }

            Assert.IsType<InvalidOperationException>(reported);
            Assert.DoesNotContain(cmd, CommandManager.RunningCommands);
        }

        // 018 security model: the first entry fixes the kind of list; the other kind is refused.
        [Fact]
        public void Acl_FirstEntryFixesRoleBasedOrMaskBased()
        {
            var acl = new AccessControlList();
            var user = new User("jdoe", "John Doe", "S-1-5-21-1");
            acl.AddEntry(user, new SecurityRole("Reader"));

            Assert.Throws<ArgumentException>(() => acl.AddEntry(new User("asmith", "Ann Smith", "S-1-5-21-2"), 1UL));
            Assert.Equal(1, acl.Count);
        }

        // 018 security model: an entry belongs to one list; another list takes a clone of it.
        [Fact]
        public void Acl_EntryOfOneListJoinsAnotherOnlyAsClone()
        {
            var user = new User("jdoe", "John Doe", "S-1-5-21-1");
            var first = new AccessControlList();
            AccessControlListEntry entry = first.AddEntry(user, 4UL, 2UL);
            var second = new AccessControlList();

            Assert.Throws<ArgumentException>(() => second.AddEntry(entry));
            AccessControlListEntry clone = second.AddCloneOfEntry(entry);

            Assert.Same(second, clone.Parent);
            Assert.Same(first, entry.Parent);
            Assert.True(second.ContainsPermission(user, new SecurityPermission("Write", "Write", 2UL, "", false)));
            Assert.False(second.ContainsPermission(user, new SecurityPermission("Delete", "Delete", 8UL, "", false)));
        }

        // 018 security model: an entry whose allow mask is longer than its deny mask is removed.
        [Fact]
        public void Acl_EntryWithATwoWordAllowMaskIsRemoved()
        {
            var acl = new AccessControlList();
            AccessControlListEntry entry = acl.AddEntry(new User("jdoe", "John Doe", "S-1-5-21-1"), new[] { 1UL, 2UL });

            acl.RemoveEntry(entry);
            Assert.Equal(0, acl.Count);
        }

        // 018 DB helpers: the SQLite boundary runs SQL against a database file (System.Data.SQLite
        // on the system's libsqlite3 under Mono, which has no encryption: no password here).
        [Fact]
        public void SQLiteBoundary_WritesAndReadsRows()
        {
            string file = Path.Combine(NewTempDir(), "core.db");
            using (var db = new SQLiteDbBoundary(new SQLiteConnection("Data Source=" + file + ";Version=3")))
            {
                db.ExecuteNonQuery(db.CreateDataCommand("CREATE TABLE Items (Id INTEGER PRIMARY KEY, Name TEXT)"));
                IDbCommand insert = db.CreateDataCommand("INSERT INTO Items (Name) VALUES (@name)");
                insert.Parameters.Add(db.CreateDataParameter("@name", "first"));
                db.ExecuteNonQuery(insert);

                Assert.Equal(1, db.SelectIdentity());
                var data = new DataSet();
                DataTable table = db.CreateTableUsingDataAdapter(db.CreateDataCommand("SELECT Name FROM Items"), data);
                Assert.Equal("first", table.Rows.Cast<DataRow>().Single()["Name"]);
            }
        }

        // 003 DPMT: an info store keeps its roots; a root is removed by its URL in any letter case,
        // each change is announced, and an unknown URL changes nothing.
        [Fact]
        public void InfoStore_RootsAreAddedAndRemovedByUrl()
        {
            var store = new InfoStoreData("Sites", InfoStoreType.SPS2007, InfoStoreLocation.Target);
            int changes = 0;
            store.InfoStoreModified += (sender, e) => changes++;

            store.AddRoot("Docs", "http://portal/Docs");
            store.RemoveRoot("http://portal/unknown");
            Assert.Single(store.Roots);

            store.RemoveRoot("HTTP://PORTAL/docs");
            Assert.Empty(store.Roots);
            Assert.Equal(2, changes);
        }

        // 018 Utils.GetDomainUrl: a site URL with a port gives its scheme and host without the port.
        [Fact]
        public void GetDomainUrl_DropsTheWholePort()
        {
            Assert.Equal("http://portal", Talnelio.Common.Utils.GetDomainUrl("http://portal:8080/sites/docs"));
        }

        // 018 Utils.ExecuteFile: outside Windows a file given in the program's \\tmp\x form goes to the system's
        // opener (xdg-open, here a script that writes down what it gets) as the path of this machine.
        [Fact]
        public void ExecuteFile_OutsideWindowsHandsTheOpenerTheMachinePath()
        {
            string dir = NewTempDir();
            string file = Path.Combine(dir, "a file.txt");
            File.WriteAllText(file, "open me");
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + dir + "/opened\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(dir, "xdg-open") + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                Talnelio.Common.Utils.ExecuteFile(@"\\" + file.TrimStart('/').Replace('/', '\\'));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            string opened = Path.Combine(dir, "opened");
            for (int i = 0; i < 100 && !File.Exists(opened); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(file, File.ReadAllText(opened).Trim());
        }
    }
}
