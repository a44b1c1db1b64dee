using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talnelio.DE2;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.GUI;
using Talnelio.DE2.SPS2003;
using Xunit;

namespace Deployer.Tests
{
    public class DeployerCoreTests
    {
        // 059 property mapping: a value deployed onto a property of another type is converted
        // by the property types' system types (a multi-choice value onto a text property is
        // joined, a text value onto a multi-choice property becomes a one-value list, a date
        // has no conversion to a number).
        [Fact]
        public void PropertyConverter_ConvertsValuesBetweenPropertyTypes()
        {
            var choices = new InfoItemProperty("Tags", "tags", PropertyType.MultipleChoice);
            var text = new InfoItemProperty("Notes", "notes", PropertyType.ShortText);
            var date = new InfoItemProperty("Due", "due", PropertyType.DateTime);
            var number = new InfoItemProperty("Amount", "amount", PropertyType.Number);

            Assert.Equal("red; blue", PropertyConverter.Convert(choices, new[] { "red", "blue" }, text));
            Assert.Equal(new[] { "red" }, (string[])PropertyConverter.Convert(text, "red", choices));
            Assert.False(PropertyConverter.CanConvert(date, number));
        }

        // 059 property mapping import with "overwrite existing mappings": a file that maps another source column
        // onto "Created Date" moves the hidden "Created" column (that deploys the created date) to it as well.
        [Fact]
        public void PropertyMappingImportOverwritingCreatedDateAlsoRemapsTheHiddenCreated()
        {
            var sourceSet = new InfoItemPropertySet("Documents", "", null);
            var made = new InfoItemProperty("Made", "Made", "", PropertyType.DateTime);
            var written = new InfoItemProperty("Written", "Written", "", PropertyType.DateTime);
            sourceSet.Add(made);
            sourceSet.Add(written);
            var targetSet = new InfoItemPropertySet("Library", "", null);
            var createdDate = new InfoItemProperty("Created Date", "Created Date", "", PropertyType.DateTime);
            var created = new InfoItemProperty("Created", "Created", "", PropertyType.DateTime, false, false, true, false, true);
            targetSet.Add(createdDate);
            targetSet.Add(created);
            string file = Path.GetTempFileName();
            var saved = new PropertyMapping(sourceSet, targetSet);
            saved.Add(written, createdDate);
            saved.Export(file);

            var mapping = new PropertyMapping(sourceSet, targetSet);
            mapping.Add(made, createdDate);
            Assert.True(mapping.Import(file, true));
            File.Delete(file);

            Assert.Same(written, mapping.GetSourceOf(createdDate));
            Assert.Same(written, mapping.GetSourceOf(created));
        }

        // 059 value mapping (applied to every deployed item's values): each source choice goes to
        // its mapped target, a choice without a mapping to the default, blanks are dropped and a
        // target reached twice is kept once.
        [Fact]
        public void PropertyValueMapping_MapsChoicesOntoMultiChoiceTarget()
        {
            var source = new InfoItemProperty("Priority", "priority", PropertyType.Choice);
            var target = new InfoItemProperty("Levels", "levels", PropertyType.MultipleChoice);
            var mapping = new PropertyValueMapping();
            mapping["Hi"] = "High";
            mapping["Top"] = "High";
            mapping.DefaultValue = "Other";

            var values = (string[])mapping.GetTargetValue(source, new[] { "Hi", " ", "Lo", "Top" }, target);

            Assert.Equal(new[] { "High", "Other" }, values);
        }

        // 059 value mapping onto a multi-user target: a source user found by the mapping only in
        // another letter case keeps its explicit "original" mapping rather than taking the default.
        [Fact]
        public void PropertyValueMapping_KeepsAnOriginalMappingOnAMultiUserTarget()
        {
            var source = new InfoItemProperty("Owner", "owner", PropertyType.User);
            var target = new InfoItemProperty("Owners", "owners", PropertyType.UserMulti);
            target.AllowMultipleValues = true;
            var mapping = new PropertyValueMapping();
            mapping["jsmith"] = PropertyValueMapping.MappedToOriginal;
            mapping.DefaultValue = "admin";

            var values = (string[])mapping.GetTargetValue(source, new[] { "JSmith" }, target);

            Assert.Equal(new[] { "JSmith" }, values);
        }

