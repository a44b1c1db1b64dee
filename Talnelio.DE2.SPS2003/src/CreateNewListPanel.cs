/*
 * A WinForms panel that collects the title, description, optional relative URL and Quick Launch
 * choice for a new list, shows the URL the list is expected to get, and checks the input before
 * use. The assigned list template drives both the state of the fields (auto-created lists lock
 * title, description and URL choice) and the URL that UpdateExpectedURL builds through
 * RelativePath. Text and checkbox events recompute the expected URL, and property setters and
 * Validating handlers raise Modified when a value really changes. GetErrorMessageForParams reads
 * the stored expected URL, so it reflects the last recompute rather than the current arguments.
 * Options, ItemOptions, ItemURL and ParentIsDeployed feed RelativePath but do not trigger a
 * recompute themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.Properties;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.DE2.SPS2003
{
    using System.Linq;
    using Talnelio.Common;

    public class CreateNewListPanel : System.Windows.Forms.Panel
    {
        /// <summary>
        /// The three _old values hold the last value seen by each Validating handler, so Modified
        /// fires only on a case-insensitive change; _itemUrl backs ItemURL.
        /// </summary>
        private string _oldDescription = string.Empty, _oldUrl = string.Empty, _oldTitle = string.Empty, _itemUrl = string.Empty;
        private System.ComponentModel.Container components;
        private CompositeInfoItem _target;
        private DeployItemsOptions _options;
        private CompositeDeploymentOptions _itemOptions;
        private string _parentUrl;
        /// <summary>
        /// Holds an SPS2003ListTemplate, an SPS2003SiteTemplateList or null; the ListTemplate
        /// setter rejects any other type.
        /// </summary>
        private object _listTemplate;
        /// <summary>
        /// Last URL built by UpdateExpectedURL and shown in label1; null until the first recompute,
        /// which the length check tolerates.
        /// </summary>
        private string _expectedUrl;
        private bool _parentIsDeployed;
        /// <summary>
        /// Taken from the target's InfoStore; left as the default char when the parameterless
        /// constructor is used alone.
        /// </summary>
        private char _urlSeparator;

        public CreateNewListPanel()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Uses the target's own URL as the parent URL and no template.
        /// </summary>
        public CreateNewListPanel(CompositeInfoItem target)
            : this(target, target.Url) { }

        public CreateNewListPanel(CompositeInfoItem target, string parentUrl)
            : this(target, parentUrl, null) { }

        public CreateNewListPanel(CompositeInfoItem target, SPS2003ListTemplate listTemplate)
            : this(target, target.Url, listTemplate) { }

        /// <summary>
        /// Fields are set directly, bypassing the setters, so no Modified event fires, UpdateGUI
        /// does not run and the expected URL label stays empty until a control event or setter
        /// recomputes it. The target must be non-null because its InfoStore is read here.
        /// </summary>
        public CreateNewListPanel(CompositeInfoItem target, string parentUrl, SPS2003ListTemplate listTemplate)
            : this()
        {
            this._target = target;
            this._parentUrl = parentUrl;
            this._listTemplate = listTemplate;
            this._urlSeparator = _target.InfoStore.UrlSeparator;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        #region [ Designer Generated Code ]

        private void InitializeComponent()
        {
            this.textBoxTitle = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.checkBoxRelativeUrl = new System.Windows.Forms.CheckBox();
            this.textBoxRelativeUrl = new System.Windows.Forms.TextBox();
            this.labelExpectedURL = new System.Windows.Forms.Label();
            this.chkBoxQuickLaunch = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();

            this.SuspendLayout();
            // 
            // textBoxTitle
            // 
            this.textBoxTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxTitle.Location = new System.Drawing.Point(74, 3);
            this.textBoxTitle.MaxLength = 255;
            this.textBoxTitle.Name = "textBoxTitle";
            this.textBoxTitle.Size = new System.Drawing.Size(208, 20);
            this.textBoxTitle.TabIndex = 1;
            this.textBoxTitle.TextChanged += new System.EventHandler(this.textBoxTitle_TextChanged);
            this.textBoxTitle.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxTitle_Validating);
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new System.Drawing.Point(4, 33);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(64, 13);
            this.labelDescription.TabIndex = 2;
            this.labelDescription.Text = "&Description:";
            this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelTitle
            // 
            this.labelTitle.Location = new System.Drawing.Point(4, 6);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(48, 13);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "&Name:";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.AcceptsReturn = true;
            this.textBoxDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxDescription.Location = new System.Drawing.Point(74, 30);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(208, 50);
            this.textBoxDescription.TabIndex = 3;
            this.textBoxDescription.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxDescription_Validating);
            // 
            // checkBoxRelativeUrl
            // 
            this.checkBoxRelativeUrl.AutoSize = true;
            this.checkBoxRelativeUrl.Location = new System.Drawing.Point(4, 104);
            this.checkBoxRelativeUrl.Name = "checkBoxRelativeUrl";
            this.checkBoxRelativeUrl.Size = new System.Drawing.Size(112, 17);
            this.checkBoxRelativeUrl.TabIndex = 5;
            this.checkBoxRelativeUrl.Text = "Specify relative &url";
            this.checkBoxRelativeUrl.UseVisualStyleBackColor = true;
            this.checkBoxRelativeUrl.CheckedChanged += new System.EventHandler(this.checkBoxRelativeUrl_CheckedChanged);
            this.checkBoxRelativeUrl.Validating += new System.ComponentModel.CancelEventHandler(this.checkBoxRelativeUrl_Validating);
            // 
            // textBoxRelativeUrl
            // 
            this.textBoxRelativeUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxRelativeUrl.Enabled = false;
            this.textBoxRelativeUrl.Location = new System.Drawing.Point(125, 104);
            this.textBoxRelativeUrl.Name = "textBoxRelativeUrl";
            this.textBoxRelativeUrl.Size = new System.Drawing.Size(157, 20);
            this.textBoxRelativeUrl.TabIndex = 6;
            this.textBoxRelativeUrl.TextChanged += new System.EventHandler(this.textBoxRelativeUrl_TextChanged);
            this.textBoxRelativeUrl.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxRelativeUrl_Validating);
            // 
            // labelExpectedURL
            // 
            this.labelExpectedURL.AutoEllipsis = true;
            this.labelExpectedURL.Location = new System.Drawing.Point(3, 130);
            this.labelExpectedURL.Name = "labelExpectedURL";
            this.labelExpectedURL.Size = new System.Drawing.Size(84, 13);
            this.labelExpectedURL.TabIndex = 7;
            this.labelExpectedURL.Text = "Expected URL:";

            // 
            // chkBoxQuickLaunch
            // 
            this.chkBoxQuickLaunch.AutoSize = true;
            this.chkBoxQuickLaunch.Checked = true;
            this.chkBoxQuickLaunch.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBoxQuickLaunch.Location = new System.Drawing.Point(4, 84);
            this.chkBoxQuickLaunch.Name = "chkBoxQuickLaunch";
            this.chkBoxQuickLaunch.Size = new System.Drawing.Size(178, 17);
            this.chkBoxQuickLaunch.TabIndex = 4;
            this.chkBoxQuickLaunch.Text = "Display list on the Quick Launch";
            this.chkBoxQuickLaunch.UseVisualStyleBackColor = true;


            // 
            // label1
            //             
            this.label1.AutoEllipsis = true;
            this.label1.Location = new System.Drawing.Point(84, 142);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(291, 46);
            this.label1.TabIndex = 8;

            // 
            // CreateNewListPanel
            // 
            
            this.ClientSize = new System.Drawing.Size(304, 211);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelExpectedURL);
            this.Controls.Add(this.checkBoxRelativeUrl);
            this.Controls.Add(this.textBoxRelativeUrl);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.textBoxTitle);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(chkBoxQuickLaunch);
            this.Name = "CreateNewListPanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.TextBox textBoxTitle;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.CheckBox checkBoxRelativeUrl;
        private System.Windows.Forms.TextBox textBoxRelativeUrl;
        private System.Windows.Forms.Label labelExpectedURL;
        private System.Windows.Forms.CheckBox chkBoxQuickLaunch;
        private System.Windows.Forms.Label label1;
        #endregion

        /// <summary>
        /// The text box is usable only while the box is checked, and RelativePath reads it only
        /// then, so the expected URL is rebuilt and the change reported.
        /// </summary>
        private void checkBoxRelativeUrl_CheckedChanged(object sender, EventArgs e)
        {
            this.textBoxRelativeUrl.Enabled = this.checkBoxRelativeUrl.Checked;
            this.UpdateExpectedURL();
            this.RaiseModified();
        }

        private void textBoxTitle_TextChanged(object sender, EventArgs e)
        {
            this.UpdateExpectedURL();
        }

        private void textBoxRelativeUrl_TextChanged(object sender, EventArgs e)
        {
            this.UpdateExpectedURL();
        }

        /// <summary>
        /// Auto-created templates keep their own Url and ignore the title, e.g. parent "/sites/a/"
        /// with separator '/' and template Url "Lists/Tasks" gives "/sites/a/Lists/Tasks", since
        /// TrimEnd drops the trailing separator before one is appended. Otherwise RelativePath is
        /// appended to the parent URL, or to the target URL when no parent URL is set. The
        /// site-template check runs first.
        /// </summary>
        private void UpdateExpectedURL()
        {
            StringBuilder sb = new StringBuilder(200);
            if (this._listTemplate is SPS2003SiteTemplateList
                && ((SPS2003SiteTemplateList)this._listTemplate).AutoCreated)
            {
                sb.Append(_parentUrl.TrimEnd(_urlSeparator) + _urlSeparator + ((SPS2003SiteTemplateList)this._listTemplate).Url);
            }
            else if (this._listTemplate is SPS2003ListTemplate
                && ((SPS2003ListTemplate)this._listTemplate).IsAutomaticallyCreated)
            {
                sb.Append(_parentUrl.TrimEnd(_urlSeparator) + _urlSeparator + ((SPS2003ListTemplate)this._listTemplate).Url);
            }
            else if (this._parentUrl != null)
            {
                sb.Append(_parentUrl.TrimEnd(_urlSeparator) + _urlSeparator + this.RelativePath);
            }
            else
            {
                sb.Append(_target.Url.TrimEnd(_urlSeparator) + _urlSeparator + this.RelativePath);
            }
            this._expectedUrl = sb.ToString();
            label1.Text = this._expectedUrl;
        }

        /// <summary>
        /// The comparison ignores case, so changing only the case of the title raises no Modified
        /// event and leaves _oldTitle as it was.
        /// </summary>
        private void textBoxTitle_Validating(object sender, CancelEventArgs e)
        {
            if (string.Compare(_oldTitle, this.textBoxTitle.Text, true) != 0)
            {
                this.RaiseModified();
                _oldTitle = this.textBoxTitle.Text;
            }
        }

        private void textBoxDescription_Validating(object sender, CancelEventArgs e)
        {
            if (string.Compare(_oldDescription, this.textBoxDescription.Text, true) != 0)
            {
                this.RaiseModified();
                _oldDescription = this.textBoxDescription.Text;
            }
        }

        private void textBoxRelativeUrl_Validating(object sender, CancelEventArgs e)
        {
            if (string.Compare(_oldUrl, this.textBoxRelativeUrl.Text, true) != 0)
            {
                this.RaiseModified();
                _oldUrl = this.textBoxRelativeUrl.Text;
            }
        }

        private void checkBoxRelativeUrl_Validating(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned with the control to focus;
        /// ErrorAtControl.Empty means every check passed. The duplicate-name checks are skipped
        /// entirely when delta migration or auto migration is enabled.
        /// </summary>
        public ErrorAtControl GetErrorMessageForParams(CompositeInfoItem target, CompositeInfoItem item, string title, bool isRelativeUrl, string relativeUrl, bool isCreateOneList)
        {
            //validate that name and url are not empty, et
            if (title == null || title.Trim() == "")
            {
                return new ErrorAtControl("Please specify a title.", textBoxTitle);
            }

            // relativeUrl must be non-null whenever isRelativeUrl is true, because it is trimmed
            // here.
            if (isRelativeUrl && relativeUrl.Trim().Length == 0)
            {
                return new ErrorAtControl("Please specify a relative URL.", textBoxRelativeUrl);
            }

            // Uses the stored expected URL, not the title or relativeUrl arguments; a
            // 261-character URL fails here and the error is attached to the title box, because the
            // title usually drives the URL.
            if (this._expectedUrl != null && this._expectedUrl.Length > 260)
            {
                return new ErrorAtControl(string.Format("URL exceeds 260 characters, Current URL is {0} characters long.", this._expectedUrl.Length), textBoxTitle);
            }
            // List with same name check
            if (!Talnelio.Common.Options.OptionDeployAsDeltaMigration && !Talnelio.Common.Options.OptionAutoMigration)
            {
                if (item != null)
                {
                    // For a site-template list that is not auto-created, the title must not match
                    // any list the parent's template creates automatically; those lists include
                    // publishing-excluded ones only when the parent targets SPS2003RootWss.
                    if (this._options != null && _options[item] != null && _options[item.Parent] != null && _options[item].ListTemplate is SPS2003SiteTemplateList && !((SPS2003SiteTemplateList)_options[item].ListTemplate).AutoCreated)
                    {
                        bool includePublishingExcluded = _options[item.Parent].TargetType == typeof(SPS2003RootWss);
                        foreach (SPS2003SiteTemplateList l in _options[item.Parent].Template.GetAutocreatedLists(includePublishingExcluded))
                            if (string.Compare(title, l.Title, true) == 0)
                                return new ErrorAtControl("Another List with the same name already exists", this.textBoxTitle);
                    }
                    if (item.Parent != null)
                    {
                        // Sibling items under the same parent are compared by the titles in their
                        // deployment options, skipping the item itself and any sibling without
                        // options.
                        foreach (CompositeInfoItem childItem in item.Parent.Children.OfType<CompositeInfoItem>().ToList())
                        {
                            if (item != childItem && this._options != null && _options[childItem] != null && string.Compare(title, _options[childItem].Title, true) == 0)
                                return new ErrorAtControl("Another List with the same name already exists", this.textBoxTitle);
                        }
                    }
                }
                if (isCreateOneList)
                {
                    // Also compares the title, ignoring case, with the Name of each entry already
                    // enumerated from the target.
                    foreach (InfoItem childItem in ((IEnumerable)target))
                    {
                        if (string.Compare(childItem.Name, title, true) == 0)
                            return new ErrorAtControl("Another List with the same name already exists", this.textBoxTitle);
                    }
                }
            }
            return ErrorAtControl.Empty;
        }

        /// <summary>
        /// Validates the current control values against the current target and always includes the
        /// check against the target's existing entries.
        /// </summary>
        public ErrorAtControl ErrorMessage
        {
            get
            {
                CompositeInfoItem item = null;
                if (this._itemOptions != null)
                    item = this._itemOptions.Item;
                return this.GetErrorMessageForParams(this._target, item, this.textBoxTitle.Text, this.checkBoxRelativeUrl.Checked, this.textBoxRelativeUrl.Text, true);
            }
        }

        /// <summary>
        /// Each setter raises Modified only if its value changes; the Title setter is ignored while
        /// the title box is disabled, so an auto-created title survives Clear.
        /// </summary>
        public void Clear()
        {
            this.Description = string.Empty;
            this.Title = string.Empty;
            this.RelativeUrl = string.Empty;
        }

        /// <summary>
        /// With a null template the controls are left untouched. Quick Launch is set from the
        /// template in both cases; for an auto-created template the title and description are
        /// copied in and locked, otherwise the fields are re-enabled and keep their text, and the
        /// Quick Launch box's enabled state is left to EnableQuickLaunch.
        /// </summary>
        private void UpdateGUI()
        {
            if (this._listTemplate == null)
                return;

            string title = null;
            bool isAutoCreated = false;
            string description = string.Empty;
            bool enableQuickLaunch = false;

            if (this._listTemplate is SPS2003ListTemplate)
            {
                isAutoCreated = ((SPS2003ListTemplate)this._listTemplate).IsAutomaticallyCreated;
                title = ((SPS2003ListTemplate)this._listTemplate).Title;
                description = ((SPS2003ListTemplate)this._listTemplate).Description;
                enableQuickLaunch = ((SPS2003ListTemplate)this._listTemplate).EnableQuickLaunch;

            }
            else if (_listTemplate is SPS2003SiteTemplateList)
            {
                isAutoCreated = ((SPS2003SiteTemplateList)this._listTemplate).AutoCreated;
                title = ((SPS2003SiteTemplateList)this._listTemplate).Title;
                description = ((SPS2003SiteTemplateList)this._listTemplate).Description;
                enableQuickLaunch = ((SPS2003SiteTemplateList)this._listTemplate).EnableQuickLaunch;
            }
            // handle QuickLauch
            this.QuickLaunch = enableQuickLaunch;

            if (isAutoCreated)
            {
                this.textBoxTitle.Enabled = false;
                this.chkBoxQuickLaunch.Enabled = false;
                // Setting the text directly fires TextChanged and so recomputes the expected URL,
                // without touching _oldTitle.
                this.textBoxTitle.Text = title;
                // Unchecking fires CheckedChanged, which disables the relative URL box and raises
                // Modified.
                this.checkBoxRelativeUrl.Checked = false;
                this.checkBoxRelativeUrl.Enabled = false;
                this.textBoxDescription.Enabled = false;
                this.textBoxDescription.Text = description;
            }
            else
            {
                this.textBoxDescription.Enabled = true;
                this.textBoxTitle.Enabled = true;
                this.checkBoxRelativeUrl.Enabled = true;
            }
        }

        /// <summary>
        /// Writing the text box fires TextChanged, which recomputes the expected URL before
        /// Modified is raised here.
        /// </summary>
        public string RelativeUrl
        {
            get { return this.textBoxRelativeUrl.Text; }
            set
            {
                if (this.textBoxRelativeUrl.Text == value)
                    return;
                this.textBoxRelativeUrl.Text = value;
                this.RaiseModified();
            }
        }

        public bool IsRelativeUrlTextBoxEnabled
        {
            get { return this.textBoxRelativeUrl.Enabled; }
        }

        /// <summary>
        /// Compared by reference; a new target must be non-null, since its InfoStore supplies the
        /// separator before the URL is rebuilt.
        /// </summary>
        public CompositeInfoItem Target
        {
            get { return this._target; }
            set
            {
                if (this._target == value)
                    return;
                this._target = value;
                this._urlSeparator = this._target.InfoStore.UrlSeparator;
                this.UpdateExpectedURL();
                this.RaiseModified();
            }
        }

        public string ParentUrl
        {
            get { return this._parentUrl; }
            set
            {
                if (this._parentUrl == value)
                    return;
                this._parentUrl = value;
                this.UpdateExpectedURL();
                this.RaiseModified();
            }
        }

        /// <summary>
        /// The getter trims, but the setter compares against the untrimmed text; the setter does
        /// nothing while the title box is disabled.
        /// </summary>
        public string Title
        {
            get { return this.textBoxTitle.Text.Trim(); }
            set
            {
                if (this.textBoxTitle.Text == value || !this.textBoxTitle.Enabled)
                    return;
                this.textBoxTitle.Text = value;
                this._oldTitle = value;
                this.UpdateExpectedURL();
                this.RaiseModified();
            }
        }

        public string Description
        {
            get { return this.textBoxDescription.Text; }
            set
            {
                if (this.textBoxDescription.Text == value)
                    return;
                this.textBoxDescription.Text = value;
                this._oldDescription = value;
                this.RaiseModified();
            }
        }

        /// <summary>
        /// Only the two template types or null are accepted, otherwise ArgumentException is thrown.
        /// UpdateGUI runs first because it may change the title and the relative-URL check, and the
        /// expected URL is then rebuilt from the final control state.
        /// </summary>
        public object ListTemplate
        {
            get { return this._listTemplate; }
            set
            {
                if (_listTemplate == value)
                    return;
                if (value != null && !(value is SPS2003ListTemplate) && !(value is SPS2003SiteTemplateList))
                {
                    throw new ArgumentException("ListTemplate is of incorrect type", "value");
                }
                this._listTemplate = value;
                this.UpdateGUI();
                this.UpdateExpectedURL();
                this.RaiseModified();
            }
        }

        public bool IsRelativeUrl
        {
            get { return this.checkBoxRelativeUrl.Checked; }
            set { this.checkBoxRelativeUrl.Checked = value; }
        }

        public bool IsTitleTextBoxEnabled
        {
            get { return this.textBoxTitle.Enabled; }
        }

        /// <summary>
        /// Returns the folder part of the template's URL followed by a legal list name, or empty
        /// under delta migration, for a missing template or when no legal name is found. Template
        /// URL "Lists/Tasks" has its last separator at 5, giving folder "Lists/"; a URL with no
        /// separator, or only a leading one, gives "/", which the TrimStart below reduces to empty.
        /// </summary>
        public string RelativePath
        {
            get
            {
                if (Talnelio.Common.Options.OptionDeployAsDeltaMigration)
                    return string.Empty;
                string url;
                int baseType;
                if (this._listTemplate is SPS2003ListTemplate)
                {
                    url = ((SPS2003ListTemplate)_listTemplate).RelativePath;
                    baseType = ((SPS2003ListTemplate)_listTemplate).BaseType;
                }
                else if (_listTemplate is SPS2003SiteTemplateList)
                {
                    url = ((SPS2003SiteTemplateList)_listTemplate).Url;
                    baseType = ((SPS2003SiteTemplateList)_listTemplate).BaseType;
                }
                else return string.Empty;

                // replacing by base templateUrl
                int i = url.LastIndexOf(_urlSeparator);
                string urlPart = (i > 0 ? url.Substring(0, i) : "") + _urlSeparator.ToString();


                #region UrlPart handling

                // Applies only when the item's parent is deployed to an SPS2003RootWss or
                // SPS2003Wss target; reports, reusable content and workflow task lists then lose
                // their folder part.
                if (_itemOptions != null && _itemOptions.Item.Parent != null && _options != null && _options[_itemOptions.Item.Parent] != null && (_options[_itemOptions.Item.Parent].TargetType == typeof(SPS2003RootWss) || _options[_itemOptions.Item.Parent].TargetType == typeof(SPS2003Wss)))
                {
                    if (SPSUtils.IsUrlOfReportsList(_itemOptions.Item.Url) || SPSUtils.IsUrlOfReusableContent(_itemOptions.Item.Url) || SPSUtils.IsUrlOfWorkflowTasks(_itemOptions.Item.Url))
                        urlPart = "/";
                }

                urlPart = urlPart.TrimStart(_urlSeparator);
                #endregion
                string relativeUrl;
                // get legalUrlForItem
                if (checkBoxRelativeUrl.Checked && !string.IsNullOrEmpty(this.textBoxRelativeUrl.Text))
                {
                    relativeUrl = Utils.UrlEncode(textBoxRelativeUrl.Text);
                }
                else if (string.IsNullOrEmpty(this.ItemURL) || !string.IsNullOrEmpty(this.Title) && this.ItemURL != this.Title)
                {
                    relativeUrl = Utils.UrlEncode(Title);
                }
                else relativeUrl = ItemURL;

                // Every dot is removed from the chosen name, so "v1.2" becomes "v12" at this step.
                relativeUrl = relativeUrl.Replace(".", string.Empty);

                Type itemType;
                // The template's base type decides whether the name is made legal as a document
                // library or as a list.
                if (baseType == (int)SPBaseType.DocumentLibrary)
                    itemType = typeof(SPS2003DocumentLibrary);
                else
                    itemType = typeof(SPS2003List);

                bool IsAutoCreated;

                if (this._listTemplate is SPS2003ListTemplate)
                    IsAutoCreated = ((SPS2003ListTemplate)_listTemplate).IsAutomaticallyCreated;
                else
                    IsAutoCreated = ((SPS2003SiteTemplateList)_listTemplate).AutoCreated;

                // The fourth argument is true when the target's URL equals the parent URL or the
                // template is not auto-created. An empty result makes the whole path empty,
                // dropping the folder part too.
                var legalUrlForItem = _target.InfoStore.GetLegalURLForItem(itemType, _target, relativeUrl, _target.Url == this._parentUrl || !IsAutoCreated,
                                                _options, _itemOptions,
                                                _parentUrl, _parentIsDeployed);

                if (string.IsNullOrEmpty(legalUrlForItem))
                    return string.Empty;
                urlPart += legalUrlForItem;
                return urlPart;
            }
        }



        /// <summary>
        /// e.g. SitePages
        /// </summary>
        public string ItemURL
        {
            get { return this._itemUrl; }
            set { this._itemUrl = value; }
        }

        /// <summary>
        /// These setters only store the value; the expected URL is not rebuilt until the next
        /// title, URL, template, target or parent change.
        /// </summary>
        public DeployItemsOptions Options { get => _options; set => _options = value; }
        public CompositeDeploymentOptions ItemOptions { get => _itemOptions; set => _itemOptions = value; }

        public bool ParentIsDeployed
        {
            get { return _parentIsDeployed; }
            set { _parentIsDeployed = value; }
        }

        public bool QuickLaunch
        {
            get { return this.chkBoxQuickLaunch.Checked; }
            set { this.chkBoxQuickLaunch.Checked = value; }
        }

        /// <summary>
        /// Write-only: false also unchecks the box, while true only enables it and keeps its
        /// current check state.
        /// </summary>
        public bool EnableQuickLaunch
        {
            set
            {
                if (!value)
                {
                    this.QuickLaunch = false;
                }
                this.chkBoxQuickLaunch.Enabled = value;
            }
        }
        public event EventHandler Modified;

        /// <summary>
        /// Does nothing when there are no subscribers; handlers run synchronously on the calling
        /// thread.
        /// </summary>
        private void RaiseModified()
        {
            if (Modified != null)
            {
                Modified(this, EventArgs.Empty);
            }
        }
    }
}
