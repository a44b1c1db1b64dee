using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using StandInTenant = Microsoft.SharePoint.Client.StandInTenant;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Unity;
using Unity.Lifetime;
using Talnelio.DE2;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.Main;
using Talnelio.DE2.SPS2003;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// 061's project commands (new project, save as, close, and the open command's DEProject.CreateProject) with
    /// 059's save and load, on projects made from the template the program ships (bin/Db/skeleton_Sqlite.tde).
    /// </summary>
    public class DeployerProjectTests : IDisposable
    {
        private static readonly string Bin = Path.GetDirectoryName(typeof(DEProject).Assembly.Location);
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "prj-" + Guid.NewGuid().ToString("N"));

        public DeployerProjectTests() { Directory.CreateDirectory(Path.Combine(_dir, "docs", "Reports")); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Runs a job in a domain configured as the program's App.config configures it (SQLite project files),
        /// with the template in Db beside the exe, where the new-project command takes it from (here the
        /// runner's exe).
        /// </summary>
        internal string[] Run(CrossAppDomainDelegate job, bool programConfig = false)
        {
            string config = Path.Combine(_dir, "deployer.config");
            File.WriteAllText(config, "<configuration><appSettings><add key='StatusDbType' value='SqLite'/></appSettings></configuration>");
            if (programConfig)
            {
                // The program's own config (its service endpoints, a stand-in tenant of the test's), with the test's assembly bindings.
                XDocument deployer = XDocument.Load(Path.Combine(Bin, "Deployer.exe.config"));
                deployer.Root.Element("appSettings").Elements("add").Single(a => (string)a.Attribute("key") == StandInTenant.TenantSetting).SetAttributeValue("value", Path.Combine(_dir, "tenant"));
                deployer.Root.Element("runtime")?.Remove();
                deployer.Root.Add(XDocument.Load(typeof(DeployerProjectTests).Assembly.Location + ".config").Root.Element("runtime"));
                deployer.Save(config);
            }
            string db = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "Db");
            bool copied = !Directory.Exists(db);
            if (copied)
            {
                Directory.CreateDirectory(db);
                File.Copy(Path.Combine(Bin, "Db", "skeleton_Sqlite.tde"), Path.Combine(db, "skeleton_Sqlite.tde"));
            }
            AppDomain domain = AppDomain.CreateDomain("deployer", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.SetData("dir", _dir);
                domain.DoCallBack(job);
                return (string[])domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
                if (copied)
                    Directory.Delete(db, true);
            }
        }

        private static void NewSaveCloseOpenJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            string file = Path.Combine(dir, "project.tde");
            File.WriteAllText(Path.Combine(dir, "docs", "readme.txt"), "hello");
            File.WriteAllText(Path.Combine(dir, "docs", "Reports", "q1.csv"), "a,b");

            var create = new CreateNewProjectCommand(file, dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            bool created = create.Execute();
            InfoProject project = create.CurrentProject;
            // No licence here: the project holds no store; a licensed project adds the source by its type.
            int storesWithoutLicence = project.InfoStores.Count();
            var store = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            bool added = new AddFileSystemRootCommand(store, "Docs", Path.Combine(dir, "docs"), false).Execute();
            bool saved = new SaveProjectCommand(project).Execute();
            bool closed = new CloseProjectCommand(project).Execute();

            // Opened as the open-project command opens it (its logging of the exe's assemblies needs an entry
            // assembly, which a test domain has not).
            project = DEProject.CreateProject(file);
            store = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            bool loaded = new LoadProjectCommand(project).Execute();
            string roots = string.Join("|", store.Roots.Select(r => r.Name + ":" + string.Join(",", r.AllDescendants.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal))));
            new CloseProjectCommand(project).Execute();
            AppDomain.CurrentDomain.SetData("result", new[] { string.Join(" ", created, storesWithoutLicence, added, saved, closed, loaded), roots });
        }

        private static void NewSaveAsJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            var create = new CreateNewProjectCommand(Path.Combine(dir, "project.tde"), dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            create.Execute();
            var project = (DEProject)create.CurrentProject;
            string copy = Path.Combine(dir, "copy", "renamed.tde");

            bool savedAs = new SaveAsCommand(project, copy, Path.GetDirectoryName(copy)).Execute();
            string path = project.ProjectFilePath;
            Guid id = project.ProjectId;
            new CloseProjectCommand(project).Execute();
            bool sameProject;
            using (DEProject opened = DEProject.CreateProject(copy))
                sameProject = opened.ProjectId == id;
            AppDomain.CurrentDomain.SetData("result", new[] { savedAs + " " + (path == copy), sameProject.ToString() });
        }

        // Save As onto the project another instance has open: that instance's open (OpenProjectCommand) holds the
        // project's lock, taken here by its name as that process takes it.
        private static void SaveAsOntoAnOpenProjectJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            string other = Path.Combine(dir, "other", "other.tde");
            var createOther = new CreateNewProjectCommand(other, Path.GetDirectoryName(other), new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            createOther.Execute();
            Guid otherId = createOther.CurrentProject.ProjectId;
            new CloseProjectCommand(createOther.CurrentProject).Execute();
            using (new System.Threading.Mutex(false, InfoProjectHelper.GetProjectMutexName(other)))
            {
                var create = new CreateNewProjectCommand(Path.Combine(dir, "project.tde"), dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
                create.Execute();
                var project = (DEProject)create.CurrentProject;

                bool savedAs = new SaveAsCommand(project, other, Path.GetDirectoryName(other)).Execute();
                string path = project.ProjectFilePath;
                new CloseProjectCommand(project).Execute();
                bool otherKept;
                using (DEProject opened = DEProject.CreateProject(other))
                    otherKept = opened.ProjectId == otherId;
                AppDomain.CurrentDomain.SetData("result", new[] { savedAs + " " + (path == other), otherKept.ToString() });
            }
        }

        private static void SaveAfterCommitJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            string file = Path.Combine(dir, "project.tde");
            var create = new CreateNewProjectCommand(file, dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            create.Execute();
            InfoProject project = create.CurrentProject;
            var store = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            // What the program registers at start (TzDE2App.RegisterTypes) and the connection resolves.
            Container.Current.RegisterInstance<IInvalidCharsMap>(Options.OptionInvalidCharsMapping);
            Container.Current.RegisterType<IExecutionReport, ExecutionReport>(new ContainerControlledLifetimeManager());
            const string site = "https://fabrikam.sharepoint.com/sites/save";
            StandInTenant.CreateSiteCollection(site, "Save");
            var reader = (SPSReader)target.CreateReader();
            reader.ServerName = site;
            reader.CheckPermissions(site, "", "", null, null, null);
            new SaveProjectCommand(project).Execute();
            new AddFileSystemRootCommand(store, "Docs", Path.Combine(dir, "docs"), false).Execute();

            // The commit asks the licensing service (not running here) and is refused; it saves the project as it ends.
            var commit = new CommitToSPS2003Command(target);
            bool committed = commit.Execute();
            bool saved = new SaveProjectCommand(project).Execute();
            new CloseProjectCommand(project).Execute();
            project = DEProject.CreateProject(file);
            store = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            new LoadProjectCommand(project).Execute();
            string roots = string.Join("|", store.Roots.Select(r => r.Name));
            new CloseProjectCommand(project).Execute();
            AppDomain.CurrentDomain.SetData("result", new[] { committed + " " + saved + " " + commit.Exception?.Message, roots });
        }

        internal static void ReopenConnectedTargetJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            string file = Path.Combine(dir, "project.tde");
            File.WriteAllText(Path.Combine(dir, "docs", "readme.txt"), "hello");
            var create = new CreateNewProjectCommand(file, dir, new[] { typeof(FileSystemInfoStore) }, new[] { typeof(SPS2013OnlineInfoStore) }, false);
            create.Execute();
            InfoProject project = create.CurrentProject;
            var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            new AddFileSystemRootCommand(source, "Docs", Path.Combine(dir, "docs"), false).Execute();
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            // What the program registers at start (the open command's cookie load among it).
            typeof(TzDE2App).GetMethod("RegisterTypes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            const string site = "https://fabrikam.sharepoint.com/sites/reopen";
            StandInTenant.CreateSiteCollection(site, "Reopen");
            // Connected as the connect wizard connects (signed in with the browser's cookies, an option of the
            // program), then a deploy planned as the deploy dialog plans it.
            Options.OptionUseAzureAuthentication = false;
            Options.OptionUseIECookieBasedAuthentication = true;
            var reader = (SPSReader)target.CreateReader();
            reader.ServerName = site;
            reader.CheckPermissions(site, "", "", null, null, null);
            reader.VirtualServers = new Talnelio.Common.SPS2003Handler.VirtualServerCollection { target.NetworkConfiguration.VirtualServers.First() };
            reader.RootSites = reader.GetRootSitesOfVirtualServer(reader.VirtualServers[0]);
            reader.TotalDepthToGoForReadingSubsite = 2;
            new ConnectToSPSCommand(reader).Execute();
            var library = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().First();
            var options = new DeployItemsOptions(new InfoItemCollection(source.Roots.Cast<InfoItem>()), library, new System.Collections.Generic.Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            new DeployToSPSCommand(options).Execute();
            // The target's sites, lists, folders and documents (with their ids in the project), and the planned commands' items.
            string Contents(SPS2003InfoStore store) => string.Join(",", ((CompositeInfoItem)store.FirstRoot).AllDescendants.Select(i => i.Url + " " + i.Id).Concat(
                store.GetSpecificCommand<CommitItemCommand>().Select(c => c.CommitInfoItem.Name)).OrderBy(n => n, StringComparer.Ordinal));
            new SaveProjectCommand(project).Execute();
            string planned = Contents(target);
            new CloseProjectCommand(project).Execute();

            project = DEProject.CreateProject(file);
            project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            bool loaded = new LoadProjectCommand(project).Execute();
            string reopened = Contents(target);
            // The reopened target keeps its connection: the commit runs (to the licence check, refused here).
            var commit = new CommitToSPS2003Command(target);
            bool committed = commit.Execute();
            new CloseProjectCommand(project).Execute();
            AppDomain.CurrentDomain.SetData("result", new[] { string.Join(" ", loaded, target.NetworkConfiguration?.SPS2003ClusterAddress, committed, commit.Exception?.Message), planned, reopened });
        }

        [Fact]
        public void AProjectIsSavedAfterTheRefusedCommitToSharePointOnline()
        {
            string[] result = Run(SaveAfterCommitJob, programConfig: true);

            Assert.Equal("True True ", result[0]);
            Assert.Equal("Docs", result[1]);
        }

        [Fact]
        public void ANewProjectKeepsItsFileSystemSourceThroughSaveCloseAndOpen()
        {
            string[] result = Run(NewSaveCloseOpenJob);

            Assert.Equal("True 0 True True True True", result[0]);
            Assert.Equal("Docs:Reports,q1.csv,readme.txt", result[1]);
        }

        [Fact]
        public void SaveAsRefusesTheProjectAnotherInstanceHasOpenAndLeavesItsFile()
        {
            string[] result = Run(SaveAsOntoAnOpenProjectJob);

            Assert.Equal("False False", result[0]);
            Assert.Equal("True", result[1]);
        }

        [Fact]
        public void SaveAsCopiesTheProjectFileToTheNewPlaceAndWorksThere()
        {
            string[] result = Run(NewSaveAsJob);

            Assert.Equal("True True", result[0]);
            // The copy is the project's own file (its id), not a new one.
            Assert.Equal("True", result[1]);
        }
    }

    /// <summary>
    /// The reopen of a project with a connected target, in a process of its own (./test.sh runs one class per
    /// process): Mono brings the runtime down making a Unity container in a later app domain of a process that
    /// made one in an unloaded domain before.
    /// </summary>
    public class DeployerProjectReopenTests : IDisposable
    {
        private readonly DeployerProjectTests _project = new DeployerProjectTests();
        public void Dispose() { _project.Dispose(); }

        [Fact]
        public void AProjectWithAConnectedOnlineTargetOpensAgainWithItsSitesListsAndPlannedCommands()
        {
            string[] result = _project.Run(DeployerProjectTests.ReopenConnectedTargetJob, programConfig: true);

            Assert.Equal("True fabrikam.sharepoint.com True ", result[0]);
            Assert.StartsWith("Docs,Reports,https://fabrikam.sharepoint.com/sites/reopen ", result[1]);
            Assert.Equal(result[1], result[2]);
        }
    }
}