        // 059's delta migration plan (what the Delta Migration console imports): a row that cannot be read refuses the
        // whole file, so no part of the plan is scheduled.
        [Fact]
        public void DeltaMigrationPlan_WithARowMissingItsSchedule_IsRefusedWhole()
        {
            string dir = Path.Combine(Path.GetTempPath(), "delta-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string project = Path.Combine(dir, "Site.tde");
                File.WriteAllText(project, "");
                string plan = Path.Combine(dir, "plan.csv");
                File.WriteAllLines(plan, new[] { "ProjectPath,Schedule", project + ",now", Path.Combine(dir, "Other.tde") });
                string error = string.Empty;

                Assert.Null(AutoMigration.GetDeltaMigrationPlanFromFile(plan, ref error));
                Assert.NotEmpty(error);
            }
            finally { Directory.Delete(dir, true); }
        }

        // 002's internal link resolver (run on a deployment's HTML): a link to an anchor on the same page keeps
        // its anchor as written.
        [Fact]
        public void InternalLinkResolver_KeepsAnAnchorLinkAsWritten()
        {
            string resolved;
            Assert.True(new Talnelio.DE2.Models.InternalLinkResolver().TryResolveLink("#Chapter2", out resolved));
            Assert.Equal("#Chapter2", resolved);
        }

        // 059 value mapping onto a user target with no default value: a source user without a mapping is left out of a
        // multi-user value and leaves a single-user value unmapped, while the mapped user goes through.
        [Fact]
        public void PropertyValueMapping_LeavesOutAnUnmappedUserWhenThereIsNoDefault()
        {
            var source = new InfoItemProperty("Owner", "owner", PropertyType.User);
            var owners = new InfoItemProperty("Owners", "owners", PropertyType.UserMulti);
            owners.AllowMultipleValues = true;
            var manager = new InfoItemProperty("Manager", "manager", PropertyType.User);
            var mapping = new PropertyValueMapping();
            mapping["jsmith"] = "jdoe";

            Assert.Equal(new[] { "jdoe" }, (string[])mapping.GetTargetValue(source, new[] { "jsmith", "bbrown" }, owners));
            Assert.Null(mapping.GetTargetValue(source, "bbrown", manager));
        }

        // 059's re-read of a target item (RetryReadingItem) puts back the permission mapping entries whose groups sit on
        // it: with two sources mapped, an entry whose group is gone from the item is dropped after the other source's
        // entry was put back.
        [Fact]
        public void ReplacingAnItemsMappingEntriesDropsAnEntryWhoseGroupIsGone()
        {
            string dir = Path.Combine(Path.GetTempPath(), "replace-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var target = new FileSystemInfoStore();
                Assert.True(new AddFileSystemRootCommand(target, "Site", dir, false).Execute());
                var site = (CompositeInfoItem)target.Roots.Single();
                var security = target.InfoStoreSecurity;
                var members = new Talnelio.Common.Security.Group("Members", "Members", "", "m2");
                security.AddItemSecurityEntity(site, members);
                var fromA = new Talnelio.DE2.BusinessLogic.Security.PermissionMapping(new FileSystemInfoStore().InfoStoreSecurity, security);
                var fromB = new Talnelio.DE2.BusinessLogic.Security.PermissionMapping(new FileSystemInfoStore().InfoStoreSecurity, security);
                security.AddPermissionMapping(fromA);
                security.AddPermissionMapping(fromB);
                var kept = new Talnelio.DE2.BusinessLogic.Security.RoleToGroupEntry("/a", new Talnelio.Common.Security.SecurityRole("Editors"),
                    new Talnelio.Common.Security.Group("Members", "Members", "", "m1"), typeof(Talnelio.Common.Security.Group));
                var gone = new Talnelio.DE2.BusinessLogic.Security.RoleToGroupEntry("/b", new Talnelio.Common.Security.SecurityRole("Readers"),
                    new Talnelio.Common.Security.Group("Visitors", "Visitors", "", "v1"), typeof(Talnelio.Common.Security.Group));
                fromA.Add(kept);
                fromB.Add(gone);

                typeof(Talnelio.DE2.BusinessLogic.Security.InfoStoreSecurity).GetMethod("ReplaceItemPermissionMappingEntries", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(security, new object[] { site, new System.Collections.Generic.List<Talnelio.DE2.BusinessLogic.Security.PermissionMappingEntry> { kept, gone } });

                Assert.Same(members, fromA.Cast<Talnelio.DE2.BusinessLogic.Security.RoleToGroupEntry>().Single().Group);
                Assert.Empty(fromB);
            }
            finally { Directory.Delete(dir, true); }
        }
    }

