/*
 * Shows a dialog that turns source property sets into new content type definitions for a site. The
 * constructor fills a checkbox tree with one root per property set and one child per offered
 * property, and the AfterCheck handlers keep parent and child ticks in step. OK builds an
 * SPS2007ContentType for each ticked set, using the ticked properties as fields, and queues it in
 * _contetntTypeToCreate. The queue is shown in a checked list, and the Advanced dialog can add to
 * it as well. Create closes the dialog only when at least one list item is ticked, and the caller
 * then reads SelectedContentTypes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;
using SPS2007ContentType = Talnelio.DE2.SPS2003.MetaData.SPS2007ContentType;
using Constants = Talnelio.Common.RemoteUtils.Constants;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class PropertySetToContentTypeForm : Form
    {
        private Button btnCreateContentType;
        private Button btnCancel;
        /// <summary>
        /// Queue of built types. The list view is always rebuilt from the whole queue, and a type
        /// rebuilt by OK replaces the queued type of the same name.
        /// </summary>
        public List<SPS2007ContentType> _contetntTypeToCreate;
        /// <summary>
        /// Site content types, used both to reject names already present on the site and to find
        /// the parent whose settings each new type copies.
        /// </summary>
        private List<SPS2007ContentType> _siteContentTypes;
        /// <summary>
        /// Only passed on to the advanced dialog.
        /// </summary>
        private PropertyMapping _mapper;
        /// <summary>
        /// Roots are tagged with InfoItemPropertySet and children with InfoItemProperty, and the
        /// creation code relies on those tags when it casts them back.
        /// </summary>
        private TreeView treeViewPropertySet;
        /// <summary>
        /// The sorted copy is also what the advanced dialog receives.
        /// </summary>
        private readonly List<InfoItemPropertySet> _propertySets;
        private CheckBox chkFolderCT;
        private CheckBox chkDocumentCT;
        private Button btnCreateAdvance;
        private ListView listViewContentTypesToCreate;
        private ColumnHeader columnHeaderTitle;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Button btnOk;

        public PropertySetToContentTypeForm(PropertyMapping mapper, List<InfoItemPropertySet> propertySets,
            List<SPS2007ContentType> siteContentTypes)
        {
            InitializeComponent();
            _mapper = mapper;
            _contetntTypeToCreate = new List<SPS2007ContentType>();
            // Sets are sorted by name so the tree lists them alphabetically regardless of input
            // order.
            _propertySets = propertySets.OrderBy(x => x.Name).ToList();
            _siteContentTypes = siteContentTypes;
            // The tree is filled once, here, so the controls must already exist from
            // InitializeComponent.
            UpdateTreeView(_propertySets);
        }

        #region Vis ues

        /// <summary>
        /// Cancel closes the dialog through its DialogResult. Create, Advanced, OK and the tree's
        /// AfterCheck are wired to handlers here. The folder checkbox starts hidden, and the
        /// document checkbox starts ticked and disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCreateContentType = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.treeViewPropertySet = new System.Windows.Forms.TreeView();
            this.chkFolderCT = new System.Windows.Forms.CheckBox();
            this.chkDocumentCT = new System.Windows.Forms.CheckBox();
            this.btnCreateAdvance = new System.Windows.Forms.Button();
            this.listViewContentTypesToCreate = new System.Windows.Forms.ListView();
            this.columnHeaderTitle = new System.Windows.Forms.ColumnHeader();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCreateContentType
            // 
            this.btnCreateContentType.Location = new System.Drawing.Point(552, 327);
            this.btnCreateContentType.Name = "btnCreateContentType";
            this.btnCreateContentType.Size = new System.Drawing.Size(80, 24);
            this.btnCreateContentType.TabIndex = 11;
            this.btnCreateContentType.Text = "Create";
            this.btnCreateContentType.UseVisualStyleBackColor = true;
            this.btnCreateContentType.Click += new System.EventHandler(this.btnCreateContentType_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(638, 327);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // treeViewPropertySet
            // 
            this.treeViewPropertySet.CheckBoxes = true;
            this.treeViewPropertySet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewPropertySet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeViewPropertySet.Location = new System.Drawing.Point(3, 16);
            this.treeViewPropertySet.Name = "treeViewPropertySet";
            this.treeViewPropertySet.Size = new System.Drawing.Size(448, 267);
            this.treeViewPropertySet.TabIndex = 14;
            this.treeViewPropertySet.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            // 
            // chkFolderCT
            // 
            this.chkFolderCT.AutoSize = true;
            this.chkFolderCT.Location = new System.Drawing.Point(4, 301);
            this.chkFolderCT.Name = "chkFolderCT";
            this.chkFolderCT.Size = new System.Drawing.Size(174, 17);
            this.chkFolderCT.TabIndex = 15;
            this.chkFolderCT.Text = "Migrate as Folder Content Type";
            this.chkFolderCT.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.chkFolderCT.UseVisualStyleBackColor = true;
            this.chkFolderCT.Visible = false;
            // 
            // chkDocumentCT
            // 
            this.chkDocumentCT.AutoSize = true;
            this.chkDocumentCT.Checked = true;
            this.chkDocumentCT.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDocumentCT.Enabled = false;
            this.chkDocumentCT.Location = new System.Drawing.Point(4, 324);
            this.chkDocumentCT.Name = "chkDocumentCT";
            this.chkDocumentCT.Size = new System.Drawing.Size(194, 17);
            this.chkDocumentCT.TabIndex = 16;
            this.chkDocumentCT.Text = "Migrate as Document Content Type";
            this.chkDocumentCT.UseVisualStyleBackColor = true;
            // 
            // btnCreateAdvance
            // 
            this.btnCreateAdvance.Location = new System.Drawing.Point(383, 328);
            this.btnCreateAdvance.Name = "btnCreateAdvance";
            this.btnCreateAdvance.Size = new System.Drawing.Size(75, 23);
            this.btnCreateAdvance.TabIndex = 17;
            this.btnCreateAdvance.Text = "Advanced";
            this.btnCreateAdvance.UseVisualStyleBackColor = true;
            this.btnCreateAdvance.Click += new System.EventHandler(this.btnCreateAdvance_Click);
            // 
            // listViewContentTypesToCreate
            // 
            this.listViewContentTypesToCreate.CheckBoxes = true;
            this.listViewContentTypesToCreate.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTitle});
            this.listViewContentTypesToCreate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewContentTypesToCreate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listViewContentTypesToCreate.HideSelection = false;
            this.listViewContentTypesToCreate.Location = new System.Drawing.Point(3, 16);
            this.listViewContentTypesToCreate.Name = "listViewContentTypesToCreate";
            this.listViewContentTypesToCreate.Size = new System.Drawing.Size(249, 264);
            this.listViewContentTypesToCreate.TabIndex = 22;
            this.listViewContentTypesToCreate.UseCompatibleStateImageBehavior = false;
            this.listViewContentTypesToCreate.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderTitle
            // 
            this.columnHeaderTitle.Text = "Title";
            this.columnHeaderTitle.Width = 240;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.treeViewPropertySet);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(4, 9);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(454, 286);
            this.groupBox1.TabIndex = 23;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Source Property Sets";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.listViewContentTypesToCreate);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(464, 9);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(255, 283);
            this.groupBox2.TabIndex = 24;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Content types to create";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(293, 327);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(80, 24);
            this.btnOk.TabIndex = 25;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // PropertySetToContentTypeForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(722, 360);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCreateAdvance);
            this.Controls.Add(this.chkDocumentCT);
            this.Controls.Add(this.chkFolderCT);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreateContentType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertySetToContentTypeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Creating new Content Type";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Builds one root node per property set, tagged with the set, and one child per offered
        /// property, tagged with the property; the creation code casts these tags back.
        /// </summary>
        private void UpdateTreeView(List<InfoItemPropertySet> sourcePropertySets)
        {
            foreach(var propertyset in sourcePropertySets)
            {
                var node = new TreeNode(propertyset.Name) { Tag = propertyset };
                addChild(node, propertyset);
                treeViewPropertySet.Nodes.Add(node);
            }
        }
         
        void addChild(TreeNode node, InfoItemPropertySet propertyset)
        {
            // A set whose properties are all hidden or built-in still appears as a root with no
            // children.
            foreach (var prop in propertyset.Properties)
            {
                // Hidden and built-in properties are never offered, so they can never be copied
                // into a new content type.
                if (!prop.IsHidden && !prop.BuiltInProperty)
                {
                    var newNode = new TreeNode(prop.DisplayFullName) { Tag = prop };
                    node.Nodes.Add(newNode);
                }
            }
        }
        #endregion

        #region Checkbox Behavierer
        /// <summary>
        /// True while a cascade of programmatic check changes is in progress.
        /// </summary>
        private bool busy;
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Setting Checked inside the handlers raises AfterCheck again; the flag makes those
            // nested events return at once so the cascade runs only for the user's own click.
            if (busy)
                return;
            // Reset in finally so an exception during the cascade cannot leave the tree
            // permanently ignoring checks.
            busy = true;
            try
            {
                // Select all the children below this node.
                SelectChild(e.Node, e.Node.Checked);

                // Update this node's parents.
                SelectParents(e.Node, e.Node.Checked);
            }
            finally
            {
                // We're done selecting, and are ready to handle events again.
                busy = false;
            }
        }

        /// <summary>
        /// Recursive and depth-first. In this two-level tree it only reaches the property nodes of
        /// a set.
        /// </summary>
        private void SelectChild(TreeNode node, bool check)
        {
            foreach (TreeNode childNode in node.Nodes)
            {
                // Each assignment raises AfterCheck again, and the busy flag makes that nested
                // call return at once.
                childNode.Checked = check;
                SelectChild(childNode, check);
            }
        }

        // Checks or unchecks parents as needed.
        private void SelectParents(TreeNode node, bool isChecked)
        {
            // Walks upward one level per call until it reaches a root.
            TreeNode parent = node.Parent;

            // If target node is a root node, bail out.
            if (parent == null)
                return;

            // Check if there are any checked nodes.
            if (!isChecked && HasCheckedNode(parent))
                return;

            // When checking, every ancestor becomes checked. When unchecking, the walk stops at
            // the first ancestor that still has a checked child. For example, with properties A
            // and B ticked, unticking A leaves the set ticked, and then unticking B unticks the
            // set.
            parent.Checked = isChecked;
            SelectParents(parent, isChecked);
        }

        // Returns true if the node has a checked child.
        private bool HasCheckedNode(TreeNode node)
        {
            // Looks only at direct children, not deeper descendants.
            return node.Nodes.Cast<TreeNode>().Any(n => n.Checked);
        } 
        #endregion

        #region Cretes ContentType
        private void btnCreateContentType_Click(object sender, EventArgs e)
        {
            // The dialog closes with OK only when at least one queued type is listed as checked;
            // the caller then reads SelectedContentTypes.
            if (listViewContentTypesToCreate.CheckedItems.Count > 0)
            {
                // Setting DialogResult on a form shown modally closes it.
                DialogResult = DialogResult.OK;
            }
            else
            {
                ShowErrorMessage("Please select altleast one Content Type");
            }
        }

        /// <summary>
        /// Builds at most one content type per given set node, each derived from the one base
        /// passed in.
        /// </summary>
        private void CreateContentTypeFromlistViewContentTypesToCreate(ContentType baseContentType,
            IEnumerable<TreeNode> listViewContentTypesToCreateNodes)
        {
            foreach (var treenode in listViewContentTypesToCreateNodes)
            {
 
                // Assigned only when the name is free on the site.
                SPS2007ContentType contentype;
                // The new type name is the property set name plus the base suffix, e.g. set
                // "Contract" with the Document base gives "Contract_doc"; a name already on the
                // site is logged, reported and skipped rather than created.
                string contentTypeName = ((InfoItemPropertySet)treenode.Tag).Name + baseContentType.Suffix;

                // Same tag as above, cast again for the InfoItemPropertySet reference.
                var propertySet = ((InfoItemPropertySet)treenode.Tag);

                // Exact, case-sensitive string comparison against the names of the site's types
                // only, not against names already in the queue.
                if (_siteContentTypes.Any(x => x.Name == contentTypeName))
                {
                    var errormsg = string.Format("Content Type with name {0} already exists.", contentTypeName);
                    // The skip is logged before the message box is shown, so the log entry exists
                    // even while the dialog waits.
                    Log.WriteLine(nameof(PropertySetToContentTypeForm), errormsg + " Skipped creating contentType.");
                    ShowErrorMessage(errormsg);
                }
                else
                {
                    // The parent is the site type whose Id equals the base Id, or else the first
                    // site type derived from that base; its form, template and version settings
                    // are copied onto the new type.
                    var parentContentType = _siteContentTypes.Where(x => x.Id == baseContentType.Id).FirstOrDefault();

                    if (parentContentType == null)
                    {
                        // Fallback used when no site type carries the base Id itself.
                        parentContentType = _siteContentTypes.Where(x => x.ParentContentTypeId == baseContentType.Id).FirstOrDefault();
                    }

                    // The Id is the base Id, then "00", then 32 hex digits from the GUID. For
                    // example, the Document base gives "0x0101" + "00" + a 32-digit GUID string.
                    // ParentContentTypeId is set to the base Id, not to the Id of the site type
                    // the settings are copied from.
                    contentype = new SPS2007ContentType
                    {
                        Description = "This is " + contentTypeName + " content type",
                        Id = baseContentType.Id + "00" + Guid.NewGuid().ToString("N"),
                        DisplayFormTemplateName = parentContentType.DisplayFormTemplateName,
                        DisplayFormUrl = parentContentType.DisplayFormUrl,
                        DocumentTemplate = parentContentType.DocumentTemplate,
                        DocumentTemplateUrl = parentContentType.DocumentTemplateUrl,
                        EditFormTemplateName = parentContentType.EditFormTemplateName,
                        EditFormUrl = parentContentType.EditFormUrl,
                        Group = Constants.DeployerCreatedContentTypeGroup,
                        Name = contentTypeName,
                        NewDocumentControl = parentContentType.NewDocumentControl,
                        NewFormTemplateName = parentContentType.NewFormTemplateName,
                        NewFormUrl = parentContentType.NewFormUrl,
                        ParentContentTypeId = baseContentType.Id,
                        ReadOnly = parentContentType.ReadOnly,
                        RequireClientRenderingOnNew = parentContentType.RequireClientRenderingOnNew,
                        SchemaXml = "",
                        Scope = "",
                        Sealed = parentContentType.Sealed,
                        Version = parentContentType.Version
                    };

                    var fc = new SPS2007ContentType.FieldContainer();

                    List<SPS2007ContentType.FieldContainer> containers = new List<SPS2007ContentType.FieldContainer>();
                    // Only checked child nodes become fields, so a property set ticked with all
                    // its properties unticked yields a content type with no field containers.
                    foreach (TreeNode node in treenode.Nodes.Cast<TreeNode>().Where(x => x.Checked))
                    {
                        // Child tags are always InfoItemProperty, because addChild is the only
                        // code that adds children.
                        var property = (InfoItemProperty)node.Tag;
                        // Each field copies the source property's flags into an
                        // SPS2003InfoItemProperty placed in the deployer field group. The
                        // container's Id is the property Id converted to a string.
                        containers.Add(new SPS2007ContentType.FieldContainer
                        {
                            Property = new SPS2003InfoItemProperty(property.Name, property.DisplayName, "",
                                property.PropertyType, property.CanBeDeleted,
                                property.CanBeModified, property.CanChangeValue,
                                property.IsList, property.ListValues,
                                property.CanAddValues, true, property.BuiltInProperty, property.IsHidden)
                            {
                                Group = Constants.DeployerCreatedCTFieldGroup
                            },
                            Name = property.Name,
                            Id = property.Id.ToString(),
                        });
                    }

                    contentype.FieldsContainers = containers;
                    // Names are compared, not instances, so pressing OK twice with the same
                    // selection replaces the queued type instead of queueing it twice.
                    var existingIndex = _contetntTypeToCreate.FindIndex(x => x.Name == contentype.Name);
                    // FindIndex returns -1 when no queued type has that name.
                    if (existingIndex >= 0)
                    {
                        _contetntTypeToCreate[existingIndex] = contentype;
                    }
                    else
                    {
                        _contetntTypeToCreate.Add(contentype);
                    }
                }
            }
        }



        /// <summary>
        /// Blocks until the user presses its single OK button.
        /// </summary>
        private static void ShowErrorMessage(string message)
        {
            MessageBox.Show(message, "Errors", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }



        /// <summary>
        /// Returns the queued types whose list item is checked.
        /// </summary>
        public IEnumerable<SPS2007ContentType> SelectedContentTypes
        {
            get
            {
                // A new list is built on every read, so it reflects the ticks at the moment of the
                // call. Every list item carries its content type in Tag, because UpdateListView is
                // the only code that adds items.
                return listViewContentTypesToCreate.CheckedItems.Cast<ListViewItem>()
                    .Select(x => (SPS2007ContentType)x.Tag).ToList();
            }
        }

        #endregion

        private void chkFolderCT_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void chkDocumentCT_CheckedChanged(object sender, EventArgs e)
        {
            chkDocumentCT = sender as CheckBox;
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void btnCreateAdvance_Click(object sender, EventArgs e)
        {
            // The advanced dialog is given the same mapper, sorted sets and site types as this
            // form.
            using (var form = new CreatingContentTypeInTargetForm(_mapper, _propertySets, _siteContentTypes))
            {
                // The result of ShowDialog is not checked, so the queue is read however that
                // dialog was closed.
                form.ShowDialog();

                var fromAdvanced = form._contetntTypeToCreate;
                // Only the first type the advanced dialog produced is taken, and it is added only
                // if that same instance is not already queued.
                if (fromAdvanced.Count > 0)
                {
                    //just one pass , only one advanced form!!
                    if (!_contetntTypeToCreate.Contains(fromAdvanced.First()))
                    {
                        _contetntTypeToCreate.Add(fromAdvanced.First());
                        // The list is redrawn only when something was actually added.
                        UpdateListView();
                    }
                }
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Only root nodes (property sets) are considered; a ticked property always ticks its
            // set through SelectParents, so this still sees every set with a selection.
            var checkedNodes = treeViewPropertySet.Nodes.Cast<TreeNode>().Where(x => x.Checked);

            if (checkedNodes.Count() > 0)
            {
                // The document checkbox starts checked and disabled, and the folder checkbox is
                // hidden, so as laid out only the Document base is applied.
                if (chkDocumentCT.Checked)
                {
                    // The new type's Id begins with "0x0101", and the suffix "_doc" is appended to
                    // each set name.
                    var baseContentType = new ContentType
                    {
                        Name = "Document",
                        Id = "0x0101",
                        Suffix = "_doc"

                    };

                    CreateContentTypeFromlistViewContentTypesToCreate(baseContentType, checkedNodes);
                }
                // If both boxes were ticked, each set would produce a document type and a folder
                // type with different suffixes.
                if (chkFolderCT.Checked)
                {
                    // Same as the document base but with Id "0x0120" and suffix "_fol".
                    var baseContentType = new ContentType
                    {
                        Name = "Folder",
                        Id = "0x0120",
                        Suffix = "_fol"
                    };
                    CreateContentTypeFromlistViewContentTypesToCreate(baseContentType, checkedNodes);
                }
                // The list is rebuilt from the whole queue, so earlier picks, including ones from
                // the advanced dialog, stay visible and all items start checked.
                this.UpdateListView();
            }
            else
            {
                ShowErrorMessage("Please select altleast one PropertySet");
            }
        }

        /// <summary>
        /// Clears the list first, so redrawing the whole queue never leaves duplicate rows.
        /// </summary>
        private void UpdateListView()
        {
            listViewContentTypesToCreate.Items.Clear();
            foreach (var ct in _contetntTypeToCreate)
            {
                // Every row starts ticked, so any unticks the user made earlier are lost on each
                // redraw.
                bool check = true;
                var item = new ListViewItem(new string[] { ct.Name })
                {
                    Tag = ct,
                    Checked = check
                };
                listViewContentTypesToCreate.Items.Add(item);
            }
        }
    }

    /// <summary>
    /// A base content type: Id is the prefix for new child Ids and for finding the parent site
    /// type, and Suffix is appended to property set names to form new type names.
    /// </summary>
    public class ContentType
    {
        public ContentType() { }

        public string Name { get; set; }
        public string Id { get; set; }
        public string Suffix { get; set; }
    }
}
