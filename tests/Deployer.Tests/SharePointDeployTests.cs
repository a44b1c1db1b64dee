using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Unity;
using Unity.Lifetime;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003;
using Xunit;
using File = System.IO.File;

namespace Deployer.Tests
{
    /// <summary>
    /// The Deployer's central job: a file-system folder deployed into a SharePoint Online document library
    /// (060's store as source, 062's Online store over 043's manager and the client object model stand-in as target),
    /// up to the commit, which needs a licence.
    /// </summary>
    public class SharePointDeployTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "spdeploy-" + Guid.NewGuid().ToString("N"));

        public SharePointDeployTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Docs"));
            // The contents manager reads its site templates beside the program's exe; under the runner
            // that exe is the runner, so the file is put beside it for the test.
            if (!File.Exists(_templates))
            {
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "CustomTemplateXml.xml"), _templates);
                _copiedTemplates = true;
            }
            // What the program registers at start (TzDE2App.RegisterTypes) and this job resolves.
            Container.Current.RegisterInstance<IInvalidCharsMap>(Options.OptionInvalidCharsMapping);
            Container.Current.RegisterType<IExecutionReport, ExecutionReport>(new ContainerControlledLifetimeManager());
        }
        private readonly string _templates = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "CustomTemplateXml.xml");
        private readonly bool _copiedTemplates;
        private readonly bool _azureSignIn = Options.OptionUseAzureAuthentication, _cookieSignIn = Options.OptionUseIECookieBasedAuthentication;

        public void Dispose()
        {
            Options.OptionUseAzureAuthentication = _azureSignIn;
            Options.OptionUseIECookieBasedAuthentication = _cookieSignIn;
            if (_copiedTemplates) File.Delete(_templates);
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // The licence gate (DEProject's licensed store types) stands before this point: the project's base holds
        // the two stores a licence would allow. No licence is installed, so the commit that follows is refused.
        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        // One site per test: the stand-in tenant lives as long as the test process.
        private readonly string _siteUrl = "https://fabrikam.sharepoint.com/sites/deploy" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private List NewSite()
        {
            StandInTenant.CreateSiteCollection(_siteUrl, "Deploy");
            var library = new ClientContext(_siteUrl).Web.Lists.Add(new ListCreationInformation { Title = "Shared Documents", TemplateType = 101 });
            File.WriteAllText(Path.Combine(_dir, "Docs", "plan.txt"), "plan");
            File.WriteAllText(Path.Combine(_dir, "Docs", "budget.csv"), "a,b");
            return library;
        }

        private Project NewProject()
        {
            var file = Path.Combine(_dir, "project.tde");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "Db", "skeleton_Sqlite.tde"), file);
            return new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
        }

        // The deploy's options, with the Deploy Wizard's permission mapping as its Suggest makes it.
        private static DeployItemsOptions OptionsWithPermissions(InfoStore source, InfoStore target, InfoItemCollection items, SPS2003DocumentLibrary library)
        {
            var options = new DeployItemsOptions(items, library, new Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            var permissions = new Talnelio.DE2.BusinessLogic.Security.PermissionMapping(source.InfoStoreSecurity, target.InfoStoreSecurity);
            permissions.GenerateSuggestion(library, items, options);
            target.InfoStoreSecurity.UpdatePermissionMapping(permissions);
            return options;
        }

        // Reads the site into the Online store as the connection wizard does; returns its "Shared Documents" library.
        private SPS2003DocumentLibrary Connect(SPS2013OnlineInfoStore store, string siteUrl = null, string library = "Shared Documents", bool versions = false)
        {
            siteUrl = siteUrl ?? _siteUrl;
            // Signed in with the browser's cookies (an option of the program), not through an Azure app.
            Options.OptionUseAzureAuthentication = false;
            Options.OptionUseIECookieBasedAuthentication = true;
            var reader = (SPSReader)store.CreateReader();
            reader.ServerName = siteUrl;
            Assert.True(reader.CheckPermissions(siteUrl, "", "", null, null, null));
            reader.VirtualServers = new Talnelio.Common.SPS2003Handler.VirtualServerCollection();
            reader.VirtualServers.Add(store.NetworkConfiguration.VirtualServers.First());
            reader.RootSites = reader.GetRootSitesOfVirtualServer(reader.VirtualServers[0]);
            reader.TotalDepthToGoForReadingSubsite = 2;
            reader.ReadAllDocumentVersions = versions;
            var connect = new ConnectToSPSCommand(reader);
            Assert.True(connect.Execute(), connect.Exception?.ToString());
            return ((CompositeInfoItem)store.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == library);
        }

        [Fact]
        public void AFolderWithTwoFilesDeployedToADocumentLibraryWaitsForALicensedCommit()
        {
            var library = NewSite();
            var project = NewProject();
            var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);

            var add = new AddFileSystemRootCommand(source, "Docs", Path.Combine(_dir, "Docs"), false);
            Assert.True(add.Execute(), add.Exception?.ToString());
            var targetLibrary = Connect(target);

            var options = new DeployItemsOptions(new InfoItemCollection(source.Roots.Cast<InfoItem>()), targetLibrary, new Dictionary<InfoItem, string>());
            options.CreateOptions();
            options.UpdateChildrenPropertySets();
            options.CreateMappings();
            // The mapping step's "Add missing" lists the files' properties the library lacks (the library has attachments).
            Assert.Contains(options.Mappings.SelectMany(m => m.GetMissingProperties()), p => p.Name == "Owner");
            var deploy = new DeployToSPSCommand(options);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            // Deploying plans one commit command per item: the folder and its two files.
            Assert.Equal(new[] { "Docs", "budget.csv", "plan.txt" },
                target.GetSpecificCommand<CommitItemCommand>().Select(c => c.CommitInfoItem.Name).OrderBy(n => n, StringComparer.Ordinal));

            // The committer asks the licensing service first; with no licence nothing reaches the library.
            new CommitToSPS2003Command(target).Execute();
            Assert.Empty(library.RootFolder.Folders.Where(f => f.Name == "Docs"));
        }
        /// <summary>
        /// The Online target's committer dispatching one planned command, as its Commit does after the licence check; a folder and
        /// a document go on past the manager's own licence check as the manager writes them (VerificationRunner.UploadPastTheCheck).
        /// As in the commit, a command that went through leaves the store, and an item it created its deploy source, each version's (CommitCreateFolder,
        /// FinalizeAfterCommit).
        /// </summary>
        private sealed class OnlineCommitter : Talnelio.DE2.SPS2003.Helper_classes.SPRemoteCommitter
        {
            public OnlineCommitter(SPS2013OnlineInfoStore store) : base(store) { InitContentsManager(); }

            public bool CommitOne(Talnelio.Common.Commands.Command command, string siteUrl)
            {
                var site = new ClientContext(siteUrl);
                if (command is CreateSPS2003FolderCommand made)
                    made.NewFolder.SpsId = Talnelio.Common.SP2013OnlineHandler.ClientContextHandler.CreateListItem(site.Web.Lists.GetById(made.NewFolder.GetParentList().Guid), site,
                        made.NewFolder.Url.Substring(0, made.NewFolder.Url.LastIndexOf('/')), made.NewFolder.Name, FileSystemObjectType.Folder).Id.ToString();
                else if (command is CreateSPS2003FileCommand upload)
                    upload.NewFile.SpsId = VerificationRunner.UploadPastTheCheck((Talnelio.Common.SP2013OnlineHandler.SP2013RemoteContentsManager)_contentManager, (Talnelio.Common.SPS2003Handler.ListItem)typeof(SPS2003File).Assembly
                        .GetType("Talnelio.DE2.SPS2003.SPS2003Converter").GetMethod("GetFileManager", new[] { typeof(SPS2003File) }).Invoke(null, new object[] { upload.NewFile }), upload.NewFile.DeploySource.Url).ToString();
                else if (!ConcreteCommitCommand(command))
                    return false;
                if (command is CreateSPS2003FolderCommand)
                    ((CommitCommand)command).CommitInfoItem.DeploySource = null;
                for (var created = (command as CreateSPS2003FileCommand)?.NewFile; created != null; created = (SPS2003File)created.PrevVersion)
                    created.DeploySource = null;
                RemoveCommand((InfoItemCommand)command);
                return true;
            }
        }

        // The commit asks the licensing service first; behind that check the committer runs the store's commands in its order, with
        // the store committing (BaseCommitter's StartCommiting), so the items it writes plan no updates of their own.
        private void CommitPastTheCheck(SPS2013OnlineInfoStore target)
        {
            new CommitToSPS2003Command(target).Execute();
            Action<string> committing = name => typeof(InfoStore).GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(target, null);
            committing("StartCommiting");
            using (var committer = new OnlineCommitter(target))
                foreach (CommitCommand command in target.ExecutedCommandsOrdered(new ExecutionReport()).ToArray())
                    Assert.True(committer.CommitOne(command, _siteUrl), command.Description + " " + command.CommitInfoItem.Name + ": " + command.FailureMessage);
            committing("EndCommiting");
            Assert.Empty(target.ExecutedCommandsOrdered(new ExecutionReport()));
        }

        // The Deploy Wizard's security step plans "Use unique permissions" and "Modifying permissions" for each folder and file, with
        // the permission mapping its progress step hands the target; one commit, in the store's order, sets them after the items.
        [Fact]
        public void AFolderTreesPermissionsGoThroughInOneCommit()
        {
            NewSite();
            Directory.CreateDirectory(Path.Combine(_dir, "Docs", "Unterlagen Büro"));
            File.WriteAllText(Path.Combine(_dir, "Docs", "Unterlagen Büro", "Bericht Ä.txt"), "Bericht");
            var project = NewProject();
            var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            Assert.True(new AddFileSystemRootCommand(source, "Docs", Path.Combine(_dir, "Docs"), false).Execute());
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            var library = Connect(target);
            var items = new InfoItemCollection(source.Roots.Cast<InfoItem>());
            var options = OptionsWithPermissions(source, target, items, library);
            var deploy = new DeployToSPSCommand(options);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            // None of its commands fails (a file's second "Use unique permissions" did).
            var failed = new List<string>();
            EventHandler<Talnelio.Common.Commands.CommandFailedEventArgs> onFailed = (sender, e) => failed.Add(e.Command.Description);
            Talnelio.Common.Commands.CommandManager.CommandFailed += onFailed;
            try { Assert.True(new Talnelio.DE2.SPS2003.Security.DeploySecurityCommand(deploy.SourceHandler, options).Execute()); }
            finally { Talnelio.Common.Commands.CommandManager.CommandFailed -= onFailed; }
            Assert.Empty(failed);
            Assert.Equal(10, target.GetSpecificCommand<CommitItemCommand>().Count(c => c.CommandType == CommitCommandType.SecurityInheritance || c.CommandType == CommitCommandType.SecurityAcl));
            // And the library's own "Use unique permissions" (Edit Permissions).
            Assert.True(new Talnelio.DE2.BusinessLogic.Security.BreakSecurityInheritanceCommand(library).Execute());

            CommitPastTheCheck(target);
            // No item of the site is drawn problematic (its files' Created By and Modified By are the system account).
            Assert.Empty(((CompositeInfoItem)library.Parent).AllDescendants.Where(TargetValidator.IsProblematic));
            var written = new ClientContext(_siteUrl).Web.Lists.GetById(library.Guid);
            Assert.Equal(new[] { true, true, true, true, true, true }, written.GetItems(CamlQuery.CreateAllItemsQuery()).Select(i => i.HasUniqueRoleAssignments).Concat(new[] { written.HasUniqueRoleAssignments }));
        }
        // A tree in the library, as a committed deploy leaves it; in the target a document of 3 versions, a folder of two and another
        // document are deleted and a folder renamed, File > Save, and the project opened again (as /commit /nogui opens it) commits them all.
        [Fact]
        public void DeletesPlannedInTheTargetCommitAfterTheProjectIsOpenedAgain()
        {
            var root = NewSite().RootFolder;
            FileCreationInformation Text(string name) => new FileCreationInformation { Url = name, Content = System.Text.Encoding.UTF8.GetBytes(name) };
            foreach (var name in new[] { "Grundriss Erdgeschoss.txt", "Kontakte B\u00fcro.txt", "Bleibt.txt" })
                root.Files.Add(Text(name));
            new ClientContext(_siteUrl).Web.Lists.GetByTitle("Shared Documents").EnableVersioning = true;
            for (int version = 2; version <= 3; version++)
                root.Files.Add(new FileCreationInformation { Url = "Grundriss Erdgeschoss.txt", Content = new byte[version], Overwrite = true });
            var fotos = root.Folders.Add("Fotos Baustelle");
            fotos.Files.Add(Text("Eins.txt"));
            fotos.Files.Add(Text("Zwei.txt"));
            root.Folders.Add("Pl\u00e4ne").Files.Add(Text("Plan.txt"));
            var project = NewProject();
            var library = Connect((SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target), versions: true);
            foreach (var name in new[] { "Grundriss Erdgeschoss.txt", "Fotos Baustelle", "Kontakte B\u00fcro.txt" })
                Assert.True(new DeleteItemCommand(library.Children.Cast<InfoItem>().Single(i => i.Name == name)).Execute());
            Assert.True(new RenameSPS2003ItemCommand(library.Children.Cast<InfoItem>().Single(i => i.Name == "Pl\u00e4ne"), "Pl\u00e4ne alt").Execute());
            Assert.True(new SaveProjectCommand(project).Execute());

            // Opened again as the open command opens it (the browser's cookies it then loads need the program's registrations, TzDE2App).
            project = new Project(project.ProjectFilePath, DbBoundaryUtils.GetDbBoundary(project.ProjectFilePath, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            new LoadProjectCommand(project).Execute();
            CommitPastTheCheck(target);
            var written = new ClientContext(_siteUrl).Web.Lists.GetByTitle("Shared Documents").RootFolder;
            Assert.Equal("Bleibt.txt", string.Join(",", written.Files.Select(f => f.Name)));
            Assert.Equal("Pl\u00e4ne alt:Plan.txt", string.Join(",", written.Folders.Select(f => f.Name + ":" + string.Join(",", f.Files.Select(x => x.Name)))));
        }
        // The same for a tree this project deployed and committed: deletes of a deployed folder (with its files) and document planned
        // after File > Save, saved, and committed once the project is opened again (issue 71).
        [Fact]
        public void DeletesOfDeployedItemsCommitAfterTheProjectIsOpenedAgain()
        {
            NewSite();
            foreach (var file in new[] { "Fotos Baustelle/Eins.txt", "Fotos Baustelle/Zwei.txt", "Pl\u00e4ne/Plan.txt", "Kontakte B\u00fcro.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_dir, "Docs", file)));
                File.WriteAllText(Path.Combine(_dir, "Docs", file), file);
            }
            var project = NewProject();
            var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            Assert.True(new AddFileSystemRootCommand(source, "Docs", Path.Combine(_dir, "Docs"), false).Execute());
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            var deploy = new DeployToSPSCommand(OptionsWithPermissions(source, target, new InfoItemCollection(source.Roots.Cast<InfoItem>()), Connect(target)));
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            CommitPastTheCheck(target);
            Assert.True(new SaveProjectCommand(project).Execute());
            var docs = (CompositeInfoItem)((CompositeInfoItem)target.FirstRoot).AllDescendants.Single(i => i.Name == "Docs");
            foreach (var name in new[] { "Fotos Baustelle", "Kontakte B\u00fcro.txt" })
                Assert.True(new DeleteItemCommand(docs.Children.Cast<InfoItem>().Single(i => i.Name == name)).Execute());
            Assert.True(new RenameSPS2003ItemCommand(docs.Children.Cast<InfoItem>().Single(i => i.Name == "Pl\u00e4ne"), "Pl\u00e4ne alt").Execute());
            Assert.True(new SaveProjectCommand(project).Execute());
            project = new Project(project.ProjectFilePath, DbBoundaryUtils.GetDbBoundary(project.ProjectFilePath, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            new LoadProjectCommand(project).Execute();
            CommitPastTheCheck(target);
            var written = new ClientContext(_siteUrl).Web.Lists.GetByTitle("Shared Documents").RootFolder.Folders.Single(f => f.Name == "Docs");
            Assert.Equal("budget.csv,plan.txt", string.Join(",", written.Files.Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal)));
            Assert.Equal("Pl\u00e4ne alt:Plan.txt", string.Join(",", written.Folders.Select(f => f.Name + ":" + string.Join(",", f.Files.Select(x => x.Name)))));
        }
        // Edit Permissions' OK (StartManageSPS2007SecurityCommand) plans a group added with Add as the form keeps it (Added, with
        // the roles ticked for it); after the commit the library holds the group with its role.
        [Fact]
        public void AGroupAddedInEditPermissionsIsHeldByTheLibraryAfterTheCommit()
        {
            NewSite();
            new ClientContext(_siteUrl).Web.SiteGroups.Add(new GroupCreationInformation { Title = "Projekt Team" });
            var target = (SPS2013OnlineInfoStore)NewProject().AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            var library = Connect(target);
            Assert.True(new Talnelio.DE2.BusinessLogic.Security.BreakSecurityInheritanceCommand(library).Execute());
            var team = target.InfoStoreSecurity.GetAclAvailableEntities(library).Single(e => e.Name == "Projekt Team");
            var contribute = target.InfoStoreSecurity.GetItemSecurityRoles(library).Single(r => r.DisplayName == "Contribute");
            var added = new Dictionary<Talnelio.Common.Security.SecurityEntity, Talnelio.DE2.BusinessLogic.Security.AceOptions>
                { { team, new Talnelio.DE2.BusinessLogic.Security.AceRoleOptions(team, new[] { contribute }, ModificationType.Added) } };
            Assert.True(new Talnelio.DE2.SPS2003.Security.ManageSPS2007AccessControlListCommand(added, library).Execute());

            CommitPastTheCheck(target);
            var written = new ClientContext(_siteUrl).Web.Lists.GetById(library.Guid);
            Assert.Equal("Projekt Team: Contribute", string.Join(",", written.RoleAssignments.Select(a => a.Member.Title + ": " + string.Join(",", a.RoleDefinitionBindings.Select(r => r.Name)))));
        }
        // Edit Permissions on a library with permissions of its own: Noémie Favre removed, Projekt Team Ost changed from Contribute
        // to Read (the records the form hands its command); after the commit the library holds the team alone, with Read alone.
        [Fact]
        public void AnEntityRemovedAndARoleChangedInEditPermissionsAreGoneFromTheLibraryAfterTheCommit()
        {
            var list = NewSite();
            var web = new ClientContext(_siteUrl).Web;
            var noemie = web.EnsureUser("i:0#.f|membership|noemie.favre@contoso.com");
            noemie.Title = "Noémie Favre";
            list.BreakRoleInheritance(false, false);
            foreach (var member in new Principal[] { noemie, web.SiteGroups.Add(new GroupCreationInformation { Title = "Projekt Team Ost" }) })
                list.RoleAssignments.Add(member, new RoleDefinitionBindingCollection(web.Context) { web.RoleDefinitions.GetByName("Contribute") });
            var target = (SPS2013OnlineInfoStore)NewProject().AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            var library = Connect(target);
            var roles = target.InfoStoreSecurity.GetItemSecurityRoles(library);
            var entities = target.InfoStoreSecurity[library].Select(e => e.Entity).ToArray();
            var changed = new Dictionary<Talnelio.Common.Security.SecurityEntity, Talnelio.DE2.BusinessLogic.Security.AceOptions>();
            foreach (var entity in entities)
                changed[entity] = entity.DisplayName == "Noémie Favre"
                    ? new Talnelio.DE2.BusinessLogic.Security.AceRoleOptions(entity, roles.Where(r => r.DisplayName == "Limited Access"), ModificationType.Removed)
                    : new Talnelio.DE2.BusinessLogic.Security.AceRoleOptions(entity, roles.Where(r => r.DisplayName == "Read"), ModificationType.Unchanged);
            Assert.True(new Talnelio.DE2.SPS2003.Security.ManageSPS2007AccessControlListCommand(changed, library).Execute());

            CommitPastTheCheck(target);
            var written = new ClientContext(_siteUrl).Web.Lists.GetById(library.Guid);
            Assert.Equal("Projekt Team Ost: Read", string.Join(",", written.RoleAssignments.Select(a => a.Member.Title + ": " + string.Join(",", a.RoleDefinitionBindings.Select(r => r.Name)))));
        }
        // Edit Permissions › Add on a library whose file Jörg Hälg wrote (his Created By and Modified By read with it): Users / Groups
        // offers him once, under his login; added with a group, both are held after the commit (the read made him a second user with
        // no target id, and the commit refused the whole ACL).
        [Fact]
        public void AnAuthorOfTheLibrarysFilesAddedInEditPermissionsWithAGroupIsHeldByTheLibraryAfterTheCommit()
        {
            var list = NewSite();
            var web = new ClientContext(_siteUrl).Web;
            var joerg = web.EnsureUser("i:0#.f|membership|joerg.haelg@contoso.com");
            joerg.Title = "Jörg Hälg";
            web.SiteGroups.Add(new GroupCreationInformation { Title = "Projekt Team Ost" });
            var file = list.RootFolder.Files.Add(new FileCreationInformation { Url = "Plan.txt", Content = new byte[] { 1 } }).ListItemAllFields;
            file["Author"] = new FieldUserValue { LookupId = joerg.Id };
            file["Editor"] = new FieldUserValue { LookupId = joerg.Id };
            file.Update();
            var target = (SPS2013OnlineInfoStore)NewProject().AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            var library = Connect(target);
            Assert.Equal(joerg.LoginName, library.Children.Cast<InfoItem>().Single().Properties["Author"]);
            Assert.True(new Talnelio.DE2.BusinessLogic.Security.BreakSecurityInheritanceCommand(library).Execute());
            var available = target.InfoStoreSecurity.GetAclAvailableEntities(library).ToArray();
            Assert.Equal(joerg.LoginName, available.Single(e => e.DisplayName == "Jörg Hälg").Name);
            var roles = target.InfoStoreSecurity.GetItemSecurityRoles(library);
            var added = available.Where(e => e.DisplayName == "Jörg Hälg" || e.Name == "Projekt Team Ost").ToDictionary(e => e, e => (Talnelio.DE2.BusinessLogic.Security.AceOptions)
                new Talnelio.DE2.BusinessLogic.Security.AceRoleOptions(e, roles.Where(r => r.DisplayName == (e.Name == "Projekt Team Ost" ? "Read" : "Contribute")), ModificationType.Added));
            Assert.True(new Talnelio.DE2.SPS2003.Security.ManageSPS2007AccessControlListCommand(added, library).Execute());

            CommitPastTheCheck(target);
            var written = new ClientContext(_siteUrl).Web.Lists.GetById(library.Guid);
            Assert.Equal(new[] { "Jörg Hälg: Contribute", "Projekt Team Ost: Read" }, written.RoleAssignments.Select(a => a.Member.Title + ": " + string.Join(",", a.RoleDefinitionBindings.Select(r => r.Name))).OrderBy(n => n, StringComparer.Ordinal));
        }
        // The web holds Rechte Ost Besitzer (Full Control) and Rechte Ost Besucher (Read). Edit Permissions › untick "Inherit" › Yes › Add
        // on the library (Jörg Hälg Contribute, Projekt Team Ost Read) and on its document (Jörg Hälg Contribute, Noémie Favre Read),
        // File > Save, commit: each break runs before its permissions (its own ACL command is recorded first), and each holds what was
        // listed, each member once (permissions were written before the break, which an inheriting object refuses).
        [Fact]
        public void EditPermissionsOnALibraryAndItsDocumentLeaveEachWithTheMembersListed()
        {
            NewSite().RootFolder.Files.Add(new FileCreationInformation { Url = "Prüfbericht Öl.txt", Content = new byte[] { 1 } });
            var web = new ClientContext(_siteUrl).Web;
            foreach (var group in new[] { "Rechte Ost Besitzer|Full Control", "Rechte Ost Besucher|Read" })
                web.RoleAssignments.Add(web.SiteGroups.Add(new GroupCreationInformation { Title = group.Split('|')[0] }), new RoleDefinitionBindingCollection(web.Context) { web.RoleDefinitions.GetByName(group.Split('|')[1]) });
            web.SiteGroups.Add(new GroupCreationInformation { Title = "Projekt Team Ost" });
            foreach (var user in new[] { "Jörg Hälg", "Noémie Favre" })
                web.EnsureUser("i:0#.f|membership|" + user.Replace(" ", ".") + "@contoso.com").Title = user;
            var project = NewProject();
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            var library = Connect(target);
            var planned = new (InfoItem Item, string Members)[] { (library, "Jörg Hälg: Contribute,Projekt Team Ost: Read"), (library.Children.Cast<InfoItem>().Single(), "Jörg Hälg: Contribute,Noémie Favre: Read") };
            foreach (var (item, members) in planned)
            {
                Assert.True(new Talnelio.DE2.BusinessLogic.Security.BreakSecurityInheritanceCommand(item).Execute());
                var roles = target.InfoStoreSecurity.GetItemSecurityRoles(item);
                var added = target.InfoStoreSecurity.GetAclAvailableEntities(item).Where(e => members.Contains(e.DisplayName + ":")).ToDictionary(e => e, e => (Talnelio.DE2.BusinessLogic.Security.AceOptions)
                    new Talnelio.DE2.BusinessLogic.Security.AceRoleOptions(e, roles.Where(r => members.Contains(e.DisplayName + ": " + r.DisplayName)), ModificationType.Added));
                Assert.True(new Talnelio.DE2.SPS2003.Security.ManageSPS2007AccessControlListCommand(added, item).Execute());
            }
            Assert.True(new SaveProjectCommand(project).Execute());

            CommitPastTheCheck(target);
            string Members(SecurableObject written) => string.Join(",", written.RoleAssignments.Select(a => a.Member.Title + ": " + string.Join(",", a.RoleDefinitionBindings.Select(r => r.Name))).OrderBy(m => m, StringComparer.Ordinal));
            var list = new ClientContext(_siteUrl).Web.Lists.GetById(library.Guid);
            // And the document's Noémie Favre holds Limited Access on the library, as the program plans it (and SharePoint grants it).
            Assert.Equal("Jörg Hälg: Contribute,Noémie Favre: Limited Access,Projekt Team Ost: Read", Members(list));
            Assert.Equal(planned[1].Members, Members(list.RootFolder.Files.Single().ListItemAllFields));
            // Edit Permissions › Remove of both of the document's members, its permissions now its own: it holds none after the next commit.
            var removed = target.InfoStoreSecurity[planned[1].Item].Cast<Talnelio.Common.Security.AccessControlListEntry>().Select(e => e.Entity).Distinct().ToDictionary(e => e, e => (Talnelio.DE2.BusinessLogic.Security.AceOptions)
                new Talnelio.DE2.BusinessLogic.Security.AceRoleOptions(e, new Talnelio.Common.Security.SecurityRole[0], ModificationType.Removed));
            Assert.True(new Talnelio.DE2.SPS2003.Security.ManageSPS2007AccessControlListCommand(removed, planned[1].Item).Execute());
            CommitPastTheCheck(target);
            Assert.Equal("", Members(list.RootFolder.Files.Single().ListItemAllFields));
        }
        // An Online source folder with its own permissions (set through the client object model), deployed with "Deploy security"
        // into another Online site: its users and their roles arrive on the target folder; its sub-folder keeps inheriting. A top folder
        // that inherits gets "Use unique permissions" with an empty ACL ("Empty ACL for broken inheritance"): it keeps the copy of the
        // target's permissions the break makes (its empty ACL ran before the break, which an inheriting folder refuses).
        [Fact]
        public void AnOnlineFoldersOwnPermissionsReachTheTarget()
        {
            string sourceUrl = _siteUrl + "sued";
            StandInTenant.CreateSiteCollection(sourceUrl, "Süd");
            NewSite();
            var documents = new ClientContext(sourceUrl).Web.Lists.Add(new ListCreationInformation { Title = "Dokumente Süd", TemplateType = 101 }).RootFolder;
            documents.Folders.Add("Archiv Ä");
            var folder = documents.Folders.Add("Vertraulich Ä");
            folder.Folders.Add("Entwürfe");
            folder.ListItemAllFields.BreakRoleInheritance(false, false);
            // The users are the tenant's: on both sites, with their roles on the source folder.
            foreach (var web in new[] { new ClientContext(sourceUrl).Web, new ClientContext(_siteUrl).Web })
                foreach (var user in new[] { "Jörg Hälg|Contribute", "Noémie Favre|Read" })
                {
                    var name = user.Split('|');
                    var member = web.EnsureUser("i:0#.f|membership|" + name[0].Replace(" ", ".") + "@contoso.com");
                    member.Title = name[0];
                    if (web.Url == sourceUrl)
                        folder.ListItemAllFields.RoleAssignments.Add(member, new RoleDefinitionBindingCollection(web.Context) { web.RoleDefinitions.GetByName(name[1]) });
                    else
                        web.RoleAssignments.Add(member, new RoleDefinitionBindingCollection(web.Context) { web.RoleDefinitions.GetByName("Full Control") });
                }
            var project = NewProject();
            var source = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Source);
            var items = new InfoItemCollection(Connect(source, sourceUrl, "Dokumente Süd").Children.OfType<SPS2003Folder>().ToArray());
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            var library = Connect(target);
            var options = OptionsWithPermissions(source, target, items, library);
            // The wizard's users mapping as its Suggest pairs them (by display name, a suggestor the program registers at start).
            Container.Current.RegisterType<Talnelio.Common.Security.EntityMappings.IEntityMappingSuggestor, Talnelio.Common.Security.EntityMappings.SuggestorByDisplayName>("ByDisplayName", new TransientLifetimeManager());
            var users = new Talnelio.DE2.BusinessLogic.Security.SecurityEntityMapping(source.InfoStoreSecurity, target.InfoStoreSecurity);
            users.GenerateSuggestion(items, library);
            target.InfoStoreSecurity.UpdateSecurityEntityMapping(users);
            var deploy = new DeployToSPSCommand(options);
            Assert.True(deploy.Execute(), deploy.Exception?.ToString());
            Assert.True(new Talnelio.DE2.SPS2003.Security.DeploySecurityCommand(deploy.SourceHandler, options).Execute());

            CommitPastTheCheck(target);
            var folders = new ClientContext(_siteUrl).Web.Lists.GetById(library.Guid).RootFolder.Folders;
            string Members(Folder written) => string.Join(",", written.ListItemAllFields.RoleAssignments.Select(a => a.Member.Title + " " + string.Join(",", a.RoleDefinitionBindings.Select(r => r.Name))).OrderBy(n => n, StringComparer.Ordinal));
            var written = folders.Single(f => f.Name == "Vertraulich Ä");
            Assert.Equal("Jörg Hälg Contribute,Noémie Favre Read", Members(written));
            Assert.False(written.Folders.Single().ListItemAllFields.HasUniqueRoleAssignments);
            Assert.True(folders.Single(f => f.Name == "Archiv Ä").ListItemAllFields.HasUniqueRoleAssignments);
            Assert.Equal("Jörg Hälg Full Control,Noémie Favre Full Control", Members(folders.Single(f => f.Name == "Archiv Ä")));
        }
        // A drop (and "Deploy To...") asks the library under it: a target library takes a source file, a source one doesn't.
        [Fact]
        public void ATargetLibraryAcceptsASourceFileAndASourceLibraryRefusesIt()
        {
            NewSite();
            var project = NewProject();
            var files = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            Assert.True(new AddFileSystemRootCommand(files, "Docs", Path.Combine(_dir, "Docs"), false).Execute());
            var plan = ((CompositeInfoItem)files.Roots[0]).AllDescendants.Single(i => i.Name == "plan.txt");

            Assert.True(Connect((SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target)).CanAcceptCopyOfItem(plan));
            Assert.False(Connect((SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Source)).CanAcceptCopyOfItem(plan));
        }

        // "Deploy To..." opens the target dialog with ActionType.Copy (StartSelectCopyTargetCommand); a library selected
        // in it enables OK, and OK hands the library back.
        [Fact]
        public void TheDeployToDialogTakesALibraryForTheCopy()
        {
            NewSite();
            var project = NewProject();
            var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
            Assert.True(new AddFileSystemRootCommand(source, "Docs", Path.Combine(_dir, "Docs"), false).Execute());
            var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
            var library = Connect(target);

            using (var form = new Talnelio.DE2.DeploymentForm(target, new InfoItemCollection(source.Roots.Cast<InfoItem>()), ActionType.Copy))
            {
                form.Show();
                ConnectionWizardTests.All(form).OfType<Talnelio.DE2.GUI.InfoStorePanel>().Single().SelectInfoItem(library);
                var ok = ConnectionWizardTests.All(form).OfType<System.Windows.Forms.Button>().Single(b => b.DialogResult == System.Windows.Forms.DialogResult.OK);
                for (var until = DateTime.Now.AddSeconds(5); !ok.Enabled && DateTime.Now < until; System.Threading.Thread.Sleep(20))
                    System.Windows.Forms.Application.DoEvents();
                Assert.True(ok.Enabled);
                Assert.Same(library, form.SelectedItems.Cast<InfoItem>().Single());
            }
        }

        // "List threshold split" (StartSplitForTargetCommand hands the selection, the target and its progress to the
        // executor the program registers, SplitForTargetForm): 7 files in parts of 3, each part through its Deploy
        // Wizard, in a domain with the program's config where Deployer.exe has started (the wizard reads both).
        [Fact]
        public void TheListThresholdSplitPlansEveryPart()
        {
            using (var domain = new DeployerProjectTests())
                Assert.Equal("budget.csv,doc1.txt,doc2.txt,doc3.txt,doc4.txt,doc5.txt,plan.txt", domain.Run(SplitJob, programConfig: true)[0]);
        }

        private static void SplitJob()
        {
            using (var test = new SharePointDeployTests())
            using (var user = new System.Windows.Forms.Timer { Interval = 300 })
            {
                // The user closes the usage box, sets 3 and splits, and goes on through each part's wizard.
                bool clicking = false;
                user.Tick += (sender, e) =>
                {
                    foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                        if (form is Talnelio.DE2.SplitForTargetForm)
                        {
                            ConnectionWizardTests.All(form).OfType<System.Windows.Forms.NumericUpDown>().Single().Value = 3;
                            ((System.Windows.Forms.Button)form.AcceptButton).PerformClick();
                        }
                        else if (form is Talnelio.Common.Windows.Wizard.WizardForm)
                        {
                            // Clicked after the tick (so that the next part's wizard isn't opened inside it), one click at a time.
                            var next = ConnectionWizardTests.All(form).OfType<System.Windows.Forms.Button>().FirstOrDefault(b => (b.Name == "nextButton" || b.Name == "doneButton") && b.Visible && b.Enabled);
                            if (next != null && !clicking)
                            {
                                clicking = true;
                                form.BeginInvoke((Action)(() => { next.PerformClick(); clicking = false; }));
                            }
                        }
                        else
                            form.Close();
                };
                user.Start();
                test.NewSite();
                for (int i = 1; i <= 5; i++)
                    File.WriteAllText(Path.Combine(test._dir, "Docs", "doc" + i + ".txt"), "doc");
                var project = test.NewProject();
                var source = (FileSystemInfoStore)project.AddStore(typeof(FileSystemInfoStore), InfoStoreLocation.Source);
                Assert.True(new AddFileSystemRootCommand(source, "Docs", Path.Combine(test._dir, "Docs"), false).Execute());
                var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
                var library = test.Connect(target);
                // As a new project's command sets it (the wizard's property mapping reads it).
                Options.TargetInfostore = project.GetTargetInfostoreName();
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Deployer.exe"), new[] { "/?" });
                Container.Current.Resolve<Talnelio.DE2.BusinessLogic.Interfaces.ISplitForTargetExecutor>().Execute(new InfoItemCollection(source.Roots.Cast<InfoItem>()), new InfoItemCollection(library), new ProgressStatusIndicator());
                AppDomain.CurrentDomain.SetData("result", new[] { string.Join(",", target.GetSpecificCommand<CreateSPS2003FileCommand>().Select(c => c.CommitInfoItem.Name).OrderBy(n => n, StringComparer.Ordinal)) });
            }
        }
    }
}
