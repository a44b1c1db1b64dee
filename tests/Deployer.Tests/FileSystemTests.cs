using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Talnelio.Common.Db;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.GUI;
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

        // A project open, behind the licence gate, as above, with the File System root Docs (the folder Reports), its
        // store's panel shown on the form.
        private InfoStorePanel ShowDocs(Form form, out FileSystemInfoStore store)
        {
            string file = Path.Combine(_dir, "project.tde");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "Db", "skeleton_Sqlite.tde"), file);
            var project = new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            store = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            Assert.True(new AddFileSystemRootCommand(store, "Docs", Path.Combine(_dir, "Reports"), false).Execute());
            var manager = store.CreateVisualManager();
            manager.ToolTip = new ToolTip();
            var panel = manager.CreatePanel();
            panel.Dock = DockStyle.Fill;
            form.Controls.Add(panel);
            form.Show();
            return panel;
        }

        [Fact]
        public void AClickOnTheSelectedRowOfTheSourceGridSelectsItWithoutAnError()
        {
            File.WriteAllText(Path.Combine(_dir, "Reports", "readme.txt"), "hello");
            var errors = new List<Exception>();
            System.Threading.ThreadExceptionEventHandler onError = (sender, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            using (var form = new Form { Size = new Size(800, 400) })
            {
                var panel = ShowDocs(form, out var store);
                var grid = panel.Grid;
                grid.Composite = (CompositeInfoItem)store.Roots.Single();
                Application.DoEvents();
                ListViewItem row = grid.Items.Cast<ListViewItem>().Single(i => i.Text == "readme.txt");
                row.Selected = true;
                // A user's click on the row, as the X server hands it to Mono's list view: the pointer on the row, button
                // down and up queued together.
                var items = (Control)typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
                Cursor.Position = grid.PointToScreen(new Point(row.Bounds.X + 5, row.Bounds.Y + row.Bounds.Height / 2));
                Point at = items.PointToClient(Cursor.Position);
                Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
                Type msg = xplatUI.Assembly.GetType("System.Windows.Forms.Msg");
                MethodInfo post = xplatUI.GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
                foreach (int message in new[] { 0x201, 0x202 })  // WM_LBUTTONDOWN, WM_LBUTTONUP
                    post.Invoke(null, new object[] { items.Handle, Enum.ToObject(msg, message), (IntPtr)(message == 0x201 ? 1 : 0), (IntPtr)((at.Y << 16) | at.X) });
                Application.DoEvents();
                Application.ThreadException -= onError;
                Assert.Empty(errors);
                Assert.Equal(new[] { row }, grid.SelectedItems.Cast<ListViewItem>());
            }
        }

        [Fact]
        public void RenameOfARootInTheTreeStartsWithTheFocusInItsEditBox()
        {
            using (var form = new Form { Size = new Size(800, 400) })
            {
                var panel = ShowDocs(form, out var store);
                panel.TreeView.ActualRefreshItems();
                panel.TreeView.Focus();
                // What Rename on the root (F2 or the menu) runs through its manager; the panel's timer begins the edit.
                panel.BeginRenameInfoItem(store.Roots.Single());
                for (DateTime end = DateTime.Now.AddSeconds(1); DateTime.Now < end; Application.DoEvents()) { }
                Assert.IsAssignableFrom<TextBox>(form.ActiveControl);
                Assert.Equal("Docs", form.ActiveControl.Text);
            }
        }

        [Fact]
        public void ARenamedRootOpensAgainWithItsNewName()
        {
            string file = Path.Combine(_dir, "project.tde");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "Db", "skeleton_Sqlite.tde"), file);
            Project Open()
            {
                var opened = new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
                opened.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
                Assert.True(new LoadProjectCommand(opened).Execute());
                return opened;
            }
            var project = Open();
            var store = (FileSystemInfoStore)project.InfoStores.Single();
            Assert.True(new AddFileSystemRootCommand(store, "Zweiter Baum", Path.Combine(_dir, "Reports"), false).Execute());
            Assert.True(new SaveProjectCommand(project).Execute());
            project = Open();
            // Enter after F2 on the root: the tree's edit runs the root's rename with the typed name; then File › Save.
            store = (FileSystemInfoStore)project.InfoStores.Single();
            Assert.True(store.CreateVisualManager().RenameItem(store.Roots.Single(), "Baum Zwei neu", out string error), error);
            Assert.True(new SaveProjectCommand(project).Execute());

            Assert.Equal("Baum Zwei neu", Open().InfoStores.Single().Roots.Single().Name);
        }
    }
}
