using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using PnP.Core.Model.SharePoint;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.PnPCoreHandler;
using Talnelio.Common.Security;
using Talnelio.Common.SP2013OnlineHandler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.SP2013Online.Utils;
using Xunit;
using SPList = Microsoft.SharePoint.Client.List;

namespace Deployer.Tests
{
    // SharePoint Online target (040, 041) against the stand-in tenant of stubs/Microsoft.SharePoint.Client.
    public class SharePointOnlineTests
    {
        private static SPList NewList(string siteUrl, string title, params string[] fieldXml)
        {
            StandInTenant.CreateSiteCollection(siteUrl, "Team");
            var ctx = new ClientContext(siteUrl);
            var list = ctx.Web.Lists.Add(new ListCreationInformation { Title = title, TemplateType = 100 });
            foreach (var xml in fieldXml) list.Fields.AddFieldAsXml(xml, true, AddFieldOptions.DefaultValue);
            return list;
        }

        private static void AddItem(SPList list, params object[] nameValues)
        {
            var item = list.AddItem(new ListItemCreationInformation());
            for (var i = 0; i < nameValues.Length; i += 2) item[(string)nameValues[i]] = nameValues[i + 1];
            item.Update();
        }

        [Fact]
        public void OpensAnOnlineSiteAndReadsItsTemplate()
        {
            const string siteUrl = "https://contoso.sharepoint.com/sites/blog";
            StandInTenant.CreateSiteCollection(siteUrl, "Blog", 1033, "BLOG#0");
            var sub = new ClientContext(siteUrl).Web.Webs.Add(new WebCreationInformation { Url = "wiki", Title = "Wiki", WebTemplate = "ENTERWIKI#0" });

            var site = O365WebUtils.GetWebMetadata(siteUrl);
            var subSite = O365WebUtils.GetWebMetadata(sub.Url);
            var missing = O365WebUtils.GetWebMetadata("https://contoso.sharepoint.com/sites/none");

            Assert.True(site.IsSuccess);
            Assert.Equal("BLOG", site.WebTemplateName);
            Assert.Equal(9, site.WebTemplateId);
            Assert.Equal(56, subSite.WebTemplateId);
            Assert.False(missing.IsSuccess);
        }

        [Fact]
        public void ReadsTheItemsOfAListThatMatchTheFilters()
        {
            const string siteUrl = "https://contoso.sharepoint.com/sites/read";
            var list = NewList(siteUrl, "Projects", "<Field Type='Text' Name='Phase' DisplayName='Phase' />");
            AddItem(list, "Title", "Alpha", "Phase", "Done");
            AddItem(list, "Title", "Beta", "Phase", "Open");
            AddItem(list, "Title", "Gamma", "Phase", "Open");

            var filters = new List<CAMLFilterParamter>
            {
                new CAMLFilterParamter { Name = "Phase", Condition = Condition.Equal, Type = FieldDataType.Text, Value = "Open" },
                new CAMLFilterParamter { Name = "Title", Condition = Condition.Equal, Type = FieldDataType.Text, Value = "Gamma" }
            };
            var rows = PnPCoreCommonUtils.GetListItemsProperties(siteUrl, list.Id, null, filters, Condition.AND, new List<string> { "Title", "Phase" });

            var row = Assert.Single(rows);
            Assert.Equal("Gamma", row["Title"]);
            Assert.Equal(3, row["ID"]);
        }

        [Fact]
        public void TaxonomyValueTakesTheTermsLookupIdAndLabel()
        {
            const string siteUrl = "https://contoso.sharepoint.com/sites/tax";
            var termId = Guid.NewGuid();
            var hidden = NewList(siteUrl, "TaxonomyHiddenList", "<Field Type='Text' Name='IdForTerm' DisplayName='IdForTerm' />");
            AddItem(hidden, "Title", "Other", "IdForTerm", Guid.NewGuid().ToString());
            AddItem(hidden, "Title", "Finance", "IdForTerm", termId.ToString());
            var docs = NewList(siteUrl, "Reports", "<Field Type='TaxonomyFieldType' Name='Department' DisplayName='Department' />");

            using (var context = PnPCoreAuthentication.GetPnPCoreClientContext(siteUrl).Result)
            {
                var pnpList = context.Web.Lists.GetById(docs.Id);
                var recommit = new Dictionary<string, object>();
                var recommitNeeded = false;
                var props = PnPCoreCommonUtils.ConvertDeployerObjectDictionaryToPnPObjectDictionary(pnpList, context.Web, pnpList.Fields.ToList(),
                    new Dictionary<string, object> { { "Department", "Finance|" + termId } }, siteUrl, false, recommit, ref recommitNeeded);

                var value = Assert.IsAssignableFrom<IFieldTaxonomyValue>(props["Department"]);
                Assert.Equal(2, value.WssId);
                Assert.Equal("Finance", value.Label);
                Assert.Equal(termId, value.TermId);

                var item = pnpList.Items.AddAsync(props).Result;
                var stored = (Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValue)docs.GetItemById(item.Id)["Department"];
                Assert.Equal("Finance", stored.Label);
                Assert.Equal(termId.ToString(), stored.TermGuid);
            }
        }

