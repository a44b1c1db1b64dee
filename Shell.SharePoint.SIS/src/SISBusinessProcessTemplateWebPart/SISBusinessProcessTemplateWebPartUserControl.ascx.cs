/*
 * Renders a settings form inside its parent web part where default values for business process
 * taxonomy columns are chosen, then writes those defaults into site columns and content types.
 * OnInit finds an online term store holding both required term groups, resolves the term set named
 * by the parent web part, and on first load creates any missing site columns for it.
 * CreateChildControls builds a picker for each term that has child terms, plus two classification
 * pickers, and records every picker in _webTaggingControls. The save handler reads those pickers
 * back, stores the chosen defaults, reorders content type columns, changes the Visitors group from
 * the two classification choices and, when no message was raised, flags the web and redirects.
 * Failures in OnInit are logged and leave the term fields null, which CreateChildControls reports
 * instead of building the form.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Shell.SharePoint.SAEF;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;
using Microsoft.SharePoint.Taxonomy;
using System.Drawing;
using System.Web;
using Label = System.Web.UI.WebControls.Label;


namespace Shell.SharePoint.SIS.SISBusinessProcessTemplateWebPart
{
    /// <summary>
    /// SISBusinessProcessTemplateWebPart User Control.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Correct spelling.")]
    public class SISBusinessProcessTemplateWebPartUserControl : UserControl
    {
        /// <summary>
        /// BusinessProcess lookup column
        /// </summary>
        private const string _businessProcessColumnName = "BusinessProcess";

        /// <summary>
        /// Business Process group name
        /// </summary>
        private const string _businessProcessGroupName = "Business Processes";

        /// <summary>
        /// Enterprise Group group name
        /// </summary>
        private const string _enterpriseGroupName = "Enterprise Group";

        /// <summary>
        /// Export Control Class term set name
        /// </summary>
        private const string _exportControlClassTermSetName = "Export Control Classifications";

        /// <summary>
        /// Security class term set name
        /// </summary>
        private const string _securityClassTermSetName = "Security Classifications";

        /// <summary>
        /// The unrestricted termset item
        /// </summary>
        private Guid _unrestricted = new Guid("A6BCF75A-A979-458C-83C1-40DEFBDCF8AE");

        /// <summary>
        /// The restricted termset item
        /// </summary>
        private Guid _restricted = new Guid("21AA7F98-4035-4019-A764-107ACB7269AF");

        /// <summary>
        /// The confidential termset item
        /// </summary>
        private Guid _confidential = new Guid("E4BC29B2-6E76-48CC-B090-8B544C0802AE");

        /// <summary>
        /// The most confidential termset item
        /// </summary>
        private Guid _mostconfidential = new Guid("357E2563-4979-4277-B10E-607DE4DA779F");

        /// <summary>
        /// The non US Content Non-controlled termset item
        /// </summary>
        private Guid _nonUSContentNonControlled = new Guid("2AC8835E-0587-4096-A6E2-1F68DA1E6CB3");

        /// <summary>
        /// The non US Content Non-controlled with de Minimis <10% US origin content termset item
        /// </summary>
        private Guid _nonUSContentNonControlledWithDeMinimisLessThan10PerCentUSOriginContent = new Guid("E5CE0622-73A1-4BF3-A517-31F0FF7B990C");

        /// <summary>
        /// The US Content Non-controlled - EAR99 termset item
        /// </summary>
        private Guid _usContentNonControlledEAR99 = new Guid("28F925A0-3150-42D2-9202-9AF8BAD33FFA");

        /// <summary>
        /// The non US Content Controlled termset item
        /// </summary>
        private Guid _nonUSContentControlled = new Guid("7E99700E-AEE5-4A3D-8EC4-6375FB264913");

        /// <summary>
        /// The US Content Controlled termset item
        /// </summary>
        private Guid _usContentControlled = new Guid("1475FF50-D8BC-4511-A6D2-19225DF50B95");

        /// <summary>
        /// Export control classification (internal) column
        /// </summary>
        private const string _exportControlClassInternalColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_ExportControlClassification";

        /// <summary>
        /// Security Class(internal) column
        /// </summary>
        private const string _securityClassInternalColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_SecurityClassification";

        /// <summary>
        /// Document Type column
        /// </summary>
        private const string _documentTypeColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_DocumentType";

        /// <summary>
        /// Default label text
        /// </summary>
        private const string _defaultExportControlClassificationText = "ExportControlClassification";

        /// <summary>
        /// Default label text
        /// </summary>
        private const string _defaultSecurityClassificationText = "SecurityClassification";

        /// <summary>
        /// Document status internal name
        /// </summary>
        private const string _documentStatusColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_DocumentStatus";

        /// <summary>
        /// Document status term set (internal) name
        /// </summary>
        private const string _documentStatusTermSetName = "Document Statuses";

        /// <summary>
        /// Label that shows error messages.
        /// </summary>
        protected Label ErrorMessage;
        
        /// <summary>
        /// Term store that contains the Business Process Term sets
        /// </summary>
        private TermStore _termStore;

        /// <summary>
        /// Termset that contains the Business process terms
        /// </summary>
        private TermSet _termSet;

        /// <summary>
        /// Group "Business Processes" where _termStore is contained
        /// </summary>
        private Group _businessProcessTermGroup;

        /// <summary>
        /// "Enterprise Group" group where _termStore is contained
        /// </summary>
        private Group _enterpriseTermGroup;

        /// <summary>
        /// the business process Term Set name name
        /// </summary>
        private string businessProcessTermSetName;

        /// <summary>
        /// List of webtagging controls so that values can be retrieved.
        /// </summary>
        private List<TaxonomyWebTaggingControl> _webTaggingControls;

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init" /> event to initialize the Web server control.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // Resolves the term store, both term groups and the business process term set into
            // fields that CreateChildControls and the save handler read later; on first load it
            // also creates the matching site columns.
            base.OnInit(e);

            // Every failure below sets a user-facing message on ErrorMessage and then throws, so
            // the single catch at the end logs it and the page still renders, showing that
            // message.
            try
            {
                // Created before anything can fail, so CreateChildControls and the save handler
                // can always add to or loop over the list even when term lookup stopped early.
                this._webTaggingControls = new List<TaxonomyWebTaggingControl>();

                var site = SPContext.Current.Site;

                // The control must be hosted directly by SISBusinessProcessTemplateWebPart; the
                // cast throws for any other parent, and that is logged like any other failure
                // here.
                var webpart = (SISBusinessProcessTemplateWebPart)this.Parent;
                // The term set name comes from the parent web part, so the same control can serve
                // different business processes.
                this.businessProcessTermSetName = webpart.businessProcessTermSetName;
                
                var session = new Microsoft.SharePoint.Taxonomy.TaxonomySession(site);

                // An empty TermStores collection is reported at once; a non-empty one with no
                // online store falls through and is caught by the null checks below.
                if (session.TermStores.Count > 0)
                {
                    // Stores are visited in collection order, and the first online store that
                    // holds both groups ends the loop at the break below.
                    foreach (TermStore ts in session.TermStores)
                    {
                        // Offline stores are skipped, so their groups are never read.
                        if (ts.IsOnline)
                        {
                            try
                            {
                                // A lookup that throws for a missing group stops the whole
                                // initialisation; this store is not skipped in favour of a later
                                // one.
                                this._enterpriseTermGroup = ts.Groups[_enterpriseGroupName];
                            }
                            catch
                            {
                                this.ErrorMessage.Text = string.Format("The group named '{0}' in the SharePoint termstore is  unavailable in termstore '{1}'. ", _enterpriseGroupName, ts.Name);
                                throw new Exception(string.Format("The Group named '{0}' is not available in termStore '{1}' on site '{2}'.", _enterpriseGroupName, ts.Name, site.RootWeb.Url));
                            }

                            try
                            {
                                // _termStore is set only after the business process group is
                                // found, so every picker and column built later uses the same
                                // store the groups came from.
                                this._businessProcessTermGroup = ts.Groups[_businessProcessGroupName];
                                this._termStore = ts;
                            }
                            catch
                            {
                                this.ErrorMessage.Text = string.Format("The group named '{0}' in the SharePoint termstore is currently unavailable in termstore '{1}'. ", _businessProcessGroupName, ts.Name);
                                throw new Exception(string.Format("The Group named '{0}' is not available in termStore '{1}' on site '{2}'.", _businessProcessGroupName, ts.Name, site.RootWeb.Url));
                            }

                            // Both groups must resolve from the same store before the search
                            // stops; for example, if the first online store holds both, later
                            // stores are never read.
                            if (this._businessProcessTermGroup != null && this._enterpriseTermGroup != null)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    this.ErrorMessage.Text = "The SharePoint termstore is currently unavailable. Please call the IT helpdesk for support.";
                    throw new Exception(string.Format("There are no SharePoint TermStores available for site '{0}'.", site.RootWeb.Url));
                }

                // Reached when no store was online, so neither group was ever assigned.
                if (this._businessProcessTermGroup == null)
                {
                    this.ErrorMessage.Text = string.Format("The SharePoint term group '{0}' is currently unavailable. Please call the IT helpdesk for support.", _businessProcessGroupName);
                    throw new Exception(string.Format("The SharePoint term group '{0}' is unavaible on site '{1}'.", _businessProcessGroupName, site.RootWeb.Url));
                }

                if (this._enterpriseTermGroup == null)
                {
                    this.ErrorMessage.Text = string.Format("The SharePoint term group '{0}' is currently unavailable. Please call the IT helpdesk for support.", _enterpriseGroupName);
                    throw new Exception(string.Format("The SharePoint term group '{0}' is unavaible on site '{1}'.", _enterpriseGroupName, site.RootWeb.Url));
                }

                try
                {
                    // The set is looked up by the name taken from the web part; a lookup that
                    // throws leaves _termSet null, and CreateChildControls then shows a message
                    // instead of the form.
                    this._termSet = this._businessProcessTermGroup.TermSets[this.businessProcessTermSetName];
                }
                catch
                {
                    this.ErrorMessage.Text = string.Format("The termset named '{0}' is currently not available in the SharePoint termstore.", this.businessProcessTermSetName);
                    throw new Exception(string.Format("The termset named '{0}' is not available in the termStore on site '{1}'.", this.businessProcessTermSetName, site.RootWeb.Url));
                }

                // Columns are created only on the first GET; on postbacks they already exist and
                // are read by the picker setup and the save handler.
                if (!this.Page.IsPostBack)
                {
                    this.CreateBusinessProcessSiteColumns();
                }
            }
            catch (Exception ex)
            {
                // Logs to the SAEF category with event id 20113 and does not rethrow, so the page
                // still loads with whatever fields were resolved before the failure.
                Log.LogToOperations(
                    SISUtility.LogSiteCollection,
                    string.Format(
                    "An error occured while loading the business process template web part on site '{0}'. \n\nMessage: {1} ", 
                    SPContext.Current.Site.RootWeb.Url, 
                    ex.Message),
                    20113, 
                    Microsoft.SharePoint.Administration.EventSeverity.Error, 
                    Log.BuildCategory("SAEF"));
            }
        }

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Builds a two-part form, site-level attributes above document-level ones, with one
            // TaxonomyWebTaggingControl per term that has children, followed by a save button.
            base.CreateChildControls();

            // The outer table holds the optional site section, the document section, spacer rows
            // and the button row, each as its own row.
            var table = new Table();
            var tr = new TableRow();
            var tr1 = new TableRow();
            var tcLeftColumn = new TableCell();
            var tcRightColumn = new TableCell();

            // Site-level rows go into leftTable and document-level rows into rightTable; the names
            // do not reflect where they render, since both are stacked in one column of the outer
            // table.
            var leftTable = new Table();
            var rightTable = new Table();
            leftTable.CellPadding = 5;
            rightTable.CellPadding = 5;

            // Header rows are built up front but added to the outer table only later, and the site
            // header only when leftTable has rows.
            var headerRowForTableOfSiteAttributes = new TableRow();
            var headerRowForTableOfDocumentAttributes = new TableRow();
            var headerCellForTableOfSiteAttributes = new TableCell();
            var headerCellForTableOfDocumentAttributes = new TableCell();
            var _labelSiteAttributes = new Label();
            _labelSiteAttributes.Text = "Site Level Attributes:";
            _labelSiteAttributes.Font.Bold = true;
            headerCellForTableOfSiteAttributes.Controls.Add(_labelSiteAttributes);
            headerRowForTableOfSiteAttributes.Controls.Add(headerCellForTableOfSiteAttributes);
            var _labelDocumentAttributes = new Label();
            _labelDocumentAttributes.Text = "Document  Level Attributes:";
            _labelDocumentAttributes.Font.Bold = true;
            headerCellForTableOfDocumentAttributes.Controls.Add(_labelDocumentAttributes);
            headerRowForTableOfDocumentAttributes.Controls.Add(headerCellForTableOfDocumentAttributes);

            // _termSet is null when OnInit failed or the term set was missing, and then only the
            // error text is set.
            if (this._termSet != null)
            {
                // Only the top-level terms of the set become form rows; their child terms are the
                // values offered in that row's picker.
                foreach (Term term in this._termSet.Terms)
                {
                    var tr2 = new TableRow();
                    var tc = new TableCell();

                    var _label = new Label();
                    _label.Text = string.Format("{0}: ", term.Name);
                    tc.Width = Unit.Pixel(200);
                    tc.Controls.Add(_label);

                    // The description is lower-cased and stripped of spaces, so "Level = Site" and
                    // "level=site" both match; any other description makes the term document
                    // level.
                    if (term.GetDescription().ToLower().Replace(" ", string.Empty).Contains("level=site"))
                    {
                        var _labelAsterisk = new Label
                        {
                            Text = " *",
                            ForeColor = Color.Red
                        };
                        tc.Controls.Add(_labelAsterisk);
                    }

                    tr2.Controls.Add(tc);

                    // A term with no children offers nothing to pick, so it gets an explanatory
                    // label instead of a picker and is not added to _webTaggingControls.
                    if (term.Terms.Count > 0)
                    {
                        var tcValue = new TableCell();
                        var taxonomyWebTaggingControl = new TaxonomyWebTaggingControl();
                        string internalName = string.Empty;
                        // Any term whose name contains "document type", in any case or spacing,
                        // maps to the shared document type column instead of a column of its own.
                        if (term.Name.Replace(" ", string.Empty).ToLower().Contains("documenttype"))
                        {
                            internalName = _documentTypeColumnName;
                        }
                        else
                        {
                            // Other terms map to a column named from the SIS prefix plus the term
                            // name with spaces removed, so "Legal Entity" gives a name ending in
                            // "LegalEntity"; CreateBusinessProcessSiteColumns derives the same
                            // name, and the two must stay in step.
                            internalName = string.Format("Shell_x0020_SharePoint_x0020_SIS_x0020_{0}", term.Name.Replace(" ", string.Empty));
                        }

                        // This Level value is read back by the save handler to decide where the
                        // column goes in the field link order.
                        var taxonomyLevel = string.Empty;

                        if (term.GetDescription().ToLower().Replace(" ", string.Empty).Contains("level=site"))
                        {
                            taxonomyLevel = "site";
                        }
                        else
                        {
                            taxonomyLevel = "document";
                        }

                        // InternalName is carried as an attribute so the save handler can find the
                        // site column for this picker without repeating the name derivation.
                        taxonomyWebTaggingControl.Attributes.Add("InternalName", internalName);

                        taxonomyWebTaggingControl.ToolTip = term.Name;

                        // Store, group and term set ids limit the picker to this business process
                        // term set, and AnchorId narrows it to the children of this term.
                        taxonomyWebTaggingControl.SSPList = this._termStore.Id.ToString();
                        taxonomyWebTaggingControl.GroupId = this._businessProcessTermGroup.Id;
                        taxonomyWebTaggingControl.TermSetList = this._termSet.Id.ToString();
                        taxonomyWebTaggingControl.AllowFillIn = false;
                        // Fill-in and adding terms are off, so only existing terms can be picked;
                        // free text is rejected again when saving.
                        taxonomyWebTaggingControl.AnchorId = term.Id;
                        taxonomyWebTaggingControl.IsAddTerms = false;
                        taxonomyWebTaggingControl.IsDisplayPickerButton = true;
                        taxonomyWebTaggingControl.IsIgnoreFormatting = false;
                        taxonomyWebTaggingControl.IsIncludeDeprecated = false;
                        taxonomyWebTaggingControl.IsIncludeUnavailable = false;
                        taxonomyWebTaggingControl.IsIncludePathData = true;
                        taxonomyWebTaggingControl.IsIncludeTermSetName = false;
                        // The term id gives a stable control ID across postbacks, so posted picker
                        // values reach the same control when the save button fires.
                        taxonomyWebTaggingControl.ID = term.Id.ToString();
                        taxonomyWebTaggingControl.Attributes.Add("Level", taxonomyLevel);

                        // The column must already exist on the root web; on first load OnInit
                        // created it, and the picker opens showing the column's current default.
                        var fieldLink = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(internalName);
                        taxonomyWebTaggingControl.Text = fieldLink.DefaultValue;

                        // Same site-level test as above; it decides which section the row goes to
                        // and whether a default is required.
                        if (term.GetDescription().ToLower().Replace(" ", string.Empty).Contains("level=site"))
                        {
                            // Site-level pickers are marked DefaultRequired "True", so saving with
                            // an empty value adds a message and blocks the final flag and
                            // redirect.
                            taxonomyWebTaggingControl.Attributes.Add("Level", "Site");
                            taxonomyWebTaggingControl.Attributes.Add("DefaultRequired", "True");
                            tcValue.Controls.Add(taxonomyWebTaggingControl);
                            tr2.Controls.Add(tcValue);
                            leftTable.Controls.Add(tr2);
                        }
                        else
                        {
                            taxonomyWebTaggingControl.Attributes.Add("DefaultRequired", "False");
                            tcValue.Controls.Add(taxonomyWebTaggingControl);
                            tr2.Controls.Add(tcValue);
                            rightTable.Controls.Add(tr2);
                        }
                        // Only pickers added here and in AddSAEFAttributeWebTaggingControl are
                        // read back by the save handler.
                        this._webTaggingControls.Add(taxonomyWebTaggingControl);
                    }
                    else
                    {
                        // Rows without a picker still go into their section, so a site-level term
                        // with no children still makes the site section appear.
                        var td = new TableCell();
                        var _label1 = new Label();
                        _label1.Text = string.Format("There are no values available for selection for this business process attribute.");
                        td.Controls.Add(_label1);
                        tr2.Controls.Add(td);

                        // Same site-level test as above, used only to choose the section for this
                        // label row.
                        if (term.GetDescription().ToLower().Replace(" ", string.Empty).Contains("level=site"))
                        {
                            leftTable.Controls.Add(tr2);
                        }
                        else
                        {
                            rightTable.Controls.Add(tr2);
                        }
                    }
                }

                // The two classification pickers always go to the document section and are
                // required; their rows are added even when the term set has no terms, though then
                // without a picker.
                rightTable.Controls.Add(this.AddSAEFAttributeWebTaggingControl(_exportControlClassTermSetName, _exportControlClassInternalColumnName, "document", "True", _defaultExportControlClassificationText));
                rightTable.Controls.Add(this.AddSAEFAttributeWebTaggingControl(_securityClassTermSetName, _securityClassInternalColumnName, "document", "True", _defaultSecurityClassificationText));

                var gapRow = new TableRow();
                var gapCell = new TableCell();
                var gapLiteral = new EncodedLiteral();

                // The site header, the site table and a spacer appear only when at least one
                // site-level row exists; the document section below is always shown.
                if (leftTable.Controls.Count > 0)
                {
                    table.Controls.Add(headerRowForTableOfSiteAttributes);
                    tcLeftColumn.Controls.Add(leftTable);
                    tr.Controls.Add(tcLeftColumn);
                    table.Controls.Add(tr);

                    gapLiteral.EncodeMethod = SPEncodeMethod.HtmlEncode;
                    gapLiteral.Text = "<br />";
                    gapCell.Controls.Add(gapLiteral);
                    gapRow.Controls.Add(gapCell);
                    table.Controls.Add(gapRow);
                }

                // The document section is always added, since it holds at least the two
                // classification rows.
                table.Controls.Add(headerRowForTableOfDocumentAttributes);
                tcRightColumn.Controls.Add(rightTable);
                tr1.Controls.Add(tcRightColumn);

                table.Controls.Add(tr1);

                // Each spacer needs a fresh row, cell and literal, because a control instance can
                // sit in only one place in the tree.
                gapRow = new TableRow();
                gapCell = new TableCell();
                gapLiteral = new EncodedLiteral();
                gapLiteral.EncodeMethod = SPEncodeMethod.HtmlEncode;
                gapLiteral.Text = "<br />";
                gapCell.Controls.Add(gapLiteral);
                gapRow.Controls.Add(gapCell);
                table.Controls.Add(gapRow);

                // The save button goes in its own row after the document section.
                var tr3 = new TableRow();
                var tc1 = new TableCell();
                var btnBusinessProcessSave = new Button();
                // With UseSubmitBehavior off the button posts back through script instead of
                // acting as a form submit button.
                btnBusinessProcessSave.UseSubmitBehavior = false;
                btnBusinessProcessSave.CssClass = "ms-ButtonHeightWidth";
                // The handler is attached each time the controls are rebuilt, which postback needs
                // for the click to reach BtnBusinessProcessSaveClick.
                btnBusinessProcessSave.Click += new EventHandler(this.BtnBusinessProcessSaveClick);

                btnBusinessProcessSave.Text = "Save default values";
                tc1.Controls.Add(btnBusinessProcessSave);
                tr3.Controls.Add(tc1);

                table.Controls.Add(tr3);


                gapRow = new TableRow();
                gapCell = new TableCell();
                gapLiteral = new EncodedLiteral();
                gapLiteral.EncodeMethod = SPEncodeMethod.HtmlEncode;
                gapLiteral.Text = "<br />";
                gapCell.Controls.Add(gapLiteral);
                gapRow.Controls.Add(gapCell);

                table.Controls.Add(gapRow);

                // The finished table is the control's only child apart from markup declared
                // elsewhere, such as ErrorMessage.
                this.Controls.Add(table);
            }
            else
            {
                // Shown when _termSet is null; this replaces any more specific message OnInit may
                // have set.
                this.ErrorMessage.Text = string.Format("The termset named '{0}' is currently not available in the SharePoint termstore.", this.businessProcessTermSetName);
            }
        }

        /// <summary>
        /// Builds a form row for a whole term set from the enterprise group, labelled with the term
        /// set name, and registers its picker in _webTaggingControls; it needs OnInit to have set
        /// _enterpriseTermGroup and _termStore.
        /// </summary>
        private TableRow AddSAEFAttributeWebTaggingControl(string termSetName, string internalColumnName, string attributeLevel, string defaultRequired, string defaultFieldValue)
        {
            // This local _termSet is the enterprise term set for this row and hides the field of
            // the same name; the code below uses "this._termSet" on purpose where it means the
            // field.
            var _termSet = this._enterpriseTermGroup.TermSets[termSetName];
            var tr2 = new TableRow();
            var tc = new TableCell();

            var _label = new Label();
            _label.Text = termSetName;
            tc.Width = Unit.Pixel(200);
            tc.Controls.Add(_label);

            // Compared as the string "True" because the same text is stored in the picker's
            // DefaultRequired attribute and tested the same way when saving.
            if (defaultRequired == "True")
            {
                var _labelAsterisk = new Label
                {
                    Text = " *",
                    ForeColor = Color.Red
                };
                tc.Controls.Add(_labelAsterisk);
            }

            tr2.Controls.Add(tc);

            // With no terms the row holds only its label cell, and no picker is registered for the
            // save handler.
            if (_termSet.Terms.Count > 0)
            {
                var tcValue = new TableCell();
                var taxonomyWebTaggingControl = new TaxonomyWebTaggingControl();
                taxonomyWebTaggingControl.Attributes.Add("InternalName", internalColumnName);
                taxonomyWebTaggingControl.ToolTip = termSetName;

                taxonomyWebTaggingControl.SSPList = this._termStore.Id.ToString();
                taxonomyWebTaggingControl.GroupId = this._enterpriseTermGroup.Id;
                taxonomyWebTaggingControl.TermSetList = _termSet.Id.ToString();
                taxonomyWebTaggingControl.AllowFillIn = false;
                taxonomyWebTaggingControl.IsAddTerms = false;
                taxonomyWebTaggingControl.IsDisplayPickerButton = true;
                taxonomyWebTaggingControl.IsIgnoreFormatting = false;
                taxonomyWebTaggingControl.IsIncludeDeprecated = false;
                taxonomyWebTaggingControl.IsIncludeUnavailable = false;
                taxonomyWebTaggingControl.IsIncludePathData = true;
                taxonomyWebTaggingControl.IsIncludeTermSetName = false;
                // The term set id is used as the control ID, which stays the same across postbacks
                // as long as each term set is added once.
                taxonomyWebTaggingControl.ID = _termSet.Id.ToString();
                taxonomyWebTaggingControl.Attributes.Add("Level", attributeLevel);
                taxonomyWebTaggingControl.Attributes.Add("DefaultRequired", defaultRequired);

                // The classification column must already exist on the root web; the picker opens
                // with its current default.
                var fieldLink = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(internalColumnName);
                string fieldDefault = fieldLink.DefaultValue;
                taxonomyWebTaggingControl.Text = fieldDefault;
                tcValue.Controls.Add(taxonomyWebTaggingControl);

                // Looks for the key, such as "SecurityClassification", in the description of the
                // business process term set held in the field, not the enterprise term set used
                // above.
                if (this._termSet.Description.Contains(defaultFieldValue))
                {
                    // Skips the key and one following character; for
                    // "SecurityClassification=Restricted;" the start is the index of the key plus
                    // 22 plus 1, the first letter of "Restricted".
                    int startpoint = this._termSet.Description.IndexOf(defaultFieldValue) + defaultFieldValue.Length + 1;

                    // The value ends at the next semicolon after the start point; with no
                    // semicolon IndexOf returns -1.
                    int endpoint = this._termSet.Description.IndexOf(";", startpoint);

                    // For the example above the length is the 10 characters of "Restricted"; with
                    // no closing semicolon it is negative.
                    int length = endpoint - startpoint;

                    string fieldDefaultValue = this._termSet.Description;
                    // When the length is not positive the whole description is kept as the
                    // displayed value rather than a substring.
                    if (length > 0)
                    {
                        fieldDefaultValue = this._termSet.Description.Substring(startpoint, length);
                    }

                    // A non-empty value is shown under the picker as a line of help text stating
                    // this business process's default.
                    if (!string.IsNullOrEmpty(fieldDefaultValue))
                    {
                        var _labelHelpValue = new Label();
                        _labelHelpValue.Text =
                            string.Format(
                                "The default value of the '{0}' attribute for this business process is '{1}'", 
                                termSetName, 
                                fieldDefaultValue);

                        var literalLabelHelpValue = new Literal();
                        literalLabelHelpValue.Text = "</br>";
                        literalLabelHelpValue.Mode = LiteralMode.PassThrough;
                        tcValue.Controls.Add(literalLabelHelpValue);
                        tcValue.Controls.Add(_labelHelpValue);
                    }
                }

                tr2.Controls.Add(tcValue);
                this._webTaggingControls.Add(taxonomyWebTaggingControl);
            }

            return tr2;
        }

        /// <summary>
        /// Handles the Click event of the BtnBusinessProcessSave control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void BtnBusinessProcessSaveClick(object sender, EventArgs e)
        {
            // Cleared first because every validation problem below appends to this text, and an
            // empty text at the end is the only condition for marking the save as done.
            this.ErrorMessage.Text = string.Empty;

            // Both flags must be true for the two broad principals to stay in the Visitors group;
            // otherwise they are removed.
            bool isRestricted = false;
            bool isNonUScontent = false;

            // Fixed leading columns for the content type order below; each hidden TaxHTField0
            // column is listed just before the taxonomy column it belongs to.
            List<string> orderedColumnsSiteContentType = new List<string>()
            {
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_SecurityClassificationTaxHTField0",
                _securityClassInternalColumnName,
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_ExportControlClassificationTaxHTField0",
                _exportControlClassInternalColumnName,
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_DocumentStatusTaxHTField0",
                _documentStatusColumnName,
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_DocumentTypeTaxHTField0",
                _documentTypeColumnName,
                "_Author",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_Owner"
            };

            // Fixed document columns placed after the dynamic document-level ones; the pairing of
            // hidden TaxHTField0 columns with their taxonomy columns follows the same rule.
            List<string> orderedColumnsDocument = new List<string>()
            {
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_BusinessTaxHTField0",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_Business",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_BusinessUnitRegionTaxHTField0",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_BusinessUnitRegion",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_GlobalFunctionTaxHTField0",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_GlobalFunction",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_BusinessProcessTaxHTField0",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_BusinessProcess",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_LegalEntityTaxHTField0",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_LegalEntity",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_WorkgroupIDTaxHTField0",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_WorkgroupID",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_AssetIdentifier",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_SiteCollectionName",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_SiteOwner",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_LanguageTaxHTField0",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_Language",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_CountryOfJurisdictionTaxHTField0",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_CountryOfJurisdiction",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_Collection",
                "Shell_x0020_SharePoint_x0020_SAEF_x0020_KeepFileLocal"
            };

            // Filled from the picker loop with the non-classification, non-document-type columns,
            // split by the picker's Level attribute.
            List<string> columnListSiteAttributes = new List<string>();
            List<string> columnListDocumentAttributes = new List<string>();
            // Defaults are written for each picker as the loop reaches it, so fields are already
            // updated even when a later picker adds a message.
            foreach (TaxonomyWebTaggingControl taxonomyWebTaggingControl in this._webTaggingControls)
            {
                // The InternalName attribute set in CreateChildControls or
                // AddSAEFAttributeWebTaggingControl names the root web column for this picker.
                TaxonomyField taxonomyField = SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(taxonomyWebTaggingControl.Attributes["InternalName"]) as TaxonomyField;

                // One field link is created for each column and added to three content types so
                // that they all carry it.
                SPFieldLink fieldLink = new SPFieldLink(taxonomyField);

                // Each Update(true, false) pushes the change to inheriting content types and lists
                // without throwing on sealed or read-only ones.
                var spContentType = SPContext.Current.Site.RootWeb.ContentTypes[new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c")];
                spContentType.FieldLinks.Add(fieldLink);
                spContentType.Update(true, false);

                // These two content types are looked up by display name, so renaming them in the
                // site breaks this lookup.
                spContentType = SPContext.Current.Site.RootWeb.ContentTypes["Rich Media Asset"];
                spContentType.FieldLinks.Add(fieldLink);
                spContentType.Update(true, false);

                spContentType = SPContext.Current.Site.RootWeb.ContentTypes["Picture"];
                spContentType.FieldLinks.Add(fieldLink);
                spContentType.Update(true, false);


                // Only pickers marked DefaultRequired "True" (site-level terms and the two
                // classifications) demand a value; the loop goes on so every missing value is
                // reported together.
                if (taxonomyWebTaggingControl.Attributes["DefaultRequired"] == "True" && string.IsNullOrEmpty(taxonomyWebTaggingControl.Text))
                {
                    this.ErrorMessage.Text += string.Format("Please select a default '{0}' value.<br />", taxonomyWebTaggingControl.ToolTip);
                }

                // Stays Guid.Empty when the picker is empty or its text fails to parse, so an
                // empty choice never matches any classification GUID below.
                Guid termGuid = Guid.Empty;
                if (!string.IsNullOrEmpty(taxonomyWebTaggingControl.Text))
                {
                    TaxonomyFieldValue newValue = new TaxonomyFieldValue(taxonomyField);

                    try
                    {
                        // Picker text has the form "label|term id", for example "Finance|"
                        // followed by a GUID; text that does not parse throws and lands in the
                        // catch.
                        newValue.PopulateFromLabelGuidPair(taxonomyWebTaggingControl.Text);
                        // WssId is set to -1 instead of a site lookup id, so the stored default
                        // carries only the label and term id.
                        newValue.WssId = -1;
                        // ValidatedString, and through it the column default, then holds the term
                        // id in lowercase.
                        newValue.TermGuid = newValue.TermGuid.ToLower();
                        // ValidatedString is the serialised form that SharePoint stores as a
                        // taxonomy column default.
                        taxonomyField.DefaultValue = newValue.ValidatedString;
                        // The parsed term id is kept for the classification checks after the field
                        // update.
                        termGuid = new Guid(newValue.TermGuid);
                    }
                    catch
                    {
                        // A failed parse clears the default and adds a message, which blocks the
                        // final flag and redirect.
                        this.ErrorMessage.Text += string.Format("Creating a new value is not allowed in the '{0}' field, please select from the existing terms.<br />", taxonomyWebTaggingControl.ToolTip);
                        taxonomyField.DefaultValue = string.Empty;
                    }

                    // The field is pushed to lists with Update(true); spContentType still holds
                    // the last content type fetched above, so that one is updated again here.
                    taxonomyField.UserCreated = false;
                    taxonomyField.Update(true);
                    spContentType.Update(true, false);
                }
                else
                {
                    // An empty picker clears any earlier default, so saving with a blank optional
                    // value removes that column's default.
                    taxonomyField.DefaultValue = string.Empty;
                    taxonomyField.Update(true);
                    spContentType.Update(true, false);
                }

                // The security picker sets isRestricted when its term is either the _restricted or
                // the _unrestricted GUID.
                if (taxonomyWebTaggingControl.Attributes["InternalName"] == _securityClassInternalColumnName)
                {
                    if (termGuid == this._restricted || termGuid == this._unrestricted)
                    {
                        isRestricted = true;
                    }
                }
                else if (taxonomyWebTaggingControl.Attributes["InternalName"] == _exportControlClassInternalColumnName)
                {
                    // The export control picker sets isNonUScontent for three of the export
                    // control GUIDs.
                    if (termGuid == this._nonUSContentNonControlled || termGuid == this._nonUSContentNonControlledWithDeMinimisLessThan10PerCentUSOriginContent || termGuid == this._usContentNonControlledEAR99)
                    {
                        isNonUScontent = true;
                    }
                }

                // The classification and document type columns already sit in
                // orderedColumnsSiteContentType, so they are kept out of the dynamic lists to
                // avoid listing them twice in the reorder.
                if (taxonomyWebTaggingControl.Attributes["InternalName"] != _securityClassInternalColumnName && 
                    taxonomyWebTaggingControl.Attributes["InternalName"] != _exportControlClassInternalColumnName && 
                    taxonomyWebTaggingControl.Attributes["InternalName"] != _documentTypeColumnName)
                {
                    // Compared ignoring case because site-level pickers carry "Site" while the
                    // rest carry "document"; a picker with any other level value is left out of
                    // both lists.
                    if (string.Compare(taxonomyWebTaggingControl.Attributes["Level"], "document", true) == 0)
                    {
                        columnListDocumentAttributes.Add(taxonomyWebTaggingControl.Attributes["InternalName"]);
                    }
                    else if (string.Compare(taxonomyWebTaggingControl.Attributes["Level"], "site", true) == 0)
                    {
                        columnListSiteAttributes.Add(taxonomyWebTaggingControl.Attributes["InternalName"]);
                    } 
                }
            }

            // A separate web is opened for the reorder and disposed by the using block.
            SPSite site = SPContext.Current.Site;

            using (SPWeb web = site.OpenWeb())
            {
                // This content type id extends the base id used above, so it is a child of that
                // content type; its column order is rewritten here.
                var siteAttributesctype = web.ContentTypes[new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c0001cb1477f4dd432aa86dd56cc3887af4")];

                // The file name, title and document id URL columns always come first.
                List<string> orderedfieldLinkList = new List<string>()
                {
                    "FileLeafRef",
                    "Title",
                    "_dlc_DocIdUrl"
                };

                // Order after the fixed three: site content type columns, document-level business
                // process columns, fixed document columns, then site-level business process
                // columns.
                orderedfieldLinkList.AddRange(orderedColumnsSiteContentType);
                orderedfieldLinkList.AddRange(columnListDocumentAttributes);
                orderedfieldLinkList.AddRange(orderedColumnsDocument);
                orderedfieldLinkList.AddRange(columnListSiteAttributes);

                // Reorder takes the full ordered list of internal names, and Update(true) pushes
                // the new order to inheriting content types and lists.
                siteAttributesctype.FieldLinks.Reorder(orderedfieldLinkList.ToArray());
                siteAttributesctype.Update(true);
            }
            
            // One fixed term from the document status term set in the enterprise group becomes the
            // document status column's default.
            Term term1 = this._enterpriseTermGroup.TermSets[_documentStatusTermSetName].Terms[new Guid("1C86F377-7D91-4C95-BD5B-C18C83FE0AA5")];
            var docStatusField = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(_documentStatusColumnName);
            TaxonomyFieldValue docStatusfieldValue = new TaxonomyFieldValue(docStatusField);

            try
            {
                // Builds "label|term id" from the term's first label, the same form the pickers
                // post, and parses it through the same steps as the picker defaults.
                var selectedValuePathWithGuid = string.Format(
                    "{0}{1}{2}", 
                    term1.Labels[0].Value, 
                    TaxonomyField.TaxonomyGuidLabelDelimiter, 
                    term1.Id.ToString());
                docStatusfieldValue.PopulateFromLabelGuidPair(selectedValuePathWithGuid);
                docStatusfieldValue.WssId = -1;
                docStatusfieldValue.TermGuid = docStatusfieldValue.TermGuid.ToLower();
                docStatusField.DefaultValue = docStatusfieldValue.ValidatedString;
            }
            catch
            {
                // If building the value fails, the document status default is cleared instead.
                docStatusField.DefaultValue = string.Empty;
            }
                
            // Unlike the picker fields, this Update has no argument, so the change is not pushed
            // down to lists.
            docStatusField.UserCreated = false;
            docStatusField.Update();

            SPSite sitec = SPContext.Current.Site;
            using (SPWeb web = sitec.OpenWeb())
            {
                // The group is found by the web title plus " Visitors"; if the title differs from
                // the group name, this lookup throws and ends the handler.
                var group = web.Groups[string.Format("{0} Visitors", web.Title)];

                // Both broad principals are added only when both classification checks passed; any
                // other combination removes them.
                if (isRestricted && isNonUScontent)
                {
                     SPUser user;
                    try
                    {
                        // A lookup that throws is treated as "not a member" and leads to the add
                        // in the catch.
                        user = group.Users["NT Authority\\Authenticated Users"];
                    }
                    catch
                    {
                        // Added with a display name; Update saves the group change.
                        group.AddUser("NT Authority\\Authenticated Users", string.Empty, "All Authenticated Users", string.Empty);
                        group.Update();
                    }

                    try
                    {
                        // Same membership check for the second principal, whose add is wrapped so
                        // that a failure is silently ignored.
                        user = group.Users["c:0!.s|windows"];
                    }
                    catch
                    {
                        try
                        {
                            group.AddUser("c:0!.s|windows", string.Empty, "All Users (windows) ", string.Empty);
                            group.Update();

                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    //remove the users
                    try
                    {
                        // Removal is tried for each principal separately, so a missing first one
                        // does not stop the removal of the second.
                        SPUser user = group.Users["NT Authority\\Authenticated Users"];
                        group.RemoveUser(user);
                        group.Update();
                    }
                    catch
                    {
                        //user not found in group.
                    }

                    try
                    {
                        SPUser user = group.Users["c:0!.s|windows"];
                        group.RemoveUser(user);
                        group.Update();
                    }
                    catch
                    {
                        //user not found in group.
                    }
                }
                
                try
                {
                    // Reassigns the base content type's own template and updates it with children,
                    // so the unchanged template is pushed to inheriting content types; a failure
                    // is logged with event 20127 and the save continues.
                    var sitls = SPContext.Current.Site.RootWeb.ContentTypes[new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c")];
                    sitls.DocumentTemplate = sitls.DocumentTemplate;
                    sitls.Update(true);
                }
                catch (Exception ex)
                {
                    string message = "An error occurred while updating the Document Template for the 'Shell Document Base' contenttype.";
                    Log.LogToOperations(
                        SISUtility.LogSiteCollection,
                        string.Format("{0}\n\nMessage: {1}", message, ex.Message),
                        20127,
                        Microsoft.SharePoint.Administration.EventSeverity.Error,
                        Log.BuildCategory("SAEF"));
                }


                try
                {
                    // The feature is removed and then added on the current web so it runs again; a
                    // failure is logged with event 20130 and does not stop the save.
                    Guid featureId = new Guid("c97fe690-7551-4e88-a3cb-c92b86b8b4b0");
                    SPContext.Current.Web.Features.Remove(featureId);
                    SPContext.Current.Web.Features.Add(featureId);
                }
                catch (Exception ex)
                {
                    Log.LogToOperations(
                        SISUtility.LogSiteCollection,
                        string.Format("An error occurred while reactivating the 'Create Shell Document Library' feature.\n\nMessage: {0}", ex.Message),
                        20130,
                        Microsoft.SharePoint.Administration.EventSeverity.Error,
                        Log.BuildCategory("SAEF"));
                }

                // Any message collected above leaves the form visible with its messages and skips
                // the flag, the chrome change and the redirect; the columns and content types
                // written before stay written.
                if (string.IsNullOrEmpty(this.ErrorMessage.Text))
                {
                    // AddProperty creates the property the first time; later saves overwrite it
                    // through Properties, and both paths call web.Update.
                    if (web.GetProperty("BusinessProcessDefaultValuesSaved") == null)
                    {
                        web.AddProperty("BusinessProcessDefaultValuesSaved", "TRUE");
                        web.Update();
                    }
                    else
                    {
                        web.Properties["BusinessProcessDefaultValuesSaved"] = "TRUE";
                        web.Update();
                    }

                    // Once saved, the parent web part is shown without chrome and minimised.
                    var webpart = (SISBusinessProcessTemplateWebPart)this.Parent;
                    webpart.ChromeType = PartChromeType.None;
                    webpart.ChromeState = PartChromeState.Minimized;

                    // Redirects to the current web's URL, which ends this request.
                    SPUtility.Redirect(SPContext.Current.Web.Url, SPRedirectFlags.Default, HttpContext.Current);
                }
            }
        }

        /// <summary>
        /// Creates the business process site columns.
        /// </summary>
        private void CreateBusinessProcessSiteColumns()
        {
            // Does nothing when OnInit could not resolve the term set.
            if (this._termSet != null)
            {
                var site = SPContext.Current.Site;
                // The opened web only toggles AllowUnsafeUpdates; the columns themselves are read
                // and written on the root web.
                using (var web = site.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;

                    // Only top-level terms with child terms get a column, the same rule
                    // CreateChildControls uses to decide which terms get a picker.
                    foreach (Term term in this._termSet.Terms)
                    {
                        if (term.Terms.Count > 0)
                        {
                            TaxonomyField taxonomyField = null;
                            string fieldInternalName = string.Empty;

                            // Derives the same internal name as CreateChildControls; any change
                            // must be made in both places.
                            if (term.Name.Replace(" ", string.Empty).ToLower().Contains("documenttype"))
                            {
                                fieldInternalName = _documentTypeColumnName;
                            }
                            else
                            {
                                fieldInternalName = string.Format("Shell_x0020_SharePoint_x0020_SIS_x0020_{0}", term.Name.Replace(" ", string.Empty));
                            }

                            // Existence is checked on the root web, where the field is also
                            // created. An existing document type column is re-anchored to
                            // this business process term instead of being created again.
                            if (!SPContext.Current.Site.RootWeb.Fields.ContainsFieldWithStaticName(fieldInternalName))
                            {
                                taxonomyField = SPContext.Current.Site.RootWeb.Fields.CreateNewField("TaxonomyFieldType", fieldInternalName) as TaxonomyField;

                                taxonomyField.StaticName = fieldInternalName;

                                // New columns hold a single value, are anchored at this term so
                                // only its children can be picked, and are closed to new terms.
                                taxonomyField.AllowMultipleValues = false;
                                taxonomyField.AnchorId = term.Id;
                                taxonomyField.CreateValuesInEditForm = false;
                                taxonomyField.Open = false;
                                taxonomyField.SspId = this._termStore.Id;
                                taxonomyField.TargetTemplate = string.Empty;
                                taxonomyField.TermSetId = this._termSet.Id;

                                // "required=true" in the term description, matched ignoring case
                                // and spaces, makes the new column required.
                                if (term.GetDescription().ToLower().Replace(" ", string.Empty).Contains("required=true"))
                                {
                                    taxonomyField.Required = true;
                                }
                                // Site-level columns go in the site column group and are hidden
                                // from the new and edit forms; document-level columns go in the
                                // document group and show on all forms.
                                if (term.GetDescription().ToLower().Replace(" ", string.Empty).Contains("level=site"))
                                {
                                    taxonomyField.Group = "Shell Site Columns";
                                    taxonomyField.ShowInDisplayForm = true;
                                    taxonomyField.ShowInEditForm = false;
                                    taxonomyField.ShowInNewForm = false;
                                }
                                else
                                {
                                    taxonomyField.Group = "Shell Document Columns";
                                    taxonomyField.ShowInDisplayForm = true;
                                    taxonomyField.ShowInEditForm = true;
                                    taxonomyField.ShowInNewForm = true;
                                }

                                // Added to the root web so the field lookups in
                                // CreateChildControls and the save handler can find it by internal
                                // name.
                                SPContext.Current.Site.RootWeb.Fields.Add(taxonomyField);
                                // Only newly created columns get a default taken from their term
                                // tree; an existing column keeps its default.
                                this.FindDefaultValueForLabel(fieldInternalName, term);
                            }
                            else if (fieldInternalName == _documentTypeColumnName)
                            {
                                // The existing document type column is anchored to this business
                                // process term, store and term set, so its picker offers this
                                // process's values.
                                taxonomyField = SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(fieldInternalName) as TaxonomyField;

                                taxonomyField.AnchorId = term.Id;
                                taxonomyField.SspId = this._termStore.Id;
                                taxonomyField.TermSetId = this._termSet.Id;

                                taxonomyField.Update();
                            }

                            // Read back from the root web whether just created, re-anchored or
                            // left as it was.
                            taxonomyField = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(fieldInternalName);
                            // A title equal to the static name means the column still shows its
                            // internal name, so the term name becomes the title; a title someone
                            // changed is kept.
                            if (taxonomyField.Title == taxonomyField.StaticName)
                            {
                                taxonomyField.Title = term.Name;
                                taxonomyField.Update();
                            }
                        }
                    }

                    // Reset before the web is disposed.
                    web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Finds the default value for label.
        /// </summary>
        /// <param name="taxonomyFieldName">Name of the taxonomy field.</param>
        /// <param name="term">The term.</param>
        private void FindDefaultValueForLabel(string taxonomyFieldName, Term term)
        {
            // Walks the term tree depth first and tests only leaf terms for a default marker.
            foreach (Term item in term.Terms)
            {
                // A term with children is never a default itself; its children are searched
                // instead.
                if (item.TermsCount > 0)
                {
                    this.FindDefaultValueForLabel(taxonomyFieldName, item);
                }
                else
                {
                    // The column was just added to the root web by
                    // CreateBusinessProcessSiteColumns, so it is read back from there.
                    var taxonomyField = (TaxonomyField)SPContext.Current.Site.RootWeb.Fields.GetFieldByInternalName(taxonomyFieldName);

                    // "default=true" in a leaf's description, matched ignoring case and spaces,
                    // marks it; if several leaves match, each overwrites the last, so the one met
                    // last in the walk wins.
                    if (item.GetDescription().ToLower().Replace(" ", string.Empty).Contains("default=true"))
                    {
                        TaxonomyFieldValue fieldValue = new TaxonomyFieldValue(taxonomyField);

                        try
                        {
                            // Builds "label|term id" from the leaf's first label, the same form
                            // the pickers post.
                            var selectedValuePathWithGuid = string.Format(
                            "{0}{1}{2}",
                            item.Labels[0].Value,
                            TaxonomyField.TaxonomyGuidLabelDelimiter,
                            item.Id.ToString());
                            fieldValue.PopulateFromLabelGuidPair(selectedValuePathWithGuid);
                            // The same -1 WssId and lowercase term id as the picker defaults, so
                            // both paths store defaults in one form.
                            fieldValue.WssId = -1;
                            fieldValue.TermGuid = fieldValue.TermGuid.ToLower();
                            taxonomyField.DefaultValue = fieldValue.ValidatedString;
                        }
                        catch
                        {
                            taxonomyField.DefaultValue = string.Empty;
                        }

                        // Update is called without pushing to lists, since the column has only
                        // just been created.
                        taxonomyField.UserCreated = false;
                        taxonomyField.Update();
                    }
                }
            }
        }
    }
}
