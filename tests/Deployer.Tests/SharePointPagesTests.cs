using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Shell.SharePoint.SAEF;
using Shell.SharePoint.SIS;
using Shell.SharePoint.SIS.Pages;
using Shell.SharePoint.SIS.SISSiteInformationWebPart;
using Xunit;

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

            Site("/sites/sisinfo");
            var part = new SISSiteInformationWebPartUserControl();
            Declare<HyperLink>(part, "hlSiteOwners", "hlMoreSiteOwners", "hlClassification", "hlExportControl", "hlRecordDeclaration", "hlRecordFocalPoint");
            Declare<Label>(part, "lbSiteOwners", "lbAdditionalSiteOwners", "lbClassification", "lbExportControl", "lbImplicitDeclare", "lbExplicitDeclare");
            Declare<Panel>(part, "pnlRecordManagement");
            Raise(part, "Page_Load");

            Assert.Equal("http://help/tbSecurityClassification", Get<HyperLink>(part, "hlClassification").NavigateUrl);
            Assert.False(Get<HyperLink>(part, "hlRecordFocalPoint").Visible);
            Assert.Contains(">Owner</a>", Get<Label>(part, "lbSiteOwners").Text);
            Assert.Equal("Undefined", Get<Label>(part, "lbClassification").Text);
        }

        [Fact]
        public void ReportingSettings_SetTheThresholds_ThatTheReportingPageRatesTheDeclaredRecordsBy()
        {
            SPWeb web = Site("/sites/sisreport" + Guid.NewGuid().ToString("N").Substring(0, 6));
            new ConfigurationManager().StoreConfiguration(new WebTemplateSettings { Key = "Shell.SharePoint.SAEF.WebTemp", Scope = ConfigurationScope.SiteCollection, TemplateName = "SISDocumentTemplate" });
            SPList library = web.Lists[web.Lists.Add("Documents", "", SPListTemplateType.DocumentLibrary)];
            SPListItem record = library.AddItem();
            record["Shell_x0020_SharePoint_x0020_SAEF_x0020_IsRecord"] = "True";
            record["Modified"] = DateTime.Now;
            record.Update();

            var settingsPage = new ReportingSettingsPage();
            Declare<InputFormTextBox>(settingsPage, "tbGRMLowerLimit", "tbGRMHigherLimit", "tbInfoLinkGRM", "tbInfoLinkMMS");
            Get<TextBox>(settingsPage, "tbGRMLowerLimit").Text = "1";
            Get<TextBox>(settingsPage, "tbGRMHigherLimit").Text = "5";
            Get<TextBox>(settingsPage, "tbInfoLinkGRM").Text = "http://help/grm";
            Raise(settingsPage, "ButtonOK_Click");

            var report = new ReportingPage();
            Declare<Image>(report, "imageSecurityClassification", "imageExportControl", "imageKeepFileLocal", "imageGRMCompliancy", "imageMMSConsistency");
            Declare<Label>(report, "labelSecurityClassification", "labelExportControl", "labelKeepFileLocal", "labelGRMCompliancy", "labelMMSConsistency");
            Raise(report, "Page_Load");

            Assert.Contains("declared <b>1</b> new business records", Get<Label>(report, "labelGRMCompliancy").Text);
            Assert.Contains("http://help/grm", Get<Label>(report, "labelGRMCompliancy").Text);
            Assert.Equal("/_layouts/images/kpipepperslarge-1.gif", Get<Image>(report, "imageGRMCompliancy").ImageUrl);
            Assert.Equal("/_layouts/images/kpipepperslarge-0.gif", Get<Image>(report, "imageMMSConsistency").ImageUrl);
        }
    }
}
