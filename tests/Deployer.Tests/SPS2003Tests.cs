using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharePointWebServices;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.SP2013OnlineHandler;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003;
using Unity;
using Unity.Lifetime;
using Xunit;
using File = System.IO.File;

namespace Deployer.Tests
{
    /// <summary>
    /// SharePoint 2003 as target and source (062's SPS2003 store over 050's SPS2003ContentsManager), on the
    /// stand-in of the server's web services.
    /// </summary>
    public partial class SPS2003Tests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sps2003-" + Guid.NewGuid().ToString("N"));
        private readonly SharePointSoapServer _server;

        public SPS2003Tests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Docs", "Reports"));
            _server = new SharePointSoapServer(null, Path.Combine(_dir, "server"));
            _server.AddWeb(_server.Url, "Home", "Team site");
            _server.AddList(_server.Url, "Shared Documents", 101, true);
            _server.Start();
            // What the program registers at start (TzDE2App.RegisterTypes) and these jobs resolve.
            Container.Current.RegisterInstance<IInvalidCharsMap>(Options.OptionInvalidCharsMapping);
            Container.Current.RegisterType<IExecutionReport, ExecutionReport>(new ContainerControlledLifetimeManager());
        }

        public void Dispose()
        {
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        /// <summary>The target store, which is committing while the test commits behind the licence check (as Commit sets it).</summary>
        private sealed class TargetStore : SPS2003InfoStore
        {
            public bool Committing { get; set; }
            public override bool IsCommitting { get { return Committing || base.IsCommitting; } }
        }

        /// <summary>
        /// The committer's own dispatch of one planned command, which its Commit reaches after the licence check;
        /// a command that went through leaves the store, as in the commit.
        /// </summary>
        private sealed class Committer : SPS2003Committer
        {
            public Committer(SPS2003InfoStore store) : base(store) { }

            public bool CommitOne(Command command)
            {
                bool done = ConcreteCommitCommand(command);
                if (done && command is InfoItemCommand)
                    RemoveCommand((InfoItemCommand)command);
                return done;
            }

            public ISPSContentsManager Manager { get { return _contentManager; } }
        }

        /// <summary>The Online target's committer setting a file's planned values (its ModifyFileProperties) through the Online manager.</summary>
        private sealed class OnlineCommitter : Talnelio.DE2.SPS2003.Helper_classes.SPRemoteCommitter
        {
            public OnlineCommitter(SPS2013OnlineInfoStore store) : base(store) { InitContentsManager(); }
            public bool CommitOne(Command command) { return ConcreteCommitCommand(command); }

            /// <summary>
            /// Each planned version of the document, earlier first, from its source as the committer hands it to the Online manager
            /// (SPS2003Converter), written past the upload's licence check as the manager writes it (VerificationRunner.UploadPastTheCheck).
            /// </summary>
            public void WriteVersions(SPS2003File file, string folder)
            {
                var toManager = typeof(SPS2003File).Assembly.GetType("Talnelio.DE2.SPS2003.SPS2003Converter").GetMethod("GetFileManager", new[] { typeof(SPS2003File) });
                foreach (var version in file.Versions.Cast<SPS2003File>())
                {
                    string content = Path.Combine(folder, version.Name + version.Version);
                    new System.Net.WebClient().DownloadFile(version.DeploySource.Url, content);
                    version.SpsId = VerificationRunner.UploadPastTheCheck((SP2013RemoteContentsManager)_contentManager, (ListItem)toManager.Invoke(null, new object[] { version }), content, version == file.Versions.First()).ToString();
                }
            }
        }

        /// <summary>Runs the store's planned commands through the committer as the commit runs them: inside a command (an upload waits on it).</summary>
        private sealed class CommitBehindTheLicenceCheck : Command
        {
            private readonly TargetStore _store;
            public CommitBehindTheLicenceCheck(TargetStore store) { _store = store; }
            public List<string> Failed { get; } = new List<string>();

            protected override bool ConcreteExecute()
            {
                _store.Committing = true;
                using (var committer = new Committer(_store))
                    foreach (Command command in _store.ExecutedCommandsOrdered(new ExecutionReport()).ToArray())
                        if (!committer.CommitOne(command))
                            Failed.Add(command.GetType().Name + ": " + (command as CommitCommand)?.FailureMessage);
                _store.Committing = false;
                return Failed.Count == 0;
            }
        }

        /// <summary>
        /// A store of the project connected to the stand-in and read as the connect wizard reads it. The wizard's
        /// permission check reads the server's registry and configuration database, which the stand-in doesn't
        /// serve: it fails and leaves the store's configuration, whose virtual server is then named.
        /// </summary>
        private SPS2003InfoStore Connect(InfoProject project, InfoStoreLocation location, bool readVersions, int subSiteDepth = 2)
        {
            var store = (SPS2003InfoStore)project.AddStore(location == InfoStoreLocation.Target ? typeof(TargetStore) : typeof(SPS2003InfoStore), location);
            var reader = (SPSReader)store.CreateReader();
            reader.ServerName = _server.Url;
            reader.CheckPermissions(_server.Url, "", "", _server.Url, null, null);
            store.NetworkConfiguration.VirtualServers = new VirtualServerCollection(new[] { new VirtualServer(Guid.NewGuid(), _server.Url.TrimEnd('/'), "Stand-in") });
            reader.VirtualServers = store.NetworkConfiguration.VirtualServers;
            reader.RootSites = reader.GetRootSitesOfVirtualServer(reader.VirtualServers[0]);
            reader.TotalDepthToGoForReadingSubsite = subSiteDepth;
            reader.ReadAllDocumentVersions = readVersions;
            var connect = new ConnectToSPSCommand(reader);
            Assert.True(connect.Execute(), connect.Exception?.ToString());
            return store;
        }

        /// <summary>The project's SharePoint Online target on the stand-in's site, connected as the connection wizard connects it.</summary>
        private static SPS2013OnlineInfoStore ConnectOnline(InfoProject project, string siteUrl)
        {
            // The Online manager reads its site templates beside the program's exe (here the runner's), as SharePointDeployTests puts them.
            string templates = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "CustomTemplateXml.xml");
            bool copiedTemplates = !File.Exists(templates);
            if (copiedTemplates)
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "CustomTemplateXml.xml"), templates);
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            Talnelio.Common.Options.OptionUseAzureAuthentication = false;
            Talnelio.Common.Options.OptionUseIECookieBasedAuthentication = true;
            var reader = (SPSReader)target.CreateReader();
            reader.ServerName = siteUrl;
            Assert.True(reader.CheckPermissions(siteUrl, "", "", null, null, null));
            reader.VirtualServers = new VirtualServerCollection { target.NetworkConfiguration.VirtualServers.First() };
            reader.RootSites = reader.GetRootSitesOfVirtualServer(reader.VirtualServers[0]);
            reader.TotalDepthToGoForReadingSubsite = 2;
            var connect = new ConnectToSPSCommand(reader);
            Assert.True(connect.Execute(), connect.Exception?.ToString());
            if (copiedTemplates) File.Delete(templates);
            return target;
        }

        private InfoProject NewProject(string name = "project")
        {
            var file = Path.Combine(_dir, name + ".tde");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "Db", "skeleton_Sqlite.tde"), file);
            return new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
        }

        private static SPS2003DocumentLibrary Library(SPS2003InfoStore store)
        {
            return ((CompositeInfoItem)store.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Shared Documents");
        }

        // A file-system source store of the folder Docs, added as the program's Add Folder command adds it.
        private FileSystemInfoStore DocsSource(InfoProject project)
        {
            var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            var add = new AddFileSystemRootCommand(source, "Docs", Path.Combine(_dir, "Docs"), false);
            Assert.True(add.Execute(), add.Exception?.ToString());
            return source;
        }

        // Plans the deploy of the source's roots into the target item as the deploy dialog does (with the dialog's
        // choices), without the file system's security.
        private static void Deploy(FileSystemInfoStore source, CompositeInfoItem target, Action<DeployItemsOptions> choose = null)
        {
            var options = new DeployItemsOptions(new InfoItemCollection(source.Roots.Cast<InfoItem>()), target, new Dictionary<InfoItem, string>());
            options.CreateOptions();
            choose?.Invoke(options);
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            options.DeploySecurity = false;
            var deploy = new DeployToSPSCommand(options);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
        }

        [Fact]
        public void AFolderCommittedIntoALibraryIsReadBackWithItsPropertiesAndVersions()
        {
            File.WriteAllText(Path.Combine(_dir, "Docs", "plan.txt"), "plan");
            File.WriteAllText(Path.Combine(_dir, "Docs", "budget.csv"), "a,b");
            var project = NewProject();
            var source = DocsSource(project);

            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            Deploy(source, Library(target));

            // The commit asks the licensing service first: with no licence nothing reaches the library.
            new CommitToSPS2003Command(target).Execute();
            Assert.False(Directory.Exists(Path.Combine(_server.Folder, "Shared Documents", "Docs")));
            // Behind that check, the committer's calls write the folders and documents.
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            // A new draft of the plan goes up as the upload command sends a document: the library keeps the first as a version.
            File.WriteAllText(Path.Combine(_dir, "Docs", "plan.txt"), "plan, second draft");
            using (var committer = new Committer(target))
            {
                var manager = committer.Manager;
                var rootSite = manager.GetRootSitesLite(target.NetworkConfiguration.VirtualServers[0]).Single();
                var list = manager.GetLists(rootSite, false, string.Empty, false).Single(l => l.Name == "Shared Documents");
                var draft = new ListItem("plan.txt", list.Url + "/Docs/plan.txt", null, list, new PropertyCollection())
                {
                    SourceItem = new ListItem("plan.txt", Path.Combine(_dir, "Docs", "plan.txt"), string.Empty)
                };
                Assert.Equal("2", manager.PutVersions(new ListItemCollection { draft }, null, true, 60).Single().Version);
            }

            var read = Connect(project, InfoStoreLocation.Source, true);
            var site = ((CompositeInfoItem)read.FirstRoot).AllDescendants.OfType<SPS2003Site>().Single();
            Assert.Equal("Home", site.Title);
            var library = Library(read);
            var docs = library.AllDescendants.OfType<SPS2003Folder>().Single(f => f.Name == "Docs");
            Assert.Equal(new[] { "Reports" }, docs.AllDescendants.OfType<SPS2003Folder>().Select(f => f.Name));
            var files = docs.AllDescendants.OfType<SPS2003File>().ToList();
            Assert.Equal(new[] { "budget.csv", "plan.txt" }, files.Select(f => f.Name).Distinct().OrderBy(n => n, StringComparer.Ordinal));
            var planRead = (SPS2003File)files.First(f => f.Name == "plan.txt").LastVersion;
            Assert.Equal(new[] { "1", "2" }, new[] { planRead.PrevVersion.Version, planRead.Version });
            Assert.Equal("plan.txt", planRead.PrevVersion.Properties["FileLeafRef"]);
            Assert.True((DateTime)planRead.PrevVersion.Properties["Modified"] <= (DateTime)planRead.Properties["Modified"]);
            using (var client = new System.Net.WebClient())
                Assert.Equal(new[] { "plan", "plan, second draft" }, new[] { client.DownloadString(planRead.PrevVersion.Url), client.DownloadString(planRead.Url) });
        }

        [Fact]
        public void AFolderDeployedIntoTheSiteBecomesANewLibraryWithItsFoldersDocumentsAndViews()
        {
            File.WriteAllText(Path.Combine(_dir, "Docs", "plan.txt"), "plan");
            File.WriteAllText(Path.Combine(_dir, "Docs", "Reports", "q1.txt"), "q1");
            var project = NewProject();
            var source = DocsSource(project);

            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var home = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003Site>().Single();
            Deploy(source, home, options =>
            {
                // The deploy dialog's choice: the folder becomes a new document library.
                var docs = options[source.Roots.Cast<CompositeInfoItem>().Single()];
                docs.ListTemplate = home.GetCreatableLists().Single(t => t.ServerTemplate == 101);
                docs.TargetType = typeof(SPS2003DocumentLibrary);
                docs.DeployDocuments = true;
            });

            new CommitToSPS2003Command(target).Execute();
            Assert.False(Directory.Exists(Path.Combine(_server.Folder, "Docs")));
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);

            var read = Connect(project, InfoStoreLocation.Source, false);
            var library = ((CompositeInfoItem)read.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Docs");
            Assert.Equal(new[] { "Reports" }, library.AllDescendants.OfType<SPS2003Folder>().Select(f => f.Name));
            Assert.Equal(new[] { "plan.txt", "q1.txt" }, library.AllDescendants.OfType<SPS2003File>().Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("q1", File.ReadAllText(Path.Combine(_server.Folder, "Docs", "Reports", "q1.txt")));
            using (var committer = new Committer(read))
            {
                var manager = committer.Manager;
                var list = manager.GetLists(manager.GetRootSitesLite(read.NetworkConfiguration.VirtualServers[0]).Single(), false, string.Empty, false).Single(l => l.Name == "Docs");
                Assert.Equal(new[] { "All Documents" }, manager.GetViews(list).Select(v => v.Title));
            }
        }

        [Fact]
        public void AFolderWhoseNameLosesItsUnderscoreIsPlannedBesideItsNamesakeUnderAnotherName()
        {
            // SharePoint takes no leading underscore: "_Reports" becomes a second "Reports" in the new sub-site.
            Directory.CreateDirectory(Path.Combine(_dir, "Docs", "_Reports"));
            var project = NewProject();
            var source = DocsSource(project);
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var home = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003Site>().Single();
            var docs = source.Roots.Cast<CompositeInfoItem>().Single();
            var options = new DeployItemsOptions(new InfoItemCollection(source.Roots.Cast<InfoItem>()), home, new Dictionary<InfoItem, string>());
            options.CreateOptions();
            string[] urls = null;
            // The deploy dialog's choice: both folders become document libraries of the sub-site.
            var plan = System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var folder in docs.Children.OfType<CompositeInfoItem>().OrderBy(f => f.Name, StringComparer.Ordinal))
                    options[folder].TargetType = typeof(SPS2003DocumentLibrary);
                urls = docs.Children.OfType<CompositeInfoItem>().Select(f => options[f].NewUrl).ToArray();
            });
            Assert.True(plan.Wait(TimeSpan.FromMinutes(1)), "the second library's name is never found");
            Assert.Equal(new[] { "Reports", "Reports 1" }, urls.Select(u => u.Substring(u.LastIndexOf('/') + 1)).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void AFolderDeployedIntoTheSiteBecomesASubSiteWithItsDocumentsThatIsRenamedAndDeleted()
        {
            File.WriteAllText(Path.Combine(_dir, "Docs", "plan.txt"), "plan");
            var project = NewProject();
            var source = DocsSource(project);
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var home = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003Site>().Single();
            // A folder deployed into a site becomes a sub-site of one of the server's site templates (the default).
            Deploy(source, home);
            new CommitToSPS2003Command(target).Execute();
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            // The folder's documents are in the library the sub-site's template makes.
            Assert.Equal("plan", File.ReadAllText(Path.Combine(_server.Folder, "Docs", "Shared Documents", "plan.txt")));

            var docs = home.AllDescendants.OfType<SPS2003Wss>().Single(w => w.Title == "Docs");
            Assert.True(new RenameSPS2003ItemCommand(docs, "Team documents").Execute());
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            using (var committer = new Committer(target))
            {
                var sites = committer.Manager.GetSubSites(committer.Manager.GetRootSitesLite(target.NetworkConfiguration.VirtualServers[0]).Single(), true, null, false);
                Assert.Equal(new[] { "Team documents" }, sites.Cast<Site>().Select(s => s.Title));
                Assert.Equal(new[] { "Reports" }, committer.Manager.GetSubSites(sites.Cast<Site>().Single(), true, null, false).Cast<Site>().Select(s => s.Title));
            }
            Assert.True(Directory.Exists(Path.Combine(_server.Folder, "Docs", "Reports")));

            Assert.True(new DeleteItemCommand(docs).Execute());
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            Assert.False(Directory.Exists(Path.Combine(_server.Folder, "Docs")));
        }

        [Fact]
        public void AFolderDeployedWithALookupColumnGivesTheLibraryTheLookup()
        {
            Guid projects = _server.AddList(_server.Url, "Projects", 100, false);
            File.WriteAllText(Path.Combine(_dir, "Docs", "plan.txt"), "plan");
            var project = NewProject();
            var source = DocsSource(project);
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var options = new DeployItemsOptions(new InfoItemCollection(source.Roots.Cast<InfoItem>()), Library(target), new Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            options.DeploySecurity = false;
            // The property mapping step gives the library a new lookup column of the Projects list's titles.
            var lookup = target.CreateProperty("Project", "Project", string.Empty, Talnelio.DE2.BusinessLogic.PropertyType.Lookup,
                true, true, true, false, null, false, true, false, false, null);
            foreach (var entry in new Dictionary<string, string> { { "Type", "Lookup" }, { "List", projects.ToString("B") }, { "ShowField", "Title" },
                { "PropertyExtraAttributesEntry", "<Field Type=\"Lookup\" List=\"" + projects.ToString("B") + "\" ShowField=\"Title\" />" } })
                lookup.SetExtraData(entry.Key, entry.Value);
            options.Mappings.First().TargetSet.Add(lookup);
            var deploy = new DeployToSPSCommand(options);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            Assert.Single(target.ExecutedCommands.OfType<CreateLookupPropertyCommand>());
            new CommitToSPS2003Command(target).Execute();
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            var field = (System.Xml.XmlElement)StandInContent().SelectSingleNode("//List[@Title='Shared Documents']/Fields/Field[@Name='Project']");
            Assert.Equal(new[] { "Lookup", projects.ToString("B"), "Title" }, new[] { field.GetAttribute("Type"), field.GetAttribute("List"), field.GetAttribute("ShowField") });
        }

        // A custom list of 2003 holds no folders: a folder with a sub-folder dropped on it is deployed flat, sub-folder and all.
        [Fact]
        public void AFolderWithASubFolderDeployedIntoAListWithoutFoldersIsFlattened()
        {
            _server.AddList(_server.Url, "Notes", 100, false);
            var project = NewProject();
            var source = DocsSource(project);
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var notes = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003List>().Single(l => l.Title == "Notes");

            var options = new DeployItemsOptions(new InfoItemCollection(source.Roots.Cast<InfoItem>()), notes, new Dictionary<InfoItem, string>());
            options.CreateOptions();

            var docs = source.Roots.Cast<CompositeInfoItem>().Single();
            Assert.True(options[docs].FlatDeploy);
            Assert.True(options[(CompositeInfoItem)docs.AllDescendants.Single(i => i.Name == "Reports")].FlatDeploy);
        }

        [Fact]
        public void ChangesInTheTargetStoreReachTheLibrary()
        {
            using (var client = new System.Net.WebClient())
                client.UploadString(_server.Url + "Shared%20Documents/old.txt", "PUT", "old");
            var target = (TargetStore)Connect(NewProject(), InfoStoreLocation.Target, false);
            var old = Library(target).AllDescendants.OfType<SPS2003File>().Single(f => f.Name == "old.txt");
            // The commit, refused for want of a licence, opens the store's commit report.
            new CommitToSPS2003Command(target).Execute();

            // The library gets a column, a document a new name, a title and a value in it, and the library a new title;
            // then the document is deleted.
            var department = target.CreateProperty("Department", "Department", string.Empty, Talnelio.DE2.BusinessLogic.PropertyType.Text,
                true, true, true, false, null, false, true, false, false, null);
            Assert.True(new CreateNewPropertyCommand(Library(target).ChildrenPropertySet, department).Execute());
            Assert.True(new RenameSPS2003ItemCommand(old, "plan.txt").Execute());
            old.SetPropertyValue(old.PropertySet["Title"], "Last year's plan");
            old.SetPropertyValue(old.PropertySet["Department"], "Finance");
            Assert.True(new RenameSPS2003ItemCommand(Library(target), "Team documents").Execute());
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            using (var committer = new Committer(target))
            {
                var manager = committer.Manager;
                var list = manager.GetLists(manager.GetRootSitesLite(target.NetworkConfiguration.VirtualServers[0]).Single(), false, string.Empty, false).Single();
                Assert.Equal("Team documents", list.Name);
                var properties = manager.GetItemsAndProperties(list, null).Single().Properties;
                Assert.Equal(new object[] { "Last year's plan", "Finance" }, new[] { properties.GetPropertyValueByName("Title"), properties.GetPropertyValueByName("Department") });
                Assert.Equal("old", File.ReadAllText(Path.Combine(_server.Folder, "Shared Documents", "plan.txt")));

                Assert.True(new DeleteItemCommand(old).Execute());
                Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
                Assert.Empty(manager.GetItemsAndProperties(list, null));
            }
        }

        // Runs one Batch of the Lists service on the stand-in (as a user of the 2003 server changes a list).
        private void UpdateListItems(string web, string list, string methods)
        {
            using (var client = new System.Net.WebClient())
            {
                client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                client.UploadString(web + "_vti_bin/lists.asmx", "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body><UpdateListItems xmlns='http://schemas.microsoft.com/sharepoint/soap/'><listName>" +
                    list + "</listName><updates><Batch>" + methods + "</Batch></updates></UpdateListItems></soap:Body></soap:Envelope>");
            }
        }

        [Fact]
        public void ALibraryOf2003DroppedOnAnOnlineLibraryKeepsItsVersionsAndValues()
        {
            // The 2003 library: a folder, a document with two versions and its own column's value.
            _server.AddList(_server.Url, "Reports", 101, true, "Department");
            UpdateListItems(_server.Url, "Reports", "<Method ID='1' Cmd='New'><Field Name='FSObjType'>1</Field><Field Name='BaseName'>Q1</Field></Method>");
            using (var client = new System.Net.WebClient())
            {
                client.UploadString(_server.Url + "Reports/plan.txt", "PUT", "plan");
                client.UploadString(_server.Url + "Reports/plan.txt", "PUT", "plan, second draft");
                client.UploadString(_server.Url + "Reports/Q1/q1.txt", "PUT", "q1");
            }
            UpdateListItems(_server.Url, "Reports", "<Method ID='1' Cmd='Update'><Field Name='ID'>2</Field><Field Name='Title'>The plan</Field><Field Name='Department'>Finance</Field></Method>");
            // A second library of the same, dropped as a new library from the project opened again.
            _server.AddList(_server.Url, "Minutes", 101, true, "Department");
            using (var client = new System.Net.WebClient())
                foreach (string draft in new[] { "plan", "plan, second draft" })
                    client.UploadString(_server.Url + "Minutes/plan.txt", "PUT", draft);
            UpdateListItems(_server.Url, "Minutes", "<Method ID='1' Cmd='Update'><Field Name='ID'>1</Field><Field Name='Title'>The plan</Field><Field Name='Department'>Finance</Field></Method>");
            _server.AddList(_server.Url, "Contacts", 100, false);
            UpdateListItems(_server.Url, "Contacts", "<Method ID='1' Cmd='New'><Field Name='Title'>Ann</Field></Method>");
            _server.AddWeb(_server.Url + "team", "Team", "");

            // The project's Online target first, then the 2003 source, read without the override option.
            const string siteUrl = "https://fabrikam.sharepoint.com/sites/copy2003";
            Microsoft.SharePoint.Client.StandInTenant.CreateSiteCollection(siteUrl, "Copy");
            // The 2003 author is a user of the Online site too (after the deploying account).
            var siteUser = new Microsoft.SharePoint.Client.ClientContext(siteUrl).Web;
            _ = siteUser.CurrentUser;
            siteUser.EnsureUser("STANDIN\\user").Title = "Stand-in user";
            var project = NewProject();
            var target = ConnectOnline(project, siteUrl);
            var source = Connect(project, InfoStoreLocation.Source, true, 3);
            var reports = ((CompositeInfoItem)source.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Reports");
            var plan = (SPS2003File)reports.AllDescendants.OfType<SPS2003File>().First(f => f.Name == "plan.txt").LastVersion;
            Assert.Equal(new object[] { "The plan", "Finance", "STANDIN\\user", 18d, "1" }, new object[] { plan.Properties["Title"], plan.Properties["Department"], plan.Properties["Author"], plan.Size, plan.PrevVersion.Version });

            // Dropped on the Online site's library as the deploy dialog plans it: the default pairs carry the values.
            var documents = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().First();
            var options = new DeployItemsOptions(new InfoItemCollection(new InfoItem[] { reports }), documents, new Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            options.DeploySecurity = false;
            options.ItemVersionsOption = DeployItemsOptions.ItemVersionsDeployment.Last; // the dialog's "last 2 versions"
            options.NumVersionsToDeploy = 2;
            Assert.Empty(new[] { "Title>Title", "Created>Created", "Modified>Modified", "Author>Author", "Editor>Editor" }.Except(options.Mappings.SelectMany(m => m.Pairs).Select(p => p.Source.Name + ">" + p.Target.Name)));
            var deploy = new DeployToSPSCommand(options);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            Assert.Empty(new[] { "Q1", "plan.txt", "q1.txt" }.Except(target.GetSpecificCommand<CommitItemCommand>().Select(c => c.CommitInfoItem.Name)));
            var planned = (SPS2003File)target.GetSpecificCommand<CommitItemCommand>().Single(c => c.CommitInfoItem.Name == "plan.txt").CommitInfoItem;
            Assert.Equal(new object[] { "The plan", plan.Properties["Created"], plan.Properties["Modified"] }, new[] { planned.Properties["Title"], planned.Properties["Created"], planned.Properties["Modified"] });

            // The commit asks the licensing service first: with no licence nothing reaches the tenant.
            new CommitToSPS2003Command(target).Execute();
            var tenant = new Microsoft.SharePoint.Client.ClientContext(siteUrl);
            Assert.False(tenant.Web.GetFileByServerRelativeUrl(planned.Url.Substring(planned.Url.IndexOf("/sites/"))).Exists);

            // Behind the upload's licence check, as the Online manager writes each planned version, earlier first (OnlineCommitter.WriteVersions).
            Microsoft.SharePoint.Client.ListItem WritePastTheCheck(SPS2013OnlineInfoStore store, SPS2003File file, System.Func<OnlineCommitter, bool> commitList)
            {
                using (var committer = new OnlineCommitter(store))
                {
                    Assert.True(commitList(committer));
                    committer.WriteVersions(file, _dir);
                }
                var written = tenant.Web.GetFileByServerRelativeUrl(file.Url.Substring(file.Url.IndexOf("/sites/")));
                var values = written.ListItemAllFields;
                string Text(Stream stream) => new StreamReader(stream).ReadToEnd();
                string Second(object date) => Convert.ToDateTime(date).ToUniversalTime().ToString("s");
                Assert.Equal(new object[] { "The plan", Second(file.DeploySource.Properties["Created"]), Second(file.DeploySource.Properties["Modified"]), "plan, second draft", "plan" },
                    new[] { values["Title"], Second(values["Created"]), Second(values["Modified"]), Text(written.OpenBinaryStream().Value), Text(written.Versions.First().OpenBinaryStream().Value) });
                return values;
            }
            var folder = (SPS2003Folder)planned.Parent;
            ClientContextHandler.CreateListItem(tenant.Web.Lists.GetById(documents.Guid), tenant, folder.Url.Substring(0, folder.Url.LastIndexOf('/')), folder.Name, Microsoft.SharePoint.Client.FileSystemObjectType.Folder);
            WritePastTheCheck(target, planned, committer => committer.CommitOne(target.GetSpecificCommand<ModifyListPropertiesCommand>().Single()));

            // Saved and opened again in a new project, the project plans the library dropped on the Online site as a new library, the
            // custom list as a list and the sub-site as a sub-site; the fields of the site's library pair by default.
            Assert.True(new SaveProjectCommand(project).Execute());
            project = new Project(project.ProjectFilePath, DbBoundaryUtils.GetDbBoundary(project.ProjectFilePath, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            source = (SPS2003InfoStore)project.AddStore(typeof(SPS2003InfoStore), InfoStoreLocation.Source);
            // Opened as the open command opens it; the browser's cookies it then loads need the program's registrations (TzDE2App).
            new LoadProjectCommand(project).Execute();
            // The first drop's planned uploads are still there, with their sources.
            Assert.Equal(new[] { "plan.txt", "q1.txt" }, target.GetSpecificCommand<CreateSPS2003FileCommand>().Where(c => c.SourceFile != null).Select(c => c.CommitInfoItem.Name).OrderBy(n => n));
            var minutes = ((CompositeInfoItem)source.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Minutes");
            var dropped = ((CompositeInfoItem)source.FirstRoot).AllDescendants.OfType<CompositeInfoItem>().Where(i => i == minutes || i.DisplayName == "Contacts" || i.DisplayName == "Team").ToArray();
            var onSite = new DeployItemsOptions(new InfoItemCollection(dropped), ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003RootWss>().Single(), new Dictionary<InfoItem, string>());
            onSite.CreateOptions();
            onSite.UpdateChildrenPropertySets();
            onSite.CreateMappings();
            onSite.DeploySecurity = false;
            onSite.ItemVersionsOption = DeployItemsOptions.ItemVersionsDeployment.Last;
            onSite.NumVersionsToDeploy = 2;
            Assert.Equal(new[] { "Team>SPS2003Wss", "Minutes>SPS2003DocumentLibrary", "Contacts>SPS2003List" }, dropped.Select(i => i.DisplayName + ">" + onSite[i].TargetType?.Name));
            var mapping = onSite.Mappings.Single(m => m.SourceSet.Name == minutes.ChildrenPropertySet.Name);
            Assert.Empty(new[] { "Title>Title", "Created>Created", "Modified>Modified", "Author>Author", "Editor>Editor" }.Except(mapping.Pairs.Select(p => p.Source.Name + ">" + p.Target.Name)));
            // "Add missing properties" as the deploy dialog adds them: the 2003 library's own column joins the new library's.
            Talnelio.DE2.SPS2003.Wizards.DeployWizardStepPropertyMapping.CreateNewProperties(new[] { minutes.ChildrenPropertySet["Department"] }, mapping, onSite.Target, new InfoItemCollection(dropped), this,
                mapping.TargetSet.Properties.Max(p => p.Order), out var newMatching, out var newProperties);
            Talnelio.DE2.SPS2003.Wizards.DeployWizardStepPropertyMapping.AddMissingPropertiesToTargetPropertySetAndUpdateMappers(mapping, newMatching, newProperties, onSite.Mappings);
            // The values as the deploy dialog maps them when it shows no step: the 2003 author to the site's user of that name.
            foreach (var details in onSite.GetValueMappingDetails(null, null))
                foreach (var pair in details.InitialMapping)
                    details.ValueMapping[pair.Key] = pair.Value;
            deploy = new DeployToSPSCommand(onSite);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            Assert.Equal("Ann", target.GetSpecificCommand<CreateSPS2003FileCommand>().Single(c => c.CommitInfoItem.Name == "Ann").CommitInfoItem.Properties["Title"]);
            // The reopened target commits as far as the licence check (no licence here), then the new library is written past the check
            // (the manager's list creation asks the licensing service too).
            Assert.True(new CommitToSPS2003Command(target).Execute());
            var newLibrary = (SPS2003DocumentLibrary)target.GetSpecificCommand<CreateSPS2003DocumentLibraryCommand>().Single().CommitInfoItem;
            var minutesValues = WritePastTheCheck(target, (SPS2003File)target.GetSpecificCommand<CommitItemCommand>().Single(c => c.CommitInfoItem.Name == "plan.txt" && c.CommitInfoItem.Parent == newLibrary).CommitInfoItem,
                committer =>
                {
                    var list = tenant.Web.Lists.Add(new Microsoft.SharePoint.Client.ListCreationInformation { Title = newLibrary.Title, TemplateType = newLibrary.ServerTemplate });
                    list.EnableVersioning = newLibrary.SupportVersions;
                    newLibrary.Guid = list.Id;
                    // Its columns as the manager's list creation gives them (UpdatePropertySet), Department among them.
                    return committer.CommitOne(new AssignNewPropertySetCommand(mapping.TargetSet, newLibrary, new List<string>()));
                });
            int author = siteUser.SiteUsers.GetByLoginName("STANDIN\\user").Id;
            Assert.Equal(new object[] { "Finance", author, "Stand-in user", author, "Stand-in user" }, new object[] { minutesValues["Department"],
                ((Microsoft.SharePoint.Client.FieldUserValue)minutesValues["Author"]).LookupId, ((Microsoft.SharePoint.Client.FieldUserValue)minutesValues["Author"]).LookupValue,
                ((Microsoft.SharePoint.Client.FieldUserValue)minutesValues["Editor"]).LookupId, ((Microsoft.SharePoint.Client.FieldUserValue)minutesValues["Editor"]).LookupValue });
        }

        [Fact]
        public void DocumentsOf2003DeployedIntoOnlineKeepEachVersionAndASecondDeployKeepsThem()
        {
            // A 2003 library with documents of 1, 2 and 3 versions, and an Online library that keeps versions.
            string[] names = { "Bericht Ä", "Plan Öl", "Übersicht Q1" };
            _server.AddList(_server.Url, "Reports", 101, true);
            using (var client = new System.Net.WebClient())
                for (int i = 0; i < names.Length; i++)
                    for (int version = 1; version <= i + 1; version++)
                        client.UploadString(_server.Url + "Reports/" + names[i] + ".txt", "PUT", names[i] + " " + version);
            const string siteUrl = "https://contoso.sharepoint.com/sites/overwrite2003";
            Microsoft.SharePoint.Client.StandInTenant.CreateSiteCollection(siteUrl, "Overwrite");
            var tenant = new Microsoft.SharePoint.Client.ClientContext(siteUrl).Web;
            tenant.Lists.GetByTitle("Documents").EnableVersioning = true;

            void DeployAndCommit(string project, DeployItemsOptions.ExistingItemsHandling handling)
            {
                var (deploy, target, _) = DeployAllVersions(project, siteUrl, "Reports", handling);
                Assert.True(deploy.Execute(), deploy.Exception?.ToString());
                CommitAllVersions(target, siteUrl);
            }
            string Text(Stream stream) => new StreamReader(stream).ReadToEnd();
            string[] Versions(string suffix) => names.Select(name => tenant.GetFileByServerRelativeUrl("/sites/overwrite2003/Shared Documents/" + name + suffix + ".txt"))
                .Select(file => file.Exists ? string.Join(", ", file.Versions.AsEnumerable().Select(v => Text(v.OpenBinaryStream().Value)).Concat(new[] { Text(file.OpenBinaryStream().Value) })) : null).ToArray();
            var written = new[] { "Bericht Ä 1", "Plan Öl 1, Plan Öl 2", "Übersicht Q1 1, Übersicht Q1 2, Übersicht Q1 3" };
            // The default "Add a numeric suffix": each document arrives with all its versions.
            DeployAndCommit("first", DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew);
            Assert.Equal(written, Versions(""));

            // "Overwrite matching files": each document is replaced by its versions.
            DeployAndCommit("overwrite", DeployItemsOptions.ExistingItemsHandling.Overwrite);
            Assert.Equal(written, Versions(""));

            // "Add a numeric suffix": the documents stay as they are, and copies under new names come with all their versions.
            DeployAndCommit("suffix", DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew);
            Assert.Equal(written, Versions(""));
            Assert.Equal(written, Versions(" 1"));
        }

        [Fact]
        public void ASecondDeployOverwritingIntoTheReusedFolderReplacesEachDocumentWithAllItsVersions()
        {
            // A 2003 library: a folder with a document of 2 versions, beside it documents of 1, 2, 3 and 3 versions, and more of one
            // version in both, so that the folder's documents and those beside it are deployed side by side.
            _server.AddList(_server.Url, "Berichte Süd", 101, true);
            UpdateListItems(_server.Url, "Berichte Süd", "<Method ID='1' Cmd='New'><Field Name='FSObjType'>1</Field><Field Name='BaseName'>Archiv Nord</Field></Method>");
            var docs = new[] { "Archiv Nord/Lagerliste Öl.txt", "Protokoll März.txt", "Zahlen", "Bericht", "Großes Bild" }
                .Concat(Enumerable.Range(1, 9).Select(i => (i > 3 ? "Archiv Nord/" : "") + "Beleg " + i)).ToArray();
            int[] counts = { 2, 1, 2, 3, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            using (var client = new System.Net.WebClient())
                for (int i = 0; i < docs.Length; i++)
                    for (int version = 1; version <= counts[i]; version++)
                        client.UploadString(_server.Url + "Berichte Süd/" + docs[i], "PUT", docs[i] + " " + version);
            const string siteUrl = "https://contoso.sharepoint.com/sites/reuse2003";
            Microsoft.SharePoint.Client.StandInTenant.CreateSiteCollection(siteUrl, "Reuse");
            var tenant = new Microsoft.SharePoint.Client.ClientContext(siteUrl).Web;
            tenant.Lists.GetByTitle("Documents").EnableVersioning = true;

            // Each deploy from a new project, its plan's deletes checked before its commit.
            void DeployAndCommit(string project, DeployItemsOptions.ExistingItemsHandling handling, bool useExistingFolders, IEnumerable<string> deleted)
            {
                Options.OptionDeployUseExistingContainers = useExistingFolders;
                var (deploy, target, documents) = DeployAllVersions(project, siteUrl, "Berichte Süd", handling);
                // The folder's documents and those beside it go on threads of their own; here they step together (each document waits
                // for one of the other thread's), as they meet on a busier machine.
                var pace = new System.Threading.Barrier(2);
                deploy.SourceHandler.ItemDeployed += (s, e) => { if (!(e.Sps2003Item is CompositeInfoItem)) pace.SignalAndWait(1000); };
                Assert.True(deploy.Execute(), deploy.Exception?.ToString());
                Options.OptionDeployUseExistingContainers = false;
                Assert.Equal(deleted, target.GetSpecificCommand<DeleteItemCommand>().Select(c => c.CommitInfoItem.Url.Substring(documents.Url.Length + 1)).OrderBy(n => n));
                CommitAllVersions(target, siteUrl);
            }
            string Text(Stream stream) => new StreamReader(stream).ReadToEnd();
            string[] Versions() => docs.Select(name => tenant.GetFileByServerRelativeUrl("/sites/reuse2003/Shared Documents/" + name))
                .Select(file => file.Exists ? string.Join(", ", file.Versions.AsEnumerable().Select(v => Text(v.OpenBinaryStream().Value)).Concat(new[] { Text(file.OpenBinaryStream().Value) })) : null).ToArray();
            var written = docs.Select((name, i) => string.Join(", ", Enumerable.Range(1, counts[i]).Select(version => name + " " + version))).ToArray();
            DeployAndCommit("first", DeployItemsOptions.ExistingItemsHandling.AddExtensionToNew, false, new string[0]);
            Assert.Equal(written, Versions());

            // Again with "Overwrite matching files" and "Use existing folders hierarchy": each document's own delete is planned, and
            // each arrives again with all its versions.
            DeployAndCommit("overwrite", DeployItemsOptions.ExistingItemsHandling.Overwrite, true, docs.OrderBy(n => n));
            Assert.Equal(written, Versions());
        }

        // A deploy from a new project: the 2003 library's items dropped on the Online library with all their versions, existing ones
        // handled as the deploy dialog sets it.
        private (DeployToSPSCommand, SPS2013OnlineInfoStore, SPS2003DocumentLibrary) DeployAllVersions(string project, string siteUrl, string library, DeployItemsOptions.ExistingItemsHandling handling)
        {
            var opened = NewProject(project);
            var target = ConnectOnline(opened, siteUrl);
            var source = ((CompositeInfoItem)Connect(opened, InfoStoreLocation.Source, true).FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == library);
            var documents = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().First();
            var options = new DeployItemsOptions(new InfoItemCollection(source.Children.Cast<InfoItem>()), documents, new Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            options.DeploySecurity = false;
            options.ItemVersionsOption = DeployItemsOptions.ItemVersionsDeployment.All;
            options.HandleExisting = handling;
            Options.OptionHandleExistingItem = (HandleExistingItem)handling;
            return (new DeployToSPSCommand(options), target, documents);
        }

        // The commit stops at the licence check; behind it the committer runs the store's commands in its order, each version of an
        // upload written as the Online manager writes it, a folder made in its library.
        private void CommitAllVersions(SPS2013OnlineInfoStore target, string siteUrl)
        {
            new CommitToSPS2003Command(target).Execute();
            using (var committer = new OnlineCommitter(target))
                foreach (Command command in target.ExecutedCommandsOrdered(new ExecutionReport()).ToArray())
                    if (command is CreateSPS2003FileCommand upload)
                        committer.WriteVersions((SPS2003File)upload.CommitInfoItem, _dir);
                    else if (command is CreateSPS2003FolderCommand made)
                        ClientContextHandler.CreateListItem(new Microsoft.SharePoint.Client.ClientContext(siteUrl).Web.Lists.GetById(made.NewFolder.GetParentList().Guid), new Microsoft.SharePoint.Client.ClientContext(siteUrl),
                            made.NewFolder.Url.Substring(0, made.NewFolder.Url.LastIndexOf('/')), made.NewFolder.Name, Microsoft.SharePoint.Client.FileSystemObjectType.Folder);
                    else
                        Assert.True(committer.CommitOne(command), command + ": " + (command as CommitCommand)?.FailureMessage);
        }

        [Fact]
        public void AColumnWithASpaceInItsNameIsReadWithItsValue()
        {
            // A Number column "Fleet size" added to the library as a 2003 user adds it (named Fleet_x0020_size), and a document's value in it.
            using (var client = new System.Net.WebClient())
            {
                client.UploadString(_server.Url + "Shared%20Documents/fleet.txt", "PUT", "fleet");
                client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                client.UploadString(_server.Url + "_vti_bin/lists.asmx", "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body><UpdateList xmlns='http://schemas.microsoft.com/sharepoint/soap/'>" +
                    "<listName>Shared Documents</listName><newFields><Fields><Method ID='1'><Field Type='Number' DisplayName='Fleet size' /></Method></Fields></newFields></UpdateList></soap:Body></soap:Envelope>");
            }
            UpdateListItems(_server.Url, "Shared Documents", "<Method ID='1' Cmd='Update'><Field Name='ID'>1</Field><Field Name='Fleet_x0020_size'>12</Field></Method>");
            var fleet = Library(Connect(NewProject(), InfoStoreLocation.Source, false)).AllDescendants.OfType<SPS2003File>().Single();
            Assert.Equal(12d, fleet.Properties["Fleet_x0020_size"]);
        }

        // "Add missing properties" as the deploy dialog adds them (DeployWizardStepPropertyMapping.CreateNewProperties): a 2003 library's
        // date column, its documents dropped on another library, joins that library as a date column.
        [Fact]
        public void ADateColumnAddedAsMissingToTheLibraryDroppedOnStaysADateColumn()
        {
            _server.AddList(_server.Url, "Minutes", 101, true);
            using (var client = new System.Net.WebClient())
            {
                client.UploadString(_server.Url + "Minutes/june.txt", "PUT", "june");
                client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                client.UploadString(_server.Url + "_vti_bin/lists.asmx", "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body><UpdateList xmlns='http://schemas.microsoft.com/sharepoint/soap/'>" +
                    "<listName>Minutes</listName><newFields><Fields><Method ID='1'><Field Type='DateTime' DisplayName='Due' /></Method></Fields></newFields></UpdateList></soap:Body></soap:Envelope>");
            }
            var project = NewProject();
            var minutes = ((CompositeInfoItem)Connect(project, InfoStoreLocation.Source, false).FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Minutes");
            var target = Library(Connect(project, InfoStoreLocation.Target, false));
            var options = new DeployItemsOptions(new InfoItemCollection(minutes.Children.Cast<InfoItem>()), target, new Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            var mapping = options.Mappings.Single(m => m.SourceSet.Name == minutes.ChildrenPropertySet.Name);
            Talnelio.DE2.SPS2003.Wizards.DeployWizardStepPropertyMapping.CreateNewProperties(new[] { minutes.ChildrenPropertySet["Due"] }, mapping, target, new InfoItemCollection(minutes.Children.Cast<InfoItem>()), this,
                mapping.TargetSet.Properties.Max(p => p.Order), out _, out var newProperties);
            Assert.Equal(Talnelio.DE2.BusinessLogic.PropertyType.DateTime, minutes.ChildrenPropertySet["Due"].PropertyType);
            Assert.Equal(Talnelio.DE2.BusinessLogic.PropertyType.DateTime, newProperties.Single().PropertyType);
        }

        [Fact]
        public void EachVersionOfADocumentIsReadWithItsOwnSize()
        {
            using (var client = new System.Net.WebClient())
                foreach (string draft in new[] { "plan", "plan, second draft", "plan, third and last draft" })
                    client.UploadString(_server.Url + "Shared%20Documents/plan.txt", "PUT", draft);
            var plan = Library(Connect(NewProject(), InfoStoreLocation.Source, true)).AllDescendants.OfType<SPS2003File>().First().LastVersion;
            Assert.Equal(new[] { 4d, 18d, 26d }, new[] { plan.PrevVersion.PrevVersion.Size, plan.PrevVersion.Size, plan.Size });
        }

        // A library whose documents the site's user wrote (Created By and Modified By "id;#name", as the Lists service gives them), read
        // with all versions, saved and opened again: the project opens unmodified, the site holding its users as they were read.
        [Fact]
        public void ALibraryASiteUserWroteOpensUnmodifiedWithTheSitesUsers()
        {
            using (var client = new System.Net.WebClient())
                foreach (string draft in new[] { "plan", "plan, second draft" })
                    client.UploadString(_server.Url + "Shared%20Documents/plan.txt", "PUT", draft);
            var project = NewProject();
            var source = Connect(project, InfoStoreLocation.Source, true);
            string Users() => string.Join(", ", ((SPS2003Site)Library(source).Parent).Users.Cast<Talnelio.Common.SPS2003Handler.Security.SPUser>().Select(u => u.LoginName));
            string read = Users();
            Assert.True(new SaveProjectCommand(project).Execute());
            project = new Project(project.ProjectFilePath, DbBoundaryUtils.GetDbBoundary(project.ProjectFilePath, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            source = (SPS2003InfoStore)project.AddStore(typeof(SPS2003InfoStore), InfoStoreLocation.Source);
            new LoadProjectCommand(project).Execute();
            Assert.False(project.Modified);
            Assert.Equal(new object[] { "STANDIN\\user", read }, new object[] { Library(source).AllDescendants.OfType<SPS2003File>().First().Properties["Author"], Users() });
        }

        // A site's navigation settings as the reader takes them from a 2007 or later server (SPSReader): the current navigation
        // inherited, sub-sites and pages shown, hidden links left out; kept when the project is saved and opened again.
        [Fact]
        public void ASitesNavigationSettingsAreKeptWhenTheProjectIsSavedAndOpenedAgain()
        {
            const string siteUrl = "https://fabrikam.sharepoint.com/sites/navigation2003";
            Microsoft.SharePoint.Client.StandInTenant.CreateSiteCollection(siteUrl, "Navigation");
            var project = NewProject();
            SPS2003RootWss Site(SPS2003InfoStore store) => ((CompositeInfoItem)store.FirstRoot).AllDescendants.OfType<SPS2003RootWss>().Single();
            var site = Site(ConnectOnline(project, siteUrl));
            site.InheritCurrentNavigation = true;
            site.GlobalIncludeSubSites = true;
            site.CurrentIncludePages = true;
            site.ExcludedUrlsWithGuid = new System.Collections.Hashtable { { "/sites/navigation2003/old", "0f8fad5b-d9cb-469f-a165-70867728950e" } };
            site.ExcludedCurrentNavUrlsWithGuid = new System.Collections.Hashtable { { "/sites/navigation2003/Pages/draft.aspx", "7c9e6679-7425-40de-944b-e07fc1f90ae7" } };
            Assert.True(new SaveProjectCommand(project).Execute());

            project = new Project(project.ProjectFilePath, DbBoundaryUtils.GetDbBoundary(project.ProjectFilePath, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            new LoadProjectCommand(project).Execute();
            site = Site(target);
            string Urls(System.Collections.Hashtable urls) => string.Join(";", urls.Cast<System.Collections.DictionaryEntry>().Select(e => e.Key + "=" + e.Value));
            Assert.Equal(new object[] { true, true, false, false, true, "/sites/navigation2003/old=0f8fad5b-d9cb-469f-a165-70867728950e", "/sites/navigation2003/Pages/draft.aspx=7c9e6679-7425-40de-944b-e07fc1f90ae7" },
                new object[] { site.InheritCurrentNavigation, site.GlobalIncludeSubSites, site.GlobalIncludePages, site.CurrentIncludeSubsites, site.CurrentIncludePages,
                    Urls(site.ExcludedUrlsWithGuid), Urls(site.ExcludedCurrentNavUrlsWithGuid) });
        }

        [Fact]
        public void TheValueMappingStepKeepsTheMatchesItWasGiven()
        {
            // A 2003 library's documents by the site's user, a user of the Online site too, and by Ann, who isn't.
            var ann = new System.Xml.XmlDocument();
            ann.LoadXml("<Users><User LoginName=\"STANDIN\\ann\" Name=\"Ann\" Email=\"\" Notes=\"\" /></Users>");
            new Talnelio.Common.SPHandlerBase.WSWrappers.SPS2003UserGroupWsWrapper(new SPS2003NetworkConfiguration { TargetCredentials = new System.Net.NetworkCredential() }).AddUserCollectionToRole(_server.Url, "Reader", ann.DocumentElement);
            using (var client = new System.Net.WebClient())
                foreach (string name in new[] { "mine.txt", "anns.txt" })
                    client.UploadString(_server.Url + "Shared%20Documents/" + name, "PUT", name);
            string annId = StandInContent().SelectSingleNode("//User[@LoginName='STANDIN\\ann']/@ID").Value;
            UpdateListItems(_server.Url, "Shared Documents", "<Method ID='1' Cmd='Update'><Field Name='ID'>2</Field><Field Name='Author'>" + annId + ";#Ann</Field></Method>");
            const string siteUrl = "https://fabrikam.sharepoint.com/sites/authors2003";
            Microsoft.SharePoint.Client.StandInTenant.CreateSiteCollection(siteUrl, "Authors");
            var web = new Microsoft.SharePoint.Client.ClientContext(siteUrl).Web;
            _ = web.CurrentUser;
            web.EnsureUser("STANDIN\\user").Title = "Stand-in user";
            var project = NewProject();
            var target = ConnectOnline(project, siteUrl);
            var source = Connect(project, InfoStoreLocation.Source, false);
            // Saved and opened again: the library's user field keeps the site's users as its legal values.
            Assert.True(new SaveProjectCommand(project).Execute());
            project = new Project(project.ProjectFilePath, DbBoundaryUtils.GetDbBoundary(project.ProjectFilePath, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            source = (SPS2003InfoStore)project.AddStore(typeof(SPS2003InfoStore), InfoStoreLocation.Source);
            new LoadProjectCommand(project).Execute();
            IEnumerable<string> Logins() => target.InfoStoreSecurity.GetAllEntitiesNames((InfoItem)target.FirstRoot);
            var claimsLogins = Logins().Where(login => login.Contains("|")).ToArray();

            // Dropped on the Online site's library through the Deploy Wizard (StartDeployToSPSCommand's), its steps as Next takes them; the
            // step it shows for Ann, left as it is, keeps the site's user mapped.
            var documents = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().First();
            var wizardType = typeof(DeployItemsOptions).Assembly.GetType("Talnelio.DE2.SPS2003.Wizards.DeployWizard");
            var wizard = Activator.CreateInstance(wizardType, new InfoItemCollection(Library(source).Children.Cast<InfoItem>()), documents, new Talnelio.DE2.BusinessLogic.Security.SecurityEntityMapping(source.InfoStoreSecurity, target.InfoStoreSecurity),
                new Talnelio.DE2.BusinessLogic.Security.PermissionMapping(source.InfoStoreSecurity, target.InfoStoreSecurity), new Talnelio.DE2.BusinessLogic.Security.SecurityGroupsMapping(source.InfoStoreSecurity, target.InfoStoreSecurity), new Dictionary<InfoItem, string>());
            object Wizard(string member) => wizardType.GetMethod(member) is System.Reflection.MethodInfo method ? method.Invoke(wizard, null)
                : wizardType.GetField(member, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(wizard);
            var generator = Wizard("get_OptionsMappingGenerator");
            generator.GetType().GetMethod("WaitForDeployItemsOptions").Invoke(generator, null);
            var options = (DeployItemsOptions)Wizard("DeployOptions");
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            Wizard("SetupValueMappings");
            var step = ((IEnumerable<Talnelio.DE2.SPS2003.Wizards.DeployWizardStepValueMapping>)Wizard("_allValueMappings")).Single(s => s.Property.Name == "Author");
            Assert.True(step.AllowMovingNext());
            Assert.Equal("Stand-in user (STANDIN\\user)", step.ValueMapping["Stand-in user (STANDIN\\user)"]);
            // Deployed so, Ann's file has the system account as its author, a legal value of the library: no item is problematic.
            Wizard("UpdatePropertiesValues");
            var deploy = new DeployToSPSCommand(options);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            Assert.Empty(documents.AllDescendants.Where(TargetValidator.IsProblematic).Select(i => i.Name));
            // The system account, no user of the site, leaves the site users' claims logins as they were.
            Assert.Empty(claimsLogins.Except(Logins()));
        }

        [Fact]
        public void AVirtualServerTheStandInDoesNotServeFailsWithTheManagersMessage()
        {
            var netConfig = new SPS2003NetworkConfiguration { TargetCredentials = new System.Net.NetworkCredential() };
            using (var manager = new SPS2003ContentsManager(netConfig, null))
            {
                var error = Assert.ThrowsAny<TalnelioException>(() => manager.GetRootSitesLite(new VirtualServer(Guid.NewGuid(), _server.Url + "nosuch")));
                Assert.Equal("Failed to get the root sites of Virtual Server '" + _server.Url + "nosuch'", error.Message);
            }
        }

        [Fact]
        public void TheConnectionCheckTakesTheSecureBindingOfAWebServerWhenSslIsPreferred()
        {
            // An IIS web site that answers on a plain port listed first and on a secure one.
            var plain = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            var secure = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            plain.Start();
            secure.Start();
            try
            {
                var webServer = new Talnelio.Common.SPS2003Handler.IIsWebServer("W3SVC/1", "Default Web Site");
                webServer.AddBinding("127.0.0.1", ((System.Net.IPEndPoint)plain.LocalEndpoint).Port.ToString(), "", false);
                webServer.AddBinding("127.0.0.1", ((System.Net.IPEndPoint)secure.LocalEndpoint).Port.ToString(), "", true);

                Assert.True(webServer.GetFirstAccessibleBinding("localhost", true).Secure);
                Assert.False(webServer.GetFirstAccessibleBinding("localhost", false).Secure);
            }
            finally
            {
                plain.Stop();
                secure.Stop();
            }
        }

        [Fact]
        public void AnUploadWhoseLocalFileIsGoneLeavesTheDocumentAlreadyThere()
        {
            string local = Path.Combine(_dir, "form.xsn");
            string url = _server.Url.TrimEnd('/') + "/Shared Documents/form.xsn";
            // Signed in with the server's own credentials, not an Azure app.
            Talnelio.Common.Options.OptionUseAzureAuthentication = false;
            File.WriteAllText(local, "first form");
            new UploadFile(local, url, System.Net.CredentialCache.DefaultNetworkCredentials, null).UploadHttpWebRequest();
            File.Delete(local);

            Assert.ThrowsAny<ApplicationException>(() => new UploadFile(local, url, System.Net.CredentialCache.DefaultNetworkCredentials, null).UploadHttpWebRequest());
            Assert.Equal("first form", new System.Net.WebClient().DownloadString(url));
        }

        [Fact]
        public void AWebPartExportedInTheV3SchemaIsReadAndSetByItsProperties()
        {
            // A part as the web part manager exports it, handed to CreateWebPart as ConvertWebPart does.
            var export = new System.Xml.XmlDocument();
            export.LoadXml("<webParts><webPart xmlns=\"http://schemas.microsoft.com/WebPart/v3\"><metaData><type name=\"ImageWebPart\" /></metaData>"
                + "<data><properties><property name=\"Title\" type=\"string\">Logo</property></properties></data></webPart></webParts>");
            TzSPWebPart part = TzSPWebPart.CreateWebPart(export.DocumentElement, "ImageWebPart", "Microsoft.SharePoint");
            part.SetPropertyValue("ImageLink", "/sites/old/logo.png");

            Assert.Equal("Logo", part.GetPropertyValue("Title"));
            Assert.Equal("/sites/old/logo.png", part.GetPropertyValue("ImageLink"));
        }

        [Fact]
        public void ALibrarysColumnSetDuplicatedInTheMetadataViewIsNamedAsItsCopy()
        {
            var target = (TargetStore)Connect(NewProject(), InfoStoreLocation.Target, false);
            var columns = Library(target).ChildrenPropertySet;
            var metadata = new PropertiesInfoStore(target);
            var duplicate = new StartReplicatePropertySetCommand(new Talnelio.DE2.GUI.PropertiesInfoStoreVisualManager(metadata),
                metadata.Roots.OfType<PropertySetItem>().Single(s => s.BaseInfoItemPropertySet == columns));
            Assert.True(duplicate.Execute(), duplicate.Exception?.ToString());

            var copy = target.PropertySets.Single(s => s.Name == columns.Name + " (Copy)");
            Assert.Equal(columns.Name + " (Copy)", metadata.Roots.OfType<PropertySetItem>().Single(s => s.BaseInfoItemPropertySet == copy).Name);
        }

        // Two 2003 libraries dropped on the site as new libraries, a document of the first related (a Related Items value) to one of
        // its own library and to one of the second: the commit creates the one of its own library before it.
        [Fact]
        public void ADocumentRelatedToOneOfItsLibraryAndToOneOfAnotherIsCommittedAfterTheOneOfItsLibrary()
        {
            _server.AddList(_server.Url, "Reports", 101, false);
            _server.AddList(_server.Url, "Minutes", 101, false);
            using (var client = new System.Net.WebClient())
                foreach (string document in new[] { "Reports/a.txt", "Reports/b.txt", "Minutes/m.txt" })
                    client.UploadString(_server.Url + document, "PUT", document);
            var project = NewProject();
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var source = Connect(project, InfoStoreLocation.Source, false);
            var libraries = ((CompositeInfoItem)source.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Where(l => l.Title == "Reports" || l.Title == "Minutes").ToArray();
            var options = new DeployItemsOptions(new InfoItemCollection(libraries), ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003RootWss>().Single(), new Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            options.DeploySecurity = false;
            var deploy = new DeployToSPSCommand(options);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            var uploads = target.GetSpecificCommand<CreateSPS2003FileCommand>().ToDictionary(c => c.NewFile.Name);
            var related = target.CreateProperty("RelatedItems", "Related Items", string.Empty, Talnelio.DE2.BusinessLogic.PropertyType.Note,
                false, false, true, false, null, false, true, false, false, null);
            related.SetExtraData("Type", "RelatedItems");
            uploads["a.txt"].NewFile.GetParentList().ChildrenPropertySet.Add(related);
            uploads["a.txt"].NewFile.Properties[related] = "[{\"ItemId\":\"" + ((SPS2003File)uploads["b.txt"].SourceFile).SpsId + "\"},{\"ItemId\":\""
                + ((SPS2003File)uploads["m.txt"].SourceFile).SpsId + "\",\"ListId\":\"" + libraries.Single(l => l.Title == "Minutes").Guid + "\"}]";

            string order = string.Join(" ", target.ExecutedCommandsOrdered(new ExecutionReport()).OfType<CreateSPS2003FileCommand>().Select(c => c.NewFile.Name));
            Assert.True(order.IndexOf("m.txt") < order.IndexOf("a.txt") && order.IndexOf("b.txt") < order.IndexOf("a.txt"), order);
        }
    }
}
