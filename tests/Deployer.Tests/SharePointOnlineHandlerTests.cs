using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Talnelio.Common.SP2013OnlineHandler;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Xunit;
using File = System.IO.File;
using HandlerListItem = Talnelio.Common.SPS2003Handler.ListItem;
using Property = Talnelio.Common.SPS2003Handler.Property;
using PropertyType = Talnelio.Common.SPS2003Handler.PropertyType;
using Utilities = Talnelio.Common.SP2013OnlineHandler.Utilities;

namespace Deployer.Tests
{
    // SharePoint Online handler (043) against the stand-in tenant of stubs/Microsoft.SharePoint.Client.
    public class SharePointOnlineHandlerTests
    {
        [Fact]
        public void ReadsTheTenantsSitesAndFindsTheirLists()
        {
            StandInTenant.CreateSiteCollection("https://northwind-admin.sharepoint.com", "Admin", 1033, "TENANTADMIN#0");
            StandInTenant.CreateSiteCollection("https://northwind.sharepoint.com/sites/hr", "HR");
            StandInTenant.CreateSiteCollection("https://northwind.sharepoint.com/sites/apps", "Apps", 1033, "APPCATALOG#0");
            new ClientContext("https://northwind.sharepoint.com/sites/hr").Web.Lists.Add(new ListCreationInformation { Title = "Policies", Url = "Policies", TemplateType = 101 });

            var sites = ClientContextHandler.GetAllSiteCollectionsProperties("https://northwind-admin.sharepoint.com").Cast<SiteProperties>().ToList();

            Assert.Equal(new[] { "https://northwind.sharepoint.com/sites/hr" }, sites.Select(s => s.Url));
            Assert.True(ClientContextHandler.IsFolderExist(sites[0].Url, sites[0].Url + "/Policies"));
            Assert.False(ClientContextHandler.IsFolderExist(sites[0].Url, sites[0].Url + "/Missing"));
        }

        [Fact]
        public void CreatesALibraryFromItsTemplateAndUploadsAFileIntoIt()
        {
            const string siteUrl = "https://fabrikam.sharepoint.com/sites/upload";
            StandInTenant.CreateSiteCollection(siteUrl, "Upload");
            var ctx = new ClientContext(siteUrl);
            var listId = ClientContextHandler.CreateListFromListTemplate("Reports", "document library", ctx, ctx.Web, ctx.Web.ListTemplates);
            var spList = ctx.Web.Lists.GetById(listId);
            ctx.Load(spList.RootFolder);
            ctx.ExecuteQuery();
            var source = Path.GetTempFileName();
            File.WriteAllText(source, "quarterly figures");
            var destItem = new HandlerListItem("q1.txt", "https://fabrikam.sharepoint.com" + spList.RootFolder.ServerRelativeUrl + "/q1.txt", "1", new PropertyCollection());
            var request = new UploadDocumentRequest { WebUrl = siteUrl, ListId = listId, Metadata = new ItemMetadata { CheckInComment = "migrated" } };

            var item = ClientContextHandler.UploadDocUsingClientContext(source, ctx, new MSOList { ID = listId, Title = "Reports", ParentSiteUrl = siteUrl }, request, "FileSystem", destItem, out var docId, out var size, "q1.txt");

            Assert.NotEqual(Guid.Empty, listId);
            Assert.Equal(item.Id, docId);
            Assert.Equal(17, size);
            var file = ctx.Web.GetFileByServerRelativeUrl(spList.RootFolder.ServerRelativeUrl + "/q1.txt");
            Assert.Equal("migrated", file.CheckInComment);
            Assert.Equal("quarterly figures", new StreamReader(file.OpenBinaryStream().Value).ReadToEnd());
            Assert.Equal(Guid.Empty, ClientContextHandler.CreateListFromListTemplate("Other", "no such template", ctx, ctx.Web, ctx.Web.ListTemplates));
        }

        [Fact]
        public void SetsAManagedMetadataValueOnAnItemAndTurnsTheFieldIntoChoices()
        {
            const string siteUrl = "https://fabrikam.sharepoint.com/sites/tax";
            StandInTenant.CreateSiteCollection(siteUrl, "Tax");
            var ctx = new ClientContext(siteUrl);
            var store = TaxonomySession.GetTaxonomySession(ctx).GetDefaultSiteCollectionTermStore();
            var termSet = store.CreateGroup("Org", Guid.NewGuid()).CreateTermSet("Departments", Guid.NewGuid(), 1033);
            termSet.CreateTerm("Finance", 1033, Guid.NewGuid());
            termSet.CreateTerm("Legal", 1033, Guid.NewGuid());
            var list = ctx.Web.Lists.Add(new ListCreationInformation { Title = "Contracts", TemplateType = 100 });
            var field = list.Fields.AddFieldAsXml("<Field Type='TaxonomyFieldTypeMulti' Name='Dept' DisplayName='Dept'><Customization><ArrayOfProperty>"
                + "<Property><Name>SspId</Name><Value>" + store.Id + "</Value></Property><Property><Name>TermSetId</Name><Value>" + termSet.Id + "</Value></Property>"
                + "</ArrayOfProperty></Customization></Field>", true, AddFieldOptions.DefaultValue);
            list.Fields.AddFieldAsXml("<Field Type='Note' Name='Dept_0' DisplayName='Dept_0' />", false, AddFieldOptions.DefaultValue);
            var item = list.AddItem(new ListItemCreationInformation());
            var prop = new Property("Dept", "Dept", PropertyType.LookupMulti, null) { OrigName = "Dept" };
            var utilities = new Utilities();

            var written = utilities.SetTaxonomyFieldValue(item, new Dictionary<object, List<string>> { { prop, new List<string> { "Finance|1", "Legal|2" } } },
                siteUrl, new Dictionary<string, string> { { "Dept", "Dept_0" } });
            var definition = new XmlDocument();
            definition.LoadXml("<Field Type='TaxonomyFieldTypeMulti' Name='Dept' />");
            utilities.GetTermSetInfo(field, siteUrl, definition.DocumentElement);

            Assert.Equal("Finance|1;#Legal|2", item["Dept"]);
            Assert.Equal("Finance|1;#Legal|2", written["Dept_0"]);
            Assert.Equal("MultiChoice", definition.DocumentElement.GetAttribute("Type"));
            Assert.Equal(new[] { "Finance", "Legal" }, definition.SelectNodes("//CHOICE").Cast<XmlNode>().Select(n => n.InnerText));
        }
    }
}
