using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.Db;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Xunit;

namespace Deployer.Tests
{
    public class FileSystemTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"));

        public FileSystemTests() { Directory.CreateDirectory(Path.Combine(_dir, "Reports")); }
        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void AFolderTreeIsReadIntoTheStoreWithItsItemsAndProperties()
        {
            File.WriteAllText(Path.Combine(_dir, "readme.txt"), "hello");
            File.WriteAllText(Path.Combine(_dir, "Reports", "q1.csv"), "a,b");
            var store = new FileSystemInfoStore();

            var command = new AddFileSystemRootCommand(store, "Docs", _dir, false);
            Assert.True(command.Execute(), command.Exception?.ToString());

            var root = Assert.Single(store.Roots);
            Assert.Equal("Docs", root.Name);
            var names = root.AllDescendants.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "Reports", "q1.csv", "readme.txt" }, names);
            var readme = root.AllDescendants.Single(i => i.Name == "readme.txt");
            var modified = Assert.IsType<DateTime>(readme.Properties[FileSystemInfoStore.ModifiedProperty.Name]);
            Assert.True(Math.Abs((DateTime.UtcNow - modified).TotalHours) < 1);
        }

        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        [Fact]
        public void AFolderGivenInTheRootFormAsTheReadmeGivesItIsReadWithItsFilesAndFolders()
        {
            File.WriteAllText(Path.Combine(_dir, "Reports", "q1.csv"), "a,b");
            Directory.CreateDirectory(Path.Combine(_dir, "Reports", "2024"));
            // A project open, behind the licence gate (the project's base holds the store), as in ScreensTests.
            string file = Path.Combine(_dir, "project.tde");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "Db", "skeleton_Sqlite.tde"), file);
            var project = new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            var store = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            // The folder of this machine as the README gives it in the form (MONO_IOMAP=all maps it).
            string folder = @"\\" + Path.Combine(_dir, "Reports").TrimStart('/').Replace('/', '\\');
            using (var form = new NewFileSystemRootForm(store))
            {
                var timer = new Timer { Interval = 300 };
                int ticks = 0;
                timer.Tick += (sender, e) =>
                {
                    if (ticks++ == 0)
                    {
                        form.Controls.Find("textBoxName", true)[0].Text = "Docs";
                        form.Controls.Find("autoCompleteTextBoxFolder", true)[0].Text = folder;
                        ((Button)form.AcceptButton).PerformClick();
                        return;
                    }
                    // Still open: the form refused the folder; its message and the form are closed.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        open.Close();
                    form.DialogResult = DialogResult.Cancel;
                };
                timer.Start();
                DialogResult pressed = form.ShowDialog();
                timer.Stop();
                Assert.Equal(DialogResult.OK, pressed);
                // What the form's OK then runs (StartAddFileSystemRootCommand), with the path as the form gives it.
                store.InfoStoreType = InfoStoreType.FileSystem;
                var command = new AddFileSystemRootCommand(store, form.RootName, form.RootLocation, false, form.ModificationFilter, form.CreationFilter, form.AccessFilter);
                Assert.True(command.Execute(), command.Exception?.ToString());
            }
            var names = store.Roots.Single().AllDescendants.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal);
            Assert.Equal(new[] { "2024", "q1.csv" }, names);
        }
    }
}
