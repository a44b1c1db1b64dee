using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using PnP.Core.Model.SharePoint;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.PnPCoreHandler;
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
    }
}
