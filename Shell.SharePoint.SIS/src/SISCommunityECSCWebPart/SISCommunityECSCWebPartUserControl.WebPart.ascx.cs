/*
 * Renders a form for choosing a site's export control and security classification defaults until
 * both are chosen, then applies the result and removes itself. Each CreateChildControls call first
 * sets the root web's Document Status column default to a fixed term from the Enterprise Group
 * taxonomy group; failures are logged with event 20128 and do not stop the method. It then reads
 * the two classification fields from the opened web. Missing fields hide the part, and an empty
 * default loads the user control. Two set defaults drive visitors-group membership, a document
 * template refresh, deletion of this part and a redirect.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Publishing;

namespace Shell.SharePoint.SIS.SISCommunityECSCWebPart
{
	// Define the properties that are exposed by this web part.
	[ToolboxItem(false)]
	public class SISCommunityECSCWebPart : WebPart
	{
		// Define all of the default values and GUIDs for the taxonomy field values
        private Guid _unrestricted = new Guid("A6BCF75A-A979-458C-83C1-40DEFBDCF8AE");
        /// <summary>
        /// Security classification term ids, compared with the field's default term. A default of
        /// _restricted or _unrestricted sets the secure mode that allows the site to be opened to
        /// all users.
        /// </summary>
        private Guid _restricted = new Guid("21AA7F98-4035-4019-A764-107ACB7269AF");
        private Guid _confidential = new Guid("E4BC29B2-6E76-48CC-B090-8B544C0802AE");
        private Guid _mostconfidential = new Guid("357E2563-4979-4277-B10E-607DE4DA779F");
        /// <summary>
        /// Export control term ids. Any of the three non-controlled values, combined with secure
        /// mode, adds everyone to the visitors group; any other value removes them.
        /// </summary>
        private Guid _nonUSContentNonControlled = new Guid("2AC8835E-0587-4096-A6E2-1F68DA1E6CB3");
        private Guid _nonUSContentNonControlledWithDeMinimisLessThan10PerCentUSOriginContent = new Guid("E5CE0622-73A1-4BF3-A517-31F0FF7B990C");
        private Guid _usContentNonControlledEAR99 = new Guid("28F925A0-3150-42D2-9202-9AF8BAD33FFA");
        private Guid _nonUSContentControlled = new Guid("7E99700E-AEE5-4A3D-8EC4-6375FB264913");
        private Guid _usContentControlled = new Guid("1475FF50-D8BC-4511-A6D2-19225DF50B95");
        #region Constants

        // Define the .ascx path for the UI for this part.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/Shell.SharePoint.SIS/SISCommunityECSCWebPart/SISCommunityECSCWebPartUserControl.ascx";

        // Names of the columns
        private const string _exportControlColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_ExportControlClassification";
        private const string _securityClassificationColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_SecurityClassification";
        private const string _enterpriseGroupName = "Enterprise Group";


        /// <summary>
        /// The Document Status column is looked up on the root web of the site collection, not on
        /// the opened web. The two classification columns are read from the opened web.
        /// </summary>
        private const string _documentStatusColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_DocumentStatus";
        private const string _documentStatusTermSetName = "Document Statuses";

        #endregion

        #region Controls

        /// <summary>
        /// GetEnterpriseTermGroup fills these fields, so CreateChildControls must call it before
        /// reading _enterpriseTermGroup, which is otherwise null.
        /// </summary>
        private TermStore _termStore = null;
        private Microsoft.SharePoint.Taxonomy.Group _enterpriseTermGroup = null;

        #endregion

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            SPSite site = SPContext.Current.Site;
            // The using block disposes the opened web; SPContext objects are not disposed, because
            // the context owns them.
            using (SPWeb web = site.OpenWeb())
            {
                #region Ensure Default Values for the Site Columns
                // Set the default values for the site columns
                try
                {
                    // Unsafe updates are enabled on both the context web and the opened web
                    // because the field update runs while the page renders; the finally block
                    // turns both off again.
                    SPContext.Current.Web.AllowUnsafeUpdates = true;
                    web.AllowUnsafeUpdates = true;

                    // Get the default term values
                    GetEnterpriseTermGroup();
                    // The Draft term is fetched by a fixed id from the Document Statuses term set.
                    // If the term group was not found, GetEnterpriseTermGroup has already thrown,
                    // and the outer catch logs event 20128.
                    Term documentStatus_Draft = _enterpriseTermGroup.TermSets[_documentStatusTermSetName].Terms[new Guid("1C86F377-7D91-4C95-BD5B-C18C83FE0AA5")];


                    // Set the default taxonomy value for the document status
                    TaxonomyField taxFieldDocumentStatus = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(_documentStatusColumnName);
                    TaxonomyFieldValue tfvDocumentStatus = new TaxonomyFieldValue(taxFieldDocumentStatus);
                    try
                    {
                        // Store the default default value
                        string strDefaultDocumentStatusField = string.Format("{0}{1}{2}", documentStatus_Draft.Labels[0].Value, TaxonomyField.TaxonomyGuidLabelDelimiter, documentStatus_Draft.Id.ToString());
                        tfvDocumentStatus.PopulateFromLabelGuidPair(strDefaultDocumentStatusField);
                        // A WssId of -1 means the term is not yet tied to an item in the site's
                        // hidden taxonomy list, so SharePoint resolves it when the default is
                        // used.
                        tfvDocumentStatus.WssId = -1;
                        // ensure that the GUIDS are in lower case for Search
                        tfvDocumentStatus.TermGuid = tfvDocumentStatus.TermGuid.ToLower();
                        taxFieldDocumentStatus.DefaultValue = tfvDocumentStatus.ValidatedString;
                    }
                    catch
                    {
                        // If building the value fails, the default is cleared, and the field is
                        // still saved below.
                        taxFieldDocumentStatus.DefaultValue = string.Empty;
                    }
                    taxFieldDocumentStatus.UserCreated = false;
                    taxFieldDocumentStatus.Update();
                }
                catch (Exception ex)
                {
                    string strMessage = "An error occurred while setting the default value for the 'Document Status' site column to 'Draft'.";
                    SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("{0}\n\nMessage: {1}", strMessage, ex.Message), 20128, EventSeverity.Error, SAEF.Log.BuildCategory("SAEF"));
                }
                finally
                {
                    web.AllowUnsafeUpdates = false;
                    SPContext.Current.Web.AllowUnsafeUpdates = false;
                }
                #endregion

                // Both columns must exist on the opened web. Otherwise the part is minimized
                // without chrome, and only an information event 20110 is logged.
                SPFieldCollection fields = web.Fields;

                // To be able to retrieve the selected value the fields have been explicitly defined before retirieving them and showing the form
                if (fields.ContainsField(_exportControlColumnName) && fields.ContainsField(_securityClassificationColumnName))
                {
                    TaxonomyField taxExportControlField = (TaxonomyField)fields.GetFieldByInternalName(_exportControlColumnName);
                    TaxonomyField taxSecurityClassificationField = (TaxonomyField)fields.GetFieldByInternalName(_securityClassificationColumnName);

                    // The form stays as long as either default is empty. Only when both hold a
                    // term does the code below apply the choice and remove the part.
                    if (String.IsNullOrEmpty(taxExportControlField.DefaultValue) || String.IsNullOrEmpty(taxSecurityClassificationField.DefaultValue))
                    {
                        this.ChromeType = PartChromeType.BorderOnly;
                        this.ChromeState = PartChromeState.Normal;

                        // The ascx is loaded only here, so the part shows no form once both
                        // defaults are set.
                        Control c = Page.LoadControl(_ascxPath);
                        this.Controls.Add(c);
                    }
                    else
                    {
                        SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("Default values for export control and security classification attributes have already been selected on site '{0}', security settings are adjust and community site export control and security classification web part is closed. ", web.Url), 20112, EventSeverity.Verbose, SAEF.Log.BuildCategory("SAEF"));

                        SPContext.Current.Web.AllowUnsafeUpdates = true;
                        web.AllowUnsafeUpdates = true;


                        TaxonomyFieldValue tfvExportControl = new TaxonomyFieldValue(taxExportControlField);
                        tfvExportControl.PopulateFromLabelGuidPair(taxExportControlField.DefaultValue);
                        // new Guid throws FormatException if the stored default carries no valid
                        // term id. Nothing in this branch catches it, so it leaves
                        // CreateChildControls.
                        Guid exportControlDefaultValue = new Guid(tfvExportControl.TermGuid);

                        TaxonomyFieldValue tfvSecurityClassification = new TaxonomyFieldValue(taxSecurityClassificationField);
                        tfvSecurityClassification.PopulateFromLabelGuidPair(taxSecurityClassificationField.DefaultValue);
                        Guid securityClassificatoinDefaultValue = new Guid(tfvSecurityClassification.TermGuid);

                        SPGroup defaultVisitorsGroup = web.AssociatedVisitorGroup;

                        // This SPException (code 20125) is not caught in this method and stops the
                        // rest of the branch, including deletion of the part.
                        if (defaultVisitorsGroup == null)
                            throw new SPException("Can't find default visitors group.", 20125);

                        // Example: a security default of _restricted with an export default of
                        // _usContentNonControlledEAR99 opens the site; _confidential with the same
                        // export value takes the else branch and closes it.
                        bool blnSecureMode = (securityClassificatoinDefaultValue == _restricted || securityClassificatoinDefaultValue == _unrestricted);

                        // Only non-controlled content with an (un)restricted classification is opened to all users
                        if ((exportControlDefaultValue == _nonUSContentNonControlled || exportControlDefaultValue == _nonUSContentNonControlledWithDeMinimisLessThan10PerCentUSOriginContent || exportControlDefaultValue == _usContentNonControlledEAR99) && blnSecureMode)
                        {
                            // Membership is tested by the Users indexer throwing for a missing
                            // login, so the catch is where the add happens. A failure of this add
                            // is not caught.
                            try
                            {
                                // Check whether the authenticated users are already a member
                                SPUser user = defaultVisitorsGroup.Users["NT Authority\\Authenticated Users"];
                            }
                            catch
                            {
                                defaultVisitorsGroup.AddUser("NT Authority\\Authenticated Users", "", "All Authenticated Users", "");
                                defaultVisitorsGroup.Update();
                            }

                            try
                            {
                                // Check whether all windows users are already a member
                                SPUser user = defaultVisitorsGroup.Users["c:0!.s|windows"];
                            }
                            catch
                            {
                                // Unlike the first add, a failure to add the all-windows-users
                                // claim is ignored.
                                try
                                {
                                    // Add all windows users
                                    defaultVisitorsGroup.AddUser("c:0!.s|windows", "", "All Users (windows) ", "");
                                    defaultVisitorsGroup.Update();
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            // Each login is removed on its own. A missing user makes the indexer
                            // throw, and that removal is skipped without affecting the other.
                            try
                            {
                                SPUser user = defaultVisitorsGroup.Users["NT Authority\\Authenticated Users"];
                                defaultVisitorsGroup.RemoveUser(user);
                                defaultVisitorsGroup.Update();
                            }
                            catch
                            {
                                // The group has not been added as a user.
                            }

                            try
                            {
                                SPUser user = defaultVisitorsGroup.Users["c:0!.s|windows"];
                                defaultVisitorsGroup.RemoveUser(user);
                                defaultVisitorsGroup.Update();
                            }
                            catch
                            {
                                // The group has not been added as a user.
                            }
                        }


                        // Update the document template of the document content types
                        try
                        {
                            SPContentType ctShellDocBase = SPContext.Current.Site.RootWeb.ContentTypes[new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c")];
                            // The base type's current template is written back with Update(false),
                            // which does not push changes to child content types. The second type
                            // is then given the same template explicitly.
                            ctShellDocBase.DocumentTemplate = ctShellDocBase.DocumentTemplate;
                            ctShellDocBase.Update(false);
                            
                            SPContentType ctShellDoc = SPContext.Current.Site.RootWeb.ContentTypes[new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c0001cb1477f4dd432aa86dd56cc3887af4")];
                            ctShellDoc.DocumentTemplate = ctShellDocBase.DocumentTemplate;
                            ctShellDoc.Update(false);
                        }
                        catch (Exception ex)
                        {
                            // Template failures are logged under event id 20128, the same as
                            // Document Status failures, and do not stop the part from being
                            // removed.
                            string strMessage = "An error occurred while updating the Document Template for the 'Shell Document Base' and 'Shell Document' contenttype.";
                            SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("{0}\n\nMessage: {1}", strMessage, ex.Message), 20128, EventSeverity.Error, SAEF.Log.BuildCategory("SAEF"));
                        }

                        WebPartManager webPartManager = this.WebPartManager;
                        // Deleting this part from the page keeps the configuration from running
                        // again on later requests.
                        webPartManager.DeleteWebPart(this);

                        web.AllowUnsafeUpdates = false;
                        // Unsafe updates are reset before the redirect, which reloads the context
                        // web's home page so that it renders without this part.
                        SPContext.Current.Web.AllowUnsafeUpdates = false;

                        // Reload the home page
                        SPUtility.Redirect(SPContext.Current.Web.Url, SPRedirectFlags.Default, HttpContext.Current);
                    }
                }
                else
                {
                    // Chrome None and Minimized hide the part while it stays on the page, so this
                    // check runs again on each request.
                    ChromeType = PartChromeType.None;
                    ChromeState = PartChromeState.Minimized;
                    SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("No export control or security classification site column exists on site '{0}', community site export control and security classification web part is not shown on the homepage. ", web.Url), 20110, EventSeverity.Information, SAEF.Log.BuildCategory("SAEF"));

                }
            }
        }

        /// <summary>
        /// Retrieves an enterprise term group from the available taxonomies
        /// </summary>
        private void GetEnterpriseTermGroup()
        {
            // This walks every term store of the site collection and skips offline stores. An
            // online store without a group named Enterprise Group throws at once. If several
            // online stores hold the group, the last one enumerated wins.
            SPSite site = SPContext.Current.Site;
            TaxonomySession ts = new TaxonomySession(site);
            if (ts.TermStores.Count > 0)
            {
                foreach (TermStore termStore in ts.TermStores)
                {
                    // Offline service will log an exception if details are requested.
                    if (termStore.IsOnline)
                    {
                        try
                        {
                            _enterpriseTermGroup = termStore.Groups[_enterpriseGroupName];
                            _termStore = termStore;
                        }
                        catch
                        {
                            // The original exception is replaced, so only this message reaches the
                            // caller's log.
                            throw new Exception(string.Format("The Group named '{0}' is not available in termStore '{1}' on site '{2}'.", _enterpriseGroupName, termStore.Name, site.RootWeb.Url));
                        }

                    }

                }
            }
            else
            {
                throw new Exception(string.Format("There are no SharePoint TermStores available for site '{0}'.", site.RootWeb.Url));
            }

            // The group is still null here when every store is offline, because the loop then
            // assigns nothing.
            if (_enterpriseTermGroup == null)
            {
                throw new Exception(string.Format("The SharePoint term group '{0}' is unavaible on site '{1}'.", _enterpriseGroupName, site.RootWeb.Url));
            }
        }
    }
}
