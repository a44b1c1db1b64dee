using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.SharePoint.Client;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.SP2013OnlineHandler;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Unity;
using Unity.Lifetime;
using Xunit;
using Property = Talnelio.Common.SPS2003Handler.Property;
using PropertyType = Talnelio.Common.SPS2003Handler.PropertyType;
using Site = Talnelio.Common.SPS2003Handler.Site;
using SPList = Talnelio.Common.SPS2003Handler.SPList;

namespace Deployer.Tests
{
    /// <summary>
    /// The Deployer's SharePoint Online contents manager (043), as the SharePoint reader creates it,
    /// on a site of the client object model stand-in.
    /// </summary>
    public class SP2013RemoteContentsManagerTests
    {
        [Fact]
        public void ReadsTheItemsOfATargetList()
        {
            const string siteUrl = "https://litware.sharepoint.com/sites/projects";
            StandInTenant.CreateSiteCollection(siteUrl, "Projects");
            var ctx = new ClientContext(siteUrl);
            var list = ctx.Web.Lists.Add(new ListCreationInformation { Title = "Milestones", TemplateType = 100 });
            foreach (var title in new[] { "Kick-off", "Go-live" })
            {
                var item = list.AddItem(new ListItemCreationInformation());
                item["Title"] = title;
                item.Update();
            }

            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());
            var spList = new SPList("Milestones", siteUrl + "/Lists/Milestones", new Site(Guid.Empty, "Projects", siteUrl), list.Id);
            spList.Properties = new PropertyCollection(new Property("Title", "Title", PropertyType.Text, null));

            var items = manager.GetItemsAndProperties(spList, null, spList.Properties, false, false, false, false);

