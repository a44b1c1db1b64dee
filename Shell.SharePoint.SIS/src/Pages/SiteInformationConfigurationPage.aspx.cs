using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using Microsoft.SharePoint.Utilities;

namespace Shell.SharePoint.SIS.Pages
{
    /// <summary>
    /// SIS Configuration class.
    /// </summary>
    public partial class SiteInformationConfigurationPage : LayoutsPageBase
    {
        /// <summary>
        /// Handles the Click event of the ButtonOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ButtonOK_Click(object sender, EventArgs e)
        {
            // Runs the save inside a long operation, so the user sees a wait page until the
            // settings are stored and the browser is sent back to the admin site.
            SPLongOperation.Begin(delegate(SPLongOperation longOperation)
            {
                // The settings belong to the whole web application, so every site collection on it
                // gets the same help links.
                SiteInformationSettings settings = SiteInformationSettings.Lookup(SPContext.Current.Site.WebApplication);
                settings.ExportControlHelpLink = tbExportControl.Text;
                settings.RecordFocalPointLink = tbRecordFocalPoint.Text;
                settings.RecordManagementHelpLink = tbRecordManagement.Text;
                settings.SecurityClassificationHelpLink = tbSecurityClassification.Text;
                settings.SiteOwnerHelpLink = tbSiteOwner.Text;
                // Nothing is stored until Save runs; the text box values are copied as they are,
                // and an empty box stores an empty link, which hides that help link in the web
                // part.
                settings.Save();
                // End sends the redirect from inside the long operation; with the null parameter
                // no query string is added to the admin site URL.
                longOperation.End("/sites/SISAdmin", SPRedirectFlags.Default, HttpContext.Current, null);
            });
        }

        /// <summary>
        /// Handles the Page Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The access check runs on every request, postbacks included, so a save cannot skip it
            // by posting straight to the page.
            SISContext.Current.EnsureAdministrationAccess();
            // The boxes are filled only on the first request; filling them again on postback would
            // overwrite the user's edits before the OK handler reads them.
            if (!IsPostBack)
            {
                SiteInformationSettings settings = SiteInformationSettings.Lookup(SPContext.Current.Site.WebApplication);
                tbExportControl.Text = settings.ExportControlHelpLink;
                tbRecordFocalPoint.Text = settings.RecordFocalPointLink;
                tbRecordManagement.Text = settings.RecordManagementHelpLink;
                tbSecurityClassification.Text = settings.SecurityClassificationHelpLink;
                tbSiteOwner.Text = settings.SiteOwnerHelpLink;
            }
        }

        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void CancelButton_Click(object sender, EventArgs e)
        {
            // Cancel saves nothing and only returns to the admin site.
            SPUtility.Redirect("/sites/SISAdmin", SPRedirectFlags.Default, HttpContext.Current);
        }
    }
}
