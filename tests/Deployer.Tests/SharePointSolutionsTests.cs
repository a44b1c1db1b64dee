using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing.WebControls;
using MiviNia;
using Shell.SharePoint.SAEF;
using Shell.SharePoint.SIS;
using Shell.SharePoint.SIS.Features;
using Talnelio.O365.SandboxedContracts;
using Talnelio.SP2013Online.Utils;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// The solutions SharePoint loads itself: each test does SharePoint's part (activates a feature
    /// of 015 on a site of the in-memory SharePoint stand-in, or posts one command to the sandboxed
    /// helper 016 the way 076's O365WebUtils does) and checks what the code did to the site.
    /// </summary>
    public class SharePointSolutionsTests
    {
        private static SPWeb NewSite(string template = "STS#0")
        {
            SPWebApplication app = SPFarm.Local.WebApplications.First();
            string url = "/sites/sis" + Guid.NewGuid().ToString("N").Substring(0, 8);
            return app.Sites.Add(url, "Team " + url, "", 1033, template, "CONTOSO\\owner", "Owner", "owner@contoso.example").RootWeb;
        }

        private static void Activate(SPFeatureReceiver receiver, object parent, params SPFeatureProperty[] properties)
        {
            var feature = new SPFeature { DefinitionId = Guid.NewGuid(), Parent = parent };
            foreach (SPFeatureProperty property in properties)
                feature.Properties.Add(property);
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });
        }

        // ---- 015 Shell.SharePoint.SIS: feature receivers ----

        [Fact]
        public void ContentOrganizerSettings_StoresAutoFolderSettings()
        {
            SPWeb web = NewSite();
            Activate(new ContentOrganizerSettingsEventReceiver(), web);
            Assert.Contains("<Property Name=\"MaxFolderItems\" Value=\"4000\" />", web.Properties["_routerAutoFolderSettings"]);
        }

        [Fact]
        public void ActivateSladeAndEcscWebPart_ActivateTheirSiteFeaturesFromTheRootWebOnly()
        {
            SPWeb web = NewSite();
            SPWeb sub = web.Site.AllWebs.Add("sub", "Sub", "", 1033, "STS#0", false, false);
            Activate(new Shell.SharePoint.SIS.Features.ActivateSlade.ActivateSladeEventReceiver(), sub);
            Assert.Null(web.Site.Features[new Guid("f8efb552-6bbe-4b49-b67a-08f10fd9bf1f")]);

            Activate(new Shell.SharePoint.SIS.Features.ActivateSlade.ActivateSladeEventReceiver(), web);
            Activate(new Shell.SharePoint.SIS.Features.ActivateECSCWebPart.ActivateECSCWebPartEventReceiver(), web);
            Assert.NotNull(web.Site.Features[new Guid("f8efb552-6bbe-4b49-b67a-08f10fd9bf1f")]);
            Assert.NotNull(web.Site.Features[new Guid("a99522ca-efc2-4bac-aca4-7711c38ae3a4")]);
        }

        [Fact]
        public void ApplicationSupport_CreatesTheOwnerGroupWithTheListedUsers_AndDeactivationRemovesThem()
        {
            SPWeb web = NewSite();
            var receiver = new ApplicationSupportEventReceiver();
            var feature = new SPFeature { Parent = web.Site };
            feature.Properties.Add(new SPFeatureProperty("Groups", "CONTOSO\\ann;CONTOSO\\bob"));
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });

            SPGroup group = web.SiteGroups.GetByName("SIS Administrators");
            Assert.Same(group, web.AssociatedOwnerGroup);
            Assert.Equal(new[] { "CONTOSO\\ann", "CONTOSO\\bob" }, group.Users.Cast<SPUser>().Select(u => u.LoginName).OrderBy(n => n));

            receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = feature });
            Assert.Empty(group.Users.Cast<SPUser>());
        }

        [Fact]
        public void TemplateProperties_StoreTheTemplateSettingsOnce()
        {
            // A site's template is read per site collection: a document site is one of its own.
            SPWeb web = NewSite();
            SPWeb document = NewSite("BDR#0");
            Activate(new Shell.SharePoint.SIS.Features.CommunityTemplateProperties.CommunityTemplatePropertiesEventReceiver(), web);
            Activate(new Shell.SharePoint.SIS.Features.DocumentTemplateProperties.DocumentTemplatePropertiesEventReceiver(), document);
            Activate(new Shell.SharePoint.SIS.Features.CommunityTemplateProperties.CommunityTemplatePropertiesEventReceiver(), document);

            Assert.Equal("SISCommunityTemplate", new ConfigurationManager { Web = web }.GetConfiguration<WebTemplateSettings>("Shell.SharePoint.SAEF.WebTemp", ConfigurationScope.Site).TemplateName);
            Assert.Equal("SISDocumentTemplate", new ConfigurationManager { Web = document }.GetConfiguration<WebTemplateSettings>("Shell.SharePoint.SAEF.WebTemp", ConfigurationScope.Site).TemplateName);
        }

        [Fact]
        public void Reporting_StoresTheFarmReportingSettings()
        {
            SPWeb web = NewSite();
            Activate(new Shell.SharePoint.SIS.Features.Reporting.ReportingEventReceiver(), web.Site);
            ReportingSettings settings = new ConfigurationManager { Web = web }.GetConfiguration<ReportingSettings>("Shell.SharePoint.SIS.Reporting", ConfigurationScope.Farm);
            Assert.Equal(1, settings.GRMLower);
            Assert.Equal(5, settings.GRMHigher);
        }

        [Fact]
        public void CreateSISAdminSite_ActivatesTheAdministrationFeaturesOnTheAdminSite()
        {
            SPWebApplication app = SPFarm.Local.WebApplications.First();
            SPSite admin = app.Sites.Names.Contains(Globals.SIS_ADMIN_SITE_URL) ? app.Sites[Globals.SIS_ADMIN_SITE_URL]
                : app.Sites.Add(Globals.SIS_ADMIN_SITE_URL, "SIS Administration", "", 1033, "STS#1", "CONTOSO\\owner", "Owner", "");
            Activate(new CreateSISAdminSiteEventReceiver(), app);

            Assert.NotNull(admin.Features[new Guid("c76ab5b1-8d2e-451c-8bd4-50c01362dda3")]);
            Assert.NotNull(admin.RootWeb.Features[new Guid("2dc52585-87ce-4103-bef2-462b77a21087")]);
            Assert.True(SISAdminWeb.IsSISAdminWeb(admin.RootWeb));
        }

        [Fact]
        public void SISAdminWeb_SetsTheAdminHomePageAndQuickLaunch_AndDeactivationRestoresTheWelcomePage()
        {
            SPWeb web = NewSite();
            web.RootFolder.WelcomePage = "default.aspx";
            var receiver = new SISAdminWebEventReceiver();
            var feature = new SPFeature { Parent = web };
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });

            Assert.Equal("admin.aspx", web.RootFolder.WelcomePage);
            Assert.Equal(web.ServerRelativeUrl + "/admin.aspx", web.Navigation.QuickLaunch.Single().Url);

            receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = feature });
            Assert.Equal("default.aspx", web.RootFolder.WelcomePage);
        }

        [Fact]
        public void SetRegionalSettings_SetsBritishLocaleAndTimeZone()
        {
            SPWeb web = NewSite();
            Activate(new Shell.SharePoint.SIS.Features.Shell.SharePoint.SIS.SetRegionalSettings.SetRegionalSettingsEventReceiver(), web);
            Assert.Equal("en-GB", web.Locale.Name);
            Assert.Equal(2, web.RegionalSettings.TimeZone.ID);
        }

        [Fact]
        public void CreateShellDocumentLibrary_CreatesDocumentsAndPointsTheContentQueryAtIt()
        {
            SPWeb web = NewSite("BDR#0");
            web.RootFolder.Files.Add("default.aspx", new byte[0]);
            var query = new ContentByQueryWebPart { ListGuid = web.Lists["Documents"].ID.ToString() };
            web.GetLimitedWebPartManager(web.ServerRelativeUrl + "/default.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).AddWebPart(query, "Top", 0);

            Activate(new Shell.SharePoint.SIS.Features.CreateShellDocumentLibrary.CreateShellDocumentLibraryEventReceiver(), web);

            SPList documents = web.Lists.TryGetList("Documents");
            Assert.True(documents.OnQuickLaunch);
            Assert.Equal(documents.ID.ToString(), query.ListGuid);
        }

        [Fact]
        public void DocumentTemplateHomePage_AddsTheSISWebPartsToTheHomePage()
        {
            SPWeb web = NewSite("BDR#0");
            web.RootFolder.Files.Add("default.aspx", new byte[0]);
            var manager = web.GetLimitedWebPartManager(web.ServerRelativeUrl + "/default.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
            var modifiedByMe = new ContentByQueryWebPart { Title = "Modified By Me" };
            manager.AddWebPart(modifiedByMe, "Bottom", 0);

            Activate(new Shell.SharePoint.SIS.Features.DocumentTemplateHomePage.DocumentTemplateHomePageEventReceiver(), web);

            var parts = manager.WebParts.ToList();
            Assert.Equal("Top_Left", manager.GetZoneID(parts.OfType<Shell.SharePoint.SIS.SISBusinessProcessTemplateWebPart.SISBusinessProcessTemplateWebPart>().Single()));
            Assert.Equal("Top_Right", manager.GetZoneID(parts.OfType<Shell.SharePoint.SIS.SISSiteInformationWebPart.SISSiteInformationWebPart>().Single()));
            Assert.Equal("Top_Left", manager.GetZoneID(modifiedByMe));
        }

        [Fact]
        public void SISHomePage_WritesTheWikiHomePageAndMakesItTheWelcomePage()
        {
            SPWeb web = NewSite();
            web.Lists.Add("SitePages", "", SPListTemplateType.DocumentLibrary);
            web.RootFolder.WelcomePage = "default.aspx";
            var feature = new SPFeature { Parent = web };
            new SISHomePageEventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });

            SPFile page = web.GetFile(web.ServerRelativeUrl + "/SitePages/SISHome.aspx");
            string wiki = (string)page.Item["WikiField"];
            Assert.Contains("<table id=\"layoutsTable\"", wiki);
            Assert.Contains(System.Web.HttpUtility.HtmlEncode(web.Title), wiki);
            // community, site information, Excel, image and the Announcements view (Contacts, Links, Events are missing)
            Assert.Equal(5, page.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).WebParts.Count);
            Assert.Equal("SitePages/SISHome.aspx", web.RootFolder.WelcomePage);
            Assert.Equal("default.aspx", feature.Properties["OldWelcomePage"].Value);
        }

        [Fact]
        public void SISHomePage_Reactivation_ReplacesTheWebPartsOfTheExistingPage()
        {
            SPWeb web = NewSite();
            web.Lists.Add("SitePages", "", SPListTemplateType.DocumentLibrary);
            var feature = new SPFeature { Parent = web };
            new SISHomePageEventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });
            new SISHomePageEventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });

            SPFile page = web.GetFile(web.ServerRelativeUrl + "/SitePages/SISHome.aspx");
            Assert.Equal(5, page.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).WebParts.Count);
        }

        /// <summary>A new site of the template with the SAEF site columns of these ids, and a new library on it.</summary>
        private static SPList NewLibrary(string template, params string[] columnIds)
        {
            SPWeb web = NewSite(template);
            foreach (string id in columnIds)
                web.Fields.AddFieldAsXml("<Field ID=\"{" + id + "}\" Name=\"SAEF" + id.Substring(0, 4) + "\" DisplayName=\"SAEF " + id.Substring(0, 4) + "\" Type=\"Text\" />");
            return web.Lists[web.Lists.Add("Reports", "", SPListTemplateType.DocumentLibrary)];
        }

        [Fact]
        public void ListReceiver_SetsUpACommunitySiteLibrary()
        {
            SPList library = NewLibrary("STS#0", "5a14d1ab-1513-48c7-97b3-657a5ba6c742", "b1996002-9167-45e5-a4df-b2c41c6723c7", "2ce2f798-4e95-48f9-a317-73f854109466");

            new Shell.SharePoint.SIS.ListEventReceiver.ListEventReceiver().ListAdded(new SPListEventProperties(library));

            Assert.True(library.ExcludeFromOfflineClient && library.ContentTypesEnabled);
            Assert.Empty(library.ContentTypes.Cast<SPContentType>());
            Assert.Equal("TRUE", library.Views["Checked Out"].InlineEdit);
            Assert.Contains("CheckoutUser", library.Views["Checked Out"].ViewFields);
            var navigation = Microsoft.Office.DocumentManagement.MetadataNavigation.MetadataNavigationSettings.GetMetadataNavigationSettings(library);
            Assert.Equal(new[] { Guid.Empty, new Guid("2ce2f798-4e95-48f9-a317-73f854109466") }, navigation.ConfiguredHierarchies.Select(h => h.FieldId));
        }

        [Fact]
        public void ListReceiver_SetsUpADocumentSiteLibrary_WithTheShellContentTypesInPlaceOfDocument()
        {
            string[] columns = { "5a14d1ab-1513-48c7-97b3-657a5ba6c742", "b1996002-9167-45e5-a4df-b2c41c6723c7", "566fdc14-b4fa-46ee-a88e-e2aac7ad2eac", "627a77c6-2170-43dd-a0ef-eb6a3870ea75" };
            SPList library = NewLibrary("BDR#0", columns);
            SPContentTypeCollection siteTypes = library.ParentWeb.ContentTypes;
            siteTypes.Add(new SPContentType("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c0001cb1477f4dd432aa86dd56cc3887af4", "Shell Site Attributes", null));
            siteTypes.Add(new SPContentType("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c0001cb1477f4dd432aa86dd56cc3887af4002de55e818c8a486f8f427909238f1b3d", "Shell Record", null));

            new Shell.SharePoint.SIS.ListEventReceiver.ListEventReceiver().ListAdded(new SPListEventProperties(library));

            Assert.True(library.EnableVersioning && library.EnableMinorVersions && library.ContentTypesEnabled);
            Assert.Equal(new[] { "Shell Site Attributes", "Shell Record" }, library.ContentTypes.Select(c => c.Name));
            var newMenu = library.RootFolder.UniqueContentTypeOrder.Select(c => c.Name).ToList();
            Assert.Equal(new[] { "Shell Site Attributes" }, newMenu);
            Assert.NotNull(library.Views["Records"]);
            var navigation = Microsoft.Office.DocumentManagement.MetadataNavigation.MetadataNavigationSettings.GetMetadataNavigationSettings(library);
            Assert.Equal(new[] { Guid.Empty, new Guid(columns[2]), new Guid(columns[3]) }, navigation.ConfiguredHierarchies.Select(h => h.FieldId));
        }

        [Fact]
        public void FeatureReceiver_OnTheWrongScope_FailsAndLogsTheError()
        {
            SPWeb web = NewSite();
            var ex = Assert.Throws<NullReferenceException>(() => Activate(new ContentOrganizerSettingsEventReceiver(), web.Site));
            Assert.Contains(SPDiagnosticsService.Local.Entries, e => e.Id == 20101 && e.EventSeverity == EventSeverity.Error && e.Message.Contains(ex.Message));
        }

        // ---- 016 MiviNia: the sandboxed helper answers the Deployer's requests ----

        /// <summary>Posts one command as 076's O365WebUtils does: the request serialized with 076's
        /// JSON, the answer read back from the helper page's label (a span in the page) with
        /// ReturnResponseString and DeserializeFromSandboxResponse.</summary>
        private static T Ask<T>(SPWeb contextWeb, string command, object request)
        {
            SPContext.Current = SPContext.GetContext(contextWeb);
            var label = new Label();
            new RequestHandler().Set(command, request == null ? "" : JSON.Serialize(request), label);
            var html = new StringWriter();
            label.RenderControl(new HtmlTextWriter(html));
            string page = "<html><body><form><div id=\"SpWebPartManager1_TzDEHlp\"><div>" + html + "</div></div></form></body></html>";
            return JSON.DeserializeFromSandboxResponse<T>(O365WebUtils.ReturnResponseString(page));
        }

        [Fact]
        public void SandboxHelper_AnswersReadRequestsFromTheSite()
        {
            SPWeb web = NewSite();
            SPWeb sub = web.Site.AllWebs.Add("projects", "Projects", "", 1033, "STS#0", false, false);
            sub.RegionalSettings.TimeZone.ID = 4;
            SPList docs = sub.Lists["Shared Documents"];
            SPFile file = docs.RootFolder.Files.Add("home.aspx", new byte[0]);
            file.Properties["vti_progid"] = "SharePoint.WebPartPage.Document";
            SPListItem item = sub.Lists["Announcements"].Items.Add();
            item["Title"] = "Kick-off";
            item["_UIVersion"] = 1024;
            item.Update();
            item.Versions.Add(new SPListItemVersion { VersionId = 1024, ListItem = item });
            item.Versions.Add(new SPListItemVersion { VersionId = 512, ListItem = item });

            Assert.Equal(SBVersion.Version, Ask<SBVersionResponse>(web, "GSBV", null).Version);
            Assert.True(Ask<SPCheckPermissionsResponse>(web, "CP", new SPCheckPermissionsRequest()).IsSuccess);

            var metadata = Ask<SBGetWebMetadaResponse>(web, "GWM", new SBGetWebMetadataRequest { WebId = sub.ID });
            Assert.Equal(new object[] { "STS", 1, (ushort)4 }, new object[] { metadata.WebTemplateName, metadata.WebTemplateId, metadata.TimeZone });

            var zones = Ask<SBGetZoneInfoProgIdResponse>(web, "GZP", new SBGetZoneInfoProgIdRequest { WebId = sub.ID, PageUrl = file.ServerRelativeUrl });
            Assert.Equal(new string[] { null, "SharePoint.WebPartPage.Document" }, zones.retString);

            var strings = Ask<SBGetResourceStringsResponse>(web, "GR", new SBGetResourceStringsRequest { Languages = new[] { 1033 } });
            Assert.Equal(16, strings.Resources["1033"].Count);

            var versions = Ask<SBGetItemVersionsResponse>(web, "GV", new SBGetItemVersionsRequest { WebID = sub.ID, ListID = item.ParentList.ID, ItemID = item.ID, IsNTMLAuthentication = true, StartIndex = 1 });
            Assert.Equal(2, versions.TotalVersion);
            Assert.Equal(2, versions.ItemVersionsMetadata.Count);
            Assert.Equal("Kick-off", versions.ItemVersionsMetadata[0].Properties["Title"]);
            Assert.Equal("0;#Approved", versions.ItemVersionsMetadata[1].Properties["_ModerationStatus"]);
        }

        [Fact]
        public void SandboxHelper_AnswersWriteRequestsOnTheSite()
        {
            SPWeb web = NewSite();
            SPUser editor = web.EnsureUser("CONTOSO\\editor");
            SPList list = web.Lists["Announcements"];
            SPListItem item = list.Items.Add();
            item["Title"] = "Draft";
            item.Update();
            item.ModerationInformation = new SPModerationInformation { Status = SPModerationStatusType.Pending };
            var created = new DateTime(2020, 5, 1, 8, 0, 0, DateTimeKind.Utc);

            Assert.True(Ask<SBUpdatePropsResponse>(web, "UDF", new SBUpdatePropsRequest { WebID = web.ID, ListID = list.ID, DocID = item.ID,
                ItemProperties = new Dictionary<string, object> { { "Title", "Final" } }, DateTimeItemProperties = new Dictionary<string, long>(), UserTypeProperties = new Dictionary<string, object>() }).IsSuccess);
            var system = Ask<SBUpdateSystemPropsResponse>(web, "UD", new SBUpdateSystemPropsRequest { WebID = web.ID, ListID = list.ID, DocID = item.ID,
                EditorID = editor.ID.ToString(), DateCreated = created.Ticks, DateModified = -1, BusinessDataFieldsWithValue = new Dictionary<string, string>() });
            var moderation = Ask<SBUpdateModerationStatusResponse>(web, "MI", new SBUpdateModerationStatusRequest { WebID = web.ID, ListID = list.ID, DocID = item.ID,
                ModerationStatus = (int)SBModerationStatusType.Approved, ModerationComments = "ok", DateModified = -1 });
            var breakInheritance = Ask<SBBreakInheritanceResponse>(web, "BI", new SBBreakInheritanceRequest { WebID = web.ID, CopyRoleDefinitions = true });
            var createList = Ask<SBCreateListResponse>(web, "CL", new SBCreateListRequest { SiteUrl = web.Url, Title = "Archive", TemplateName = "No such template" });

            Assert.Equal("Final", item["Title"]);
            Assert.True(system.IsSuccess, system.ErrorMessage);
            Assert.Same(editor, item[SPBuiltInFieldId.Editor]);
            Assert.Equal(created, item[SPBuiltInFieldId.Created]);
            Assert.Equal(created.ToString(), system.CreatedDate);
            Assert.True(moderation.IsSuccess, moderation.ErrorMessage);
            Assert.Equal(SPModerationStatusType.Approved, item.ModerationInformation.Status);
            Assert.Equal("ok", item.ModerationInformation.Comment);
            Assert.True(breakInheritance.IsSuccess);
            Assert.True(createList.IsSuccess);
            Assert.Equal(Guid.Empty, createList.ListGuid);
            Assert.Null(web.Lists.TryGetList("Archive"));
        }

        [Fact]
        public void SandboxHelper_SystemUpdate_SetsTheRelatedFieldOfABusinessDataField()
        {
            SPWeb web = NewSite();
            SPList list = web.Lists["Announcements"];
            list.Fields.Add(new SPBusinessDataField(list.Fields, "Customer") { RelatedField = "Customer_ID" });
            SPListItem item = list.Items.Add();
            item["Title"] = "Order";
            item.Update();

            var system = Ask<SBUpdateSystemPropsResponse>(web, "UD", new SBUpdateSystemPropsRequest { WebID = web.ID, ListID = list.ID, DocID = item.ID,
                DateCreated = -1, DateModified = -1, BusinessDataFieldsWithValue = new Dictionary<string, string> { { "Customer", "Contoso" } } });

            Assert.True(system.IsSuccess, system.ErrorMessage);
            Assert.Equal("Contoso", item["Customer"]);
            Assert.Equal("Contoso", item["Customer_ID"]);
        }

        [Fact]
        public void SandboxHelper_UnknownCommandOrFailingHandler_AnswersWithAnError()
        {
            SPWeb web = NewSite();
            var unknown = Ask<SBBaseResponse>(web, "XYZ", null);
            Assert.False(unknown.IsSuccess);
            Assert.Contains("'XYZ'", unknown.ErrorMessage);

            var missingWeb = Ask<SBGetWebMetadaResponse>(web, "GWM", new SBGetWebMetadataRequest { WebId = Guid.NewGuid() });
            Assert.False(missingWeb.IsSuccess);
            Assert.False(string.IsNullOrEmpty(missingWeb.ErrorMessage));
        }

        [Fact]
        public void SandboxFeature_Deactivating_DeletesTheHelperList()
        {
            SPWeb web = NewSite();
            SPList helper = web.Lists[web.Lists.Add("Talnelio DE Helper", "", SPListTemplateType.DocumentLibrary)];
            helper.OnQuickLaunch = true;
            var receiver = new MiviNia.Features.Talnelio_Office_365_Sandbox_Feature.Talnelio_Office_365_Sandbox_FeatureEventReceiver();
            receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = web.Site } });
            Assert.Null(web.Lists.TryGetList("Talnelio DE Helper"));
        }
    }
}
