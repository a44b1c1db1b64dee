using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.Windows;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.DE2.Common;
using System.Linq;

namespace Talnelio.DE2.BusinessLogic.Security
{
	/// <summary>
	/// Represents the Access Control Form.
	/// </summary>
	public class AccessControlForm : Form
	{
        #region Private Fields

		private ListViewVirtualModeFiltered listViewUsers;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ListViewEx listViewPermissions;
		private Label label1;
		private TextBox textBoxFindName;
		private Label label2;
		private ColumnHeader columnHeaderPermissionName;
		private ColumnHeader columnHeaderAllow;
		private ColumnHeader columnHeaderDeny;
		private Button buttonOK;
		private Button buttonCancel;
		private Label labelUser;
		private Button buttonAddEntity;
		private Button buttonRemoveEntity;
		private Button buttonUpdateEntity;
		private Button buttonRemovePermission;
		private Button buttonAddPermission;
		private Button buttonUpdatePermission;
		private Button buttonManageSecurityEntities;
		private CheckBox checkBoxInherit;
		private ToolTip toolTip;

		private IContainer components;

		private readonly SecurityEntityCollection _allUsers = new SecurityEntityCollection();
		private readonly Dictionary<SecurityEntity, ListViewItem> _userToLvi = new Dictionary<SecurityEntity, ListViewItem>();
		private readonly Dictionary<ListViewItem, SecurityPermission> _lviToPermission = new Dictionary<ListViewItem, SecurityPermission>();
		private readonly Dictionary<SecurityPermission, ListViewItem> _permissionToLvi = new Dictionary<SecurityPermission, ListViewItem>();
		private readonly Dictionary<SecurityEntity, AceOptions> _modifiedEntities = new Dictionary<SecurityEntity, AceOptions>();
		private readonly InfoStoreSecurity _sec;
		private InfoStoreSecurityVisualManager _securityVisualManager;
		private InfoStoreVisualManager _manager;

		private AccessControlList _acl;
		private readonly InfoItem _item;
		private SecurityPermissionCollection _allPermissions;

		private SecurityEntity _lastSelectedEntity;
		private bool _lastSelectedEntityModified;

		private bool _initializing;

		private bool _inherit;
		private bool _inheritReverseCheck;

		private const int AllowColumnIndex = 1;
		private const int DenyColumnIndex = 2;

		private ulong[] _unmodifiedPermissionsMask;

		private Type _buttonAddCommandType;
		private Type _buttonRemoveCommandType;
		private Type _buttonUpdateCommandType;

		private InfoItemCommand _buttonAddCommand;
		private InfoItemCommand _buttonRemoveCommand;
		private InfoItemCommand _buttonUpdateCommand;
		private InfoItemCommand _buttonManageCommand;

        #endregion Private Fields

        #region Construct/Destroy

