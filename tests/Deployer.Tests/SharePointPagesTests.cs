using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;
using Shell.SharePoint.SAEF;
using Shell.SharePoint.SIS;
using Shell.SharePoint.SIS.Pages;
using Shell.SharePoint.SIS.SISCommunityECSCWebPart;
using Shell.SharePoint.SIS.SISSiteInformationWebPart;
using Xunit;
using Label = System.Web.UI.WebControls.Label;

namespace Deployer.Tests
{
    /// <summary>
    /// 015's application pages and web part user controls on the in-memory SharePoint stand-in: each
    /// test does SharePoint's part (sets the request's web, creates the controls the page's markup
    /// declares, raises the load or click handler the markup wires) and checks what the code did.
    /// </summary>
    public class SharePointPagesTests
    {
        private const BindingFlags Member = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private static SPWeb Site(string url)
        {
            SPWebApplication app = SPFarm.Local.WebApplications.First();
            SPSite site = app.Sites.Names.Contains(url) ? app.Sites[url]
                : app.Sites.Add(url, "Site " + url, "", 1033, "STS#0", "CONTOSO\\owner", "Owner", "owner@contoso.example");
            SPContext.Current = SPContext.GetContext(site.RootWeb);
            return site.RootWeb;
        }

        /// <summary>Creates the controls of the named fields, as ASP.NET does from the markup.</summary>
        private static void Declare<T>(object view, params string[] fields) where T : Control, new()
        {
            foreach (string field in fields)
                view.GetType().GetField(field, Member).SetValue(view, new T());
        }

        private static T Get<T>(object view, string field) { return (T)view.GetType().GetField(field, Member).GetValue(view); }

        private static void Raise(object view, string handler, EventArgs e = null)
        {
            view.GetType().GetMethod(handler, Member).Invoke(view, new object[] { view, e ?? EventArgs.Empty });
        }

        [Fact]
        public void AdminPage_HidesTheAdministrationSectionsFromOthers_AndPointsTheSISAdministratorsLinkAtTheGroup()
        {
            SPWeb admin = Site(Globals.SIS_ADMIN_SITE_URL);
            admin.SiteGroups.Add("Shell SIS Administrators", admin.CurrentUser, null, "");
            SPGroup group = admin.SiteGroups.GetByName("Shell SIS Administrators");
            var page = new AdminPage();
            var security = new LinkSection { GroupId = "Shell.SharePoint.SIS.Security" };
            var other = new LinkSection { GroupId = "Shell.SharePoint.SIS.Help" };
            var link = new SectionLink { LinkId = "Shell.SharePoint.SIS.Security.SISAdmins", NavigateUrl = "/_layouts/people.aspx" };
            Raise(page, "OnAddGroup", new AddGroupEventArgs(security));
            Raise(page, "OnAddGroup", new AddGroupEventArgs(other));
            Raise(page, "OnAddLink", new AddLinkEventArgs(link));

            Assert.False(security.Visible);
            Assert.True(other.Visible);
            Assert.Equal("/sites/SISAdmin/_layouts/people.aspx?MembershipGroupId=" + group.ID, link.NavigateUrl);
        }

        [Fact]
        public void SiteInformationConfiguration_SavesTheHelpLinks_ThatTheSiteInformationWebPartShows()
        {
            string[] boxes = { "tbSiteOwner", "tbSecurityClassification", "tbExportControl", "tbRecordManagement", "tbRecordFocalPoint" };
            Site(Globals.SIS_ADMIN_SITE_URL);
            var page = new SiteInformationConfigurationPage();
            Declare<InputFormTextBox>(page, boxes);
            Raise(page, "Page_Load");
            foreach (string box in boxes)
                Get<TextBox>(page, box).Text = box == "tbRecordFocalPoint" ? "" : "http://help/" + box;
            Raise(page, "ButtonOK_Click");

            var reopened = new SiteInformationConfigurationPage();
            Declare<InputFormTextBox>(reopened, boxes);
            Raise(reopened, "Page_Load");
            Assert.Equal("http://help/tbSiteOwner", Get<TextBox>(reopened, "tbSiteOwner").Text);

            SPWeb site = Site("/sites/sisinfo");
            site.Fields.Add(new TaxonomyField(site.Fields, SAEFField.SecurityClassification.Name) { DefaultValue = "-1;#Confidential|" + Guid.NewGuid() });
            var part = new SISSiteInformationWebPartUserControl();
            Declare<HyperLink>(part, "hlSiteOwners", "hlMoreSiteOwners", "hlClassification", "hlExportControl", "hlRecordDeclaration", "hlRecordFocalPoint");
            Declare<Label>(part, "lbSiteOwners", "lbAdditionalSiteOwners", "lbClassification", "lbExportControl", "lbImplicitDeclare", "lbExplicitDeclare");
            Declare<Panel>(part, "pnlRecordManagement");
            Raise(part, "Page_Load");

            Assert.Equal("http://help/tbSecurityClassification", Get<HyperLink>(part, "hlClassification").NavigateUrl);
            Assert.False(Get<HyperLink>(part, "hlRecordFocalPoint").Visible);
            Assert.Contains(">Owner</a>", Get<Label>(part, "lbSiteOwners").Text);
            Assert.Equal("Confidential", Get<Label>(part, "lbClassification").Text);
            Assert.Equal("Undefined", Get<Label>(part, "lbExportControl").Text);
        }