    /// <summary>
    /// 002's Metadata Editor (View > Metadata Editor, F9, opens it on the main window's current source and target) on a
    /// project with a File System source and an Online target made behind the licence check as DeployerProjectTests make
    /// it. In a process of its own.
    /// </summary>
    public class MetadataEditorTests : IDisposable
    {
        private readonly DeployerProjectTests _project = new DeployerProjectTests();
        public void Dispose() { _project.Dispose(); }

        [Fact]
        public void TheMetadataEditorOpensWithTheSourceAndTargetPanels()
        {
            string[] result = _project.Run(MetadataEditorJob, programConfig: true);

            Assert.Equal(new[] { "File System Metadata Structure|Target SharePoint Online Metadata Structure", "2" }, result);
        }

        private static void MetadataEditorJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            File.WriteAllText(Path.Combine(dir, "docs", "readme.txt"), "hello");
            var create = new Talnelio.DE2.Main.CreateNewProjectCommand(Path.Combine(dir, "project.tde"), dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            create.Execute();
            var source = (FileSystemInfoStore)create.CurrentProject.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            InfoStore target = create.CurrentProject.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            new AddFileSystemRootCommand(source, "Docs", Path.Combine(dir, "docs"), false).Execute();
            using (new MainForm())
            using (var editor = new MetadataForm(source, target))
            {
                editor.Show();
                var labels = ConnectionWizardTests.All(editor).OfType<Label>().Select(l => l.Text).OrderBy(t => t, StringComparer.Ordinal);
                int grids = ConnectionWizardTests.All(editor).OfType<InfoStorePanel>().Count(p => p.Grid != null && p.Grid.Parent == p);
                AppDomain.CurrentDomain.SetData("result", new[] { string.Join("|", labels), grids.ToString() });
            }
        }
    }

    /// <summary>
    /// The store tool bars of the main window (002's FormCommandManager) on a project with an Online target: a button
    /// whose command is disabled is greyed, though its store's tab is selected. In a process of its own.
    /// </summary>
    public class StoreToolBarTests : IDisposable
    {
        private readonly DeployerProjectTests _project = new DeployerProjectTests();
        public void Dispose() { _project.Dispose(); }

        [Fact]
        public void AStoreButtonWhoseCommandIsDisabledIsNotActive()
        {
            string[] result = _project.Run(ToolBarJob, programConfig: true);

            // An Online target not yet connected: it connects, but has nothing to migrate.
            Assert.Equal(new[] { "Connect True", "Migrate False" }, result);
        }