		/// <summary>
		/// Releases the resources used by the Form.
		/// </summary>
		/// <param name="disposing"><b>True</b> if managed resources should be disposed; otherwise, <b>false</b>.</param>
		protected override void Dispose(bool disposing)
		{
			// The visual managers are owned by this form and released with it.
			if (disposing)
			{
				if (_securityVisualManager != null)
				{
					_securityVisualManager.Dispose();
					_securityVisualManager = null;
				}

				if (_manager != null)
				{
					_manager.Dispose();
					_manager = null;
				}

				if (components != null)
					components.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion Construct/Destroy
        #region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccessControlForm));
			this.listViewUsers = new Talnelio.Common.Windows.ListViewVirtualModeFiltered();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.listViewPermissions = new Talnelio.Common.Windows.ListViewEx();
			this.columnHeaderPermissionName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderAllow = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDeny = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxFindName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.labelUser = new System.Windows.Forms.Label();
			this.buttonAddEntity = new System.Windows.Forms.Button();
			this.buttonRemoveEntity = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonUpdateEntity = new System.Windows.Forms.Button();
			this.buttonRemovePermission = new System.Windows.Forms.Button();
			this.buttonAddPermission = new System.Windows.Forms.Button();
			this.buttonUpdatePermission = new System.Windows.Forms.Button();
			this.buttonManageSecurityEntities = new System.Windows.Forms.Button();
			this.checkBoxInherit = new System.Windows.Forms.CheckBox();
			this.toolTip = new System.Windows.Forms.ToolTip();
			this.SuspendLayout();
			// 
			// listViewUsers
			// 
			this.listViewUsers.AllFilteredItems = null;
			this.listViewUsers.AllItems = null;
			this.listViewUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
			this.listViewUsers.FilteringDelay = 100;
			this.listViewUsers.FilterText = "";
			this.listViewUsers.HideSelection = false;
			this.listViewUsers.Location = new System.Drawing.Point(8, 56);
			this.listViewUsers.MultiSelect = false;
			this.listViewUsers.Name = "listViewUsers";
			this.listViewUsers.Size = new System.Drawing.Size(352, 160);
			this.listViewUsers.TabIndex = 20;
			this.listViewUsers.UseCompatibleStateImageBehavior = false;
			this.listViewUsers.View = System.Windows.Forms.View.Details;
			this.listViewUsers.VirtualMode = true;
			this.listViewUsers.SelectedIndexChanged += new System.EventHandler(this.listViewUsers_SelectedIndexChanged);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Name";
			this.columnHeader2.Width = 88;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Description";
			this.columnHeader3.Width = 252;
			// 
			// listViewPermissions
			// 
			this.listViewPermissions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderPermissionName,
            this.columnHeaderAllow,
            this.columnHeaderDeny});
			this.listViewPermissions.FullRowSelect = true;
			this.listViewPermissions.HideSelection = false;
			this.listViewPermissions.Location = new System.Drawing.Point(8, 312);
			this.listViewPermissions.MultiSelect = false;
			this.listViewPermissions.Name = "listViewPermissions";
			this.listViewPermissions.ShowControlOnlyWhenSelected = false;
			this.listViewPermissions.Size = new System.Drawing.Size(352, 160);
			this.listViewPermissions.TabIndex = 80;
			this.listViewPermissions.UseCompatibleStateImageBehavior = false;
			this.listViewPermissions.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderPermissionName
			// 
			this.columnHeaderPermissionName.Text = "Name";
			this.columnHeaderPermissionName.Width = 234;
			// 
			// columnHeaderAllow
			// 
			this.columnHeaderAllow.Text = "Allow";
			this.columnHeaderAllow.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnHeaderAllow.Width = 41;
			// 
			// columnHeaderDeny
			// 
			this.columnHeaderDeny.Text = "Deny";
			this.columnHeaderDeny.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnHeaderDeny.Width = 43;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 16);
			this.label1.TabIndex = 10;
			this.label1.Text = "&Group or user names:";
			// 
			// textBoxFindName
			// 
			this.textBoxFindName.Location = new System.Drawing.Point(80, 224);
			this.textBoxFindName.Name = "textBoxFindName";
			this.textBoxFindName.Size = new System.Drawing.Size(280, 20);
			this.textBoxFindName.TabIndex = 40;
			this.textBoxFindName.TextChanged += new System.EventHandler(this.textBoxFindName_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 224);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 24);
			this.label2.TabIndex = 30;
			this.label2.Text = "&Filter names:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelUser
			// 
			this.labelUser.Location = new System.Drawing.Point(8, 296);
			this.labelUser.Name = "labelUser";
			this.labelUser.Size = new System.Drawing.Size(352, 16);
			this.labelUser.TabIndex = 70;
			this.labelUser.Text = "&Permissions for {0}:";
			this.labelUser.TextChanged += new System.EventHandler(this.labelUser_TextChanged);
			// 
			// buttonAddEntity
			// 
			this.buttonAddEntity.Enabled = false;
			this.buttonAddEntity.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAddEntity.Location = new System.Drawing.Point(128, 256);
			this.buttonAddEntity.Name = "buttonAddEntity";
			this.buttonAddEntity.Size = new System.Drawing.Size(75, 23);
			this.buttonAddEntity.TabIndex = 50;
			this.buttonAddEntity.Text = "&Add...";
			this.buttonAddEntity.Click += new System.EventHandler(this.buttonAddEntity_Click);
			// 
			// buttonRemoveEntity
			// 
			this.buttonRemoveEntity.Enabled = false;
			this.buttonRemoveEntity.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemoveEntity.Location = new System.Drawing.Point(288, 256);
			this.buttonRemoveEntity.Name = "buttonRemoveEntity";
			this.buttonRemoveEntity.Size = new System.Drawing.Size(75, 23);
			this.buttonRemoveEntity.TabIndex = 60;
			this.buttonRemoveEntity.Text = "&Remove";
			this.buttonRemoveEntity.Click += new System.EventHandler(this.buttonRemoveEntity_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(103, 520);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 110;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(191, 520);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 120;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonUpdateEntity
			// 
			this.buttonUpdateEntity.Enabled = false;
			this.buttonUpdateEntity.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonUpdateEntity.Location = new System.Drawing.Point(208, 256);
			this.buttonUpdateEntity.Name = "buttonUpdateEntity";
			this.buttonUpdateEntity.Size = new System.Drawing.Size(75, 23);
			this.buttonUpdateEntity.TabIndex = 50;
			this.buttonUpdateEntity.Text = "&Update...";
			this.buttonUpdateEntity.Click += new System.EventHandler(this.buttonUpdateEntity_Click);
			// 
			// buttonRemovePermission
			// 
			this.buttonRemovePermission.Enabled = false;
			this.buttonRemovePermission.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemovePermission.Location = new System.Drawing.Point(288, 480);
			this.buttonRemovePermission.Name = "buttonRemovePermission";
			this.buttonRemovePermission.Size = new System.Drawing.Size(75, 23);
			this.buttonRemovePermission.TabIndex = 60;
			this.buttonRemovePermission.Text = "&Remove";
			// 
			// buttonAddPermission
			// 
			this.buttonAddPermission.Enabled = false;
			this.buttonAddPermission.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAddPermission.Location = new System.Drawing.Point(128, 480);
			this.buttonAddPermission.Name = "buttonAddPermission";
			this.buttonAddPermission.Size = new System.Drawing.Size(75, 23);
			this.buttonAddPermission.TabIndex = 50;
			this.buttonAddPermission.Text = "&Add...";
			// 
			// buttonUpdatePermission
			// 
			this.buttonUpdatePermission.Enabled = false;
			this.buttonUpdatePermission.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonUpdatePermission.Location = new System.Drawing.Point(208, 480);
			this.buttonUpdatePermission.Name = "buttonUpdatePermission";
			this.buttonUpdatePermission.Size = new System.Drawing.Size(75, 23);
			this.buttonUpdatePermission.TabIndex = 50;
			this.buttonUpdatePermission.Text = "&Update...";
			// 
			// buttonManageSecurityEntities
			// 
			this.buttonManageSecurityEntities.Enabled = false;
			this.buttonManageSecurityEntities.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonManageSecurityEntities.Location = new System.Drawing.Point(8, 256);
			this.buttonManageSecurityEntities.Name = "buttonManageSecurityEntities";
			this.buttonManageSecurityEntities.Size = new System.Drawing.Size(96, 23);
			this.buttonManageSecurityEntities.TabIndex = 121;
			this.buttonManageSecurityEntities.Text = "&Edit Users";
			this.buttonManageSecurityEntities.Click += new System.EventHandler(this.buttonManageSecurityEntities_Click);
			// 
			// checkBoxInherit
			// 
			this.checkBoxInherit.Enabled = false;
			this.checkBoxInherit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxInherit.Location = new System.Drawing.Point(8, 8);
			this.checkBoxInherit.Name = "checkBoxInherit";
			this.checkBoxInherit.Size = new System.Drawing.Size(352, 24);
			this.checkBoxInherit.TabIndex = 122;
			this.checkBoxInherit.Text = "Inherit permissions from parent";
			this.checkBoxInherit.CheckedChanged += new System.EventHandler(this.checkBoxInherit_CheckedChanged);
			// 
			// AccessControlForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(368, 552);
			this.Controls.Add(this.checkBoxInherit);
			this.Controls.Add(this.buttonManageSecurityEntities);
			this.Controls.Add(this.buttonAddEntity);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxFindName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listViewUsers);
			this.Controls.Add(this.listViewPermissions);
			this.Controls.Add(this.labelUser);
			this.Controls.Add(this.buttonRemoveEntity);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonUpdateEntity);
			this.Controls.Add(this.buttonRemovePermission);
			this.Controls.Add(this.buttonAddPermission);
			this.Controls.Add(this.buttonUpdatePermission);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.Name = "AccessControlForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "{0} Permissions";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AccessControlForm_Closing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Windows Form Designer generated code

		#region Access Control
		/// <summary>
		/// Initializes an instance of the <see cref="AccessControlForm"/>.
		/// </summary>
		/// <param name="sec">Permission arg</param>
		/// <param name="item">Item of the form.</param>
		/// <exception cref="System.ArgumentNullException">Raised when an argument is <b>null</b>.</exception>
		public AccessControlForm(InfoStoreSecurity sec, InfoItem item)
		{
			if (sec == null)
				throw new ArgumentNullException("sec");

			if (item == null)
				throw new ArgumentNullException("item");

			InitializeComponent();

			_sec = sec;
			_item = item;

			_securityVisualManager = _sec.CreateVisualManager();

			listViewUsers.SmallImageList = _securityVisualManager.GetSecurityEntityImageList();
			listViewUsers.SetCreateListViewItemDelegate(new ListViewVirtualModeFiltered.CreateListViewItem(CreateListViewItem));
			Fill();
		}

		/// <summary>
		/// Fill the user and permission lists.
		/// </summary>
		protected void Fill()
		{
			_initializing = true;
			_acl = GetAcl();

			// The title is a format template, so a second fill on an already formatted title
			// leaves it unchanged.
			Text = string.Format(Text, _item.DisplayName);

			ManageAclDlgButtons dlgButtons = _securityVisualManager.GetManageAclDlgBottonCommands(_item);

			buttonAddEntity.Text = dlgButtons.AddButtonName;
			buttonRemoveEntity.Text = dlgButtons.RemoveButtonName;
			buttonUpdateEntity.Text = dlgButtons.ModifyButtonName;

			_buttonAddCommandType = dlgButtons.AddButtonCommand;
			_buttonRemoveCommandType = dlgButtons.RemoveButtonCommand;
			_buttonUpdateCommandType = dlgButtons.ModifyButtonCommand;

			_manager = _item.InfoStore.CreateVisualManager();
			if (_buttonAddCommandType != null)
			{
				// The add command constructor depends on its type: one takes the manager and an
				// item collection, the others the item and a flag.
				if (_buttonAddCommandType == typeof(StartAddAclEntryCommand))
					_buttonAddCommand = (InfoItemCommand)Activator.CreateInstance(_buttonAddCommandType, _manager, new InfoItemCollection(_item));
				else
					_buttonAddCommand = (InfoItemCommand)Activator.CreateInstance(_buttonAddCommandType, _item, true);
			}

			checkBoxInherit.Text = _securityVisualManager.GetInheritanceMessage(_item);

			_buttonManageCommand = (InfoItemCommand)Activator.CreateInstance(typeof(StartManageSecurityEntitiesCommand), _manager, _item, true);
			_allPermissions = _item.InfoStore.InfoStoreSecurity.GetPermissions(_item);

			// Roles, hidden permissions and duplicates are left out of the permission list.
			foreach (SecurityPermission sp in _allPermissions)
				if (!(sp is SecurityRole) && !_permissionToLvi.ContainsKey(sp) && _securityVisualManager.IsPermissionVisible(_item, sp))
					AddPermission(sp);

			CalculateUnModifiedBaseMask();

			// With no list the user list is never filled and the store events are not subscribed.
			if (_acl == null)
				return;

			foreach (AccessControlListEntry entry in _acl)
				if (_securityVisualManager.IsEntityDisplayedInAccessControlForm(entry.Entity) && !_userToLvi.ContainsKey(entry.Entity))
					AddSecurityEntity(entry.Entity, false/*no selection*/,false,false,false);

			listViewUsers.AllItems = _allUsers;
			ClearSelection();

			// Subscribed on every fill; ClearForm unsubscribes first, so refilling never adds a
			// handler twice.
			_sec.ItemEntitiesModified += OnItemEntitiesModified;
			_sec.AccessControlListEntryAdded += OnAccessControlListEntryAdded;
			_sec.AccessControlListEntryRemoved += OnAccessControlListEntryRemoved;

			_initializing = false;
		}

		/// <summary>
		/// Gets the access control list.
		/// </summary>
		/// <returns><see cref="AccessControlList"/> of the item.</returns>
		protected AccessControlList GetAcl()
		{
			if (_item == null)
				throw new DEUnexpectedException("_item");

			AccessControlList acl = _sec.GetReadOnlyPermissions(_item);
			_inherit = acl != null && acl.InheritFromParent;

			return acl;
		}

		/// <summary>
		/// Adds a new security entity (user or group) to the section of permissions defined for a particular
		/// securable object.
		/// </summary>
		/// <param name="entity">SecurityEntity User/group to modify its permissions.</param>
		/// <param name="select">Selects the entity or not.</param>
		protected void AddSecurityEntity(SecurityEntity entity, bool select)
		{
			AddSecurityEntity(entity, select, false, false, true);
		}

		/// <summary>
		/// Adds a new security entity (user or group) to the section of permissions defined for a particular
		/// securable object.
		/// </summary>
		/// <param name="entity">SecurityEntity User/group to modify its permissions.</param>
		/// <param name="select">Selects the entity or not.</param>
		/// <param name="isNewEntity">Indicates whether the entity is new or does it exist.</param>
		/// <param name="autoAdded">Indicates whether the entity is auto added (inherited, default, required).</param>
		/// <param name="updateView">Indicates whether the view should be updated.</param>
		protected void AddSecurityEntity(SecurityEntity entity, bool select, bool isNewEntity, bool autoAdded, bool updateView)
		{
			// Only an entity picked by the user is checked against existing rights; entries
			// reported by the security events are shown as they are.
			if (isNewEntity && !autoAdded)
			{
				SecurityEntity checkEntity = _sec.GetItemSecurityEntity(_item, entity);
				// Not found on this item or its parents: an earlier removal in this session is
				// cancelled, otherwise an empty Add is recorded.
				if (checkEntity == null) //the user or group doesn't exist in the current item and in parents paths 
				{
					AceOptions entityAceOptions;
					//check if the user was deleted in the current session
					if (_modifiedEntities.TryGetValue(entity, out entityAceOptions))
					{
						//if 'yes', then drop the deletion; if the user was already added, do nothing
						if (((AceManageOptions)entityAceOptions).ModificationType == ModificationType.Remove)
							_modifiedEntities.Remove(entity);
						else
							return;
					}
					//add this user to the added modified list
					_modifiedEntities[entity] = new AceManageOptions(entity, new ulong[]{0}, new ulong[]{0}, ModificationType.Add);
				}
				else 
				{
					// Already has an entry here, so nothing new is recorded; only a pending
					// removal is dropped.
					if (_sec.HasACLEntry(_item, checkEntity)) //the user or group doesn't exist in the current item but exist in parent path  
					{
						AceOptions entityAceOptions;
						//check if the user or group was deleted in the current session
						if (_modifiedEntities.TryGetValue(entity, out entityAceOptions))
						{
							//if 'yes', then remove the user or group from the deleted list and do nothing because there is already this user or group in current permissions and he/she is visible in the list
							if (((AceManageOptions)entityAceOptions).ModificationType == ModificationType.Remove)
								_modifiedEntities.Remove(entity);
							else
								return;//the user or group was added in the current session, but ignore this and don't do anything because _modifiedEntities will store changes for this user or group from inherit checkEntity or from starting point
						}
						else
							return;
					}
					else //the user or group exist in the current item and in parents paths 
					{
						AceOptions entityAceOptions;
						//check if the user was deleted in the current session
						if (_modifiedEntities.TryGetValue(entity, out entityAceOptions))
						{
							//if 'yes', then drop the deletion; if the user was already added, do nothing
							if (((AceManageOptions)entityAceOptions).ModificationType == ModificationType.Remove)
								_modifiedEntities.Remove(entity);
							else
								return;
						}
						//add this user to the added modified list
						_modifiedEntities[checkEntity] = new AceManageOptions(checkEntity, new ulong[] { 0 }, new ulong[] { 0 }, ModificationType.Add);
					}
					// From here on the found entity is shown, so the list and the change
					// dictionary use the same key.
					entity = checkEntity;
				}
			}


			string text = entity.Name;
			if (string.IsNullOrEmpty(text))
				text = entity.DisplayName;

			_allUsers.Add(entity);

			if (updateView)
				listViewUsers.AllItems = _allUsers;
	
			ListViewItem lvi = new ListViewItem(
				new string[] { text, entity is Group ? ((Group)entity).Description : string.Empty },
				_securityVisualManager.GetImageListIconIndex(entity));

			// A duplicate entity throws here, which is why callers check the list before adding.
			_userToLvi.Add(entity, lvi);

			if (select)
				SelectUser(entity);
		}

		/// <summary>
		/// This method do not modifies a security entity. It updates the name and description of the security entity in
		/// case the displaying entities do not update themselves automatically (we might not have an auto-update).
		/// </summary>
		/// <param name="entity">Security entity to update the name and the description to display if it is changed.</param>
		/// <param name="select">Selects the entity or not.</param>
		protected void ModifySecurityEntity(SecurityEntity entity, bool select)
		{
			ListViewItem lvi = _userToLvi[entity];

			if (lvi.SubItems[0].Text != entity.Name)
				lvi.SubItems[0].Text = entity.Name;

			if ((entity is Group) && (lvi.SubItems[1].Text != ((Group)entity).Description))
				lvi.SubItems[1].Text = ((Group)entity).Description;

			if (select)
				SelectUser(entity);
		}

		/// <summary>
		/// Removes the state of the security entity.
		/// </summary>
		/// <param name="entity"><see cref="SecurityEntity"/> for removal.</param>
		protected void RemoveSecurityEntity(SecurityEntity entity)
		{
			RemoveSecurityEntity(entity, false);
		}

		/// <summary>
		/// Removes the state of the security entity.
		/// </summary>
		/// <param name="entity"><see cref="SecurityEntity"/> for removal.</param>
		/// <param name="autoRemoved"><b>False</b> - if the security entity was removed by a user; <b>true</b> - 
		/// if the security entity was removed automatically (inherited, default, required).</param>
		protected void RemoveSecurityEntity(SecurityEntity entity, bool autoRemoved)
		{
			// The last selection is dropped so a later save does not write the removed entity's
			// boxes back.
			_lastSelectedEntity = null;

			_allUsers.Remove(entity);
			listViewUsers.AllItems = _allUsers;

			_userToLvi.Remove(entity);

			// Changes pushed from the security events undo any pending change for the entity, as
			// the store already holds the result.
			if (autoRemoved)
			{
				//if we add and then remove the entity, we don't need to add and after that remove it from the list of the modified entities
				if (_modifiedEntities.ContainsKey(entity))
					_modifiedEntities.Remove(entity);
				return;
			}
			else
			{
				AceOptions aceOptions;
				if (_modifiedEntities.TryGetValue(entity, out aceOptions))
				{
					AceManageOptions aceManageOptions = (AceManageOptions)aceOptions;
					// Removing an entity added in this session just drops the Add; an Update turns
					// into a Remove so the earlier edits are discarded.
					if (aceManageOptions.ModificationType == ModificationType.Add)
						_modifiedEntities.Remove(entity);
					else if (aceManageOptions.ModificationType == ModificationType.Update)
						aceManageOptions.ModificationType = ModificationType.Remove;
				}
				else
				{
					// An entity with no pending change gets a Remove with empty masks.
					aceOptions = new AceManageOptions(entity, new ulong[] { 0 }, new ulong[] { 0 }, ModificationType.Remove);
					_modifiedEntities[entity] = aceOptions;
				}
			}


			RefreshButtons();
		}

		/// <summary>
		/// Adds a permission.
		/// </summary>
		/// <param name="permission">The <see cref="SecurityPermission"/> to add.</param>
		protected void AddPermission(SecurityPermission permission)
		{
			ListViewItem lvi = new ListViewItem(permission.DisplayName);

			CheckBox allowCheckBox = new CheckBox() { Width = 15, Height = 15 };
			allowCheckBox.FlatStyle = FlatStyle.System;
			allowCheckBox.CheckAlign = ContentAlignment.MiddleCenter;

			CheckBox denyCheckBox = new CheckBox() { Width = 15, Height = 15 };
			denyCheckBox.FlatStyle = FlatStyle.System;
			denyCheckBox.CheckAlign = ContentAlignment.MiddleCenter;

			listViewPermissions.Items.Add(lvi);
			listViewPermissions.AddEmbeddedControl(allowCheckBox, AllowColumnIndex, lvi.Index, DockStyle.None);
			listViewPermissions.AddEmbeddedControl(denyCheckBox, DenyColumnIndex, lvi.Index, DockStyle.None);

			_permissionToLvi.Add(permission, lvi);
			_lviToPermission.Add(lvi, permission);

			//Disable the Deny checkbox if deny permissions are not supported or the user doesn't have the update security
			denyCheckBox.Enabled = _securityVisualManager.HasDenyPermissionOption() && _item.InfoStore.CanUpdateSecurity;
			allowCheckBox.Enabled = _item.InfoStore.CanUpdateSecurity;

			allowCheckBox.CheckedChanged += checkBoxAllow_CheckedChanged;
			denyCheckBox.CheckedChanged += checkBoxDeny_CheckedChanged;
		}

		/// <summary>
		/// Sets the selected state of the list view item associated with the specified security entity.
		/// </summary>
		/// <param name="entity">The <see cref="SecurityEntity"/>.</param>
		protected void SelectUser(SecurityEntity entity)
		{
			listViewUsers.Focus();

			ListViewItem lvi = _userToLvi[entity];

			lvi.Selected = true;
			listViewUsers.EnsureVisible(lvi.Index);
		}
		#endregion Access Control
		#region Controls Event Handler

		private void checkBoxAllow_CheckedChanged(object sender, EventArgs e)
		{
			// The flag suppresses handling while boxes are filled in code, so loading a user's
			// rights does not count as an edit.
			if (_initializing)
				return;

			if (!_lastSelectedEntityModified)
				_lastSelectedEntityModified = true;

			CheckBox cb = (CheckBox)sender;
			ListViewItem clickedLvi = listViewPermissions.GetListViewItemByEmbeddedControl(cb);
			SecurityPermission clickedPermission;
			_lviToPermission.TryGetValue(clickedLvi, out clickedPermission);

			if (cb.Checked)
			{
				//when allow is checked we need to check its dependencies as well
				//for performance reason we start from a permission arg and look for dependents checkboxes
				//alternatively we could look in every permission's dependencies and see if this is amongst them
				//(because we cannot have reverse indexing, but it would get n2 times slower)

				//update all permissions that are implied by this given permission
				foreach (SecurityPermission sp in _permissionToLvi.Keys)
				{
					if (sp == clickedPermission)
						continue; //no need to clear something that we have just set

					System.Windows.Forms.ListViewItem checkedItem;
					// A permission counts as implied when it is listed as a dependency or when all
					// of its bits in word 0 are set in the clicked permission. Example: clicked
					// 0b0111 implies 0b0011 but not 0b1000.
					if (((clickedPermission.Dependencies != null && clickedPermission.Dependencies.Contains(sp)) || ((clickedPermission.Value[0] & sp.Value[0]) == sp.Value[0]))
						&& this._permissionToLvi.TryGetValue(sp, out checkedItem))
					{
						CheckBox allowCheckbox = (CheckBox)this.listViewPermissions.GetEmbeddedControl(AllowColumnIndex, checkedItem.Index);
						// The handler is detached while the box is set so the change does not run
						// this method again for the implied permission.
						allowCheckbox.CheckedChanged -= checkBoxAllow_CheckedChanged;
						allowCheckbox.Checked = cb.Checked;
						allowCheckbox.CheckedChanged += checkBoxAllow_CheckedChanged;
					}
				}
			}
			else
			{
				//clear all dependents permissions
				foreach (KeyValuePair<SecurityPermission, ListViewItem> kvp in _permissionToLvi)
				{
					SecurityPermission dependingPermission = kvp.Key;

					if (!_securityVisualManager.IsPermissionVisible(_item, dependingPermission))
						continue;

					if (dependingPermission.Dependencies == null)
						continue;

					if (dependingPermission.Dependencies.Contains(clickedPermission))
					{
						ListViewItem lvi = kvp.Value;
						CheckBox allowCheckbox = (CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index);
						allowCheckbox.CheckedChanged -= checkBoxAllow_CheckedChanged;
						allowCheckbox.Checked = cb.Checked;
						allowCheckbox.CheckedChanged += checkBoxAllow_CheckedChanged;
					}
				}
			}
		}

		private void checkBoxDeny_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			if (!_lastSelectedEntityModified)
				_lastSelectedEntityModified = true;
		}

		private void listViewUsers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_initializing)
				return;

			if (listViewUsers.SelectedIndices.Count == 0)
				return;

			// The previous user's checkbox state must be saved before the boxes are refilled for
			// the newly selected one.
			UpdateLastSelectedUser();
			SecurityEntity security = (SecurityEntity)listViewUsers.Items[listViewUsers.SelectedIndices[0]].Tag;
			_lastSelectedEntity = security;
			// The modified flag is reset per user so the next save compares only edits made while
			// this user was selected.
			_lastSelectedEntityModified = false;
			labelUser.Text = string.Format("&Permissions for {0}:", _lastSelectedEntity.DisplayName);
			toolTip.SetToolTip(this.labelUser, _lastSelectedEntity.DisplayName);
			UpdatePermissionControl(_lastSelectedEntity);
			RefreshButtons();
		}
		#endregion Controls Event Handler
        #region Private Methods
            #region Permission
                #region Class Helpers

		/// <summary>
		/// Computes the unmodified part of the permissions vector
		/// and stores it in unmodifiedPermissionsMask member.
		/// </summary>
		protected void CalculateUnModifiedBaseMask()
		{
			//this method have to be used while initializing
			if (!_initializing)
				throw new DEUnexpectedException("not initializing");

			SecurityPermission samplePermission;
			// Item 0 is read only to learn how many words a permission value has; with no visible
			// permissions this lookup fails before the mask is built.
			if (!_lviToPermission.TryGetValue(this.listViewPermissions.Items[0], out samplePermission))
				throw new NullReferenceException("samplePermission");

			_unmodifiedPermissionsMask = new ulong[samplePermission.Value.Length];

			// Starting from all ones means every bit is treated as unmodified until a visible
			// permission claims it.
			for (int i = 0; i < _unmodifiedPermissionsMask.Length; i++)
				_unmodifiedPermissionsMask[i] = ulong.MaxValue;

			// Only word 0 of each permission value is cleared, so every word past the first stays
			// all ones and is carried over unchanged from the stored masks.
			foreach (KeyValuePair<SecurityPermission, ListViewItem> kvp in _permissionToLvi)
			{
				//we need permissions here only, but list
				//kvp.Value (representing CheckBoxes) isn't used here
				//if in any way it will be used,
				//only value 0 of lviToPermission should be taken
				SecurityPermission sp = kvp.Key;

				//clear the changeable bits from unmodifiedPermissionsMask
				//bits correspondings to other entries except
				//the chagable are checked from allowMask and denyMask
				_unmodifiedPermissionsMask[0] &= ~sp.Value[0];
			}
		}

		/// <summary>
		/// Updates AclEntry of the last selected user from
		/// screen to allow and deny masks.
		/// </summary>
		protected void UpdateLastSelectedUser()
		{
			if (_lastSelectedEntity == null || !_lastSelectedEntityModified)
				return;

			AceOptions aceOptions;
			ulong[] allowMask;
			ulong[] denyMask;

			// Masks are copied from the list entry so that editing them for the pending change
			// leaves the read-only list itself untouched.
			if (!_modifiedEntities.TryGetValue(_lastSelectedEntity, out aceOptions))
			{
				IEnumerable<AccessControlListEntry> entries = _acl[_lastSelectedEntity];
				AccessControlListEntry aclEntry = entries != null ? entries.FirstOrDefault() : null;
				if (aclEntry == null)
					throw new NullReferenceException("entry");

				allowMask = GetCopyOfMask(aclEntry.AllowMask);
				denyMask = GetCopyOfMask(aclEntry.DenyMask);
				aceOptions = new AceManageOptions(_lastSelectedEntity, allowMask, denyMask, ModificationType.Update);
			}
			else
			{
				allowMask = aceOptions.AllowMask;
				denyMask = aceOptions.DenyMask;
			}
			
			ulong[] newAllow = new ulong[allowMask.Length];
			ulong[] newDeny = new ulong[denyMask.Length];

			foreach (KeyValuePair<SecurityPermission, ListViewItem> kvp in _permissionToLvi)
			{
				SecurityPermission sp = kvp.Key;
				ListViewItem lvi = kvp.Value;

				bool allowed = ((CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index)).Checked;
				bool denied = ((CheckBox)listViewPermissions.GetEmbeddedControl(DenyColumnIndex, lvi.Index)).Checked;

				if (allowed)
					newAllow[0] |= sp.Value[0];

				if (denied)
					newDeny[0] |= sp.Value[0];
			}

			// Bits that no visible permission controls are kept from the stored mask; only the
			// visible ones come from the checkboxes. Example: stored allow 0b1011, visible bits
			// 0b0011, all boxes unchecked gives (~0b0011 & 0b1011) | 0 = 0b1000.
			newAllow[0] = (_unmodifiedPermissionsMask[0] & allowMask[0]) | newAllow[0];
			newDeny[0] = (_unmodifiedPermissionsMask[0] & denyMask[0]) | newDeny[0];
			
			// Changes are recorded only when a mask really differs, so selecting a user and
			// leaving the boxes as they were adds nothing to the modified list.
			if (newAllow[0] != allowMask[0] || newDeny[0] != denyMask[0])
			{
				aceOptions.AllowMask[0] = newAllow[0];
				aceOptions.DenyMask[0] = newDeny[0];
				if (!_modifiedEntities.ContainsKey(_lastSelectedEntity))
					_modifiedEntities[_lastSelectedEntity] = aceOptions;
			}
		}

		private static ulong[] GetCopyOfMask(ulong[] mask)
		{
			ulong[] newMask = new ulong[mask.Length];
			for (int i = 0; i < mask.Length; i++)
				newMask[i] = mask[i];

			return newMask;
		}
		#endregion Class Helpers
                #region Helpers

		private void UpdatePermissionsEnable(SecurityEntity entity)
		{
			bool canChange = _sec.CanModifyEntityPermissions(entity);

			foreach (var pair in _permissionToLvi)
			{
				var item = pair.Value;

				CheckBox allowCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, item.Index);
				CheckBox denyCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(DenyColumnIndex, item.Index);
				// While inheriting, every box is disabled whatever rights the current user has.
				if (_inherit)
				{
					allowCheckBox.Enabled = false;
					denyCheckBox.Enabled = false;
					continue;
				}

				if (allowCheckBox.Enabled != canChange)
					allowCheckBox.Enabled = canChange && !_inherit;

				if (denyCheckBox.Enabled != (canChange && _sec.SupportsDeny))
					denyCheckBox.Enabled = canChange && _sec.SupportsDeny;
			}
		}

		/// <summary>
		/// Updates the permission control if a security entity is chosen.
		/// </summary>
		/// <param name="user"><see cref="SecurityEntity"/> that is chosen.</param>
		protected void UpdatePermissionControl(SecurityEntity user)
		{
			// The flag stays set across the whole refill so the checkbox handlers ignore the
			// programmatic changes; it has to be cleared at the end or later clicks go unrecorded.
			_initializing = true;

			// When the cached list has no entry for this user it is read again, for example after
			// an entry was added through a command.
			if (Enumerable.Count(_acl[user]) == 0)
				_acl = GetAcl();

			ClearAllPermissionsValues();

			UpdatePermissionsEnable(user);

			// Pending changes take priority over the stored list entry, so switching away from and
			// back to a user shows the edited rights.
			if (!_modifiedEntities.ContainsKey(user))
			{
				AccessControlListEntry aclEntry = _acl[user].First();

				foreach (SecurityPermission sp in aclEntry.GetAllowedPermissions(_allPermissions))
				{
					ListViewItem lvi;
					if (_permissionToLvi.TryGetValue(sp, out lvi))
						((CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index)).Checked = true;
				}

				foreach (SecurityPermission sp in aclEntry.GetDeniedPermissions(_allPermissions))
				{
					ListViewItem lvi;
					if (_permissionToLvi.TryGetValue(sp, out lvi))
						((CheckBox)listViewPermissions.GetEmbeddedControl(DenyColumnIndex, lvi.Index)).Checked = true;
				}
			}
			else
			{
				AceOptions aceOptions;
				if (_modifiedEntities.TryGetValue(user, out aceOptions))
				{
					foreach (SecurityPermission sp in _allPermissions.GetPermissionsByMask(aceOptions.AllowMask))
					{
						ListViewItem lvi;
						if (_permissionToLvi.TryGetValue(sp, out lvi))
							((CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index)).Checked = true;
					}

					foreach (SecurityPermission sp in _allPermissions.GetPermissionsByMask(aceOptions.DenyMask))
					{
						ListViewItem lvi;
						if (_permissionToLvi.TryGetValue(sp, out lvi))
							((CheckBox)listViewPermissions.GetEmbeddedControl(DenyColumnIndex, lvi.Index)).Checked = true;
					}
				}
			}

			_initializing = false;
		}
		#endregion Helpers
                #region Clear Mehtods

		/// <summary>
		/// Clears the selection of the list of the security entities.
		/// </summary>
		private void ClearSelection()
		{
			listViewUsers.SelectedItemsClear();

			UpdateLastSelectedUser();
			_lastSelectedEntity = null;
			ClearAllPermissionsValues();
			labelUser.Text = "&Permissions:";

			RefreshButtons();
		}

		/// <summary>
		/// Clears all permissions value. The all permissions value is the list of 
		/// all the security entities, which haven't been modified.
		/// </summary>
		protected void ClearAllPermissionsValues()
		{
			foreach (KeyValuePair<SecurityPermission, ListViewItem> kvp in _permissionToLvi)
			{
				ListViewItem lvi = kvp.Value;
				CheckBox allowCheckbox = (CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index);
				CheckBox denyCheckbox = (CheckBox)listViewPermissions.GetEmbeddedControl(DenyColumnIndex, lvi.Index);

				if (allowCheckbox.Checked)
					allowCheckbox.Checked = false;

				if (denyCheckbox.Checked)
					denyCheckbox.Checked = false;
			}
		}

		private void ClearForm()
		{
			listViewPermissions.Items.Clear();
			listViewPermissions.ClearEmbeddedControls();

			_allUsers.Clear();
			listViewUsers.AllItems = _allUsers;
			_userToLvi.Clear();

			_lviToPermission.Clear();
			_permissionToLvi.Clear();

			_modifiedEntities.Clear();

			_lastSelectedEntity = null;
			_lastSelectedEntityModified = false;

			_inherit = false;

			_buttonAddCommandType = null;
			_buttonRemoveCommandType = null;
			_buttonUpdateCommandType = null;

			_buttonAddCommand = null;
			_buttonRemoveCommand = null;
			_buttonUpdateCommand = null;
			_buttonManageCommand = null;

			_sec.ItemEntitiesModified -= OnItemEntitiesModified;
			_sec.AccessControlListEntryAdded -= OnAccessControlListEntryAdded;
			_sec.AccessControlListEntryRemoved -= OnAccessControlListEntryRemoved;
		}
		#endregion Clear Mehtods
                #region Event Handler
		private void AccessControlForm_Closing(object sender, CancelEventArgs e)
		{
			// The rights of the selected user are saved on close, since they are otherwise saved
			// only when the selection changes.
			UpdateLastSelectedUser();

			// Handlers are detached here as well as in ClearForm so a closed form no longer
			// receives store events.
			_sec.ItemEntitiesModified -= OnItemEntitiesModified;
			_sec.AccessControlListEntryAdded -= OnAccessControlListEntryAdded;
			_sec.AccessControlListEntryRemoved -= OnAccessControlListEntryRemoved;
		}
		#endregion Event Handler
                #region Visual

		/// <summary>
		/// Refreshes the state of the commands for updating, adding, removing entities
		/// and manage security entities that are related to the corresponding buttons.
		/// </summary>
		private void RefreshButtons()
		{
			// Remove and update commands are built again for the selected entity each time, since
			// each is tied to one entity.
			SecurityEntity security = listViewUsers.SelectedIndices.Count > 0 ? (SecurityEntity)listViewUsers.Items[listViewUsers.SelectedIndices[0]].Tag : null;
			if (security != null)
			{
				if (_buttonRemoveCommandType != null)
					_buttonRemoveCommand = (InfoItemCommand)Activator.CreateInstance(_buttonRemoveCommandType, _item, security);

				if (_buttonUpdateCommandType != null)
					_buttonUpdateCommand = (InfoItemCommand)Activator.CreateInstance(_buttonUpdateCommandType, _item, security);
			}
			bool canManageSecurityEntityPermissions = security != null ? _sec.CanModifyEntityPermissions(security) : false;

			// Add, remove, update and manage are all disabled while permissions are inherited.
			buttonAddEntity.Enabled = _item.InfoStore.CanUpdateSecurity && !_inherit && ((_buttonAddCommand != null && _buttonAddCommand.Enabled) || _securityVisualManager.EnableAclVisualModifications(_item));
			buttonRemoveEntity.Enabled = _item.InfoStore.CanUpdateSecurity && !_inherit && canManageSecurityEntityPermissions && ((_buttonRemoveCommand != null && _buttonRemoveCommand.Enabled) || _securityVisualManager.EnableAclVisualModifications(_item));
			buttonUpdateEntity.Enabled = _item.InfoStore.CanUpdateSecurity && _buttonUpdateCommand != null && _buttonUpdateCommand.Enabled && !_inherit;
			buttonManageSecurityEntities.Enabled = _buttonManageCommand != null && _buttonManageCommand.Enabled && !_inherit;

			checkBoxInherit.Checked = _inherit;
			checkBoxInherit.Enabled = _sec.CanChangeInheritance(_item);

		}

		/// <summary>
		/// Handles the event of the click on the button that takes to call a function for adding new entries.
		/// </summary>
		/// <param name="sender">The Button.</param>
		/// <param name="e">Event args.</param>
		private void buttonAddEntity_Click(object sender, EventArgs e)
		{
			if (_buttonAddCommand != null)
			{
				if (!_buttonAddCommand.Enabled)
					throw new DEUnexpectedException();

				_buttonAddCommand.Execute();

				//handled with event originally fired from _sec itself
				//since for now it seems to be the only change possible
			}
			else
			{
				// Without a configured add command, the picked entities are only recorded as
				// pending additions and the view is refreshed once after the loop.
				StartAddAclEntryCommand command = new StartAddAclEntryCommand(_manager, _item);
				command.Execute();
				if (command.SelectedEntities == null)
					return;

				foreach (SecurityEntity entity in command.SelectedEntities)
					AddSecurityEntity(entity, false, true, false, false);

				listViewUsers.AllItems = _allUsers;

				ClearSelection();
			}
		}

		/// <summary>
		/// Handles the event of the click on the button, that takes to call a function for editing entries.
		/// </summary>
		/// <param name="sender">The Button.</param>
		/// <param name="e">Event args.</param>
		private void buttonUpdateEntity_Click(object sender, EventArgs e)
		{
			if (_buttonUpdateCommand == null)
				throw new DEUnexpectedException();

			_buttonUpdateCommand.Execute();
		}

		/// <summary>
		/// Handles the event of the click on the button, that takes to call a function for removing entries.
		/// </summary>
		/// <param name="sender">The Button.</param>
		/// <param name="e">Event args.</param>
		private void buttonRemoveEntity_Click(object sender, EventArgs e)
		{
			if (_buttonRemoveCommand != null)
			{
				if (!_buttonRemoveCommand.Enabled)
					throw new DEUnexpectedException();

				_buttonRemoveCommand.Execute();

				//it is also handled in the _sec event
			}
			else
			{
				// The fallback removal acts on the last selected entity, which the selection
				// handler keeps in step with the list.
				RemoveSecurityEntity(_lastSelectedEntity);
				ClearSelection();
			}
		}

		/// <summary>
		/// Handles the event of the click on the button that takes to call a function for managing security entities.
		/// </summary>
		/// <param name="sender">The Button.</param>
		/// <param name="e">Event args.</param>
		private void buttonManageSecurityEntities_Click(object sender, EventArgs e)
		{
			if (_buttonManageCommand == null)
				throw new DEUnexpectedException();

			_buttonManageCommand.Execute();
		}

		private void checkBoxInherit_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing || _inheritReverseCheck)
				return;

			if (checkBoxInherit.Checked)
			{
				if (MessageBoxManager.Instance.Show(this, "ACL.InheritPermissions") == DialogResult.Yes)
				{
					// The form is cleared before the inheritance command runs and filled again
					// after it, so the lists show the item's new list; pending changes are
					// discarded.
					ClearForm();

					CreateSecurityInheritanceCommand command = new CreateSecurityInheritanceCommand(_item);
					command.Execute();

					Fill();
				}
				else
				{
					// The reverse flag stops this handler from prompting again while the refused
					// change is undone.
					_inheritReverseCheck = true;
					checkBoxInherit.Checked = !checkBoxInherit.Checked;
					_inheritReverseCheck = false;
				}
			}
			else
			{
				if (MessageBoxManager.Instance.Show(this, "ACL.BreakInheritance") == DialogResult.Yes)
				{
					ClearForm();

					BreakSecurityInheritanceCommand command = new BreakSecurityInheritanceCommand(_item);
					command.Execute();

					Fill();
				}
				else
				{
					_inheritReverseCheck = true;
					checkBoxInherit.Checked = !checkBoxInherit.Checked;
					_inheritReverseCheck = false;
				}
			}
		}

		private void OnAccessControlListEntryAdded(object sender, AccessControlListEntryEventArgs e)
		{
			// Events for other items are ignored, since the store raises them for every item.
			if (e.AclEntry.Parent.Owner != _item)
				return;

			SecurityEntity entity = e.AclEntry.Entity;
			// An added entry must not already be shown and a removed one must be shown; anything
			// else means the form and the store disagree.
			if (_userToLvi.ContainsKey(entity))
				throw new DEUnexpectedException("entity");

			AddSecurityEntity(entity, false, true, true, true);
		}

		private void OnAccessControlListEntryRemoved(object sender, AccessControlListEntryEventArgs e)
		{
			if (e.Acl.Owner != _item)
				return;

			SecurityEntity entity = e.AclEntry.Entity;
			if (!_userToLvi.ContainsKey(entity))
				throw new DEUnexpectedException("entity");

			RemoveSecurityEntity(entity, true);
		}

		private void OnItemEntitiesModified(object sender, ItemSecurityEntityEventArgs e)
		{
			if (e.Item != _item)
				return;

			if (e.Entities.Count == 0)
				return;

			SecurityEntity entity = e.Entities[0];
			if (!_userToLvi.ContainsKey(entity))
				return;

			ModifySecurityEntity(entity, false);
		}
		#endregion Visual
            #endregion Permission
        #endregion Private Methods
        #region Public Properties

		/// <summary>
		/// Dictionary of modified entities (where key is an instance of SecurityEntity
		/// and value is an instance of AceOptions).
		/// </summary>
		public Dictionary<SecurityEntity, AceOptions> ModifiedEntitiesAcls
		{
			get { return _modifiedEntities; }
		}
		#endregion Public Properties
        #region List View Helpers

		private ListViewItem CreateListViewItem(object o)
		{
			if (!(o is SecurityEntity))
				throw new DEUnexpectedException("SecurityEntity");

			SecurityEntity entity = (SecurityEntity)o;

			ListViewItem lvi = new ListViewItem(new string[]{
				entity.ToString(),
				entity is Group ? ((Group)entity).Description : string.Empty},
				_securityVisualManager.GetImageListIconIndex(entity));
			lvi.Tag = entity;
			// The virtual list makes items on demand, so the map is replaced with the item
			// actually shown; its tag is what the selection handlers read.
			_userToLvi[entity] = lvi;

			return lvi;
		}

		private void textBoxFindName_TextChanged(object sender, EventArgs e)
		{
			listViewUsers.FilterText = textBoxFindName.Text;
		}

		private void labelUser_TextChanged(object sender, EventArgs e)
		{
			using (Graphics graphics = labelUser.CreateGraphics())
			{
				SizeF size = graphics.MeasureString(
					labelUser.Text.Replace("&", ""),
					labelUser.Font,
					labelUser.Width);

				// Nothing changes when the measured height already fits, which also ends the
				// repeat caused by setting the text below.
				if (labelUser.Height == (int)size.Height)
					return;

				int minDistanceFromTop = buttonAddEntity.Top + buttonAddEntity.Height + 3;
				int minDistanceFromBottom = this.listViewPermissions.Top - 3;
				// The label grows upward from just above the permission list while it stays below
				// the entity buttons.
				if (minDistanceFromBottom - (int)size.Height > minDistanceFromTop)
				{
					labelUser.Height = (int)size.Height;
					labelUser.Top = minDistanceFromBottom - labelUser.Height;
				}
				else
				{
					labelUser.Top = minDistanceFromTop;
					labelUser.Height = minDistanceFromBottom - minDistanceFromTop;
					string name = labelUser.Text.Replace("&", "");
					while (true)
					{
						if (minDistanceFromBottom - (int)size.Height >= minDistanceFromTop)
							break;

						name = labelUser.Text.Substring(0, name.Length - 1);
						size = graphics.MeasureString(name, labelUser.Font, labelUser.Width);
					}
					// The last four characters are replaced by an ellipsis and colon; setting the
					// text raises this handler again.
					labelUser.Text = name.Substring(0, name.Length - 4) + "...:";
				}
			}
		}
		#endregion List View Helpers
	}
}
