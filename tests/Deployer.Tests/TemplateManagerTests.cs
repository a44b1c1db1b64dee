using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using Talnelio.Common.Security;
using Talnelio.Common.SP2013OnlineHandler;
using Talnelio.Common.SPS2003Handler;
using Xunit;
using PropertyType = Talnelio.Common.SPS2003Handler.PropertyType;
using Site = Talnelio.Common.SPS2003Handler.Site;

namespace Deployer.Tests
{
    /// <summary>
    /// The template manager the SharePoint Online contents manager (043) hands out, as the manager's
    /// own reads use it, on a site of the client object model stand-in.
    /// </summary>
    public class TemplateManagerTests
    {
        [Fact]
        public void AFullSiteReadTakesTheSiteColumnsThroughTheTemplateManager()
        {
            const string siteUrl = "https://litware.sharepoint.com/sites/tracking";
            StandInTenant.CreateSiteCollection(siteUrl, "Tracking");
            new ClientContext(siteUrl).Web.Fields.AddFieldAsXml(
                "<Field Type=\"Choice\" Name=\"Priority\" DisplayName=\"Priority\" ID=\"{5b2c1f7e-3d4a-4c8e-9f10-2a6b7c8d9e01}\" Group=\"Tracking\">" +
                "<CHOICES><CHOICE>High</CHOICE><CHOICE>Low</CHOICE></CHOICES></Field>", false, AddFieldOptions.DefaultValue);

            var netConfig = new SPS2003NetworkConfiguration();
            netConfig.SetGlobalCredentials("deployer", "secret");
            var manager = new SP2013RemoteContentsManager(netConfig, (ADSecurityEntityCollection)new ADSecurityEntityCollectionSync());
            Site site = manager.GetSite(new Site(Guid.Empty, "Tracking", siteUrl), false, false);

            Property priority = site.SiteColumns.GetPropertyByName("Priority");
            Assert.Equal(PropertyType.Choice, priority.Type);
            Assert.Equal(new[] { "High", "Low" }, priority.Choices);
            Assert.Equal(new Guid("5b2c1f7e-3d4a-4c8e-9f10-2a6b7c8d9e01"), priority.Id);
        }

        [Fact]
        public void AContentTypeOfACustomWebTemplateKeepsItsParentAndItsFieldsIds()
        {
            // A document content type (0x0101, then 00 and a GUID that holds 00 itself) with one column.
            var contentType = new ContentTypeCT { Id = "0x010100A1B2C3D4E5F6478900AB12CD34EF5678", Name = "Contract", Group = "Legal" };
            contentType.FieldRefs.Add(new FieldRefCT { Id = "{5b2c1f7e-3d4a-4c8e-9f10-2a6b7c8d9e01}", Name = "Priority" });
            var fields = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>
            {
                new System.Collections.Generic.Dictionary<string, string>
                {
                    { "ID", "{5b2c1f7e-3d4a-4c8e-9f10-2a6b7c8d9e01}" }, { "Name", "Priority" }, { "Type", "Text" },
                    { "SchemaXml", "<Field ID=\"{5b2c1f7e-3d4a-4c8e-9f10-2a6b7c8d9e01}\" Name=\"Priority\" Type=\"Text\" />" }
                }
            };

            var data = SPS2010TemplateManager.ModelObject(new System.Collections.Generic.List<ContentTypeCT> { contentType }, fields).Single();

            Assert.Equal("0x0101", data.ParentContentTypeId);
            Assert.Equal(new Guid("5b2c1f7e-3d4a-4c8e-9f10-2a6b7c8d9e01"), data.Fields.Single().Id);
        }
    }
}