            Assert.Equal(new[] { "Go-live", "Kick-off" }, items.Select(i => (string)i.GetProperty("Title").DirectValue).OrderBy(t => t));
            Assert.All(items, i => Assert.IsType<Talnelio.Common.SPS2003Handler.ListItem>(i));
        }
        [Fact]
        public void ConnectsAsAnotherUserAndAddsAColumnToTheDocumentLibraryOfANamedSite()
        {
            // A site collection named for a try (SPO_STANDIN_SITES) comes with its document library.
            const string siteUrl = "https://litware.sharepoint.com/sites/columns";
            StandInTenant.CreateSiteCollection(siteUrl, "Columns");
            var library = new ClientContext(siteUrl).Web.Lists.GetByTitle("Documents");
            // Another user's credentials; signed in with the browser's cookies (an option of the program).
            var netConfig = new SPS2003NetworkConfiguration { SPS2003ClusterAddress = siteUrl, SPSServerDomainName = siteUrl };
            netConfig.SetGlobalCredentials("alice@litware.com", "secret");
            bool azureSignIn = Options.OptionUseAzureAuthentication, cookieSignIn = Options.OptionUseIECookieBasedAuthentication;
            Options.OptionUseAzureAuthentication = false;
            Options.OptionUseIECookieBasedAuthentication = true;
            try
            {
                var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());
                Assert.True(manager.CheckPermissions("16", false));

                // The committer's call for a new column of the library (SPSCommitter.CommitModifyPropertySet).
                var spList = new SPList("Documents", siteUrl + "/Shared Documents", new Site(Guid.Empty, "Columns", siteUrl), library.Id);
                var phase = new Property("Project Phase", "Project_x0020_Phase", "Project Phase", "", PropertyType.Text, false, false, false, null, null, null,
                    ChoiceFormatsEnum.Dropdown, false, false, false);
                Assert.True(manager.CreateProperty(spList, phase));

                var field = library.Fields.GetByInternalNameOrTitle("Project_x0020_Phase");
                Assert.Equal(new[] { "Text", "Project Phase" }, new[] { field.TypeAsString, field.Title });
                Assert.Equal("Project Phase", phase.Name);
                Assert.Equal("Project_x0020_Phase", phase.GetOrigName(library.Id));
            }
            finally
            {
                Options.OptionUseAzureAuthentication = azureSignIn;
                Options.OptionUseIECookieBasedAuthentication = cookieSignIn;
            }
        }
        [Fact]
        public void ConnectingToOneSiteCollectionListsOnlyIt()
        {
            const string siteUrl = "https://adatum.sharepoint.com/sites/one";
            StandInTenant.CreateSiteCollection(siteUrl, "One");
            StandInTenant.CreateSiteCollection("https://adatum.sharepoint.com/sites/other", "Other");
            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());

            var sites = manager.GetRootSitesLite(new Talnelio.Common.SPS2003Handler.VirtualServer(Guid.NewGuid(), siteUrl, siteUrl));

            Assert.Equal(new[] { siteUrl }, sites.Cast<Site>().Select(s => s.Url));
        }

        [Fact]
        public void ALookupColumnToAListOfTheTargetWebLooksUpThatList()
        {
            const string siteUrl = "https://litware.sharepoint.com/sites/lookups";
            StandInTenant.CreateSiteCollection(siteUrl, "Lookups");
            var ctx = new ClientContext(siteUrl);
            var web = ctx.Web;
            var projects = web.Lists.Add(new ListCreationInformation { Title = "Projects", TemplateType = 100 });
            var library = web.Lists.GetByTitle("Documents");
            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());

            // The committer's call for the lookup column the deploy dialog's mapping adds, to the Projects list's titles.
            var spList = new SPList("Documents", siteUrl + "/Shared Documents", new Site(Guid.Empty, "Lookups", siteUrl), library.Id);
            var lookup = new Property("Project", "Project", PropertyType.Lookup, null) { ExtraAttributes = "<Field Type=\"Lookup\" List=\"" + projects.Id.ToString("B") + "\" ShowField=\"Title\" />" };
            Assert.True(manager.CreateProperty(spList, lookup));

            var field = ctx.CastTo<FieldLookup>(library.Fields.GetByInternalNameOrTitle("Project"));
            Assert.Equal(new[] { "Lookup", projects.Id.ToString("B"), "Title" }, new[] { field.TypeAsString, field.LookupList, field.LookupField });
        }
        [Fact]
        public void AColumnSetWithAColumnTheLibraryLacksCreatesItAndItsValueIsWritten()
        {
            const string siteUrl = "https://litware.sharepoint.com/sites/columnset";
            StandInTenant.CreateSiteCollection(siteUrl, "Column set");
            var library = new ClientContext(siteUrl).Web.Lists.GetByTitle("Documents");
            var plan = library.RootFolder.Files.Add(new FileCreationInformation { Url = "plan.txt", Content = Encoding.UTF8.GetBytes("plan") }).ListItemAllFields;
            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());
            var spList = new SPList("Documents", siteUrl + "/Shared Documents", new Site(Guid.Empty, "Column set", siteUrl), library.Id);
            spList.Properties = manager.GetProperties(spList, false);
            var item = new Talnelio.Common.SPS2003Handler.ListItem("plan.txt", siteUrl + "/Shared Documents/plan.txt", plan.Id.ToString(),
                spList, new PropertyCollection(new Property("Title", "Title", PropertyType.Text, "The plan")));
            manager.SetItemProperty(item);

            // The committer's call for the library's set with the 2003 column the mapping's "add missing properties" adds (SPSCommitter.ModifyListProperties).
            var set = new PropertyCollection(spList.Properties) { new Property("Department", "Department", PropertyType.Text, null) };
            Assert.True(manager.UpdatePropertySet(spList, set, false));
            Assert.Equal(new[] { "Department>Department" }, manager.GetUpdatedPropertyName(spList.Url).Select(p => p.Key + ">" + p.Value));
            item.Properties.Add(new Property("Department", "Department", PropertyType.Text, "Finance"));
            manager.SetItemProperty(item);

            Assert.Equal(new object[] { "Text", "The plan", "Finance" }, new object[] { library.Fields.GetByInternalNameOrTitle("Department").TypeAsString, plan["Title"], plan["Department"] });
        }
        // The licence gate (DEProject's licensed store types) stands before this point, as in SharePointDeployTests.
        private sealed class Project : InfoProject
        {
            public Project(string file, DbBoundary db) : base(file, db) { }
            public override Guid ProjectId { get { return Guid.Empty; } }
        }

        private sealed class OnlineCommitter : Talnelio.DE2.SPS2003.Helper_classes.SPRemoteCommitter
        {
            public OnlineCommitter(SPS2013OnlineInfoStore store) : base(store) { InitContentsManager(); }
            public bool SetValues(SPS2003File file) { return ModifyFileProperties(new UpdateSPS2003FilePropertiesCommand(file)); }
        }

        [Fact]
        public void ASourceStoreReadsTheDocumentsOfALibraryWithTheirPropertiesAuthorsContentAndVersions()
        {
            // A site named with this machine's host and a port: the stand-in serves its files there.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string siteUrl = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/sites/readback";
            free.Stop();
            StandInTenant.CreateSiteCollection(siteUrl, "Read back");
            // Its documents are added by Alice, who is also a user of another Online site (there with another id).
            const string alice = "i:0#.f|membership|alice@fabrikam.com", otherUrl = "https://fabrikam.sharepoint.com/sites/authors";
            new ClientContext(siteUrl).Web.EnsureUser(alice).Title = "Alice Smith";
            StandInTenant.CreateSiteCollection(otherUrl, "Authors");
            var other = new ClientContext(otherUrl);
            var otherAlice = new[] { other.Web.CurrentUser, other.Web.EnsureUser(alice) }[1]; // the deploying account first
            otherAlice.Title = "Alice Smith";
            // A folder with two documents, as a deploy leaves them in the library.
            var library = new ClientContext(siteUrl).Web.Lists.GetByTitle("Documents");
            var folder = library.RootFolder.Folders.Add("Docs");
            foreach (var name in new[] { "budget.csv", "plan.txt" })
            {
                var item = folder.Files.Add(new FileCreationInformation { Url = name, Content = Encoding.UTF8.GetBytes("content of " + name) }).ListItemAllFields;
                item["Title"] = "Title of " + name;
                item.Update();
            }
            // plan.txt is then changed in the library with versioning: its first content stays as version 1.0.
            library.EnableVersioning = true;
            var plan = folder.Files.GetByUrl("plan.txt");
            plan.ListItemAllFields.Update();
            plan.SaveBinary(new FileSaveBinaryInformation { Content = Encoding.UTF8.GetBytes("second draft") });
            string dir = Path.Combine(Path.GetTempPath(), "spo-source-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "project.tde");
            System.IO.File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "Db", "skeleton_Sqlite.tde"), file);
            var project = new Project(file, DbBoundaryUtils.GetDbBoundary(file, InfoProjectHelper.GetDbPassword(), DbBoundaryUtils.BackEndDbType.SqLite));
            var source = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Source);
            Container.Current.RegisterInstance<IInvalidCharsMap>(Options.OptionInvalidCharsMapping);
            Container.Current.RegisterType<IExecutionReport, ExecutionReport>(new ContainerControlledLifetimeManager());
            bool azureSignIn = Options.OptionUseAzureAuthentication, cookieSignIn = Options.OptionUseIECookieBasedAuthentication;
            Options.OptionUseAzureAuthentication = false;
            Options.OptionUseIECookieBasedAuthentication = true;
            try
            {
                // Connected as the program connects a store: the connection reads the library's items.
                var reader = (SPSReader)source.CreateReader();
                reader.ServerName = siteUrl;
                Assert.True(reader.CheckPermissions(siteUrl, "", "", null, null, null));
                reader.VirtualServers = new VirtualServerCollection { source.NetworkConfiguration.VirtualServers.First() };
                reader.RootSites = reader.GetRootSitesOfVirtualServer(reader.VirtualServers[0]);
                reader.TotalDepthToGoForReadingSubsite = 2;
                reader.ReadAllDocumentVersions = true;
                var connect = new ConnectToSPSCommand(reader);
                Assert.True(connect.Execute(), connect.Exception?.ToString());
                var sourceLibrary = ((CompositeInfoItem)source.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Documents");

                // Each document's content as a deploy downloads it (UploadSPS2003FileCommand through the store's handler).
                var documents = sourceLibrary.Children.OfType<SPS2003Folder>().Single(f => f.Name == "Docs").Children.OfType<SPS2003File>()
                    .OrderBy(d => d.Name, StringComparer.Ordinal).ToList();
                var downloader = (IInfoStoreSourceHandlerDownloader)project.GetStoreHandler(source);
                Assert.Equal(new[] { "budget.csv", "plan.txt" }, documents.Select(d => d.Name));
                Assert.Equal(new[] { "Title of budget.csv", "Title of plan.txt" }, documents.Select(d => d.Properties["Title"]));
                Assert.Equal(new[] { "1.0", "1.0 2.0" }, documents.Select(d => string.Join(" ", d.Versions.Select(v => v.Version))));
                // Each version's Created By and Modified By: the site's user who added it, by its login name.
                var author = new ClientContext(siteUrl).Web.CurrentUser;
                Assert.Equal(new object[] { author.LoginName }, documents.SelectMany(d => d.Versions).SelectMany(v => new[] { v.Properties["Author"], v.Properties["Editor"] }).Distinct());
                Assert.Equal(new[] { "content of budget.csv", "content of plan.txt|second draft" }, documents.Select(d => string.Join("|",
                    downloader.DownloadItem(d).GetAllFiles().Select(f => System.IO.File.ReadAllText(f.Href)).OrderBy(c => c, StringComparer.Ordinal))));

                // The folder dropped on the other site's library, planned and its mapping applied as the deploy dialog does.
                string templates = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "CustomTemplateXml.xml");
                bool copiedTemplates = !System.IO.File.Exists(templates);
                if (copiedTemplates)
                    System.IO.File.Copy(Path.Combine(Path.GetDirectoryName(typeof(InfoProject).Assembly.Location), "CustomTemplateXml.xml"), templates);
                var target = (SPS2013OnlineInfoStore)project.AddStore(typeof(SPS2013OnlineInfoStore), InfoStoreLocation.Target);
                var targetReader = (SPSReader)target.CreateReader();
                targetReader.ServerName = otherUrl;
                Assert.True(targetReader.CheckPermissions(otherUrl, "", "", null, null, null));
                targetReader.VirtualServers = new VirtualServerCollection { target.NetworkConfiguration.VirtualServers.First() };
                targetReader.RootSites = targetReader.GetRootSitesOfVirtualServer(targetReader.VirtualServers[0]);
                targetReader.TotalDepthToGoForReadingSubsite = 2;
                connect = new ConnectToSPSCommand(targetReader);
                Assert.True(connect.Execute(), connect.Exception?.ToString());
                if (copiedTemplates) System.IO.File.Delete(templates);
                var targetLibrary = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Documents");
                var options = new DeployItemsOptions(new InfoItemCollection(new InfoItem[] { documents[0].Parent }), targetLibrary, new Dictionary<InfoItem, string>());
                options.CreateOptions();
                options.UpdateChildrenPropertySets();
                options.CreateMappings();
                options.DeploySecurity = false;
                foreach (var vmd in options.GetValueMappingDetails(null, null))
                    foreach (var pair in vmd.InitialMapping)
                        vmd.ValueMapping[pair.Key] = pair.Value;
                var deploy = new DeployToSPSCommand(options);
                Assert.True(deploy.Execute(), deploy.Exception?.ToString());
                var planned = (SPS2003File)target.GetSpecificCommand<CommitItemCommand>().Single(c => c.CommitInfoItem.Name == "budget.csv").CommitInfoItem;
                // The commit asks the licensing service first; behind the upload's licence check, as the Online tests write: the folder and the document through the client context, then its planned values as the committer sets them.
                new CommitToSPS2003Command(target).Execute();
                var otherLibrary = other.Web.Lists.GetByTitle("Documents");
                var folderUrl = planned.Parent.Url;
                ClientContextHandler.CreateListItem(otherLibrary, other, folderUrl.Substring(0, folderUrl.LastIndexOf('/')), "Docs", FileSystemObjectType.Folder);
                string content = Path.Combine(dir, "budget.csv");
                System.IO.File.WriteAllText(content, "budget");
                ClientContextHandler.UploadDocUsingClientContext(content, other, new MSOList { ID = targetLibrary.Guid, Title = targetLibrary.Title, ParentSiteUrl = otherUrl },
                    new UploadDocumentRequest { WebUrl = otherUrl, ListId = targetLibrary.Guid, Metadata = new ItemMetadata() },
                    "SPS2003", new Talnelio.Common.SPS2003Handler.ListItem(planned.Name, planned.Url, "1", new PropertyCollection()), out int id, out _, planned.Name);
                planned.SpsId = id.ToString();
                using (var committer = new OnlineCommitter(target))
                    Assert.True(committer.SetValues(planned));
                var landed = otherLibrary.GetItemById(id);
                // Created By and Modified By: Alice, the other site's user, by the dialog's own mapping.
                Assert.Equal(new object[] { otherAlice.Id, "Alice Smith", otherAlice.Id, "Alice Smith" }, new[] { "Author", "Editor" }.SelectMany(f => new object[] { ((FieldUserValue)landed[f]).LookupId, ((FieldUserValue)landed[f]).LookupValue }));
            }
            finally
            {
                Options.OptionUseAzureAuthentication = azureSignIn;
                Options.OptionUseIECookieBasedAuthentication = cookieSignIn;
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void AListAsTheUploadReadsItKeepsItsCheckOutAndMinorVersionsAndItsAddress()
        {
            const string siteUrl = "https://litware.sharepoint.com/sites/checkout";
            StandInTenant.CreateSiteCollection(siteUrl, "Check-out");
            var library = new ClientContext(siteUrl).Web.Lists.GetByTitle("Documents");
            library.ForceCheckout = true;
            library.EnableMinorVersions = true;
            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());

            // The list as the upload of a document reads it (SP2013RemoteContentsManager.DocumentVersionUpload.cs), before its check-out.
            var list = ((ApiHandlerBase)typeof(SP2013RemoteContentsManager).GetField("SharePointApiHandler", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(manager)).ReadList(siteUrl, library.Id.ToString());

            Assert.Equal(new object[] { true, true, siteUrl + "/Shared Documents" }, new object[] { list.ForceCheckout, list.EnableMinorVersion, list.Url });
        }

        [Fact]
        public void AListMadeFromACustomListTemplateIsTakenAsTheListToDeployInto()
        {
            const string siteUrl = "https://litware.sharepoint.com/sites/fromtemplate";
            StandInTenant.CreateSiteCollection(siteUrl, "From template");
            var made = new ClientContext(siteUrl).Web.Lists.Add(new ListCreationInformation { Title = "Contracts", TemplateType = 100 });
            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());

            // The committer's call after it made the list from its custom template (SPS2007Committer.ConcreteCreateList).
            var spList = new SPList("Contracts", siteUrl + "/Lists/Contracts", new Site(Guid.Empty, "From template", siteUrl), made.Id, "", false, false, true, 100, SPBaseType.GenericList);
            spList.Properties = new PropertyCollection();
            spList.ContentTypes = new List<Talnelio.Common.SPS2007Handler.ContentTypes.SPContentTypeData>();
            spList.ContentTypeOrder = new List<string>();
            var created = manager.CreateList(spList, true, new Dictionary<string, string>(), new List<Talnelio.Common.SPS2007Handler.ContentTypes.SPContentTypeData>(), new List<Talnelio.Common.SPS2007Handler.ContentTypes.SPContentTypeData>());

            Assert.Equal(made.Id, created.Guid);
        }
    }
}
