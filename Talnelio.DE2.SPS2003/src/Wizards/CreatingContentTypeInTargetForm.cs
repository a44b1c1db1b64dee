/*
 * Runs a modal dialog that builds one new content type definition from a name, a description, a
 * parent picked from two fixed base types, and fields ticked in a property list. The constructor
 * fills both combo boxes and shows the mapper's source set with no rows ticked. Picking a property
 * set rebuilds the list from that set with every row ticked and proposes its name. On Add, the
 * input is checked against the site's existing content types, and the new SPS2007ContentType is
 * built with form and template settings copied from a matching site type. It gets one field
 * container per checked row, is stored in _contetntTypeToCreate, and the dialog closes with OK.
 * _siteContentTypes is read by both the live name check and the Add check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Constants = Talnelio.Common.RemoteUtils.Constants;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;


namespace Talnelio.DE2.SPS2003.Wizards
{
    /// <summary>
    /// Callers pass the mapper, the property sets for the combo and the site's existing content
    /// types. The form keeps these list objects themselves rather than copies.
    /// </summary>
    public class CreatingContentTypeInTargetForm : Form
    {
        private GroupBox groupboxContentType;
        private RichTextBox txtContentTypeDescription;
        private TextBox txtContentTypeName;
        private Label label2;
        private Label label1;
        private ListView listViewSource;
        private ColumnHeader columnHeaderTitle;
        private ColumnHeader columnHeaderDescription;
        private Button btnAddContentType;
        private Button btnCancel;
        private ComboBox comboBoxContentType;
        private Label lblContentType;
        /// <summary>
        /// Filled with at most one content type, and only when Add passes validation.
        /// </summary>
        public List<SPS2007ContentType> _contetntTypeToCreate;
        /// <summary>
        /// Existing site content types, searched by name for duplicates and by Id or
        /// ParentContentTypeId to find the type whose settings are copied.
        /// </summary>
        private List<SPS2007ContentType> _siteContentTypes;
        private GroupBox groupBox1;
        private ComboBox comboBoxPropertySet;
        private Label label3;
        /// <summary>
        /// Supplies the default source set shown before any property set is chosen, and is passed
        /// again on every selection.
        /// </summary>
        private PropertyMapping _mapper;
        private Label labelError;
        /// <summary>
        /// Its order sets the order of the property set combo entries, and UpdateListView searches
        /// it by name.
        /// </summary>
        private readonly List<InfoItemPropertySet> _propertySets;
        
        public CreatingContentTypeInTargetForm(PropertyMapping mapper, List<InfoItemPropertySet> propertySets, List<SPS2007ContentType> siteContentTypes)
        {
            InitializeComponent();
            _mapper = mapper;
            // Created empty here, so a caller that reads it after Cancel finds no entries.
            _contetntTypeToCreate = new List<SPS2007ContentType>();
            _propertySets = propertySets;
            _siteContentTypes = siteContentTypes;
            // Each combo entry shows the base type name and carries its content type Id as Value.
            foreach (var contentType in getBaseContentTypes())
            {
                var attachedItem = new ComboboxItem();
                attachedItem.Text = contentType.Key;
                attachedItem.Value = contentType.Value;
                comboBoxContentType.Items.Add(attachedItem);
            }

            // These entries carry the set's Id as Value, but the selection handler looks the set
            // up by Text. When two sets share a name, the first one in _propertySets is used.
            foreach (var propertySet in _propertySets)
            {
                var attachedIPS = new ComboboxItem();
                attachedIPS.Text = propertySet.Name;
                attachedIPS.Value = propertySet.Id;
                comboBoxPropertySet.Items.Add(attachedIPS);
            }

            // The property set combo starts with nothing selected, so the first view is the
            // mapper's source set with every row unticked.
            UpdateListView(mapper, string.Empty);
        }

        /// <summary>
        /// Rebuilds the checkbox list. An empty selectedPropertySet shows the mapper's source set
        /// with nothing ticked. A named set is looked up by name (first match) and all its rows
        /// start ticked.
        /// </summary>
        private void UpdateListView(PropertyMapping mapper, string selectedPropertySet)
        {
            bool check = false;

            listViewSource.Items.Clear();
            InfoItemPropertySet propertySet;
            if (!string.IsNullOrEmpty(selectedPropertySet))
            {
                check = true;
                propertySet =
                    _propertySets.Where(x => x.Name == selectedPropertySet).FirstOrDefault();
            }
            else
                propertySet = mapper.SourceSet;

            foreach (InfoItemProperty fieldItem in propertySet)
            {
                // Hidden and built-in properties are never offered as fields.
                if (!fieldItem.IsHidden && !fieldItem.BuiltInProperty)
                {
                    bool ischeck = false;
                    // Rows are grouped by property type. A group is created the first time its
                    // type appears and reused after that.
                    ListViewGroup grp = listViewSource.Groups[fieldItem.PropertyType.ToString()];
                    if (grp == null)
                    {
                        grp = listViewSource.Groups.Add(fieldItem.PropertyType.ToString(), fieldItem.PropertyType.ToString());
                    }
                    ListViewGroup group = grp;
                    // check does not change inside the loop, so either every shown row is ticked
                    // or none is.
                    if (check)
                    {
                        ischeck = true;
                    }
                    // The two columns show DisplayName and Description. Tag keeps the property
                    // object itself so btnAddContentType_Click can read it back.
                    ListViewItem item = new ListViewItem(new string[]
                    {
                    fieldItem.DisplayName, fieldItem.Description
                    }, group)
                    {
                        Tag = fieldItem,
                        Checked = ischeck
                    };
                    listViewSource.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Wires three handlers: Add click, name TextChanged and property set SelectedIndexChanged.
        /// Cancel has DialogResult.Cancel, so clicking it closes the modal dialog without running
        /// any code in this class.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupboxContentType = new System.Windows.Forms.GroupBox();
            this.labelError = new System.Windows.Forms.Label();
            this.comboBoxContentType = new System.Windows.Forms.ComboBox();
            this.lblContentType = new System.Windows.Forms.Label();
            this.txtContentTypeName = new System.Windows.Forms.TextBox();
            this.txtContentTypeDescription = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.listViewSource = new System.Windows.Forms.ListView();
            this.columnHeaderTitle = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDescription = new System.Windows.Forms.ColumnHeader();
            this.btnAddContentType = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBoxPropertySet = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupboxContentType.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupboxContentType
            // 
            this.groupboxContentType.Controls.Add(this.labelError);
            this.groupboxContentType.Controls.Add(this.comboBoxContentType);
            this.groupboxContentType.Controls.Add(this.lblContentType);
            this.groupboxContentType.Controls.Add(this.txtContentTypeName);
            this.groupboxContentType.Controls.Add(this.txtContentTypeDescription);
            this.groupboxContentType.Controls.Add(this.label1);
            this.groupboxContentType.Controls.Add(this.label2);
            this.groupboxContentType.Location = new System.Drawing.Point(481, 13);
            this.groupboxContentType.Name = "groupboxContentType";
            this.groupboxContentType.Size = new System.Drawing.Size(436, 215);
            this.groupboxContentType.TabIndex = 0;
            this.groupboxContentType.TabStop = false;
            this.groupboxContentType.Text = "Content Type";
            // 
            // labelError
            // 
            this.labelError.AutoSize = true;
            this.labelError.ForeColor = System.Drawing.Color.Red;
            this.labelError.Location = new System.Drawing.Point(150, 176);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(58, 13);
            this.labelError.TabIndex = 4;
            this.labelError.Text = "Error Label";
            this.labelError.Visible = false;
            // 
            // comboBoxContentType
            // 
            this.comboBoxContentType.FormattingEnabled = true;
            this.comboBoxContentType.Location = new System.Drawing.Point(140, 69);
            this.comboBoxContentType.Name = "comboBoxContentType";
            this.comboBoxContentType.Size = new System.Drawing.Size(285, 21);
            this.comboBoxContentType.TabIndex = 2;
            // 
            // lblContentType
            // 
            this.lblContentType.AutoSize = true;
            this.lblContentType.Location = new System.Drawing.Point(14, 74);
            this.lblContentType.Name = "lblContentType";
            this.lblContentType.Size = new System.Drawing.Size(103, 13);
            this.lblContentType.TabIndex = 0;
            this.lblContentType.Text = "ParentContentType*";
            // 
            // txtContentTypeName
            // 
            this.txtContentTypeName.Location = new System.Drawing.Point(140, 21);
            this.txtContentTypeName.MaxLength = 200;
            this.txtContentTypeName.Multiline = true;
            this.txtContentTypeName.Name = "txtContentTypeName";
            this.txtContentTypeName.Size = new System.Drawing.Size(285, 20);
            this.txtContentTypeName.TabIndex = 1;
            this.txtContentTypeName.TextChanged += new System.EventHandler(this.txtContentTypeName_TextChanged);
            // 
            // txtContentTypeDescription
            // 
            this.txtContentTypeDescription.Location = new System.Drawing.Point(140, 119);
            this.txtContentTypeDescription.Name = "txtContentTypeDescription";
            this.txtContentTypeDescription.Size = new System.Drawing.Size(285, 54);
            this.txtContentTypeDescription.TabIndex = 3;
            this.txtContentTypeDescription.Text = "";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(106, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Content Type Name*";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 121);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(64, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Description*";
            // 
            // listViewSource
            // 
            this.listViewSource.CheckBoxes = true;
            this.listViewSource.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTitle,
            this.columnHeaderDescription});
            this.listViewSource.HideSelection = false;
            this.listViewSource.Location = new System.Drawing.Point(12, 93);
            this.listViewSource.Name = "listViewSource";
            this.listViewSource.Size = new System.Drawing.Size(459, 177);
            this.listViewSource.TabIndex = 4;
            this.listViewSource.UseCompatibleStateImageBehavior = false;
            this.listViewSource.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderTitle
            // 
            this.columnHeaderTitle.Text = "Title";
            this.columnHeaderTitle.Width = 185;
            // 
            // columnHeaderDescription
            // 
            this.columnHeaderDescription.Text = "Description";
            this.columnHeaderDescription.Width = 269;
            // 
            // btnAddContentType
            // 
            this.btnAddContentType.Location = new System.Drawing.Point(728, 242);
            this.btnAddContentType.Name = "btnAddContentType";
            this.btnAddContentType.Size = new System.Drawing.Size(80, 22);
            this.btnAddContentType.TabIndex = 11;
            this.btnAddContentType.Text = "Add";
            this.btnAddContentType.UseVisualStyleBackColor = true;
            this.btnAddContentType.Click += new System.EventHandler(this.btnAddContentType_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(826, 242);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 22);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBoxPropertySet);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(13, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(459, 70);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Property Set Option";
            // 
            // comboBoxPropertySet
            // 
            this.comboBoxPropertySet.FormattingEnabled = true;
            this.comboBoxPropertySet.Location = new System.Drawing.Point(154, 22);
            this.comboBoxPropertySet.Name = "comboBoxPropertySet";
            this.comboBoxPropertySet.Size = new System.Drawing.Size(285, 21);
            this.comboBoxPropertySet.TabIndex = 5;
            this.comboBoxPropertySet.SelectedIndexChanged += new System.EventHandler(this.comboBoxPropertySet_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(28, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(102, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Source Property Set";
            // 
            // CreatingContentTypeInTargetForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(923, 276);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAddContentType);
            this.Controls.Add(this.listViewSource);
            this.Controls.Add(this.groupboxContentType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreatingContentTypeInTargetForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Creating new Content Type";
            this.groupboxContentType.ResumeLayout(false);
            this.groupboxContentType.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }



        /// <summary>
        /// The checks run in this order: required fields, duplicate name, then at least one ticked
        /// row. Only when all three pass is anything added to _contetntTypeToCreate.
        /// </summary>
        private void btnAddContentType_Click(object sender, EventArgs e)
        {
            // Name, parent and description are all required. Text made only of spaces still counts
            // as filled.
            if (!string.IsNullOrEmpty(txtContentTypeName.Text) && this.comboBoxContentType.SelectedItem != null && !string.IsNullOrEmpty(txtContentTypeDescription.Text))
            {
                // The name comparison is exact and case-sensitive. A duplicate leaves the dialog
                // open and adds nothing.
                if (_siteContentTypes.Any(x => x.Name == txtContentTypeName.Text))
                {
                    ShowErrorMessage("Content Type with same name already Exists.");
                    return;

                }
                // The cast holds because the constructor adds only ComboboxItem entries to this
                // combo. Value is the base Id string from getBaseContentTypes.
                var selectedConentType = (ComboboxItem)this.comboBoxContentType.SelectedItem;
                // The parent is found by exact Id first. Failing that, it falls back to the first
                // site type whose parent is the selected base, and its form and template settings
                // are copied.
                var parentConentType = _siteContentTypes.Where(x => x.Id == selectedConentType.Value.ToString()).FirstOrDefault();
                if (parentConentType == null)
                {
                    parentConentType = _siteContentTypes.Where(x => x.ParentContentTypeId == selectedConentType.Value.ToString()).FirstOrDefault();
                }

                // Example: choosing Document gives Value "0x0101", so Id becomes "0x0101" + "00" +
                // the Guid's 32 hex digits with no hyphens, and ParentContentTypeId stays
                // "0x0101". SchemaXml and Scope are set empty, and Group is the deployer's own
                // constant.
                SPS2007ContentType contentType = new SPS2007ContentType()
                {
                    Description = txtContentTypeDescription.Text,
                    Id = selectedConentType.Value?.ToString() + "00" + Guid.NewGuid().ToString("N"),
                    DisplayFormTemplateName = parentConentType.DisplayFormTemplateName,
                    DisplayFormUrl = parentConentType.DisplayFormUrl,
                    DocumentTemplate = parentConentType.DocumentTemplate,
                    DocumentTemplateUrl = parentConentType.DocumentTemplateUrl,
                    EditFormTemplateName = parentConentType.EditFormTemplateName,
                    EditFormUrl = parentConentType.EditFormUrl,
                    Group = Constants.DeployerCreatedContentTypeGroup,
                    Name = txtContentTypeName.Text,
                    NewDocumentControl = parentConentType.NewDocumentControl,
                    NewFormTemplateName = parentConentType.NewFormTemplateName,
                    NewFormUrl = parentConentType.NewFormUrl,
                    ParentContentTypeId = selectedConentType.Value.ToString(),
                    ReadOnly = parentConentType.ReadOnly,
                    RequireClientRenderingOnNew = parentConentType.RequireClientRenderingOnNew,
                    SchemaXml = "",
                    Scope = "",
                    Sealed = parentConentType.Sealed,
                    Version = parentConentType.Version
                };
                SPS2007ContentType.FieldContainer fieldContainer = new SPS2007ContentType.FieldContainer();
                // Collects one container for each checked row. It becomes the new type's
                // FieldsContainers.
                List<SPS2007ContentType.FieldContainer> listTypes = new List<SPS2007ContentType.FieldContainer>();
                // This check runs only after the content type is built. Returning here keeps the
                // dialog open, and _contetntTypeToCreate stays unchanged.
                if (listViewSource.CheckedItems.Count == 0)
                {
                    ShowErrorMessage("Please select altleast one field");
                    return;
                }


                // Each checked row's Tag holds the InfoItemProperty that UpdateListView attached.
                // Its copy is placed in the deployer's field group.
                foreach (var item in listViewSource.CheckedItems)
                {
                    // The cast holds because UpdateListView sets every row's Tag to an
                    // InfoItemProperty.
                    InfoItemProperty fieldItem = (InfoItemProperty)(((ListViewItem)item).Tag);
                    // Name, display name, type, list values and the permission and hidden flags
                    // are carried over. The third argument is an empty string, and the eleventh is
                    // always true. The container's Id is the source property's Id as text.
                    SPS2007ContentType.FieldContainer container = new SPS2007ContentType.FieldContainer()
                    {
                        Property =
                                            new SPS2003InfoItemProperty(fieldItem.Name, fieldItem.DisplayName, "", fieldItem.PropertyType,
                                                                        fieldItem.CanBeDeleted, fieldItem.CanBeModified,
                                                                        fieldItem.CanChangeValue, fieldItem.IsList, fieldItem.ListValues,
                                                                        fieldItem.CanAddValues, true, fieldItem.BuiltInProperty,
                                                                        fieldItem.IsHidden),
                        Name = fieldItem.Name,
                        Id = fieldItem.Id.ToString()
                    };
                    // Set after construction, so this group replaces whatever group the
                    // constructor assigned.
                    container.Property.Group = Constants.DeployerCreatedCTFieldGroup;
                    listTypes.Add(container);
                }

                contentType.FieldsContainers = listTypes;
                _contetntTypeToCreate.Add(contentType);
                // Setting DialogResult closes the modal dialog. The caller reads
                // _contetntTypeToCreate only after OK.
                DialogResult = DialogResult.OK;


            }
            else
            {
                // Reached when any of the name, parent or description is missing. The dialog stays
                // open and nothing is built.
                string errorMessage = "Please fill all required fields.";
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                MessageBox.Show(errorMessage, "Errors", buttons, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Static because it uses no form state. It blocks until the user clicks OK.
        /// </summary>
        private static void ShowErrorMessage(string message)
        {
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            MessageBox.Show(message, "Errors", buttons, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Picking a property set also proposes its name as the content type name. This triggers
        /// the duplicate-name check in txtContentTypeName_TextChanged.
        /// </summary>
        private void comboBoxPropertySet_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Fires on every index change, including a change to the same set, and each time it
            // rebuilds the list.
            var selectedValue = (ComboboxItem)((ComboBox)sender).SelectedItem;
            txtContentTypeName.Text = selectedValue.Text;
            // Rebuilding the list discards any ticks the user made before switching sets.
            UpdateListView(_mapper, selectedValue.Text);
        }

        /// <summary>
        /// Gives live feedback on duplicate names. The whole name is selected so the user can type
        /// over it. The Add button repeats the check, because this label does not block submission.
        /// </summary>
        private void txtContentTypeName_TextChanged(object sender, EventArgs e)
        {
            // Same exact, case-sensitive match as the Add check. It runs on every keystroke and on
            // programmatic changes from the property set combo.
            if (_siteContentTypes.Any(x => x.Name == txtContentTypeName.Text))
            {
                labelError.Text = "ContentType with same name exists.";
                labelError.Visible = true;
                // Selecting the whole text lets the next keystroke replace the duplicate name.
                txtContentTypeName.Select(0, txtContentTypeName.Text.Length);

            }
            else
            {
                // The label is hidden as soon as the name no longer matches, so no stale error
                // remains.
                labelError.Visible = false;
            }
        }
        /// <summary>
        /// The parent can only be one of these two base types. SortedDictionary lists them
        /// alphabetically by name, so Document comes before Folder.
        /// </summary>
        private SortedDictionary<string, string> getBaseContentTypes()
        {
            // These hex Ids become the prefix of every new content type Id built in
            // btnAddContentType_Click.
            return new SortedDictionary<string, string>
            {
               {"Document","0x0101" },
               {"Folder","0x0120" }
            };
        }
        /// <summary>
        /// Pairs a display text with a value. The combo boxes show ToString, so Text is what the
        /// user sees.
        /// </summary>
        public class ComboboxItem
        {
            public string Text { get; set; }
            /// <summary>
            /// Typed as object and read through ToString. It holds the base type's Id string or a
            /// property set's Id.
            /// </summary>
            public object Value { get; set; }

            /// <summary>
            /// ComboBox shows an item's ToString, which is why Text is the visible caption.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }
    }
}