        /// <summary>Loads the reporting page on the current web, as the markup declares it.</summary>
        private static ReportingPage LoadReport()
        {
            var report = new ReportingPage();
            Declare<Image>(report, "imageSecurityClassification", "imageExportControl", "imageKeepFileLocal", "imageGRMCompliancy", "imageMMSConsistency");
            Declare<Label>(report, "labelSecurityClassification", "labelExportControl", "labelKeepFileLocal", "labelGRMCompliancy", "labelMMSConsistency");
            Raise(report, "Page_Load");
            return report;
        }

        [Fact]
        public void ReportingFeatureAndSettings_SetTheThresholds_ThatTheReportingPageRatesTheDeclaredRecordsBy()
        {
            SPWeb web = Site("/sites/sisreport" + Guid.NewGuid().ToString("N").Substring(0, 6));
            new ConfigurationManager().StoreConfiguration(new WebTemplateSettings { Key = "Shell.SharePoint.SAEF.WebTemp", Scope = ConfigurationScope.SiteCollection, TemplateName = "SISDocumentTemplate" });
            web.Fields.Add(new TaxonomyField(web.Fields, "Shell_x0020_SIS_x0020_Asset") { Group = "Shell Site Columns", Required = true });
            SPList library = web.Lists[web.Lists.Add("Documents", "", SPListTemplateType.DocumentLibrary)];
            foreach (int daysAgo in new[] { 0, 60 })
            {
                SPListItem record = library.AddItem();
                record["Shell_x0020_SharePoint_x0020_SAEF_x0020_IsRecord"] = "True";
                record["Modified"] = DateTime.Now.AddDays(-daysAgo);
                record.Update();
            }

            // Right after the feature's activation the page rates by its farm-wide defaults.
            new Shell.SharePoint.SIS.Features.Reporting.ReportingEventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = web.Site } });
            var activated = LoadReport();
            Assert.Contains("http://intranet.example/ethicsandcompliance/records/", Get<Label>(activated, "labelGRMCompliancy").Text);
            Assert.Contains("SharePoint_learning_library.html#Metadata", Get<Label>(activated, "labelMMSConsistency").Text);
            Assert.Contains("Shell_x0020_SIS_x0020_Asset", Get<Label>(activated, "labelMMSConsistency").Text);

            var settingsPage = new ReportingSettingsPage();
            Declare<InputFormTextBox>(settingsPage, "tbGRMLowerLimit", "tbGRMHigherLimit", "tbInfoLinkGRM", "tbInfoLinkMMS");
            // The settings page opens with the farm's settings.
            Raise(settingsPage, "Page_Load");
            Assert.Equal("http://intranet.example/ethicsandcompliance/records/", Get<TextBox>(settingsPage, "tbInfoLinkGRM").Text);
            Get<TextBox>(settingsPage, "tbGRMLowerLimit").Text = "1";
            Get<TextBox>(settingsPage, "tbGRMHigherLimit").Text = "5";
            Get<TextBox>(settingsPage, "tbInfoLinkGRM").Text = "http://help/grm";
            Raise(settingsPage, "ButtonOK_Click");

            var report = LoadReport();
            Assert.Contains("declared <b>1</b> new business records", Get<Label>(report, "labelGRMCompliancy").Text);
            Assert.Contains("http://help/grm", Get<Label>(report, "labelGRMCompliancy").Text);
            Assert.Equal("/_layouts/images/kpipepperslarge-1.gif", Get<Image>(report, "imageGRMCompliancy").ImageUrl);
        }

        /// <summary>The farm's term store (one for the process): the enterprise classifications and one
        /// business process whose site-level attribute has a default value.</summary>
        private static readonly Lazy<TermStore> Store = new Lazy<TermStore>(() =>
        {
            var store = new TermStore("Managed Metadata");
            new TaxonomySession(null).TermStores.Add(store);
            Group enterprise = store.CreateGroup("Enterprise Group");
            enterprise.CreateTermSet("Export Control Classifications").CreateTerm("EAR99", 1033);
            enterprise.CreateTermSet("Security Classifications").CreateTerm("Restricted", 1033);
            enterprise.CreateTermSet("Document Statuses").CreateTerm("Draft", 1033, new Guid("1C86F377-7D91-4C95-BD5B-C18C83FE0AA5"));
            Term asset = store.CreateGroup("Business Processes").CreateTermSet("Exploration").CreateTerm("Asset", 1033);
            asset.SetDescription("Level=Site; Required=True", 1033);
            asset.CreateTerm("Asset A", 1033).SetDescription("Default=True", 1033);
            return store;
        });

        /// <summary>A site with the classification columns, the document base content type and its visitors
        /// group, in the farm with the term store.</summary>
        private static SPWeb ClassifiedSite()
        {
            Assert.True(Store.Value.IsOnline);
            SPWeb web = Site("/sites/sisclass" + Guid.NewGuid().ToString("N").Substring(0, 6));
            foreach (string column in new[] { "ExportControlClassification", "SecurityClassification", "DocumentStatus" })
                web.Fields.Add(new TaxonomyField(web.Fields, "Shell_x0020_SharePoint_x0020_SAEF_x0020_" + column));
            web.ContentTypes.Add(new SPContentType("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c", "Shell Document Base", null));
            web.SiteGroups.Add(web.Title + " Visitors", web.CurrentUser, null, "");
            return web;
        }

        /// <summary>Runs a web part's user control as the page does (init, child controls), picks the
        /// public classification terms in its pickers and raises its save button's handler.</summary>
        private static void SaveClassification(Control control, string saveHandler)
        {
            Declare<Label>(control, "ErrorMessage");
            control.GetType().GetMethod("OnInit", Member).Invoke(control, new object[] { EventArgs.Empty });
            foreach (string termSet in new[] { "Export Control Classifications", "Security Classifications" })
            {
                Term term = Store.Value.Groups["Enterprise Group"].TermSets[termSet].Terms[0];
                ((TextBox)control.FindControl(term.TermSet.Id.ToString())).Text = term.Name + "|" + term.Id;
            }
            Raise(control, saveHandler);
            Assert.Equal("", Get<Label>(control, "ErrorMessage").Text);
        }

        [Fact]
        public void CommunityClassificationWebPart_SavesTheDefaults_AndOpensAPublicSiteToAllUsers()
        {
            SPWeb web = ClassifiedSite();
            var part = new Shell.SharePoint.SIS.SISCommunityECSCWebPart.SISCommunityECSCWebPart();
            var control = new SISCommunityECSCWebPartUserControl();
            part.Controls.Add(control);
            SaveClassification(control, "BtnSettingsSaveClick");

            Term restricted = Store.Value.Groups["Enterprise Group"].TermSets["Security Classifications"].Terms[0];
            Assert.Equal("-1;#Restricted|" + restricted.Id, web.Fields.GetFieldByInternalName("Shell_x0020_SharePoint_x0020_SAEF_x0020_SecurityClassification").DefaultValue);
            Assert.Contains("Shell_x0020_SharePoint_x0020_SAEF_x0020_ExportControlClassification", web.ContentTypes["Shell Document Base"].FieldLinks.Select(l => l.Name));
            Assert.NotNull(web.SiteGroups.GetByName(web.Title + " Visitors").Users["NT Authority\\Authenticated Users"]);
            Assert.Equal(System.Web.UI.WebControls.WebParts.PartChromeState.Minimized, part.ChromeState);
        }

        [Fact]
        public void BusinessProcessWebPart_CreatesTheProcessColumns_AndSavesTheDefaultsOnce()
        {
            SPWeb web = ClassifiedSite();
            web.ContentTypes.Add(new SPContentType("0x010102", "Picture", null));
            web.ContentTypes.Add(new SPContentType("0x010103", "Rich Media Asset", null));
            web.ContentTypes.Add(new SPContentType("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c0001cb1477f4dd432aa86dd56cc3887af4", "Shell Site Attributes", null));
            var part = new Shell.SharePoint.SIS.SISBusinessProcessTemplateWebPart.SISBusinessProcessTemplateWebPart { businessProcessTermSetName = "Exploration" };
            new Page().Controls.Add(part);
            var control = new Shell.SharePoint.SIS.SISBusinessProcessTemplateWebPart.SISBusinessProcessTemplateWebPartUserControl();
            part.Controls.Add(control);
            SaveClassification(control, "BtnBusinessProcessSaveClick");

            var column = (TaxonomyField)web.Fields.GetFieldByInternalName("Shell_x0020_SharePoint_x0020_SIS_x0020_Asset");
            Term assetA = Store.Value.Groups["Business Processes"].TermSets["Exploration"].Terms[0].Terms[0];
            Assert.Equal("Asset", column.Title);
            Assert.Equal("Shell Site Columns", column.Group);
            Assert.True(column.Required);
            Assert.Equal("-1;#Asset A|" + assetA.Id, column.DefaultValue);
            Assert.Equal("TRUE", web.GetProperty("BusinessProcessDefaultValuesSaved"));
        }
    }
}
