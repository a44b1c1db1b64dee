using System;
using System.Linq;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Shell.SharePoint.SAEF;
using Shell.SharePoint.SAEF.DeclareAsRecord;
using Microsoft.SharePoint.Security;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using System.ServiceModel.Syndication;
using System.Web;

namespace Shell.SharePoint.SIS.SISSiteInformationWebPart
{
    /// <summary>
    /// SIS Information web part class.
    /// </summary>
    public partial class SISSiteInformationWebPartUserControl : UserControl
    {
        /// <summary>
        /// Value names are written into the declaration text through ToString, so renaming one
        /// changes what users see.
        /// </summary>
        private enum ImplicitExplicit
        {
            Implicit,
            Explicit
        }


        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // If any step throws, the rest is skipped and the site owner label shows the error
            // text instead.
            try
            {
                //Sets the site owner label text.
                ShowSiteOwners();
                //Sets the security classification label text.
                lbClassification.Text = GetTaxonomyDefaultValue(SAEFField.SecurityClassification.Name);
                //Sets the export control label text.
                lbExportControl.Text = GetTaxonomyDefaultValue(SAEFField.ExportControl.Name);
                //Sets the Record Management label text.
                ShowRecordManagement();
                //Assigns the "help" links.
                ShowHelpLinks();
            }
            catch (Exception ex)
            {
                string errorMessage = "An error occurred while loading the Site Information webpart.";
                lbSiteOwners.Text = errorMessage;
                Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection,
                    String.Format("{0}\r\n{1}", errorMessage, ex.Message), 20146, EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Assigns appropriate link (found in settings) to "help" links.
        /// </summary>
        private void ShowHelpLinks()
        {
            //Gets the site information settings of the web application.
            var settings = SiteInformationSettings.Lookup(SPContext.Current.Site.WebApplication);
            // Only set link if we can find settings.
            if (settings != null)
            {
                //Assigns the configured help links, hiding those that are not set.
                if (!String.IsNullOrEmpty(settings.SecurityClassificationHelpLink)) hlClassification.NavigateUrl = settings.SecurityClassificationHelpLink;
                else hlClassification.Visible = false;
                // Each help link is hidden when it is not configured, so no hyperlink points to an
                // empty URL.
                if (!String.IsNullOrEmpty(settings.ExportControlHelpLink)) hlExportControl.NavigateUrl = settings.ExportControlHelpLink;
                else hlExportControl.Visible = false;
                if (!String.IsNullOrEmpty(settings.RecordManagementHelpLink)) hlRecordDeclaration.NavigateUrl = settings.RecordManagementHelpLink;
                else hlRecordDeclaration.Visible = false;
                if (!String.IsNullOrEmpty(settings.RecordFocalPointLink)) hlRecordFocalPoint.NavigateUrl = settings.RecordFocalPointLink;
                else hlRecordFocalPoint.Visible = false;

                if (!String.IsNullOrEmpty(settings.SiteOwnerHelpLink)) hlSiteOwners.NavigateUrl = settings.SiteOwnerHelpLink;
                else hlSiteOwners.Visible = false;

            }
            else
            {
                // This branch also hides the "more site owners" link, even though ShowSiteOwners
                // may already have shown it.
                hlClassification.Visible = false;
                hlExportControl.Visible = false;
                hlMoreSiteOwners.Visible = false;
                hlRecordDeclaration.Visible = false;
                hlRecordFocalPoint.Visible = false;
                hlSiteOwners.Visible = false;
            }
        }

        /// <summary>
        /// Sets the text of the Record Declaration labels to reflect whether Explicit and Implicit Declare are enabled or disabled.
        /// </summary>
        private void ShowRecordManagement()
        {
            // A failure here only hides the record panel and logs it; the rest of the web part
            // still loads.
            try
            {
                IConfigurationManager configurationManagement = new Shell.SharePoint.SAEF.ConfigurationManager();
                // Template settings are read at site scope and record settings at web application
                // scope.
                var webTemplateSettings = configurationManagement.GetConfiguration<WebTemplateSettings>(
                    "Shell.SharePoint.SAEF.WebTemp", ConfigurationScope.Site);
                var recordManagementSettings = configurationManagement.GetConfiguration<RecordManagementSettings>(
                    "Shell.SharePoint.SAEF.RecordManagementSettings", ConfigurationScope.WebApplication);

                //Only adds declaration text if WebTemplate = "SISDocumentTemplate"
                if (webTemplateSettings != null && webTemplateSettings.TemplateName.Equals("SISDocumentTemplate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // With no stored record settings a fresh default object is used, so Get still
                    // returns a value for this site.
                    if (recordManagementSettings == null)
                        recordManagementSettings = new RecordManagementSettings();
                    // The per-site entry is looked up by site collection ID.
                    RecordManagementSetting settings = recordManagementSettings.Get(SPContext.Current.Site.ID);
                    lbExplicitDeclare.Text = DeclareText(ImplicitExplicit.Explicit, settings.ExplicitEnabled);
                    lbImplicitDeclare.Text = DeclareText(ImplicitExplicit.Implicit, settings.ImplicitEnabled);
                    pnlRecordManagement.Visible = true;
                }
            }
            catch (Exception ex)
            {
                pnlRecordManagement.Visible = false;
                Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection,
                    String.Format("An error occurred while retrieving the Record Management settings in the Site Information webpart.\n\nMessage: {0}", ex.Message), 20147, EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Gets the given Record Declaration text.
        /// </summary>
        /// <param name="implicitExplicit">Implicit or Explicit.</param>
        /// <param name="enabled">Whether enabled or disabled.</param>
        /// <returns>The Record Declaration text.</returns>
        private string DeclareText(ImplicitExplicit implicitExplicit, bool enabled)
        {
            if (enabled)
            {
                // The label renders HTML; the only inserted value is the enum name, so the markup
                // stays fixed.
                return string.Format("<img src=\"_layouts/images/kpinormal-0.gif\" style=\"vertical-align:middle;\" /> {0} Declare enabled", implicitExplicit.ToString());
            }
            else
            {
                return string.Format("<img src=\"_layouts/images/kpinormal-1.gif\" style=\"vertical-align:middle;\" /> {0} Declare disabled", implicitExplicit.ToString());
            }
        }

        /// <summary>
        /// Gets the closest matching taxonomy term to the column's default value in the site collection's root web.
        /// </summary>
        /// <param name="fieldName">The column's internal name.</param>
        /// <returns>The closest matching taxonomy term to the column's default value in the root web.</returns>
        private string GetTaxonomyDefaultValue(string fieldName)
        {
            // Any failure, including a missing or non-taxonomy field, ends in "Undefined" instead
            // of breaking the web part.
            try
            {
                //Checks specified column exists in root web.
                if (SPContext.Current.Site.RootWeb.Fields.ContainsField(fieldName))
                {
                    //Gets column.
                    var field = SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(fieldName) as TaxonomyField;
                    //Checks column has a default value.
                    if (field.DefaultValueTyped != null)
                    {
                        //Returns the part of the value before the first taxonomy delimiter.
                        return field.DefaultValueTyped.ToString().Split(TaxonomyField.TaxonomyGuidLabelDelimiter)[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection,
                    String.Format("An error occurred in getting the default value for column '{0}' in the Site Information webpart.\r\n{1}", fieldName, ex.Message), 20148, EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
            //If unable to get default value, returns "Undefined".
            return "Undefined";
        }

        /// <summary>
        /// Fills the site owner labels: the first two owners go into the main label and any more go
        /// into the hidden extra label.
        /// </summary>
        internal void ShowSiteOwners()
        {
            // Opens a new SPSite by ID inside the elevated block so the objects carry elevated
            // rights; the context objects would keep the current user's rights.
            SPSecurity.CodeToRunElevated getSiteOwners = delegate ()
            {
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                {
                    using (SPWeb siteWeb = site.OpenWeb())
                    {
                        int siteOwnerCount = 0;

                        // Both labels are reset first because the loops append to them.
                        lbSiteOwners.Text = "";
                        lbAdditionalSiteOwners.Text = "";

                        // First, get all the site collection administrators.
                        foreach (SPUser user in siteWeb.SiteAdministrators)
                        {
                            // Skip domain groups, the system account and users without an e-mail address.
                            if (!user.IsDomainGroup && !user.LoginName.Equals("SHAREPOINT\\system", StringComparison.InvariantCultureIgnoreCase) && !String.IsNullOrEmpty(user.Email))
                            {
                                // One counter spans both loops, so administrators fill the first
                                // two places before users with ManageWeb. Example: three
                                // administrators and one manager give two shown and two extra.
                                siteOwnerCount++;
                                if (siteOwnerCount <= 2)
                                {
                                    lbSiteOwners.Text += GetPresenceHTML(user);
                                }
                                else
                                {
                                    hlMoreSiteOwners.Visible = true;
                                    lbAdditionalSiteOwners.Text += GetPresenceHTML(user);
                                }
                            }
                        }

                        // Second, get all the other users that have the ManageWeb right.
                        foreach (SPUser user in siteWeb.SiteUsers)
                        {
                            // Check if user has ManageWeb and is not the System Account.
                            if (siteWeb.DoesUserHavePermissions(user.LoginName, SPBasePermissions.ManageWeb) && !user.IsSiteAdmin && !user.IsDomainGroup && !user.LoginName.Equals("SHAREPOINT\\system", StringComparison.InvariantCultureIgnoreCase) && !String.IsNullOrEmpty(user.Email ))
                            {
                                siteOwnerCount++;
                                if (siteOwnerCount <= 2)
                                {
                                    lbSiteOwners.Text += GetPresenceHTML(user);
                                }
                                else
                                {
                                    hlMoreSiteOwners.Visible = true;
                                    lbAdditionalSiteOwners.Text += GetPresenceHTML(user);
                                }
                            }
                        }

                        //If no site owners are found, displays default message.
                        if (siteOwnerCount == 0)
                        {
                            // Only reached when neither loop found a user, so it overwrites the
                            // empty label.
                            lbSiteOwners.Text = "No site owners found.<br />";
                        }
                    }
                }
            };
            //Allows for getting site owners when user does not have "manager site" permissions on the site.
            try
            {
                // Errors are logged and not rethrown, so the labels may be left partly filled.
                SPSecurity.RunWithElevatedPrivileges(getSiteOwners);
            }
            catch (Exception ex)
            {
                Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection,
                    String.Format("An error occurred while retrieving the site owners in the Site Information webpart.\r\n{0}", ex.Message), 20149, Microsoft.SharePoint.Administration.EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        public string GetPresenceHTML(SPUser user)
        {
            // The e-mail address and name are HTML-encoded; the new GUID makes each presence image
            // ID unique, even when a user appears more than once.
            return string.Format(@"<span class=""ms-imnSpan""><a href='javascript:;' onclick='IMNImageOnClick(event);return false;' class='ms-imnlink'><img name='imnmark' class='ms-imnImg' title='' border='0' height='12' width='12' src='/_layouts/images/blank.gif' alt='No presence information' ShowOfflinePawn='1' sip='{0}' id='imn_{1}{2},type=smtp'/></a><a onclick=""GoToLink(this);return false;"" href=""_layouts/userdisp.aspx?ID={1}"">{3}</a></span><br />", HttpUtility.HtmlEncode(user.Email), user.ID, Guid.NewGuid().ToString(), HttpUtility.HtmlEncode(user.Name));
        }
    }
}