        private static void ToolBarJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            var create = new Talnelio.DE2.Main.CreateNewProjectCommand(Path.Combine(dir, "project.tde"), dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            create.Execute();
            create.CurrentProject.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            using (var main = new MainForm())
            using (var user = new Timer { Interval = 300 })
            {
                // The user closes the other windows (the getting-started wizard).
                user.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f != main).ToList().ForEach(f => f.Close());
                user.Start();
                main.Show();
                DEContext.OpenProject(create.CurrentProject);
                for (var until = DateTime.Now.AddSeconds(2); DateTime.Now < until; System.Threading.Thread.Sleep(50))
                    Application.DoEvents();
                var buttons = ConnectionWizardTests.All(main).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Where(i => i.Text == "Connect" || i.Text == "Migrate");
                AppDomain.CurrentDomain.SetData("result", buttons.Select(b => b.Text + " " + b.Enabled).ToArray());
            }
        }

        // A command run on a worker thread (as ExecuteAsync runs it) raises its start there: the main window sets its
        // items on its own thread (Mono's tool strips fail when set from another).
        [Fact]
        public void ACommandStartedOnAWorkerThreadSetsTheItemsOnTheWindowsThread()
        {
            string[] result = _project.Run(WorkerCommandJob, programConfig: true);

            Assert.Equal(new[] { "True", "" }, result);
        }

        private static void WorkerCommandJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            var create = new Talnelio.DE2.Main.CreateNewProjectCommand(Path.Combine(dir, "project.tde"), dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            create.Execute();
            using (var main = new MainForm())
            using (var user = new Timer { Interval = 300 })
            {
                // The user closes the other windows (the getting-started wizard).
                user.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f != main).ToList().ForEach(f => f.Close());
                user.Start();
                main.Show();
                for (var until = DateTime.Now.AddSeconds(2); DateTime.Now < until; System.Threading.Thread.Sleep(50))
                    Application.DoEvents();
                // The first item the window updates, left out of date so that the next update sets it.
                var item = ConnectionWizardTests.All(main).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Name == "toolBarButtonFileNew");
                bool active = item.Enabled, otherThread = false;
                item.Enabled = !active;
                var window = System.Threading.Thread.CurrentThread;
                item.EnabledChanged += (sender, e) => otherThread |= System.Threading.Thread.CurrentThread != window;
                var save = new SaveProjectCommand(create.CurrentProject);
                save.ExecuteAsync();
                // The window's thread is busy while the save starts, then goes on with its messages.
                System.Threading.Thread.Sleep(1000);
                for (var until = DateTime.Now.AddSeconds(30); !save.Finished && DateTime.Now < until; System.Threading.Thread.Sleep(50))
                    Application.DoEvents();
                Application.DoEvents();
                AppDomain.CurrentDomain.SetData("result", new[] { (item.Enabled == active).ToString(), otherThread ? "set from a worker thread" : "" });
            }
        }
    }

    /// <summary>
    /// 062's auto migration command made with only its plan, on a project open in the main window: it runs on the project's
    /// target store. In a process of its own.
    /// </summary>
    public class AutoMigrationCommandTests : IDisposable
    {
        private readonly DeployerProjectTests _project = new DeployerProjectTests();
        public void Dispose() { _project.Dispose(); }

        [Fact]
        public void AnAutoMigrationMadeWithOnlyItsPlanRunsOnTheOpenProjectsTarget()
        {
            Assert.Equal(new[] { "True" }, _project.Run(AutoMigrationJob, programConfig: true));
        }

        private static void AutoMigrationJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            var create = new Talnelio.DE2.Main.CreateNewProjectCommand(Path.Combine(dir, "project.tde"), dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2003InfoStore) }, false);
            create.Execute();
            InfoStore target = create.CurrentProject.AddStore(typeof(SPS2003InfoStore), InfoStoreLocation.Target);
            using (var main = new MainForm())
            using (var user = new Timer { Interval = 300 })
            {
                // The user closes the other windows (the getting-started wizard).
                user.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f != main).ToList().ForEach(f => f.Close());
                user.Start();
                main.Show();
                DEContext.OpenProject(create.CurrentProject);
                var command = new AutoMigrationCommand(new MigrationPlan());
                AppDomain.CurrentDomain.SetData("result", new[] { (command.InfoStore == target).ToString() });
            }
        }
    }
}
