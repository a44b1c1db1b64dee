/*
 * A layouts page that only site collection administrators can open, used to edit web-scoped
 * reporting settings: two integer limits and two link texts. On the first request it fills the
 * boxes from the stored entry, if one exists. OK stores a new entry under the same key inside a
 * long operation and then redirects to Settings.aspx. Cancel redirects to the same place without
 * saving.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Publishing.WebControls;

namespace Shell.SharePoint.SIS.Pages
{
	public class ReportingSettingsPage : LayoutsPageBase
	{
		#region Variables
		/// <summary>
		/// These protected fields are bound by ID to controls declared in the page markup, so a
		/// field and its control must be renamed together.
		/// </summary>
		protected InputFormTextBox tbGRMLowerLimit;
		protected InputFormTextBox tbGRMHigherLimit;
		protected InputFormRangeValidator rvGRMLowerLimit;
		protected InputFormCompareValidator cvGRMHigherLimit;
		protected InputFormTextBox tbInfoLinkGRM;
		protected InputFormRequiredFieldValidator cvInfoLinkGRM;
		protected InputFormTextBox tbInfoLinkMMS;
		protected InputFormRequiredFieldValidator rvInfoLinkMMS;
		protected Button btUpdateSettings;
		protected Button btCancel;
		protected HtmlAnchor A1;
		protected EncodedLiteral EncodedLiteral1;
		protected ClusteredDirectionalSeparatorArrow ClusteredDirectionalSeparatorArrow1;
		protected Literal Literal1;
		#endregion

		/// <summary>
		/// Gets a value indicating whether user has right to access the page.
		/// </summary>
		/// <returns><c>true</c> if current user is a site administrator; otherwise, <c>false</c>.</returns>
		protected override bool RequireSiteAdministrator
		{
			get
			{
				// Returning true makes LayoutsPageBase refuse the page to anyone who is not a site
				// collection administrator.
				return true;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
            //Fill In fields
            if (!Page.IsPostBack)
            {
                // The boxes are filled only on the first request; skipping this on postback keeps
                // the values the user typed.
                SAEF.IConfigurationManager configManager = new SAEF.ConfigurationManager();
                if (configManager.ContainsConfiguration("Shell.SharePoint.SIS.Reporting", SAEF.ConfigurationScope.Web))
                {
                    // The null check below covers a key that exists but does not yield a
                    // ReportingSettings object.
                    ReportingSettings reportingSettings = configManager.GetConfiguration<ReportingSettings>("Shell.SharePoint.SIS.Reporting", SAEF.ConfigurationScope.Web);
                    if (reportingSettings != null) {
                        // The numbers are shown with the current culture, and int.Parse reads them
                        // back with the same culture when saving.
                        tbGRMLowerLimit.Text = reportingSettings.GRMLower.ToString();
                        tbGRMHigherLimit.Text = reportingSettings.GRMHigher.ToString();
                        tbInfoLinkGRM.Text = reportingSettings.InfoLinkGRM;
                        tbInfoLinkMMS.Text = reportingSettings.InfoLinkMMS;
                    }
                }
            }
        }

        protected void ButtonOK_Click(object sender, EventArgs eventArgs)
		{
			// The long operation shows a progress page until End performs the redirect, so End has
			// to be the last step.
			SPLongOperation.Begin(delegate (SPLongOperation longOperation)
			{
                SAEF.IConfigurationManager configManager = new SAEF.ConfigurationManager();
				bool oldValue = SPContext.Current.Site.AllowUnsafeUpdates;
				try
				{
					SPContext.Current.Site.AllowUnsafeUpdates = true;
                    ReportingSettings settings = new ReportingSettings()
                    {
                        Key = "Shell.SharePoint.SIS.Reporting",
                        Scope = SAEF.ConfigurationScope.Web,
                        GRMLower = int.Parse(tbGRMLowerLimit.Text),
                        GRMHigher = int.Parse(tbGRMHigherLimit.Text),
                        InfoLinkGRM = tbInfoLinkGRM.Text,
                        InfoLinkMMS = tbInfoLinkMMS.Text
                    };
                    // The key and scope are the same ones Page_Load reads, so the next visit shows
                    // these values.
                    configManager.StoreConfiguration(settings);
				}
				finally
				{
					SPContext.Current.Site.AllowUnsafeUpdates = oldValue;
				}

				// With UseSource, a Source query parameter takes precedence; otherwise the target
				// is Settings.aspx, resolved relative to the layouts folder.
				longOperation.End("Settings.aspx", SPRedirectFlags.UseSource | SPRedirectFlags.RelativeToLayoutsPage, HttpContext.Current, null);
			});
		}

		protected void CancelButton_Click(object sender, EventArgs eventArgs)
		{
            // The redirect rules are the same as after saving, but nothing is stored.
            SPUtility.Redirect("Settings.aspx", SPRedirectFlags.UseSource | SPRedirectFlags.RelativeToLayoutsPage, HttpContext.Current);
		}
	}

}
