/*
 * Builds a status report for a site collection administrator, with a coloured light and an HTML
 * message for each of five checks: managed metadata defaults, Keep File Local, records or document
 * activity, security classification and export control. Page_Load sends the user to the root web
 * copy of the page and requires web-management rights. It then syncs the hidden taxonomy list and
 * runs each check in turn. Every check catches its own errors, shows a red light with a Helpdesk
 * message and logs to operations, so one failing check does not stop the others. The item-level
 * checks run elevated site-wide data queries, and the two public-access checks share the resolved
 * authenticated-users principal through a field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using Shell.SharePoint.SAEF;
using Shell.SharePoint.SAEF.DeclareAsRecord;

namespace Shell.SharePoint.SIS.Pages
{
    /// <summary>
    /// Layouts page whose check methods each write into their own label and image pair declared
    /// below. No check returns a value; results are carried only by the control text and the image
    /// URL.
    /// </summary>
    public class ReportingPage : LayoutsPageBase
    {
        /// <summary>
        /// Only root web columns in these two groups are scanned by the consistency check. Fields
        /// in the first group follow the site-field rule, and fields in the second group follow the
        /// document-field rule.
        /// </summary>
        private const string _shellSiteColumnsGroupName = "Shell Site Columns";
        private const string _shellDocumentColumnsGroupName = "Shell Document Columns";

        /// <summary>
        /// Term ids compared with the default TermGuid of the classification and export control
        /// fields. They are also looked up in the term store so their first label can serve as the
        /// text value in site data queries. The first two ids are the classification set that may
        /// be publicly accessible.
        /// </summary>
        private Guid _unrestricted = new Guid("A6BCF75A-A979-458C-83C1-40DEFBDCF8AE");
        private Guid _restricted = new Guid("21AA7F98-4035-4019-A764-107ACB7269AF");
        /// <summary>
        /// These two ids are the classification values searched for when the site default is in the
        /// public set, since documents carrying them are flagged if they are still publicly
        /// viewable.
        /// </summary>
        private Guid _confidential = new Guid("E4BC29B2-6E76-48CC-B090-8B544C0802AE");
        private Guid _mostconfidential = new Guid("357E2563-4979-4277-B10E-607DE4DA779F");
        /// <summary>
        /// The three ids from here through _usContentNonControlledEAR99 form the export control set
        /// that is allowed public access. The two that follow are the values searched for when the
        /// export control default is in that set.
        /// </summary>
        private Guid _nonUSContentNonControlled = new Guid("2AC8835E-0587-4096-A6E2-1F68DA1E6CB3");
        private Guid _nonUSContentNonControlledWithDeMinimisLessThan10PerCentUSOriginContent = new Guid("E5CE0622-73A1-4BF3-A517-31F0FF7B990C");
        private Guid _usContentNonControlledEAR99 = new Guid("28F925A0-3150-42D2-9202-9AF8BAD33FFA");
        private Guid _nonUSContentControlled = new Guid("7E99700E-AEE5-4A3D-8EC4-6375FB264913");
        private Guid _usContentControlled = new Guid("1475FF50-D8BC-4511-A6D2-19225DF50B95");

        /// <summary>
        /// Each check owns one image and label pair: the image receives the traffic light URL, and
        /// the label receives HTML text, including links, built by that check.
        /// </summary>
        protected System.Web.UI.WebControls.Image imageSecurityClassification;
        protected System.Web.UI.WebControls.Label labelSecurityClassification;
        protected System.Web.UI.WebControls.Image imageExportControl;
        protected System.Web.UI.WebControls.Label labelExportControl;
        protected System.Web.UI.WebControls.Image imageKeepFileLocal;
        protected System.Web.UI.WebControls.Label labelKeepFileLocal;
        protected System.Web.UI.WebControls.Image imageGRMCompliancy;
        protected System.Web.UI.WebControls.Label labelGRMCompliancy;
        protected System.Web.UI.WebControls.Image imageMMSConsistency;
        protected System.Web.UI.WebControls.Label labelMMSConsistency;
        protected HtmlAnchor A1;
        protected EncodedLiteral EncodedLiteral1;
        protected ClusteredDirectionalSeparatorArrow ClusteredDirectionalSeparatorArrow1;
        protected System.Web.UI.WebControls.Literal Literal1;

        /// <summary>
        /// Principal resolved by CheckPublicAccess and then used by ProcessDataTable to test
        /// item-level read access, so the item checks must run after it. It stays null if neither
        /// login could be ensured during this request.
        /// </summary>
        private SPUser allAuthenticatedUsers;

        /// <summary>
        /// Overriden on Page Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Ensure we are at the RootWeb, otherwise redirect the user
            if (!SPContext.Current.Web.IsRootWeb)
            {
                // A non-root web is sent to the same page under the root web of the site
                // collection, because every check reads its fields and settings from the root web.
                SPUtility.Redirect(SPUtility.ConcatUrls(SPContext.Current.Site.RootWeb.Url, "_layouts/Shell.SharePoint.SIS/Reporting/Reporting.aspx"),
                                   SPRedirectFlags.Default,
                                   Context);
            }

            //Ensure we have web management rights, otherwise redirect to access denied
            if (!SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageWeb))
            {
                // Users without ManageWeb on the current web are redirected to the access denied
                // page, with the current page passed along as the source.
                SPUtility.Redirect("AccessDenied.aspx",
                                       SPRedirectFlags.Static | SPRedirectFlags.UseSource,
                                       Context);
            }

            //Perform some actions
            SyncHiddenList();
            // The checks are independent of each other apart from allAuthenticatedUsers, which
            // CheckPublicAccess fills before it calls the item-level checks. Each check writes
            // only its own controls.
            CheckMMSConsistency();
            CheckKeepFileLocal();
            CheckGRMCompliancy();
            CheckPublicAccess();
        }

        /// <summary>
        /// Synchronize the Hidden MMS List
        /// </summary>
        internal void SyncHiddenList()
        {
            // The flag on the context root web is saved so the finally block can restore it,
            // whatever happens inside the elevated call.
            bool originalAllowUnsafeUpdatesRootWebValue = SPContext.Current.Site.RootWeb.AllowUnsafeUpdates;

            try
            {
                // Runs as the application pool account. A new SPSite is opened by id inside the
                // delegate because objects taken from SPContext keep the calling user's rights.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                    {
                        site.RootWeb.AllowUnsafeUpdates = true;
                        // Unsafe updates are allowed on the elevated root web before the sync,
                        // because the sync writes to the hidden taxonomy list during a page
                        // request.
                        TaxonomySession.SyncHiddenList(site);
                    }
                });
            }
            catch (Exception ex)
            {
                // A sync failure is only logged. Page_Load goes on to the checks, and no control
                // on the page shows the failure.
                Log.LogToOperations(SAEFUtility.LogSiteCollection, string.Format("Failed to synchronize the Hidden Managed Metadata list on site '{0}'\n\nMessage: {1}", SPContext.Current.Site.RootWeb.Url, ex.Message), 20138, Microsoft.SharePoint.Administration.EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
            finally
            {
                SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = originalAllowUnsafeUpdatesRootWebValue;
            }
        }

        /// <summary>
        /// Shows red if any single-value taxonomy column in the two groups has a default that
        /// points to a term the lookup cannot find. For site-group fields it also shows red if the
        /// field is required but has no default. Each failing field becomes an encoded HTML link to
        /// its edit page, and the links are joined with commas.
        /// </summary>
        private void CheckMMSConsistency()
        {
            try
            {
                // Reads the field collection of the root web, so columns defined only on sub webs
                // are not checked.
                SPField[] fields = (from c in SPContext.Current.Site.RootWeb.Fields.Cast<SPField>()
                                    where c.Group == _shellSiteColumnsGroupName || c.Group == _shellDocumentColumnsGroupName
                                    select c).ToArray();

                bool inConsistent = false;
                string inConsistentFields = string.Empty;

                foreach (SPField field in fields)
                {
                    // Taxonomy fields are a custom field type, so Type reports Invalid and the
                    // type name decides. Because the match is exact, fields whose type name is the
                    // multi-value variant are skipped.
                    if (field.Type == SPFieldType.Invalid && field.TypeAsString.Equals("TaxonomyFieldType", StringComparison.InvariantCultureIgnoreCase))
                    {
                        TaxonomyField taxonomyField = (TaxonomyField)field;
                        bool fieldIsValid = true;

                        //Retrieve the current default value (which is linked to a termGuid)
                        TaxonomyFieldValue defaultValue = new TaxonomyFieldValue(taxonomyField);
                        // Parses the stored default into a label and a term id. The term id is
                        // read below only when the default is non-empty.
                        defaultValue.PopulateFromLabelGuidPair(taxonomyField.DefaultValue);

                        // The group decides the rule. Site fields fail when they are required with
                        // no default, or when their default term is missing. Document fields fail
                        // only on a missing default term, so an empty document default passes.
                        if (taxonomyField.Group.Equals(_shellSiteColumnsGroupName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            //Site Field
                            if (string.IsNullOrEmpty(taxonomyField.DefaultValue) && taxonomyField.Required)
                            {
                                fieldIsValid = false;
                                inConsistent = true;
                            }
                            else if (!string.IsNullOrEmpty(taxonomyField.DefaultValue))
                            {
                                //Make sure that the term exists
                                Term term = GetTermFromMetaDataStore(new Guid(defaultValue.TermGuid));

                                // null means the term lookup did not find this id, so the field is
                                // marked inconsistent.
                                if (term == null)
                                {
                                    fieldIsValid = false;
                                    inConsistent = true;
                                }
                            }
                        }
                        else
                        {
                            //Document Field
                            if (!string.IsNullOrEmpty(taxonomyField.DefaultValue))
                            {
                                //Make sure that the term exists
                                Term term = GetTermFromMetaDataStore(new Guid(defaultValue.TermGuid));

                                if (term == null)
                                {
                                    fieldIsValid = false;
                                    inConsistent = true;
                                }
                            }
                        }

                        if (!fieldIsValid)
                        {
                            // A separator goes before every entry except the first, so fields A
                            // and B give "A, B".
                            if (!string.IsNullOrEmpty(inConsistentFields))
                            {
                                inConsistentFields += ", ";
                            }

                            // The link targets the field edit page on the current web, passing the
                            // internal name and the current URL as Source. The title and each URL
                            // part are HTML- or URL-encoded before they go into the label.
                            string siteColumnsUrl = SPUtility.ConcatUrls(SPContext.Current.Web.Url, "_layouts/FldEditEx.aspx");

                            inConsistentFields += string.Format("<a href=\"{0}?field={1}&amp;Source={2}\" target=\"_blank\">{3}</a>", SPHttpUtility.HtmlEncode(siteColumnsUrl), SPHttpUtility.UrlKeyValueEncode(field.InternalName), SPHttpUtility.UrlKeyValueEncode(CurrentRequestUrlAndQuery), SPHttpUtility.HtmlEncode(field.Title));
                        }
                    }
                }

                if (inConsistent)
                {
                    // Settings are read only when there is something to report, because only the
                    // red message carries the info link.
                    ReportingSettings settings = new ConfigurationManager().GetConfiguration<ReportingSettings>("Shell.SharePoint.SIS.Reporting", ConfigurationScope.RootWeb);

                    // inConsistentFields is already encoded HTML, so it is inserted as it stands.
                    // The label renders its text as markup.
                    labelMMSConsistency.Text = string.Format("This sites metadata is managed through MMS. Inconsistencies have been found in the site/document level attribute default values used in your site. Values in the MMS might have changed and the following attributes are affected: {0}.<br /><a href=\"{1}\" target=\"_blank\">To learn what this means and how you can fix this, click here</a>.", inConsistentFields, settings.InfoLinkMMS);
                    SetTrafficLight(imageMMSConsistency, Status.Red);
                }
                else
                {
                    labelMMSConsistency.Text = string.Format("This sites metadata is managed through MMS. No inconsistencies have been found in the site/document level attribute default values used in your site.");
                    SetTrafficLight(imageMMSConsistency, Status.Green);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the scan, the term lookup or the settings read lands here.
                // The message replaces any text set above and the light turns red.
                string error = "Retrieving the MMS Consistency Reporting status failed, please contact the Helpdesk to fix this issue.";
                labelMMSConsistency.Text = error;
                SetTrafficLight(imageMMSConsistency, Status.Red);

                Log.LogToOperations(SAEFUtility.LogSiteCollection, string.Format("{0}\n\nSite '{1}'\n\nMessage: {2}", error, SPContext.Current.Site.RootWeb.Url, ex.Message), 20135, Microsoft.SharePoint.Administration.EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Shows red only when Keep File Local is in use and the web application's SRP settings do
        /// not allow it. The attribute counts as in use when any document has it set or when the
        /// root field defaults to it. Otherwise the light is green, with a Yes or No message.
        /// </summary>
        private void CheckKeepFileLocal()
        {
            try
            {
                // Elevated site-wide query for items whose Keep File Local boolean equals 1. Any
                // returned row makes the attribute count as Yes, even if the field default is No.
                DataTable dt = GetItemsByCamlQuery(SAEFField.KeepFileLocal.Name, "1", "boolean", CAML.Eq);

                // DefaultIfEmpty(null).FirstOrDefault() yields null if no root web field has that
                // internal name. In that case the DefaultValue read below throws when no rows were
                // found, and the catch reports the failure.
                SPField field = (from c in SPContext.Current.Site.RootWeb.Fields.Cast<SPField>()
                                 where c.InternalName == SAEFField.KeepFileLocal.Name
                                 select c).DefaultIfEmpty(null).FirstOrDefault();

                // Web application setting that says whether this farm is appointed to hold Keep
                // File Local content.
                SRPSettings settings = SRPSettings.Lookup(SPContext.Current.Site.WebApplication);

                // Rows are checked first, so the field default is read only when no item has the
                // flag. For example, zero rows and a default of "1" still give Yes.
                if (dt.Rows.Count > 0 ||
                    field.DefaultValue.Equals("1"))
                {
                    if (settings.KeepFileLocal)
                    {
                        labelKeepFileLocal.Text = string.Format("The site level attribute 'Keep File Local' of your site is set to <b>Yes</b>. This site is hosted on a farm appointed to store export controlled content.");
                        SetTrafficLight(imageKeepFileLocal, Status.Green);
                    }
                    else
                    {
                        labelKeepFileLocal.Text = string.Format("The site level attribute 'Keep File Local' of your site is set to <b>Yes</b>. This site is <b>not</b> hosted on a farm appointed to store export controlled content. Your site needs to have an approved reason to do so. Please contact your GRM representative to take the appropriate action.");
                        SetTrafficLight(imageKeepFileLocal, Status.Red);
                    }
                }
                else
                {
                    labelKeepFileLocal.Text = string.Format("The site level attribute 'Keep File Local' of your site is set to <b>No</b>, which means that Records will be stored within TRIM if they are declared as a Record.");
                    SetTrafficLight(imageKeepFileLocal, Status.Green);
                }
            }
            catch (Exception ex)
            {
                // Failures of the query, the field lookup or the settings lookup all end here with
                // a red light.
                string error = "Retrieving the Keep File Local Reporting status failed, please contact the Helpdesk to fix this issue.";
                labelKeepFileLocal.Text = error;
                SetTrafficLight(imageKeepFileLocal, Status.Red);

                Log.LogToOperations(SAEFUtility.LogSiteCollection, string.Format("{0}\n\nSite '{1}'\n\nMessage: {2}", error, SPContext.Current.Site.RootWeb.Url, ex.Message), 20134, Microsoft.SharePoint.Administration.EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Chooses the report by the site's web template setting. Community sites get an amber
        /// count of documents. Document sites get a light based on records declared in the last 30
        /// days, measured against the configured thresholds. Any other template is reported as an
        /// error.
        /// </summary>
        private void CheckGRMCompliancy()
        {
            try
            {
                string templateName = string.Empty;

                ConfigurationManager manager = new ConfigurationManager();
                // The template setting is read at site collection scope, and the thresholds and
                // info link at root web scope. A missing template setting leaves templateName
                // empty, which matches neither name below.
                WebTemplateSettings set = manager.GetConfiguration<WebTemplateSettings>("Shell.SharePoint.SAEF.WebTemp", ConfigurationScope.SiteCollection);
                ReportingSettings settings = manager.GetConfiguration<ReportingSettings>("Shell.SharePoint.SIS.Reporting", ConfigurationScope.RootWeb);

                if (set != null)
                {
                    templateName = set.TemplateName;
                }

                if (templateName.Equals("SISCommunityTemplate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Counts items across the site collection whose ContentType begins with the
                    // given name, so any content type whose name starts with it is counted too.
                    // For this template the light is always amber.
                    int amountOfDocuments = GetItemsByCamlQuery("ContentType", "Shell Document", "text", CAML.BeginsWith).Rows.Count;
                    
                    labelGRMCompliancy.Text = string.Format("This site and all sub sites contains <b>{0}</b> documents. Please be aware that Community Sites do not offer functionality to declare Business Records and are not recommended for large document collections. If this site is being used for the creation of formal business document, please consider using a Document Site which includes functionality for publishing business records into Shell’s Group Records Management solution.<br /><a href=\"{1}\" target=\"_blank\">To learn more, click here</a>.", amountOfDocuments.ToString(), settings.InfoLinkGRM);
                    SetTrafficLight(imageGRMCompliancy, Status.Amber);
                }
                else if (templateName.Equals("SISDocumentTemplate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Two conditions joined by And: the record flag compared as the text "True",
                    // and Modified later than 30 days before today, using the CAML Today element
                    // with a day offset.
                    int amountOfRecords = GetItemsByCamlQuery(DARField.IsRecord.Name, "True", "text", CAML.Eq, 
                         "Modified", "<Today OffsetDays='-30' />", "datetime", CAML.Gt, 
                        AndOr.And).Rows.Count;

                    labelGRMCompliancy.Text = string.Format("This site and all sub sites have declared <b>{0}</b> new business records in the last month. The number of records declared from a site can vary. If the number of declared records is not in line with previous activity please check with your site members for any issues with respect to declaring records.<br /><a href=\"{1}\" target=\"_blank\">To learn more, click here</a>.", amountOfRecords.ToString(), settings.InfoLinkGRM);

                    // With GRMLower 10 and GRMHigher 50: 60 records give green, 50 or 30 give
                    // amber (50 is not above the higher bound), and 5 gives red.
                    if (amountOfRecords > settings.GRMHigher)
                    {
                        SetTrafficLight(imageGRMCompliancy, Status.Green);
                    }
                    else if (amountOfRecords >= settings.GRMLower)
                    {
                        SetTrafficLight(imageGRMCompliancy, Status.Amber);
                    }
                    else
                    {
                        SetTrafficLight(imageGRMCompliancy, Status.Red);
                    }
                }
                else
                {
                    // Unrecognised or empty template names are routed to the catch below, so they
                    // show the Helpdesk error and a red light.
                    throw new NullReferenceException();
                }
            }
            catch (Exception ex)
            {
                string error = "Retrieving the GRM Compliancy Reporting status failed, please contact the Helpdesk to fix this issue.";
                labelGRMCompliancy.Text = error;
                SetTrafficLight(imageGRMCompliancy, Status.Red);

                Log.LogToOperations(SAEFUtility.LogSiteCollection, string.Format("{0}\n\nSite '{1}'\n\nMessage: {2}", error, SPContext.Current.Site.RootWeb.Url, ex.Message), 20132, Microsoft.SharePoint.Administration.EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Compares each root-field default (security classification and export control) with
        /// whether the authenticated-users principal can view items on the root web, and sets both
        /// lights. Where the site-level state is not already red for lack of matching permissions,
        /// it calls the item-level check so that mismatched documents can replace the label.
        /// </summary>
        private void CheckPublicAccess()
        {
            //The logic for whether a site is actually publicly accessible
            try
            {
                //Get the Group and Public spf:Fields
                TaxonomyField securityClassificationField = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(SAEFField.SecurityClassification.Name);
                // Defaults are read from the root web's taxonomy fields. A field without a usable
                // default term id makes new Guid throw, and both labels then show the error.
                TaxonomyFieldValue securityClassificationDefaultValue = new TaxonomyFieldValue(securityClassificationField);
                securityClassificationDefaultValue.PopulateFromLabelGuidPair(securityClassificationField.DefaultValue);
                Guid defaultSecurityClassification = new Guid(securityClassificationDefaultValue.TermGuid);

                TaxonomyField exportControlField = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(SAEFField.ExportControl.Name);
                TaxonomyFieldValue exportControlDefaultValue = new TaxonomyFieldValue(exportControlField);
                exportControlDefaultValue.PopulateFromLabelGuidPair(exportControlField.DefaultValue);
                Guid defaultExportControl = new Guid(exportControlDefaultValue.TermGuid);

                //Check the values
                bool securityClassificationIsOK = (defaultSecurityClassification == _restricted || defaultSecurityClassification == _unrestricted);
                // The public sets are Unrestricted or Restricted for classification, and the three
                // non-controlled ids for export control.
                bool exportControlIsOK = (defaultExportControl == _nonUSContentNonControlled || defaultExportControl == _nonUSContentNonControlledWithDeMinimisLessThan10PerCentUSOriginContent || defaultExportControl == _usContentNonControlledEAR99);

                // True only when both defaults are in their public sets. For example, Restricted
                // with a non-controlled export value gives true, while Confidential with any
                // export value gives false.
                bool securityClassificationBreaksExportControl = exportControlIsOK && securityClassificationIsOK;

                //Check whether we can find the allAuthenticatedUsers Principal
                bool authUsers1HasAccess = false;
                bool authUsers2HasAccess = false;

                // Saved before the two lookups so that each finally restores the flag on the
                // context root web. EnsureUser can add the principal to the site, which needs
                // unsafe updates during this request.
                bool originalAllowUnsafeUpdatesRootWebValue = SPContext.Current.Site.RootWeb.AllowUnsafeUpdates;

                //Try and find the AllAuthenticatedUsers Principal
                try
                {
                    SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = true;

                    // Lookup failures are swallowed in the empty catch below, leaving the flag
                    // false, so a principal that cannot be resolved counts as no public access.
                    SPUser authUsers1 = SPContext.Current.Site.RootWeb.EnsureUser("NT Authority\\Authenticated Users");

                    if (authUsers1 != null)
                    {
                        // Access here means ViewListItems on the root web for that login name.
                        authUsers1HasAccess = SPContext.Current.Site.RootWeb.DoesUserHavePermissions(authUsers1.LoginName, SPBasePermissions.ViewListItems);
                        allAuthenticatedUsers = authUsers1;
                    }
                }
                catch
                {
                }
                finally
                {
                    SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = originalAllowUnsafeUpdatesRootWebValue;
                }

                //Try and find the AllAuthenticatedUsers Principal
                try
                {
                    SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = true;

                    // Second login for the authenticated-users principal. If it resolves, it
                    // replaces the first in allAuthenticatedUsers, so ProcessDataTable uses
                    // whichever login resolved last.
                    SPUser authUsers2 = SPContext.Current.Site.RootWeb.EnsureUser("c:0!.s|windows");

                    if (authUsers2 != null)
                    {
                        authUsers2HasAccess = SPContext.Current.Site.RootWeb.DoesUserHavePermissions(authUsers2.LoginName, SPBasePermissions.ViewListItems);
                        allAuthenticatedUsers = authUsers2;
                    }
                }
                catch
                {
                }
                finally
                {
                    SPContext.Current.Site.RootWeb.AllowUnsafeUpdates = originalAllowUnsafeUpdatesRootWebValue;
                }

                //Check whether we can find the allAuthenticatedUsers Principal
                bool authUsersHasAccess = (authUsers2HasAccess || authUsers1HasAccess);

                // Permission page of the current web, linked from the red messages that ask for a
                // permission change.
                string url = SPUtility.ConcatUrls(SPContext.Current.Web.Url, "_layouts/user.aspx");

                // These flags decide whether the item-level checks run. They are cleared only
                // where the site-level state is already red, so that message is kept.
                bool showCheckSecurityClassificationDiv = true;
                bool showCheckExportControlDiv = true;

                string defaultStringSecurityClassification = "Undefined";
                // The display text falls back to "Undefined" when the lookup returns null;
                // otherwise the first label of the term is shown.
                Term securityClassificationAsTerm = GetTermFromMetaDataStore(defaultSecurityClassification);
                if (securityClassificationAsTerm != null)
                {
                    defaultStringSecurityClassification = securityClassificationAsTerm.Labels[0].Value;
                }

                string defaultStringExportControl = "Undefined";
                Term exportControlAsTerm = GetTermFromMetaDataStore(defaultExportControl);
                if (exportControlAsTerm != null)
                {
                    defaultStringExportControl = exportControlAsTerm.Labels[0].Value;
                }

                //Check for Publicly available sites
                if (securityClassificationBreaksExportControl)
                {
                    // Both defaults are public: both lights are green when authenticated users can
                    // view. Otherwise both lights are red with a permissions link, and no
                    // item-level check runs.
                    if (authUsersHasAccess)
                    {
                        labelSecurityClassification.Text = string.Format("The default security classification of your site is <b>{0}</b>. Information on this site is publicly accessible by default.", defaultStringSecurityClassification);
                        SetTrafficLight(imageSecurityClassification, Status.Green);

                        labelExportControl.Text = string.Format("The default export control of your site is <b>{0}</b>. Information on this site is publicly accessible by default.", defaultStringExportControl);
                        SetTrafficLight(imageExportControl, Status.Green);
                    }
                    else
                    {
                        labelSecurityClassification.Text = string.Format("The default security classification of your site is <b>{0}</b>. Information on this site should be publicly accessible.<br />However, your site is currently not publicly accessible.<br /><a href=\"{1}\" target=\"_blank\">Please click here to update the permissions</a>.", defaultStringSecurityClassification, url);
                        SetTrafficLight(imageSecurityClassification, Status.Red);

                        labelExportControl.Text = string.Format("The default export control of your site is <b>{0}</b>. Information on this site should be publicly accessible.<br />However, your site is currently not publicly accessible.<br /><a href=\"{1}\" target=\"_blank\">Please click here to update the permissions</a>.", defaultStringExportControl, url);
                        SetTrafficLight(imageExportControl, Status.Red);

                        showCheckSecurityClassificationDiv = false;
                        showCheckExportControlDiv = false;
                    }
                }
                else
                {
                    // At least one default is not public, so each light is judged on its own. With
                    // public access, a non-public default gives red and skips that item check,
                    // while a public default stays green. Without public access, every light is
                    // green.
                    if (authUsersHasAccess)
                    {
                        if (!securityClassificationIsOK)
                        {
                            labelSecurityClassification.Text = string.Format("The default security classification of your site is <b>{0}</b>. Information on this site should not be publicly accessible.<br />However, your site is currently publicly accessible. Please take immediate action.<br /><a href=\"{1}\" target=\"_blank\">Click here to update the permissions</a>.", defaultStringSecurityClassification, url);
                            SetTrafficLight(imageSecurityClassification, Status.Red);

                            showCheckSecurityClassificationDiv = false;
                        }
                        else
                        {
                            // Reached when the classification is public but export control is not,
                            // so the message names export controlled content as the reason.
                            labelSecurityClassification.Text = string.Format("The default security classification of your site is <b>{0}</b>. Information on this site is publicly accessible by default.<br />However, your site contains export controlled content, public access is disabled.", defaultStringSecurityClassification);
                            SetTrafficLight(imageSecurityClassification, Status.Green);
                        }

                        if (!exportControlIsOK)
                        {
                            labelExportControl.Text = string.Format("The default export control of your site is <b>{0}</b>. Information on this site should not be publicly accessible.<br />However, your site is currently publicly accessible. Please take immediate action.<br /><a href=\"{1}\" target=\"_blank\">Click here to update the permissions</a>.", defaultStringExportControl, url);
                            SetTrafficLight(imageExportControl, Status.Red);

                            showCheckExportControlDiv = false;
                        }
                        else
                        {
                            // Export control is public here but the classification is not, so the
                            // classification label text is named as the reason.
                            labelExportControl.Text = string.Format("The default export control of your site is <b>{0}</b>. Information on this site is publicly accessible by default.<br />However, your site contains {1} content, public access is disabled.", defaultStringExportControl, defaultStringSecurityClassification);
                            SetTrafficLight(imageExportControl, Status.Green);
                        }

                    }
                    else
                    {
                        //Security classification
                        if (!securityClassificationIsOK)
                        {
                            labelSecurityClassification.Text = string.Format("The default security classification of your site is <b>{0}</b>. Information on this site is <b>not</b> publicly accessible by default.", defaultStringSecurityClassification);
                            SetTrafficLight(imageSecurityClassification, Status.Green);
                        }
                        else
                        {
                            labelSecurityClassification.Text = string.Format("The default security classification of your site is <b>{0}</b>. Information on this site is publicly accessible by default.<br />However, your site contains export controlled content, public access is disabled.", defaultStringSecurityClassification);
                            SetTrafficLight(imageSecurityClassification, Status.Green);
                        }

                        //Export control
                        if (!exportControlIsOK)
                        {
                            labelExportControl.Text = string.Format("The default export control of your site is <b>{0}</b>. Information on this site is <b>not</b> publicly accessible by default.", defaultStringExportControl);
                            SetTrafficLight(imageExportControl, Status.Green);
                        }
                        else
                        {
                            labelExportControl.Text = string.Format("The default export control of your site is <b>{0}</b>. Information on this site is publicly accessible by default.<br />However, your site contains {1} content, public access is disabled.", defaultStringExportControl, defaultStringSecurityClassification);
                            SetTrafficLight(imageExportControl, Status.Green);
                        }
                    }
                }

                //Only do the following logic if the mismatch could exist
                if (showCheckSecurityClassificationDiv)
                {
                    // The item checks overwrite the label set above only when they find mismatched
                    // documents; otherwise the site-level message remains.
                    CheckSecurityClassification(defaultSecurityClassification, defaultStringSecurityClassification);
                }
                if (showCheckExportControlDiv)
                {
                    CheckExportControl(defaultExportControl, defaultStringExportControl);
                }
            }
            catch (Exception ex)
            {
                // Both labels get the error because the failure may come from either field lookup,
                // a term lookup or the principal check.
                string error = "Retrieving the Security Classification/Export Control Reporting status failed, please contact the Helpdesk to fix this issue.";
                labelSecurityClassification.Text = error;
                labelExportControl.Text = error;
                SetTrafficLight(imageSecurityClassification, Status.Red);
                SetTrafficLight(imageExportControl, Status.Red);

                Log.LogToOperations(SAEFUtility.LogSiteCollection, string.Format("{0}\n\nSite '{1}'\n\nMessage: {2}", error, SPContext.Current.Site.RootWeb.Url, ex.Message), 20136, Microsoft.SharePoint.Administration.EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Searches documents across the site collection for classification values on the other
        /// side of the public line from the default. It lists those whose view access for
        /// authenticated users disagrees with the default. The query compares each searched term's
        /// first label as text.
        /// </summary>
        private void CheckSecurityClassification(Guid defaultValue, string defaultStringValue)
        {
            //Determine the logic based on the DefaultValue
            try
            {
                //Check for iems where the explicit permissions do not match with the defaultValue
                DataTable results = null;

                // Public default: searches for Confidential or Most Confidential items and flags
                // those that are still publicly viewable (requirePublicAccess is true).
                if (defaultValue == _unrestricted ||
                    defaultValue == _restricted)
                {
                    //Both have to be publicly accessible

                    //Get the Items where the explicit permissions do not match with the defaultValue
                    results = GetItemsByCamlQuery(SAEFField.SecurityClassification.Name, GetTermFromMetaDataStore(_confidential).Labels[0].Value, "text", CAML.Eq,
                        SAEFField.SecurityClassification.Name, GetTermFromMetaDataStore(_mostconfidential).Labels[0].Value, "text", CAML.Eq,
                        AndOr.Or);

                    //Process the data table to check public/nonpublic access of all items in the list
                    string listItemsInDataTable = ProcessDataTable(results, true);

                    //When there is a mismatch, show a warning
                    if (!string.IsNullOrEmpty(listItemsInDataTable))
                    {
                        // The affected list goes into a hidden div that the page script function
                        // ShowHideDiv toggles. The id ShowHideSC must stay distinct from the
                        // export control div id.
                        labelSecurityClassification.Text = string.Format("The default security classification of your site is <b>{0}</b>. Information on this site is publicly accessible by default.<br />Be aware that your site contains (most) confidential documents, which are also publicly accessible. Please take immediate action.<br /><a href=\"javascript:ShowHideDiv('ShowHideSC')\">Click here to see the affected documents.</a><br /><div id=\"ShowHideSC\" style=\"display: none;\"> {1}</div>", defaultStringValue, listItemsInDataTable);
                        SetTrafficLight(imageSecurityClassification, Status.Red);
                    }
                }
                else
                {
                    // Non-public default: searches for Unrestricted or Restricted items and flags
                    // those that authenticated users cannot view (requirePublicAccess is false).
                    results = GetItemsByCamlQuery(SAEFField.SecurityClassification.Name, GetTermFromMetaDataStore(_unrestricted).Labels[0].Value, "text", CAML.Eq,
                        SAEFField.SecurityClassification.Name, GetTermFromMetaDataStore(_restricted).Labels[0].Value, "text", CAML.Eq,
                        AndOr.Or);

                    //Process the data table to check public/nonpublic access of all items in the list
                    string listItemsInDataTable = ProcessDataTable(results, false);

                    //When there is a mismatch, show a warning
                    if (!string.IsNullOrEmpty(listItemsInDataTable))
                    {
                        labelSecurityClassification.Text = string.Format("The default security classification of your site is <b>{0}</b>. Information on this site is <b>not</b> publicly accessible by default.<br />Be aware that your site contains (un)restricted documents, which are <b>not</b> publicly accessible. <br /><a href=\"javascript:ShowHideDiv('ShowHideSC')\">Click here to see the affected documents.</a><br /><div id=\"ShowHideSC\" style=\"display: none;\"> {1}</div>", defaultStringValue, listItemsInDataTable);
                        SetTrafficLight(imageSecurityClassification, Status.Red);
                    }
                }
            }
            catch (Exception ex)
            {
                // A null term for any searched id makes the Labels access throw, which ends here,
                // as does any failing query or item lookup.
                string error = "Retrieving the Security Classification Reporting status failed, please contact the Helpdesk to fix this issue.";
                labelSecurityClassification.Text = error;
                SetTrafficLight(imageSecurityClassification, Status.Red);

                Log.LogToOperations(SAEFUtility.LogSiteCollection, string.Format("{0}\n\nSite '{1}'\n\nMessage: {2}", error, SPContext.Current.Site.RootWeb.Url, ex.Message), 20137, Microsoft.SharePoint.Administration.EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Same pattern as the classification check, applied to the export control field. The query
        /// targets values on the other side of the public line, and ProcessDataTable keeps the
        /// items whose view access disagrees with the default.
        /// </summary>
        private void CheckExportControl(Guid defaultValue, string defaultStringValue)
        {
            //Determine the logic based on the DefaultValue
            try
            {
                //Check for iems where the explicit permissions do not match with the defaultValue
                DataTable results = null;

                // Public default: searches for the two controlled values and flags documents that
                // are still publicly viewable.
                if (defaultValue == _nonUSContentNonControlled ||
                    defaultValue == _nonUSContentNonControlledWithDeMinimisLessThan10PerCentUSOriginContent ||
                    defaultValue == _usContentNonControlledEAR99)
                {
                    //Both have to be publicly accessible

                    //Get the Items where the explicit permissions do not match with the defaultValue
                    results = GetItemsByCamlQuery(SAEFField.ExportControl.Name, GetTermFromMetaDataStore(_nonUSContentControlled).Labels[0].Value, "text", CAML.Eq,
                        SAEFField.ExportControl.Name, GetTermFromMetaDataStore(_usContentControlled).Labels[0].Value, "text", CAML.Eq,
                        AndOr.Or);

                    //Process the data table to check public/nonpublic access of all items in the list
                    string listItemsInDataTable = ProcessDataTable(results, true);

                    //When there is a mismatch, show a warning
                    if (!string.IsNullOrEmpty(listItemsInDataTable))
                    {
                        labelExportControl.Text = string.Format("The default export control of your site is <b>{0}</b>. Information on this site is publicly accessible by default.<br />Be aware that your site contains export controlled content which is also publicly accessible. Please take immediate action.<br /><a href=\"javascript:ShowHideDiv('ShowHideEC')\">Click here to see the affected documents.</a><br /><div id=\"ShowHideEC\" style=\"display: none;\"> {1}</div>", defaultStringValue, listItemsInDataTable);
                        SetTrafficLight(imageExportControl, Status.Red);
                    }
                }
                else
                {
                    // A non-public default needs three values, but the two-condition helper joins
                    // only two, so the third value is queried separately and merged in.
                    results = GetItemsByCamlQuery(SAEFField.ExportControl.Name, GetTermFromMetaDataStore(_nonUSContentNonControlled).Labels[0].Value, "text", CAML.Eq,
                        SAEFField.ExportControl.Name, GetTermFromMetaDataStore(_nonUSContentNonControlledWithDeMinimisLessThan10PerCentUSOriginContent).Labels[0].Value, "text", CAML.Eq,
                        AndOr.Or);


                    DataTable results2 = GetItemsByCamlQuery(SAEFField.ExportControl.Name, GetTermFromMetaDataStore(_usContentNonControlledEAR99).Labels[0].Value, "text", CAML.Eq);
                    // Merge appends the rows of the second table. Both tables come from the same
                    // view fields, so the columns line up for ProcessDataTable.
                    results.Merge(results2);

                    //Process the data table to check public/nonpublic access of all items in the list
                    string listItemsInDataTable = ProcessDataTable(results, false);

                    //When there is a mismatch, show a warning
                    if (!string.IsNullOrEmpty(listItemsInDataTable))
                    {
                        labelExportControl.Text = string.Format("The default export control of your site is <b>{0}</b>. Information on this site is <b>not</b> publicly accessible by default.<br />Be aware that your site contains <b>non export controlled</b>, which is not publicly accessible.<br /><a href=\"javascript:ShowHideDiv('ShowHideEC')\">Click here to see the affected documents.</a><br /><div id=\"ShowHideEC\" style=\"display: none;\"> {1}</div>", defaultStringValue, listItemsInDataTable);
                        SetTrafficLight(imageExportControl, Status.Red);
                    }
                }
            }
            catch (Exception ex)
            {
                // Query, term and item lookup failures end here and turn only the export control
                // light red.
                string error = "Retrieving the Export Control Reporting status failed, please contact the Helpdesk to fix this issue.";
                labelExportControl.Text = error;
                SetTrafficLight(imageExportControl, Status.Red);

                Log.LogToOperations(SAEFUtility.LogSiteCollection, string.Format("{0}\n\nSite '{1}'\n\nMessage: {2}", error, SPContext.Current.Site.RootWeb.Url, ex.Message), 20133, Microsoft.SharePoint.Administration.EventSeverity.Error, Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Returns HTML listing the items in dt whose view access for allAuthenticatedUsers equals
        /// requirePublicAccess, grouped under a web and list heading. An empty string means no
        /// match, and callers then leave their label unchanged. dt must carry ListId, WebId and ID
        /// columns, as GetSiteData tables do.
        /// </summary>
        internal string ProcessDataTable(DataTable dt, bool requirePublicAccess)
        {
            // A heading is written when a matching row's list differs from the last matching list.
            // Sorting keeps each list's rows together.
            Guid previousList = Guid.Empty;
            StringBuilder sb = new StringBuilder();

            if (dt.Rows.Count > 0)
            {
                // Elevated so items are read with full rights, whatever the viewing
                // administrator's own permissions are.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                    {
                        // The empty filter keeps all rows, sorted by ListId, then WebId, then ID.
                        // Example: rows of lists L1, L2, L1 come out as L1, L1, L2, which gives
                        // two headings.
                        foreach (DataRow dr in dt.Select("", "ListId ASC, WebId ASC, ID ASC"))
                        {
                            Guid listId = new Guid(dr["ListId"].ToString());
                            Guid webId = new Guid(dr["WebId"].ToString());
                            int itemId = int.Parse(dr["ID"].ToString());

                            // Each web from AllWebs is opened per row and disposed in finally,
                            // even when the item lookup throws.
                            SPWeb web = site.AllWebs[webId];

                            try
                            {
                                //Get the item with full security rights
                                SPListItem item = GetFullSPListItem(web, listId, itemId);

                                //Check whether the item is publicly accessible or not
                                if (item.DoesUserHavePermissions(allAuthenticatedUsers, SPBasePermissions.ViewListItems) == requirePublicAccess)
                                {
                                    if (previousList != listId)
                                    {
                                        sb.AppendLine("<br /><b><a href=\"" + SPHttpUtility.HtmlEncode(item.Web.Url) + "\" target=\"_blank\">" + SPHttpUtility.HtmlEncode(item.Web.Title) + "</a> - <a href=\"" + SPHttpUtility.HtmlEncode(item.ParentList.DefaultViewUrl) + "\" target=\"_blank\">" + SPHttpUtility.HtmlEncode(item.ParentList.Title) + "</a></b><br />");
                                    }

                                    sb.AppendLine("- <a href=\"" + SPHttpUtility.HtmlEncode(SPUtility.ConcatUrls(item.Web.Url, item.Url)) + "\" target=\"_blank\">" + SPHttpUtility.HtmlEncode(item.Name) + "</a><br />");
                                    // Updated only for listed rows, so a list whose rows are all
                                    // filtered out gets no heading.
                                    previousList = listId;
                                }
                            }
                            finally
                            {
                                if (web != null)
                                {
                                    web.Dispose();
                                }
                            }
                        }
                    }
                });
            }
            return sb.ToString();
        }

        /// <summary>
        /// Looks the list up by id in the given web, then the item by id. Either lookup throws if
        /// nothing is found, which ends the calling check in its catch.
        /// </summary>
        private SPListItem GetFullSPListItem(SPWeb web, Guid listID, int itemID)
        {
            return web.Lists[listID].GetItemById(itemID);
        }

        /// <summary>
        /// Runs one CAML condition, elevated, across every web in the site collection and returns
        /// the GetSiteData table. The enum member name becomes the CAML element: for example, Eq
        /// with field F, value "1" and type "boolean" gives &lt;Where&gt;&lt;Eq&gt;&lt;FieldRef
        /// Name='F'/&gt;&lt;Value Type='boolean'&gt;1&lt;/Value&gt;&lt;/Eq&gt;&lt;/Where&gt;.
        /// </summary>
        internal DataTable GetItemsByCamlQuery(string fieldName, string fieldValue, string type, CAML caml)
        {
            DataTable results = new DataTable();

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                {
                    SPSiteDataQuery query = new SPSiteDataQuery();

                    // Only lists created from this server template are searched.
                    query.Lists = "<Lists ServerTemplate='101' />";
                    query.Query = "<Where><" + caml + "><FieldRef Name='" + fieldName + "'/><Value Type='" + type + "'>" + fieldValue + "</Value></" + caml + "></Where>";
                    // ID is always selected. The classification field is added when it is not
                    // already the filter field, so it appears once in the view fields.
                    query.ViewFields = "<FieldRef Name='ID'/><FieldRef Name='" + fieldName + "'/>";

                    if (!fieldName.Equals(SAEFField.SecurityClassification.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        //Include SecurityClassification if it has not been included before
                        query.ViewFields += "<FieldRef Name='" + SAEFField.SecurityClassification.Name + "'/>";
                    }

                    // SiteCollection scope searches every web, not just the root web that runs
                    // GetSiteData.
                    query.Webs = "<Webs Scope='SiteCollection' />";

                    results = site.RootWeb.GetSiteData(query);
                }
            });
            
            return results;
        }

        /// <summary>
        /// Two-condition form. Both conditions are wrapped in an And or Or element taken from the
        /// enum name, so the member names must stay valid CAML element names. Example: Or with two
        /// Eq conditions on the same field matches items with either value.
        /// </summary>
        internal DataTable GetItemsByCamlQuery(string fieldName, string fieldValue, string type, CAML caml, string fieldName2, string fieldValue2, string type2, CAML caml2, AndOr andOr)
        {
            DataTable results = new DataTable();

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                {
                    SPSiteDataQuery query = new SPSiteDataQuery();

                    query.Lists = "<Lists ServerTemplate='101' />";
                    query.Query = "<Where><" + andOr + "><" + caml + "><FieldRef Name='" + fieldName + "'/><Value Type='" + type + "'>" + fieldValue + "</Value></" + caml + "><" + caml2 + "><FieldRef Name='" + fieldName2 + "'/><Value Type='" + type2 + "'>" + fieldValue2 + "</Value></" + caml2 + "></" + andOr + "></Where>";
                    // When both field names are the same, that field is listed twice in the view
                    // fields.
                    query.ViewFields = "<FieldRef Name='ID'/><FieldRef Name='" + fieldName + "'/><FieldRef Name='" + fieldName2 + "'/>";

                    if (!(fieldName.Equals(SAEFField.SecurityClassification.Name, StringComparison.InvariantCultureIgnoreCase) ||
                          fieldName2.Equals(SAEFField.SecurityClassification.Name, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        //Include SecurityClassification if it has not been included before
                        query.ViewFields += "<FieldRef Name='" + SAEFField.SecurityClassification.Name + "'/>";
                    }

                    query.Webs = "<Webs Scope='SiteCollection' />";

                    results = site.RootWeb.GetSiteData(query);
                }
            });

            return results;
        }

        /// <summary>
        /// Set a traffic light to a given status
        /// </summary>
        /// <param name="image"></param>
        /// <param name="status"></param>
        private void SetTrafficLight(System.Web.UI.WebControls.Image image, Status status)
        {
            // Status casts to 0, 1 or 2 (Green, Amber, Red in declaration order), so Red loads
            // kpipepperslarge-2.gif. Reordering the enum changes which image shows.
            image.ImageUrl = "/_layouts/images/kpipepperslarge-" + (int)status + ".gif";
        }

        /// <summary>
        /// Member names are written into CAML through ToString, so they must match the CAML element
        /// names exactly.
        /// </summary>
        internal enum AndOr
        {
            And,
            Or
        }

        /// <summary>
        /// Each name is used verbatim as a CAML comparison element, so renaming one breaks every
        /// query that uses it.
        /// </summary>
        internal enum CAML
        {
            Eq,
            BeginsWith,
            Neq,
            EndsWith,
            Gt,
            Lt,
            Leq,
            Geq,
            Contains
        }

        /// <summary>
        /// Order matters, because the numeric value selects the traffic light image.
        /// </summary>
        private enum Status
        {
            Green,
            Amber,
            Red
        }
        
        /// <summary>
        /// Get a Term that is stored in the MetaData store
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private Term GetTermFromMetaDataStore(Guid guid)
        {
            // Walks the session's term stores and answers from the first online one. It requires a
            // group with this name in that store, then returns GetTerm's result for the id. It
            // throws when no stores exist or when the group or term lookup throws, and it returns
            // null when no store is online.
            string groupName = "Enterprise Group";

            //Get the SharePoint Site TermStore
            TaxonomySession script = new TaxonomySession(SPContext.Current.Site);

            if (script.TermStores.Count > 0)
            {
                Group groupToRetrieveFrom;

                foreach (TermStore ls in script.TermStores)
                {
                    if (ls.IsOnline)
                    {
                        try
                        {
                            // Only confirms that the group exists; the term itself is looked up
                            // across the whole store, not inside this group.
                            groupToRetrieveFrom = ls.Groups[groupName];
                        }
                        catch (Exception)
                        {
                            throw new Exception(string.Format("The Group named '{0}' is not available in termStore '{1}' on site '{2}'.", groupName, ls.Name, SPContext.Current.Site.RootWeb.Url));
                        }

                        try
                        {
                            // Returns from the first online store, so later stores are never
                            // consulted.
                            return ls.GetTerm(guid);
                        }
                        catch (Exception)
                        {
                            throw new Exception(string.Format("The Term with Guid '{0}' is not available in termStore '{1}' on site '{2}'.", guid, ls.Name, SPContext.Current.Site.RootWeb.Url));
                        }
                    }
                }
            }
            else
            {
                throw new Exception(string.Format("There are no SharePoint TermStores available for site '{0}'.", SPContext.Current.Site.RootWeb.Url));
            }

            return null;
        }


    }
}
