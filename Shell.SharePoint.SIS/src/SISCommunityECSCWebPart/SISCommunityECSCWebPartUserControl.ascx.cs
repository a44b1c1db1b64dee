/*
 * Lets an administrator pick default export control and security classifications and saves them as
 * defaults of taxonomy site columns on the root web. OnInit finds an online term store holding the
 * enterprise group. CreateChildControls then builds a table with one picker for each
 * classification term set that has terms, and collects the pickers in a list. The save handler
 * reads that list, writes each column's default, links the columns into the document base content
 * type, and sets the document status default. It then adds or removes two principals in the
 * visitors group according to the chosen labels and resaves the document template. When no error
 * message was produced, the parent part is collapsed. Errors reach the user through ErrorMessage
 * and are also logged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Label = System.Web.UI.WebControls.Label;
using SAEFLog = Shell.SharePoint.SAEF.Log;

namespace Shell.SharePoint.SIS.SISCommunityECSCWebPart
{
    public class SISCommunityECSCWebPartUserControl : System.Web.UI.UserControl
    {
        #region Private Fields

        private const string _enterpriseGroupName = "Enterprise Group";
        private const string _exportControlClassTermSetName = "Export Control Classifications";
        private const string _securityClassTermSetName = "Security Classifications";

        /// <summary>
        /// Internal names of the root-web columns the pickers edit; the save handler also compares
        /// against them to choose which group rule applies to a picker.
        /// </summary>
        private const string _exportControlClassInternalColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_ExportControlClassification";
        private const string _securityClassInternalColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_SecurityClassification";

        private const string _defaultExportControlClassificationText = "ExportControlClassification";
        private const string _defaultSecurityClassificationText = "SecurityClassification";

        private const string _documentStatusColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_DocumentStatus";
        private const string _documentStatusTermSetName = "Document Statuses";

        /// <summary>
        /// Both stay null when OnInit fails; CreateChildControls then builds no controls, so only
        /// the error message is shown after OnInit has logged the cause.
        /// </summary>
        private TermStore _termStore = null;
        private Group _enterpriseTermGroup = null;

        //Variables to hold the webtaggingcontrols at a site editor scope.
        private List<TaxonomyWebTaggingControl> _webTaggingControls = null;

        #endregion

        /// <summary>
        /// Receives user-facing errors from OnInit and the save handler; the save handler treats
        /// empty text at the end as success.
        /// </summary>
        protected Label ErrorMessage;

        #region Life Cycle Event Handlers

        /// <summary>
        /// Initialize variables needed for the rest of the event handlers and asp.net life cycle events.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            try
            {
                // Recreated on every request, including postbacks, and filled only while
                // CreateChildControls builds the pickers.
                _webTaggingControls = new List<TaxonomyWebTaggingControl>();

                SPSite site = SPContext.Current.Site;
                SISCommunityECSCWebPart webPart = (SISCommunityECSCWebPart)Parent;

                TaxonomySession session = new TaxonomySession(site);

                // The message is set for the user, and the exception exists only to reach the
                // catch below, which logs it; the page itself does not fail.
                if (session.TermStores.Count <= 0)
                {
                    ErrorMessage.Text = "The SharePoint termstore is currently unavailable. Please call the IT helpdesk for support.";

                    throw new Exception(string.Format("There are no SharePoint TermStores available for site '{0}'.", site.RootWeb.Url));
                }
                else
                {
                    foreach (TermStore store in session.TermStores)
                    {
                        // Offline stores are skipped; the first online store that yields the group
                        // supplies both the group and the store id used by the pickers.
                        if (store.IsOnline)
                        {
                            try
                            {
                                // If the group lookup throws for an online store, the search ends
                                // there with an error, even if a later store holds the group.
                                _enterpriseTermGroup = store.Groups[_enterpriseGroupName];
                                // Set only after the lookup returns, so a group found here is
                                // paired with its own store.
                                _termStore = store;
                            }
                            catch
                            {
                                ErrorMessage.Text = String.Format("The group named '{0}' in the SharePoint termstore is  unavailable in termstore '{1}'. ", _enterpriseGroupName, store.Name);

                                throw new Exception(String.Format("The Group named '{0}' is not available in termStore '{1}' on site '{2}'.", _enterpriseGroupName, store.Name, site.RootWeb.Url));
                            }

                            if (_enterpriseTermGroup != null)
                            {
                                break;
                            }
                        }
                    }                    
                    
                    // Reached when every store is offline or none yielded the group;
                    // CreateChildControls then renders nothing.
                    if (_enterpriseTermGroup == null)
                    {
                        ErrorMessage.Text = String.Format("The SharePoint term group '{0}' is currently unavailable. Please call the IT helpdesk for support.", _enterpriseGroupName);

                        throw new Exception(String.Format("The SharePoint term group '{0}' is unavaible on site '{1}'.", _enterpriseGroupName, site.RootWeb.Url));
                    }
                }
            }
            catch (Exception ex)
            {
                /* Log an error */
                SAEFLog.LogToOperations(
                    SISUtility.LogSiteCollection,
                    String.Format(
                        "An error occured while loading the SIS community site export control and security classification web part on site '{0}'. \n\nMessage: {1} ",
                        SPContext.Current.Site.RootWeb.Url,
                        ex.Message
                    ),
                    20113,
                    Microsoft.SharePoint.Administration.EventSeverity.Error,
                    SAEFLog.BuildCategory("SAEF")
                );
            }
        }

        /// <summary>
        /// After the page is loaded render the approriate controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if (_enterpriseTermGroup == null)
            {
                return;
            }

            Table table = new Table();

            TableRow row = new TableRow();
            TableCell cell = new TableCell();

            // The attribute table holds one row per classification, while the bold heading sits in
            // its own row of the outer table, added before the row that contains the attribute
            // table.
            Table attributeTable = new Table();
            attributeTable.CellPadding = 5;
            TableRow innerTableRow = new TableRow();
            TableCell innerCell = new TableCell();
            Label innerCellLabel = new Label();
            innerCellLabel.Text = "Document  Level Attributes:";
            innerCellLabel.Font.Bold = true;
            innerCell.Controls.Add(innerCellLabel);
            innerTableRow.Controls.Add(innerCell);

            // Both classifications are passed "True", so each gets a red asterisk and is checked
            // as required on save.
            attributeTable.Controls.Add(AddSAEFAttributeWebTaggingControl(_exportControlClassTermSetName, _exportControlClassInternalColumnName, "document", "True", _defaultExportControlClassificationText));            
            attributeTable.Controls.Add(AddSAEFAttributeWebTaggingControl(_securityClassTermSetName, _securityClassInternalColumnName, "document", "True", _defaultSecurityClassificationText));
            
            table.Controls.Add(innerTableRow);
            cell.Controls.Add(attributeTable);

            row.Controls.Add(cell);
            table.Controls.Add(row);

            //Add a empty row to add some padding
            TableRow emptyRow = new TableRow();
            TableCell emptyCell = new TableCell();
            // HtmlEncode makes the literal render as the visible text "&lt;br /&gt;" rather than a
            // line break.
            EncodedLiteral el = new EncodedLiteral();
            el.EncodeMethod = SPEncodeMethod.HtmlEncode;
            el.Text = "<br />";
            emptyCell.Controls.Add(el);
            emptyRow.Controls.Add(emptyCell);
            table.Controls.Add(emptyRow);

            //Add Save Button
            TableRow buttonRow = new TableRow();
            TableCell buttonCell = new TableCell();
            Button buttonSave = new Button();
            // With UseSubmitBehavior false the button posts back through client script instead of
            // a native form submit.
            buttonSave.UseSubmitBehavior = false;
            buttonSave.CssClass = "ms-ButtonHeightWidth";
            // The handler reads _webTaggingControls, which is filled only while these controls are
            // built, so on a postback the click is handled against the pickers created here.
            buttonSave.Click += new EventHandler(BtnSettingsSaveClick);
            buttonSave.Text = "Save default values";

            buttonCell.Controls.Add(buttonSave);
            buttonRow.Controls.Add(buttonCell);
            table.Controls.Add(buttonRow);
            
            //Add a empty row to add some padding
            emptyRow = new TableRow();
            emptyCell = new TableCell();
            el = new EncodedLiteral();
            el.EncodeMethod = SPEncodeMethod.HtmlEncode;
            el.Text = "<br />";
            emptyCell.Controls.Add(el);
            emptyRow.Controls.Add(emptyCell);
            table.Controls.Add(emptyRow);

            //Finally render the table on the control page.
            Controls.Add(table);
        }

        /// <summary>
        /// This method retrieves SiteColumns by name and returns a TableRow element along with its Controls
        /// </summary>
        private TableRow AddSAEFAttributeWebTaggingControl(string termSetName, string internalColumnName, string attributeLevel, string defaultRequired, string defaultFieldValue)
        {
            // The term set is looked up by name in the group found in OnInit; the row always gets
            // the label cell, but gets a picker cell only when the set has terms.
            TermSet termSet = _enterpriseTermGroup.TermSets[termSetName];
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            Label label = new Label();
            label.Text = termSetName;
            cell.Width = Unit.Pixel(200);
            cell.Controls.Add(label);

            if (defaultRequired == "True")
            {
                Label requiredLabel = new Label();
                requiredLabel.Text = " *";
                requiredLabel.ForeColor = Color.Red;
                cell.Controls.Add(requiredLabel);
            }

            row.Controls.Add(cell);
            // A term set with no terms gets no picker and is not added to _webTaggingControls, so
            // the save handler neither validates nor writes its column.
            if (termSet.Terms.Count > 0)
            {
                TableCell innerCell = new TableCell();
                TaxonomyWebTaggingControl webtaggingControl = new TaxonomyWebTaggingControl();
                // Custom attributes carry the column name, level and required flag, and the save
                // handler reads them back from the control.
                webtaggingControl.Attributes.Add("InternalName", internalColumnName);
                webtaggingControl.ToolTip = termSetName;
                // The picker is scoped to the found store, group and term set; fill-in and adding
                // terms are off, so only existing terms are offered.
                webtaggingControl.SSPList = _termStore.Id.ToString();
                webtaggingControl.GroupId = _enterpriseTermGroup.Id;
                webtaggingControl.TermSetList = termSet.Id.ToString();
                webtaggingControl.AllowFillIn = false;
                webtaggingControl.IsAddTerms = false;
                webtaggingControl.IsDisplayPickerButton = true;
                webtaggingControl.IsIgnoreFormatting = false;
                webtaggingControl.IsIncludeDeprecated = false;
                webtaggingControl.IsIncludeUnavailable = false;
                webtaggingControl.IsIncludePathData = false;
                webtaggingControl.IsIncludeTermSetName = false;
                // The term set id is the same on every request, so the posted picker value binds
                // back to the recreated control.
                webtaggingControl.ID = termSet.Id.ToString();
                webtaggingControl.Attributes.Add("Level", attributeLevel);
                webtaggingControl.Attributes.Add("DefaultRequired", defaultRequired);
                
                TaxonomyField field = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(internalColumnName);
                // Preloaded with the column's current default on the root web, so a saved value
                // shows again on the next visit.
                webtaggingControl.Text = field.DefaultValue;

                innerCell.Controls.Add(webtaggingControl);

                row.Controls.Add(innerCell);
                _webTaggingControls.Add(webtaggingControl);
            }

            return row;
        }

        /// <summary>
        /// Try to save all of the default values to the site columns before the form is made available to the site collection administrator.
        /// </summary>
        protected void BtnSettingsSaveClick(object sender, EventArgs e)
        {
            // Cleared first because messages are appended with +=; empty text at the end is the
            // success test that collapses the part.
            ErrorMessage.Text = string.Empty;
            bool addExternalUsers = false;
            bool addInternalUsers = false;

            // Each picker is handled on its own: a missing required value adds a message, but its
            // column is still written with an empty default.
            foreach (TaxonomyWebTaggingControl webTaggingControl in _webTaggingControls)
            {
                TaxonomyField tField = SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(webTaggingControl.Attributes["InternalName"]) as TaxonomyField;

                if (webTaggingControl.Attributes["DefaultRequired"] == "True" &&  string.IsNullOrEmpty(webTaggingControl.Text))
                {
                    ErrorMessage.Text += string.Format("Please select a default '{0}' value.<br />", webTaggingControl.ToolTip);
                }

                if (!string.IsNullOrEmpty(webTaggingControl.Text))
                {
                    TaxonomyFieldValue tValue = new TaxonomyFieldValue(tField);

                    try
                    {
                        // Expects "label|guid" text; text it cannot parse throws, and the catch
                        // clears the default and adds a message.
                        tValue.PopulateFromLabelGuidPair(webTaggingControl.Text);
                        // With WssId -1 and a lower-cased term GUID, the validated string reads
                        // like "-1;#Label|guid"; that string becomes the default, and the label
                        // checks below search it.
                        tValue.WssId = -1;
                        tValue.TermGuid = tValue.TermGuid.ToLower();
                        tField.DefaultValue = tValue.ValidatedString;
                    }
                    catch
                    {
                        ErrorMessage.Text += string.Format("Creating a new value is not allowed in the '{0}' field, please select from the existing terms.<br />", webTaggingControl.ToolTip);
                        tField.DefaultValue = string.Empty;
                    }
                }
                else
                {
                    tField.DefaultValue = string.Empty;
                }

                // Each field is updated and then linked into the document base content type,
                // looked up by name on the root web; that content type is updated once per picker.
                tField.Update();

                SPContentType documentContentType = SPContext.Current.Site.RootWeb.ContentTypes["Shell Document Base"];
                SPFieldLink fieldLink = new SPFieldLink(tField);

                documentContentType.FieldLinks.Add(fieldLink);
                documentContentType.Update();

                if (webTaggingControl.Attributes["InternalName"] == _securityClassInternalColumnName)
                {
                    // The check matches "#" plus the lower-cased label. A default of
                    // "-1;#Unrestricted|…" matches "#unrestricted" but not "#restricted", because
                    // the "#" must come directly before the label.
                    if (tField.DefaultValue.ToLower().Contains("#restricted") || tField.DefaultValue.ToLower().Contains("#unrestricted"))
                    {
                        addInternalUsers = true;
                    }
                }
                else if(webTaggingControl.Attributes["InternalName"] == _exportControlClassInternalColumnName)
                {
                    // Any of these export labels sets addExternalUsers; together with a matching
                    // security label, it decides the group changes below.
                    if(tField.DefaultValue.ToLower().Contains("#not subject to ear - no us content") ||
                       tField.DefaultValue.ToLower().Contains("#not subject to ear - publicly available")||
                       tField.DefaultValue.ToLower().Contains("#not subject to ear - no disclosure of technology")||
                       tField.DefaultValue.ToLower().Contains("#us de minimis rule less than 10 per cent") ||
                       tField.DefaultValue.ToLower().Contains("#ear99"))
                    {
                        addExternalUsers = true;
                    }
                }
                                
            }

            // Set the site's default document status value.
            Term newTerm = _enterpriseTermGroup.TermSets[_documentStatusTermSetName].Terms[new Guid("1C86F377-7D91-4C95-BD5B-C18C83FE0AA5")];

            // The status default comes from a fixed term id in the status term set; its first
            // label and its id are joined by the taxonomy delimiter.
            TaxonomyField docField = SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(_documentStatusColumnName) as TaxonomyField;
            TaxonomyFieldValue docValue = new TaxonomyFieldValue(docField);

            try
            {
                string ids = string.Format("{0}{1}{2}",
                                            newTerm.Labels[0].Value,
                                            TaxonomyField.TaxonomyGuidLabelDelimiter,
                                            newTerm.Id.ToString());
                docValue.PopulateFromLabelGuidPair(ids);
                docValue.WssId = -1;
                docValue.TermGuid = docValue.TermGuid.ToLower();
                docField.DefaultValue = docValue.ValidatedString;
            }
            catch
            {
                // A failure here clears the status default without adding a message, so it never
                // keeps the part from collapsing.
                docField.DefaultValue = string.Empty;
            }

            docField.UserCreated = false;
            docField.Update();
            
            #region Shared EG, External, and Internal groups

            SPSite site = SPContext.Current.Site;
            // Disposed in the finally block; the visitors group is found by the name "<web title>
            // Visitors", and a missing group throws out of the handler after disposal.
            SPWeb web = site.OpenWeb();

            try
            {
                SPGroup visitorsGroup = web.Groups[string.Format("{0} Visitors", web.Title)];

                // Both principals are added only when both flags are true, for example a
                // "Restricted" security label with an "EAR99" export label; any other combination
                // removes both.
                if (addExternalUsers == true && addInternalUsers == true)
                {
                    // Ensure that the shared EG employees have rights to the site.
                    try
                    {
                        // The user indexer throws when the principal is not a member, so the catch
                        // is the add path, and existing members are left as they are.
                        SPUser user = visitorsGroup.Users["NT Authority\\Authenticated Users"];
                    }
                    catch
                    {
                        visitorsGroup.AddUser("NT Authority\\Authenticated Users", "", "All Authenticated Users", "");
                        visitorsGroup.Update();
                    }

                    // Ensure that the internal/govi employees have rights to the site.
                    try
                    {
                        SPUser user = visitorsGroup.Users["c:0!.s|windows"];
                    }
                    catch
                    {
                        visitorsGroup.AddUser("c:0!.s|windows", "", "All Users (windows) ", "");
                        visitorsGroup.Update();
                    }
                }
                else
                {
                    // Remove the rights of the shared EG employees from the site.

                    try
                    {
                        // Removal failures, including a principal that is not a member, are
                        // swallowed, so removing twice is harmless.
                        SPUser user = visitorsGroup.Users["NT Authority\\Authenticated Users"];
                        visitorsGroup.RemoveUser(user);
                        visitorsGroup.Update();
                    }
                    catch
                    {                   
                    }

                    // Remove the rights of the internal/govi employees from the site.

                    try
                    {
                        SPUser user = visitorsGroup.Users["c:0!.s|windows"];
                        visitorsGroup.RemoveUser(user);
                        visitorsGroup.Update();
                    }
                    catch
                    {
                    }
                }
                #endregion

                try
                {
                    // Set the document template so that it uses the new class/security terms.
                    SPContentType contentType = SPContext.Current.Site.RootWeb.ContentTypes[new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c")];
                    contentType.DocumentTemplate = contentType.DocumentTemplate;
                    // Update(false) saves the content type without pushing the change to content
                    // types derived from it; a failure here is logged and does not stop the
                    // handler.
                    contentType.Update(false);
                }
                catch(Exception ex)
                {
                    string msg = "An error occurred while updating the Document Template for the 'Shell Document Base' contenttype.";

                    /* Log an error */
                    SAEFLog.LogToOperations(
                        SISUtility.LogSiteCollection,
                        String.Format(
                            "{0}\n\nMessage: {1}", msg,
                            ex.Message
                        ),
                        20129,
                        Microsoft.SharePoint.Administration.EventSeverity.Error,
                        SAEFLog.BuildCategory("SAEF")
                    );
                }
                
                // Only show this control in non-edit mode.
                if (string.IsNullOrEmpty(ErrorMessage.Text))
                {
                    // Only a fully successful save hides the part's chrome and minimizes it; any
                    // message leaves the part visible with its errors.
                    SISCommunityECSCWebPart webPart = (SISCommunityECSCWebPart)Parent;
                    webPart.ChromeType = System.Web.UI.WebControls.WebParts.PartChromeType.None;
                    webPart.ChromeState = System.Web.UI.WebControls.WebParts.PartChromeState.Minimized;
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
        #endregion
    }
}