        [Fact]
        public void EventDateOfAnItemWithoutAllDayFlagIsWritten()
        {
            const string siteUrl = "https://contoso.sharepoint.com/sites/dates";
            var list = NewList(siteUrl, "Milestones", "<Field Type='DateTime' Name='EventDate' DisplayName='EventDate' />");
            var start = new DateTime(2021, 3, 4, 10, 0, 0, DateTimeKind.Utc);
            using (var context = PnPCoreAuthentication.GetPnPCoreClientContext(siteUrl).Result)
            {
                var pnpList = context.Web.Lists.GetById(list.Id);
                var recommit = new Dictionary<string, object>();
                var recommitNeeded = false;
                var props = PnPCoreCommonUtils.ConvertDeployerObjectDictionaryToPnPObjectDictionary(pnpList, context.Web, pnpList.Fields.ToList(),
                    new Dictionary<string, object> { { "EventDate", start } }, siteUrl, false, recommit, ref recommitNeeded);

                Assert.Equal(context.Web.RegionalSettings.TimeZone.UtcToLocalTime(start), props["EventDate"]);
            }
        }

        [Fact]
        public void UnknownTermGivesNoLookupId()
        {
            const string siteUrl = "https://contoso.sharepoint.com/sites/taxmissing";
            NewList(siteUrl, "TaxonomyHiddenList", "<Field Type='Text' Name='IdForTerm' DisplayName='IdForTerm' />");
            using (var context = PnPCoreAuthentication.GetPnPCoreClientContext(siteUrl).Result)
            {
                Assert.Equal("-1;#Sales|" + Guid.Empty, TaxonomyUtils.GetResolvedTaxonomyFieldValue(context, "Sales|" + Guid.Empty, siteUrl));
                Assert.Equal(string.Empty, TaxonomyUtils.GetResolvedTaxonomyFieldValue(context, "Sales|", siteUrl));
            }
        }

        [Fact]
        public void FileNamesWithPlusAndPercentKeepTheirUmlautsInOnline()
        {
            // A folder of the file system deployed into an Online library (planned as MigrationPackageRunner plans it); the
            // commit asks the licensing service first, so its files are written past the check as the Online manager writes them.
            string[] names = { "Café+Bar.txt", "Preis+Rabatt Öl.txt", "Rabatt 5% Größe.txt" };
            string folder = Path.Combine(Path.GetTempPath(), "spo-names-" + Guid.NewGuid().ToString("N")), siteUrl = "https://contoso.sharepoint.com/sites/preise";
            Directory.CreateDirectory(Path.Combine(folder, MigrationPackageRunner.Docs));
            foreach (var name in names)
                System.IO.File.WriteAllText(Path.Combine(folder, MigrationPackageRunner.Docs, name), name);
            try
            {
                new MigrationPackageRunner().Plan(folder, siteUrl, false, out _, out var target, out var commands, out _);
                new CommitToSPS2003Command(target).Execute();
                var context = new ClientContext(siteUrl);
                var docs = (SPS2003Folder)commands.Single(c => c is CreateSPS2003FolderCommand).CommitInfoItem;
                ClientContextHandler.CreateListItem(context.Web.Lists.GetByTitle("Shared Documents"), context, docs.Url.Substring(0, docs.Url.LastIndexOf('/')), docs.Name, Microsoft.SharePoint.Client.FileSystemObjectType.Folder);
                var manager = new SP2013RemoteContentsManager(target.NetworkConfiguration.GetManagerNetworkConfiguration(), (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());
                var toManager = typeof(SPS2003File).Assembly.GetType("Talnelio.DE2.SPS2003.SPS2003Converter").GetMethod("GetFileManager", new[] { typeof(SPS2003File) });
                foreach (var file in commands.Select(c => c.CommitInfoItem).OfType<SPS2003File>().Where(f => names.Contains(f.DeploySource.Name)))
                    VerificationRunner.UploadPastTheCheck(manager, (Talnelio.Common.SPS2003Handler.ListItem)toManager.Invoke(null, new object[] { file }), ((IPhysicalFile)file.DeploySource).PhysicalPath);

                // '%' is among the characters the Online store refuses in a file name, so the options' mapping gives '_' for it.
                Assert.Equal(new[] { "Café+Bar.txt Café+Bar.txt", "Preis+Rabatt Öl.txt Preis+Rabatt Öl.txt", "Rabatt 5_ Größe.txt Rabatt 5% Größe.txt" }.Select(l => MigrationPackageRunner.Docs + "/" + l + " "),
                    new MigrationPackageRunner().Landed(siteUrl));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
