using System;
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
        public void ReadsADocumentsContentAndItsEarlierVersionFromItsUrl()
        {
            // A site named with this machine's host and a port: the stand-in serves its files there.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string siteUrl = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/sites/readback";
            free.Stop();
            StandInTenant.CreateSiteCollection(siteUrl, "Read back");
            var library = new ClientContext(siteUrl).Web.Lists.GetByTitle("Documents");
            library.EnableVersioning = true;
            // Uploaded as the manager uploads a document, then changed: the library keeps the first draft as a version.
            var draft = Path.GetTempFileName();
            System.IO.File.WriteAllText(draft, "first draft");
            ClientContextHandler.UploadDocUsingClientContext(draft, new ClientContext(siteUrl), new MSOList { ID = library.Id, Title = "Documents", ParentSiteUrl = siteUrl },
                new UploadDocumentRequest { WebUrl = siteUrl, ListId = library.Id, Metadata = new ItemMetadata() }, "FileSystem",
                new Talnelio.Common.SPS2003Handler.ListItem("plan.txt", siteUrl + "/Shared Documents/plan.txt", "1", new PropertyCollection()), out _, out _, "plan.txt");
            System.IO.File.Delete(draft);
            var file = library.RootFolder.Files.Single();
            file.ListItemAllFields.Update();
            file.SaveBinary(new FileSaveBinaryInformation { Content = Encoding.UTF8.GetBytes("second draft") });

            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());
            System.Func<int, string> read = version => new StreamReader(manager.DownloadDocumentVersion(new DownloadDocumentRequest
                { WebUrl = siteUrl, ListId = library.Id, ItemId = file.ListItemAllFields.Id, VersionId = version }).RemoteFileStream).ReadToEnd();

            Assert.Equal("second draft", read(file.UIVersion));
            Assert.Equal("first draft", read(file.Versions.Single().ID));
        }
    }
}
