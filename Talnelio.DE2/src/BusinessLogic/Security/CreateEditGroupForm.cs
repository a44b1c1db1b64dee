/*
 * Shows a modal dialog that collects a group's name, description, email, owner and members, either
 * for a new group (group argument null) or for an existing one. The constructor sets up two
 * virtual-mode filtered list views, and Fill splits the store's available entities between them
 * before the owner combo box is built. Add and remove buttons, double-clicks and filter boxes move
 * entities between the views, while _groupMembers tracks the group side. Any close not marked
 * Cancel must pass ValidateInput. The caller then reads the trimmed text, GroupMembers and
 * GroupOwner properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;


using Talnelio.DE2.Common;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.Windows;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic.MessageBoxes;

namespace Talnelio.DE2.BusinessLogic.Security
{
	public class CreateEditGroupForm : Form
	{
		private readonly System.ComponentModel.IContainer components = null;
		/// <summary>
		/// The store item whose security context supplies every lookup here: available members,
		/// owner candidates, naming rules and the connecting user.
		/// </summary>
		private readonly InfoItem _item;
		/// <summary>
		/// Null when creating a group. A non-null value switches the form into edit mode for the
		/// title, field prefill, the rename lock, owner preselection and the per-group empty check.
		/// </summary>
		private readonly Group _group;
		/// <summary>
		/// Created from the item's store security in the constructor. It supplies both list views'
		/// image list and the icon index for each entity, and Dispose releases it.
		/// </summary>
		private InfoStoreSecurityVisualManager _securityVisualManager;

		/// <param name="item">In the case of creating the group this will be list item, in the case of updating a existing group - list items</param>
		/// <param name="groupType">In case of list item, we should know what type of group to create.</param>
		public CreateEditGroupForm(InfoItem item, Group group, Type groupType)
		{
			// Checked before InitializeComponent, so a null item fails before any control is
			// built. The exception message is the parameter name.
			if (item == null)
			{
				throw new NullReferenceException("item");
			}
			InitializeComponent();
			_item = item;
			_group = group;
            _groupType = groupType;
            
            InfoStoreSecurity infoStoreSecurity = _item.InfoStore.InfoStoreSecurity;
            _securityVisualManager = infoStoreSecurity.CreateVisualManager();

            // Overrides the designer's 100 ms delay with 500 ms so the filter is reapplied less
            // often while the user is still typing.
            listViewFilteredAllMembers.FilteringDelay = 500;
			listViewFilteredAllMembers.SmallImageList = _securityVisualManager.GetSecurityEntityImageList();
			listViewFilteredAllMembers.SetCreateListViewItemDelegate(CreateListViewItem);

			listViewFilteredGroupMembers.FilteringDelay = 500;
			listViewFilteredGroupMembers.SmallImageList = _securityVisualManager.GetSecurityEntityImageList();
			listViewFilteredGroupMembers.SetCreateListViewItemDelegate(CreateListViewItem);

			Text = _group == null ? "Create Group" : "Update Group";

			// Fill has to come after both list views get their item delegate and image list,
			// because assigning AllItems builds items through CreateListViewItem.
			Fill();

			// Runs after Fill so that _allMembers is populated. It applies only when creating a
			// group whose type requires a member, so the new group does not start empty.
			if (group == null && _item.InfoStore.InfoStoreSecurity.GroupTypeRequiresMember(groupType))
			{
				AddCurrentUserToGroupMembers();
			}
		}
	    #region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateEditGroupForm));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.labelEmail = new System.Windows.Forms.Label();
			this.textBoxGroupName = new System.Windows.Forms.TextBox();
			this.textBoxGroupEmail = new System.Windows.Forms.TextBox();
			this.textBoxGroupDescription = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.listViewFilteredGroupMembers = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.listViewFilteredAllMembers = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.buttonRemoveAll = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonAddAll = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.textBoxAllMembersFilter = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.textBoxGroupMemeberFilter = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.panelGroupOwner = new System.Windows.Forms.Panel();
			this.comboBoxOwner = new System.Windows.Forms.ComboBox();
			this.groupBox1.SuspendLayout();
			this.panelGroupOwner.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 44);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 24);
			this.label2.TabIndex = 1;
			this.label2.Text = "Description:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelEmail
			// 
			this.labelEmail.Location = new System.Drawing.Point(24, 69);
			this.labelEmail.Name = "labelEmail";
			this.labelEmail.Size = new System.Drawing.Size(48, 24);
			this.labelEmail.TabIndex = 2;
			this.labelEmail.Text = "Email:";
			this.labelEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxGroupName
			// 
			this.textBoxGroupName.Location = new System.Drawing.Point(96, 22);
			this.textBoxGroupName.Name = "textBoxGroupName";
			this.textBoxGroupName.Size = new System.Drawing.Size(206, 20);
			this.textBoxGroupName.TabIndex = 3;
			// 
			// textBoxGroupEmail
			// 
			this.textBoxGroupEmail.Location = new System.Drawing.Point(96, 71);
			this.textBoxGroupEmail.Name = "textBoxGroupEmail";
			this.textBoxGroupEmail.Size = new System.Drawing.Size(206, 20);
			this.textBoxGroupEmail.TabIndex = 4;
			// 
			// textBoxGroupDescription
			// 
			this.textBoxGroupDescription.Location = new System.Drawing.Point(96, 46);
			this.textBoxGroupDescription.Name = "textBoxGroupDescription";
			this.textBoxGroupDescription.Size = new System.Drawing.Size(206, 20);
			this.textBoxGroupDescription.TabIndex = 5;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.listViewFilteredGroupMembers);
			this.groupBox1.Controls.Add(this.listViewFilteredAllMembers);
			this.groupBox1.Controls.Add(this.buttonRemoveAll);
			this.groupBox1.Controls.Add(this.buttonRemove);
			this.groupBox1.Controls.Add(this.buttonAdd);
			this.groupBox1.Controls.Add(this.buttonAddAll);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.textBoxAllMembersFilter);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.textBoxGroupMemeberFilter);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Location = new System.Drawing.Point(24, 106);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(496, 296);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Select Group Members";
			// 
			// listViewFilteredGroupMembers
			// 
			this.listViewFilteredGroupMembers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.listViewFilteredGroupMembers.FilteringDelay = 100;
			this.listViewFilteredGroupMembers.FilterText = "";
			this.listViewFilteredGroupMembers.Location = new System.Drawing.Point(25, 51);
			this.listViewFilteredGroupMembers.Name = "listViewFilteredGroupMembers";
			this.listViewFilteredGroupMembers.Size = new System.Drawing.Size(191, 198);
			this.listViewFilteredGroupMembers.TabIndex = 15;
			this.listViewFilteredGroupMembers.UseCompatibleStateImageBehavior = false;
			this.listViewFilteredGroupMembers.View = System.Windows.Forms.View.Details;
			this.listViewFilteredGroupMembers.VirtualMode = true;
			this.listViewFilteredGroupMembers.DoubleClick += new System.EventHandler(this.listViewFilteredGroupMembers_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 150;
			// 
			// listViewFilteredAllMembers
			// 
			this.listViewFilteredAllMembers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName});
			this.listViewFilteredAllMembers.FilteringDelay = 100;
			this.listViewFilteredAllMembers.FilterText = "";
			this.listViewFilteredAllMembers.Location = new System.Drawing.Point(281, 51);
			this.listViewFilteredAllMembers.Name = "listViewFilteredAllMembers";
			this.listViewFilteredAllMembers.Size = new System.Drawing.Size(191, 198);
			this.listViewFilteredAllMembers.TabIndex = 14;
			this.listViewFilteredAllMembers.UseCompatibleStateImageBehavior = false;
			this.listViewFilteredAllMembers.View = System.Windows.Forms.View.Details;
			this.listViewFilteredAllMembers.VirtualMode = true;
			this.listViewFilteredAllMembers.DoubleClick += new System.EventHandler(this.listViewFilteredAllMembers_DoubleClick);
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 150;
			// 
			// buttonRemoveAll
			// 
			this.buttonRemoveAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemoveAll.Location = new System.Drawing.Point(224, 184);
			this.buttonRemoveAll.Name = "buttonRemoveAll";
			this.buttonRemoveAll.Size = new System.Drawing.Size(48, 23);
			this.buttonRemoveAll.TabIndex = 11;
			this.buttonRemoveAll.Text = ">>";
			this.buttonRemoveAll.Click += new System.EventHandler(this.buttonRemoveAll_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemove.Location = new System.Drawing.Point(224, 152);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(48, 23);
			this.buttonRemove.TabIndex = 10;
			this.buttonRemove.Text = ">";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(224, 120);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(48, 23);
			this.buttonAdd.TabIndex = 9;
			this.buttonAdd.Text = "<";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonAddAll
			// 
			this.buttonAddAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAddAll.Location = new System.Drawing.Point(224, 88);
			this.buttonAddAll.Name = "buttonAddAll";
			this.buttonAddAll.Size = new System.Drawing.Size(48, 23);
			this.buttonAddAll.TabIndex = 8;
			this.buttonAddAll.Text = "<<";
			this.buttonAddAll.Click += new System.EventHandler(this.buttonAddAll_Click);
			// 
			// label7
			// 
			this.label7.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label7.Location = new System.Drawing.Point(280, 258);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(40, 16);
			this.label7.TabIndex = 7;
			this.label7.Text = "Filter:";
			// 
			// textBoxAllMembersFilter
			// 
			this.textBoxAllMembersFilter.Location = new System.Drawing.Point(328, 256);
			this.textBoxAllMembersFilter.Name = "textBoxAllMembersFilter";
			this.textBoxAllMembersFilter.Size = new System.Drawing.Size(144, 20);
			this.textBoxAllMembersFilter.TabIndex = 6;
			this.textBoxAllMembersFilter.TextChanged += new System.EventHandler(this.textBoxAllMembersFilter_TextChanged);
			// 
			// label6
			// 
			this.label6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label6.Location = new System.Drawing.Point(24, 258);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(40, 16);
			this.label6.TabIndex = 5;
			this.label6.Text = "Filter:";
			// 
			// textBoxGroupMemeberFilter
			// 
			this.textBoxGroupMemeberFilter.Location = new System.Drawing.Point(72, 256);
			this.textBoxGroupMemeberFilter.Name = "textBoxGroupMemeberFilter";
			this.textBoxGroupMemeberFilter.Size = new System.Drawing.Size(144, 20);
			this.textBoxGroupMemeberFilter.TabIndex = 4;
			this.textBoxGroupMemeberFilter.TextChanged += new System.EventHandler(this.textBoxGroupMemeberFilter_TextChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(280, 32);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(100, 16);
			this.label5.TabIndex = 3;
			this.label5.Text = "All Members:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(24, 32);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 2;
			this.label4.Text = "Group Members:";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(191, 413);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(279, 413);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 4);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(81, 17);
			this.label8.TabIndex = 9;
			this.label8.Text = "Select Owner:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panelGroupOwner
			// 
			this.panelGroupOwner.Controls.Add(this.comboBoxOwner);
			this.panelGroupOwner.Controls.Add(this.label8);
			this.panelGroupOwner.Location = new System.Drawing.Point(314, 23);
			this.panelGroupOwner.Name = "panelGroupOwner";
			this.panelGroupOwner.Size = new System.Drawing.Size(206, 68);
			this.panelGroupOwner.TabIndex = 10;
			// 
			// comboBoxOwner
			// 
			this.comboBoxOwner.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxOwner.Location = new System.Drawing.Point(7, 23);
			this.comboBoxOwner.Name = "comboBoxOwner";
			this.comboBoxOwner.Size = new System.Drawing.Size(177, 21);
			this.comboBoxOwner.TabIndex = 10;
			this.comboBoxOwner.SelectedIndexChanged += new System.EventHandler(this.comboBoxOwner_SelectedIndexChanged);
			// 
			// CreateEditGroupForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(544, 448);
			this.Controls.Add(this.panelGroupOwner);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.textBoxGroupDescription);
			this.Controls.Add(this.textBoxGroupEmail);
			this.Controls.Add(this.textBoxGroupName);
			this.Controls.Add(this.labelEmail);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.Name = "CreateEditGroupForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create Group";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CreateEditGroupForm_Closing);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panelGroupOwner.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Hides the email field unless the group's type is ADGroup or derives from it. The type
		/// tested is the runtime type of the edited group, or _groupType when creating. Fill calls
		/// this after the text boxes have been filled.
		/// </summary>
		private void InitializeFields()
		{
			// Email textbox
			if (!Talnelio.Common.Utils.TypeIsOrDerivedFrom((_group != null) ? _group.GetType() : _groupType, typeof(ADGroup)))
			{
				textBoxGroupEmail.Enabled = false;
				textBoxGroupEmail.Visible = false;
				labelEmail.Visible = false;
			}

			// Name texbox
			if (_group != null) {
				// Some stores do not allow existing groups to be renamed, so the name box is
				// locked for them.
				textBoxGroupName.Enabled = _item.InfoStore.InfoStoreSecurity.CanBeRenamed(_group);
			}
		}

		/// <summary>
		/// Item factory shared by both list views. The label is the entity's ToString and the icon
		/// index comes from the visual manager; any other object raises DEUnexpectedException.
		/// </summary>
		private ListViewItem CreateListViewItem(object o)
		{
			// Both list views hold plain objects. Only SecurityEntity items can be given an icon
			// here.
			if (!(o is SecurityEntity))
			{
				throw new DEUnexpectedException("SecurityEntity");
			}
			return new ListViewItem(o.ToString(), _securityVisualManager.GetImageListIconIndex((SecurityEntity)o));
		}

		/// <summary>
		/// Partitions the store's available members for _groupType into _groupMembers and
		/// _allMembers and hands both to the list views. In edit mode it then prefills the text
		/// boxes, applies field visibility and builds the owner list. Example: editing a group
		/// whose only member is B, with available entities A, B and deleted C, gives group side {B}
		/// and available side {A}.
		/// </summary>
		private void Fill()
		{
			// Fill group member
			var itemAvailableGroupMembers = _item.InfoStore.InfoStoreSecurity.GetItemAvailableGroupMembers(_item, _groupType);
			foreach (SecurityEntity entity in itemAvailableGroupMembers)
			{
				if (!entity.IsDeleted)
				{
					// Deleted entities are dropped and appear in neither list. In edit mode,
					// existing members go to the group side and everyone else goes to the
					// available side.
					if ((_group != null) && (_group.Contains(entity)))
					{
						_groupMembers.Add(entity);
					}
					else
					{
						_allMembers.Add(entity);
					}
				}
			}

			listViewFilteredAllMembers.AllItems = _allMembers;
			listViewFilteredGroupMembers.AllItems = _groupMembers;

			// Fill name and email
			// if we are in edit group mode:
			if (_group != null)
			{
				textBoxGroupName.Text = _group.DisplayName;
				// The email is read only for ADGroup instances. Any other group gets an empty box,
				// which InitializeFields then hides.
				textBoxGroupEmail.Text = _group is ADGroup ? ((ADGroup) _group).Email : "";
				textBoxGroupDescription.Text = _group.Description;
			}

            InitializeFields();

			FillOwnerComboBox();
		}

		/// <summary>
		/// Uses the connecting user's name, falls back to the item owner's name when that is null
		/// or empty, and returns without change if both are empty. A match is moved through
		/// AddSelectedEntities, the same path a user click takes.
		/// </summary>
		private void AddCurrentUserToGroupMembers()
		{
			var usernameToAdd = _item.InfoStore.GetConnectingUser();
			if (string.IsNullOrEmpty(usernameToAdd))
			{
				usernameToAdd = _item.InfoStore.InfoStoreSecurity.GetItemOwner(_item);
			}
			if (string.IsNullOrEmpty(usernameToAdd))
			{
				return;
			}
			// Name match ignores case and searches only _allMembers, so a user who is already a
			// member or is deleted is never found and nothing is added.
			SecurityEntity entity = _allMembers.AsParallel().FirstOrDefault(e => String.Compare(e.Name, usernameToAdd, true) == 0);
			if (entity != null)
			{
				AddSelectedEntities(new List<SecurityEntity> {entity});
			}
		}

		/// <summary>
		/// Builds owner choices only for types that support an owner. Otherwise the panel is hidden
		/// and _groupOwner stays null. Candidates come from available members and potential owners,
		/// each passed through IsEntityTypeValidAsGroupOwner. Unlike Fill, deleted entities are not
		/// skipped here.
		/// </summary>
		private void FillOwnerComboBox()
		{
			InfoStoreSecurity infoStoreSecurity = _item.InfoStore.InfoStoreSecurity;
			if (!infoStoreSecurity.IsEntityTypeSupportOwner(_groupType))
			{
				panelGroupOwner.Visible = false;
				return;
			}

			SecurityEntityCollection availableOwners = new SecurityEntityCollection();

			// We get valid owner for the group by members of the group!
			SecurityEntityCollection availableMembers = new SecurityEntityCollection();
			availableMembers.AddRange(_item.InfoStore.InfoStoreSecurity.GetItemAvailableGroupMembers(_item, _groupType));

			// Available members of a type valid as owner become owner candidates. Potential owners
			// are then appended, skipping any already present.
			for (int i = availableMembers.Count - 1; i >= 0; i--)
			{
				// The loop runs from the end, but the order has no effect because the candidates
				// are sorted below.
				if (_item.InfoStore.InfoStoreSecurity.IsEntityTypeValidAsGroupOwner(availableMembers[i]))
				{
					availableOwners.Add(availableMembers[i]);
				}
			}

			foreach (SecurityEntity entity in _item.InfoStore.InfoStoreSecurity.GetGroupPotentialOwners(_item, _groupType))
			{
				if (_item.InfoStore.InfoStoreSecurity.IsEntityTypeValidAsGroupOwner(entity) && !availableOwners.Contains(entity))
				{
					availableOwners.Add(entity);
				}
			}

			availableOwners.Sort();

			comboBoxOwner.Items.AddRange(availableOwners.ToArray());
			// With Sorted set, a later Items.Add of the current owner is also placed in sorted
			// position rather than at the end.
			comboBoxOwner.Sorted = true;

			if (_group != null)
			{
				SecurityEntity owner = infoStoreSecurity.GetGroupOwner(_group);
				// The current owner may not be among the candidates. It is added so that the
				// SelectedItem assignment below can select it.
				if (!comboBoxOwner.Items.Contains(owner))
				{
					comboBoxOwner.Items.Add(owner);
				}

				// Selecting raises SelectedIndexChanged, which is the only place _groupOwner gets
				// set. When creating, it stays null until the user picks an owner.
				comboBoxOwner.SelectedItem = owner;
			}
		}

		/// <summary>
		/// The cast holds because only owner candidates and the current owner are ever added to the
		/// combo box.
		/// </summary>
		private void comboBoxOwner_SelectedIndexChanged(object sender, EventArgs e)
		{
			_groupOwner = (SecurityEntity) comboBoxOwner.SelectedItem;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The manager is cleared after disposal so a repeated Dispose call does not
				// dispose it twice.
				if (_securityVisualManager != null)
				{
					_securityVisualManager.Dispose();
					_securityVisualManager = null;
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void buttonAddAll_Click(object sender, EventArgs e)
		{
			// Only items that pass the current filter are moved. Hidden items stay where they are.
			ICollection items = listViewFilteredAllMembers.AllFilteredItems;

			// The null and empty guards keep AddSelectedEntities from running when nothing passes
			// the filter.
			if (items == null)
			{
				return;
			}
			if (items.Count == 0)
			{
				return;
			}

			AddSelectedEntities(new SecurityEntityCollection(items));
		}

		/// <summary>
		/// Mirror of buttonAddAll_Click. Every group member that passes the group-side filter goes
		/// back to the available side, and filtered-out members stay.
		/// </summary>
		private void buttonRemoveAll_Click(object sender, EventArgs e)
		{
			ICollection items = listViewFilteredGroupMembers.AllFilteredItems;

			if (items == null)
			{
				return;
			}
			if (items.Count == 0)
			{
				return;
			}

			RemoveSelectedEntities(new SecurityEntityCollection(items));
		}

		/// <summary>
		/// Moves only the highlighted entries on the available side. They are captured into a
		/// collection before the selection is cleared.
		/// </summary>
		private void buttonAdd_Click(object sender, EventArgs e)
		{
			SecurityEntityCollection items = new SecurityEntityCollection(listViewFilteredAllMembers.SelectedItems);
			// The selection is cleared before the empty check, so an empty click still leaves
			// nothing selected.
			listViewFilteredAllMembers.SelectedItemsClear();

			if (items.Count == 0)
			{
				return;
			}

			AddSelectedEntities(items);
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			SecurityEntityCollection items = new SecurityEntityCollection(listViewFilteredGroupMembers.SelectedItems);
			listViewFilteredGroupMembers.SelectedItemsClear();

			if (items.Count == 0)
			{
				return;
			}

			RemoveSelectedEntities(items);
		}

	    /// <summary>
	    /// Moves entities to the group side in three steps: out of the available view, into the
	    /// group view, then onto _groupMembers. _allMembers itself is not touched here.
	    /// </summary>
	    private void AddSelectedEntities(List<SecurityEntity> selectedEntities)
	    {
            listViewFilteredAllMembers.RemoveItems(selectedEntities);

	        listViewFilteredGroupMembers.AddItems(selectedEntities);

	        // The group side is appended to after the list views move the items, keeping
	        // _groupMembers in step with what is shown.
	        _groupMembers.AddRange(selectedEntities);
	    }

	    /// <summary>
	    /// Reverse move. Both views are changed and refreshed, then _groupMembers is rebuilt
	    /// without the removed entities, matched through a HashSet by the entities' equality.
	    /// Example: members {A, B, C} with {B} removed become a new collection {A, C}.
	    /// </summary>
	    private void RemoveSelectedEntities(List<SecurityEntity> selectedItems)
	    {
            listViewFilteredGroupMembers.RemoveItems(selectedItems);
	        listViewFilteredGroupMembers.Refresh();
            
            listViewFilteredAllMembers.AddItems(selectedItems);
            listViewFilteredAllMembers.Refresh();

	        // Membership is rebuilt as a new collection. A collection obtained earlier from
	        // GroupMembers keeps its old contents.
	        HashSet<SecurityEntity> selectedHashSet = new HashSet<SecurityEntity>(selectedItems);
			SecurityEntityCollection newGroupMembers = new SecurityEntityCollection();
	        foreach (SecurityEntity entity in _groupMembers) {
				if (!selectedHashSet.Contains(entity))
				{
					newGroupMembers.Add(entity);
				}
	        }
	        _groupMembers = newGroupMembers;
	    }

        /// <summary>
        /// Unlike the Add button, this has no empty check, and the selection is cleared after the
        /// move rather than before.
        /// </summary>
        private void listViewFilteredAllMembers_DoubleClick(object sender, EventArgs e)
        {
			AddSelectedEntities(new SecurityEntityCollection(listViewFilteredAllMembers.SelectedItems));
            listViewFilteredAllMembers.SelectedItemsClear();
		}

        /// <summary>
        /// Same ordering as the other double-click handler, but the selected group members return
        /// to the available side.
        /// </summary>
        private void listViewFilteredGroupMembers_DoubleClick(object sender, EventArgs e)
        {
			RemoveSelectedEntities(new SecurityEntityCollection(listViewFilteredGroupMembers.SelectedItems));
			listViewFilteredGroupMembers.SelectedItemsClear();
		}

        /// <summary>
        /// Runs the checks in order and stops at the first failure. A failure shows a keyed
        /// message, moves focus to the offending control and returns false. True lets the dialog
        /// close.
        /// </summary>
        private bool ValidateInput()
        {
            // Example: a name of only spaces trims to an empty string and is rejected by the first
            // check.
            var name = textBoxGroupName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBoxManager.Instance.Show(this, "Group.EmptyName");
                textBoxGroupName.Focus();
                textBoxGroupName.SelectAll();
                return false;
            }

			// The limit applies to the trimmed name, the same value GroupName returns.
			if (name.Length > 255)
			{
				MessageBoxManager.Instance.Show(this, "Group.NameTooLong");
				textBoxGroupName.Focus();
				textBoxGroupName.SelectAll();
				return false;
			}

			// This check receives the raw text box value, while the empty, length and duplicate
			// checks use the trimmed name.
			if (!_item.InfoStore.InfoStoreSecurity.IsLegalNameForGroup(textBoxGroupName.Text))
			{
				var illegalChars = _item.InfoStore.InfoStoreSecurity.GetIllegalCharsForGroup();
				MessageBoxManager.Instance.Show(this, "Group.InvalidName", illegalChars);
				textBoxGroupName.Focus();
				textBoxGroupName.SelectAll();
				return false;
			}
			
			InfoStoreSecurity infoStoreSecurity = _item.InfoStore.InfoStoreSecurity;
			// Type-level rule, applied in both create and edit mode.
			if (!infoStoreSecurity.CanEntityTypeBeEmpty(_groupType) && (_groupMembers.Count == 0))
            {
				MessageBoxManager.Instance.Show(this, "Group.AtLeastOneMember");
                listViewFilteredAllMembers.Focus();
                return false;
            }

			var allSecurityEntities = infoStoreSecurity.GetItemSecurityEntities(_item);
			// The duplicate check skips the group being edited and deleted entities. It matches
			// only entities of exactly _groupType, comparing names with the invariant culture and
			// ignoring case.
			if (allSecurityEntities.Where(entity => entity != _group).Where(entity => !entity.IsDeleted).Any(entity => entity.GetType() == _groupType && String.Compare(entity.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
				// Example: creating "  Sales " trims to "Sales". An existing non-deleted entity of
				// the same type named "sales" matches, so the name is rejected.
				MessageBoxManager.Instance.Show(this, "Group.NameAlreadyInUse");
                textBoxGroupName.Focus();
                return false;
            }

            // A null owner blocks closing only for types that support an owner. When the owner
            // panel is hidden, _groupOwner stays null.
            if (infoStoreSecurity.IsEntityTypeSupportOwner(_groupType) && _groupOwner == null)
            {
				MessageBoxManager.Instance.Show(this, "Group.NoOwner");
                comboBoxOwner.Focus();
                return false;
            }

			// When editing, the per-group CanBeEmpty rule is checked in addition to the type-level
			// rule above.
			if (_group != null && _groupMembers.Count == 0 && !infoStoreSecurity.CanBeEmpty(_group))
            {
				MessageBoxManager.Instance.Show(this, "Group.AtLeastOneMember");
                listViewFilteredGroupMembers.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the form's Closing event, so it runs for the OK button (also the AcceptButton)
        /// and for any other close not marked Cancel.
        /// </summary>
        private void CreateEditGroupForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // DialogResult was already set by the button that closed the form. Cancel skips
            // validation entirely.
            if (DialogResult == DialogResult.Cancel)
            {
                // The users wants to close form without editing.
                return;
            }

            if (!ValidateInput())
            {
                // Setting Cancel keeps the dialog open so the user can correct the field that was
                // focused.
                e.Cancel = true;
                return;
            }
        }

        private void textBoxAllMembersFilter_TextChanged(object sender, EventArgs e)
        {
            listViewFilteredAllMembers.FilterText = textBoxAllMembersFilter.Text;
        }

        private void textBoxGroupMemeberFilter_TextChanged(object sender, EventArgs e)
        {
            listViewFilteredGroupMembers.FilterText = textBoxGroupMemeberFilter.Text;
        }

        public string GroupName
        {
            // All returned text values are trimmed, matching the trimmed name that was validated.
            get { return textBoxGroupName.Text.Trim(); }
        }

        public string GroupEmail
        {
            get { return textBoxGroupEmail.Text.Trim(); }
        }

        public string GroupDescription
        {
            get { return textBoxGroupDescription.Text.Trim(); }
        }

        /// <summary>
        /// Returns the field itself, which RemoveSelectedEntities replaces. Reading it after the
        /// dialog closes gives the final membership.
        /// </summary>
        public SecurityEntityCollection GroupMembers
        {
            get { return _groupMembers; }
        }

        /// <summary>
        /// Null when the owner panel is hidden, or when creating and no owner was picked.
        /// </summary>
        public SecurityEntity GroupOwner
        {
            get { return _groupOwner; }
        }

		#region UI Controlls
        private Label label1;
        private Label label2;
        private TextBox textBoxGroupName;
        private TextBox textBoxGroupEmail;
        private TextBox textBoxGroupDescription;
        private GroupBox groupBox1;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Button buttonAddAll;
        private Button buttonAdd;
        private Button buttonRemove;
        private Button buttonRemoveAll;
        private Button buttonOK;
        private Button buttonCancel;
        private TextBox textBoxAllMembersFilter;
        private TextBox textBoxGroupMemeberFilter;
        private Label label8;
        private Panel panelGroupOwner;
        private ComboBox comboBoxOwner;
        private Label labelEmail;

		private ListViewVirtualModeFiltered listViewFilteredGroupMembers;
		private ColumnHeader columnHeader1;
		private ListViewVirtualModeFiltered listViewFilteredAllMembers;
		private ColumnHeader columnHeaderName;
        #endregion

        /// <summary>
        /// The group side of the dialog. It is replaced rather than edited in place on removal,
        /// which is why it is not readonly.
        /// </summary>
        private SecurityEntityCollection _groupMembers = new SecurityEntityCollection();
        /// <summary>
        /// Filled by Fill with the non-deleted entities that are not already members.
        /// AddCurrentUserToGroupMembers searches it by name.
        /// </summary>
        private readonly SecurityEntityCollection _allMembers = new SecurityEntityCollection();
        /// <summary>
        /// Type of the group to create. It also drives owner support, empty-group rules, the
        /// duplicate-name check and, in create mode, email visibility.
        /// </summary>
        private readonly Type _groupType;
        private SecurityEntity _groupOwner;
	}
}
