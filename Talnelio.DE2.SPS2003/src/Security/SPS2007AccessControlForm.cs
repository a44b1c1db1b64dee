/*
 * Runs a modal dialog that shows which users and groups hold which roles on one item, and collects
 * the user's edits in a pending-change map. Fill loads the item's ACL and builds one permission
 * row per role, each with embedded Allow and Deny check boxes. It lists the displayed entities in
 * a virtual filtered list and subscribes to ACL change events from the security service. Selecting
 * a user first commits the previous user's Allow boxes through UpdateLastSelectedUser, then
 * reloads the boxes with _initializing set so that programmatic checks don't count as edits. Add
 * and remove run commands from the security visual manager or fall back to marking entities Added
 * or Removed. On OK, the closing handler rejects entries left with no role or only Limited Access,
 * and the map is exposed through ModifiedEntitiesAcls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003.Security {
    /// <summary>
    /// Summary description for AccessControlForm.
    /// </summary>
    /// 
    public class SPS2007AccessControlForm : Form {
        /// <summary>
        /// Virtual-mode list that builds its rows on demand through CreateListViewItem and shows
        /// only entities matching FilterText; its AllItems is reassigned from _allUsers after adds
        /// and removes so the view picks up the change.
        /// </summary>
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
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// whatever UI to manage security
        /// </summary>
        private readonly InfoStoreSecurity _sec;
        /// <summary>
        /// Created once in the constructor from _sec and disposed in Dispose; it supplies entity
        /// icons, the dialog button definitions, the inheritance text, and the rules for which
        /// entities are shown and whether deny or visual ACL edits are allowed.
        /// </summary>
        private InfoStoreSecurityVisualManager _securityVisualManager;
        /// <summary>
        /// manager of the info store
        /// </summary>
        private InfoStoreVisualManager _manager;
        /// <summary>
        /// acl of the selected item
        /// </summary>
        private AccessControlList _acl;
        /// <summary>
        /// item whose acl is handled
        /// </summary>
        private readonly InfoItem _item;
        /// <summary>
        /// all roles of the item
        /// </summary>
        private List<SecurityRole> _allRoles;
        /// <summary>
        /// last selected entity
        /// </summary>
        private SecurityEntity _lastSelectedEntity;
        /// <summary>
        /// is the last selected entity was modified
        /// </summary>
        private bool _lastSelectedEntityModified;
        /// <summary>
        /// flag whether we are initializing the from
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// list of the users in the ui
        /// </summary>
        private readonly SecurityEntityCollection _allUsers = new SecurityEntityCollection();
        /// <summary>
        /// map of users to the u3 list view items
        /// </summary>
        private readonly Dictionary<SecurityEntity, ListViewItem> _userToLvi = new Dictionary<SecurityEntity, ListViewItem>();
        /// <summary>
        /// map of the permissions names to the u3 list view items
        /// </summary>
        private readonly Dictionary<ListViewItem, SecurityPermission> _lviToPermission = new Dictionary<ListViewItem, SecurityPermission>();
        /// <summary>
        /// map of the permissions names to the u3 list view items
        /// </summary>
        private readonly Dictionary<SecurityPermission, ListViewItem> _permissionToLvi = new Dictionary<SecurityPermission, ListViewItem>();
        /// <summary>
        /// map of user names ti the permission mask
        /// </summary>
        private readonly Dictionary<SecurityEntity, AceOptions> _modifiedEntities = new Dictionary<SecurityEntity, AceOptions>();
        /// <summary>
        /// if the permission is inherited from item parent
        /// </summary>
        private bool _inherit;
        /// <summary>
        /// Set only while checkBoxInherit_CheckedChanged flips the box back after the user declines
        /// the prompt, so the handler ignores the change it made itself instead of prompting again.
        /// </summary>
        private bool _inheritReverseCheck;
        /// <summary>
        /// Column positions of the embedded Allow and Deny check boxes in listViewPermissions;
        /// AddRole places the boxes at the literal columns 1 and 2, so these values must stay equal
        /// to those.
        /// </summary>
        const int AllowColumnIndex = 1;
        const int DenyColumnIndex = 2;

        /// <summary>
        /// initial permissions untouched by the user. Used to preserve the rights not presented in
        /// the ui.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        private ulong[] _unmodifiedPermissionsMask;

        /// <summary>
        /// Command types come from the security visual manager in Fill; remove and update commands
        /// are built from them per selection in RefreshButtons with (item, entity) constructor
        /// arguments. A null add or remove command falls back to marking changes in this dialog,
        /// while a null update or manage command keeps its button disabled.
        /// </summary>
        private Type _buttonAddCommandType;
        private Type _buttonRemoveCommandType;
        private Type _buttonUpdateCommandType;
        private InfoItemCommand _buttonAddCommand;
        private InfoItemCommand _buttonRemoveCommand;
        private InfoItemCommand _buttonUpdateCommand;
        private InfoItemCommand _buttonManageCommand;

        /// <summary>
        /// Disposes the two visual managers this form created and the designer components; the
        /// fields are nulled so a second Dispose call skips them.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (_securityVisualManager != null) {
                    _securityVisualManager.Dispose();
                    _securityVisualManager = null;
                }
                if (_manager != null) {
                    _manager.Dispose();
                    _manager = null;
                }
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Talnelio.DE2.BusinessLogic.Security.AccessControlForm));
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
            this.SuspendLayout();
            // 
            // listViewUsers
            // 
            this.listViewUsers.AllFilteredItems = (System.Collections.ICollection)(resources.GetObject("listViewUsers.AllFilteredItems"));
            this.listViewUsers.AllItems = null;
            this.listViewUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
            this.listViewUsers.FilteringDelay = 100;
            this.listViewUsers.FilterText = "";
            this.listViewUsers.HideSelection = false;
            this.listViewUsers.Location = new System.Drawing.Point(8, 56);
            this.listViewUsers.MultiSelect = true;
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
            this.Icon = Branding.WindowsIcon;
            this.MaximizeBox = false;
            this.Name = "AccessControlForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "{0} Permissions";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AccessControlForm_Closing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Validates both arguments and builds the controls. The security visual manager is created
        /// before Fill because Fill, AddRole and CreateListViewItem all use it.
        /// </summary>
        public SPS2007AccessControlForm(InfoStoreSecurity sec, InfoItem item) {
            if (sec == null) {
                throw new ArgumentNullException("sec");
            }
            if (item == null) {
                throw new ArgumentNullException("item");
            }
            InitializeComponent();

            _sec = sec;
            _item = item;

            _securityVisualManager = _sec.CreateVisualManager();

            listViewUsers.SmallImageList = _securityVisualManager.GetSecurityEntityImageList();
            // Must be set before Fill assigns AllItems, since the virtual list asks this delegate
            // for every row it shows.
            listViewUsers.SetCreateListViewItemDelegate(CreateListViewItem);

            Fill();
        }

        #region initialization (fill)
        /// <summary>
        /// Loads everything the dialog shows for _item. It runs from the constructor and again
        /// after ClearForm when inheritance changes, so it expects empty maps and detached events.
        /// _initializing stays set while loading so the check-box and inheritance handlers ignore
        /// the changes made here.
        /// </summary>
        protected void Fill() {
            _initializing = true;

            buttonManageSecurityEntities.Visible = false;

            //get the acl for the item
            _acl = GetAcl();

            //display item name
            Text = string.Format("{0} Permissions", _item.DisplayName);

            // get manage ACL dialog buttons
            ManageAclDlgButtons dlgButtons = _securityVisualManager.GetManageAclDlgBottonCommands(_item);
            // Captions and command types are taken from the visual manager, so the same dialog can
            // drive different add, remove and update flows per item.
            buttonAddEntity.Text = dlgButtons.AddButtonName;
            buttonRemoveEntity.Text = dlgButtons.RemoveButtonName;
            buttonUpdateEntity.Text = dlgButtons.ModifyButtonName;
            _buttonAddCommandType = dlgButtons.AddButtonCommand;
            _buttonRemoveCommandType = dlgButtons.RemoveButtonCommand;
            _buttonUpdateCommandType = dlgButtons.ModifyButtonCommand;

            _manager = _item.InfoStore.CreateVisualManager();
            // StartAddAclEntryCommand is built with the info store manager and a one-item
            // collection; any other add command type must accept (InfoItem, bool) instead, or
            // CreateInstance throws MissingMethodException.
            if (_buttonAddCommandType != null) {
                if (_buttonAddCommandType == typeof(StartAddAclEntryCommand)) {
                    _buttonAddCommand = (InfoItemCommand)Activator.CreateInstance(_buttonAddCommandType, new object[] { _manager, new InfoItemCollection(_item) });
                } else {
                    _buttonAddCommand = (InfoItemCommand)Activator.CreateInstance(_buttonAddCommandType, new object[] { _item, true });
                }
            }

            checkBoxInherit.Text = _securityVisualManager.GetInheritanceMessage(_item);

            // The manage command is always created, but its button was hidden at the start of
            // Fill, so only its Enabled state is tracked in RefreshButtons.
            _buttonManageCommand = (InfoItemCommand)Activator.CreateInstance(typeof(StartManageSecurityEntitiesCommand), new object[] { _manager, _item, true });

            _allRoles = _item.InfoStore.InfoStoreSecurity.GetItemSecurityRoles(_item);
            // One permission row per distinct role; the ContainsKey check skips a role listed
            // twice, which would otherwise make Dictionary.Add in AddRole throw.
            foreach (SecurityRole permission in _allRoles) {
                if (!_permissionToLvi.ContainsKey(permission)) {
                    AddRole(permission);
                }
            }

            if (_acl == null) {
                return;
            }

            // Tracks entities already listed, so several ACL entries for the same entity, for
            // example one per role, give a single row.
            HashSet<SecurityEntity> addedSecurityEntities = new HashSet<SecurityEntity>();
            foreach (AccessControlListEntry entry in _acl) {
                if (_securityVisualManager.IsEntityDisplayedInAccessControlForm(entry.Entity) && !addedSecurityEntities.Contains(entry.Entity)) {
                    // An entity whose name is in DeletedUsers is hidden unless it is also in
                    // DummyUsers.
                    if (!_item.InfoStore.InfoStoreSecurity.DeletedUsers.Contains(entry.Entity.Name) || _item.InfoStore.InfoStoreSecurity.DummyUsers.Contains(entry.Entity.Name)) {
                        // Existing ACL entities are added as not new, so no pending change is
                        // recorded; the view is refreshed once after the loop.
                        AddSecurityEntity(entry.Entity, false, false, false, false);
                        addedSecurityEntities.Add(entry.Entity);
                    }
                }
            }
            listViewUsers.AllItems = _allUsers;
            // ClearSelection runs while _initializing is still set, so its RefreshButtons call can
            // sync checkBoxInherit without triggering the inheritance prompt.
            ClearSelection();

            //begin listening on shell changes
            _sec.ItemEntitiesModified += OnItemEntitiesModified;
            // Handlers are attached only after the initial list is built; ClearForm and the
            // closing handler detach them, so a Fill that follows ClearForm does not subscribe
            // twice.
            _sec.AccessControlListEntryAdded += OnAccessControlListEntryAdded;
            _sec.AccessControlListEntryRemoved += OnAccessControlListEntryRemoved;

            _initializing = false;
        }

        /// <summary>
        /// safely gets acl from _sec
        /// </summary>
        protected AccessControlList GetAcl() {
            // Reads a read-only ACL and refreshes _inherit from it as a side effect;
            // RefreshButtons and UpdatePermissionsEnable rely on that flag to lock editing while
            // the item inherits.
            if (_item == null) {
                throw new DEUnexpectedException("_item");
            }
            var acl = _sec.GetReadOnlyPermissions(_item);

            _inherit = acl.InheritFromParent;
            return acl;
        }

        /// <summary>
        /// add given user to list of users
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="select"></param>
        protected void AddSecurityEntity(SecurityEntity entity, bool select) {
            // Shorthand for an entity already in the ACL: no pending change is recorded and the
            // list view is refreshed at once.
            AddSecurityEntity(entity, select, false, false, true);
        }
        /// <summary>
        /// adds security entity to ui in case it is not present already
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="select"></param>
        /// <param name="isNewEntity"></param>
        /// <param name="autoAdded"></param>
        /// <param name="updateView"></param>
        protected void AddSecurityEntity(SecurityEntity entity, bool select, bool isNewEntity, bool autoAdded, bool updateView) {
            // Only a user-added entity records a pending change, because auto-added ones come from
            // ACL events where the entry already exists. The entity is first resolved to the
            // item's own security entity. Where there is no ACL entry, a pending Removed record is
            // dropped and replaced by an Added record holding just the Limited Access role. Any
            // other pending record ends the call without adding another row.
            if (isNewEntity && !autoAdded) {
                var itemSecurityEntity = _sec.GetItemSecurityEntity(_item, entity);
                if (itemSecurityEntity == null) {
                    AceOptions ace;
                    if (_modifiedEntities.TryGetValue(entity, out ace)) {
                        if (((AceRoleOptions)ace).Modification == ModificationType.Removed) {
                            _modifiedEntities.Remove(entity);
                        } else {
                            return;
                        }
                    }
                    IEnumerable<SecurityRole> limitedAccessRoleCollection = GetLimitedAccessRoleCollection();
                    _modifiedEntities[entity] = new AceRoleOptions(entity, limitedAccessRoleCollection, ModificationType.Added);
                } else {
                    // The entity already has an entry on the item. With no pending record it is
                    // already listed and nothing is done; a pending Removed record is dropped, so
                    // the entity returns to its unchanged state.
                    if (_sec.HasACLEntry(_item, itemSecurityEntity)) {
                        AceOptions ace;
                        if (!_modifiedEntities.TryGetValue(entity, out ace)) {
                            return;
                        } else {
                            if (((AceRoleOptions)ace).Modification == ModificationType.Removed) {
                                _modifiedEntities.Remove(entity);
                            } else {
                                return;
                            }

                        }
                    } else {
                        AceOptions ace;
                        if (_modifiedEntities.TryGetValue(entity, out ace)) {
                            if (((AceRoleOptions)ace).Modification == ModificationType.Removed) {
                                _modifiedEntities.Remove(entity);
                            } else {
                                return;
                            }
                        }
                        IEnumerable<SecurityRole> limitedAccessRoleCollection = GetLimitedAccessRoleCollection();
                        // Stored under the resolved item entity, which also replaces the entity
                        // that is listed below.
                        _modifiedEntities[itemSecurityEntity] = new AceRoleOptions(itemSecurityEntity, limitedAccessRoleCollection, ModificationType.Added);
                    }
                    entity = itemSecurityEntity;
                }
            }

            // Reached for existing entities, auto-added ones and newly Added ones; the early
            // returns above leave already-listed or already-pending entities out.
            _allUsers.Add(entity);

            if (updateView) {
                // Callers adding several entities pass false here and assign AllItems once at the
                // end.
                listViewUsers.AllItems = _allUsers;
            }
            if (select) {
                SelectUser(entity);
            }
        }

        /// <summary>
        /// Returns a one-element list holding the role whose SpsId matches Limited Access. New
        /// Added and Removed records start from it, and the closing check rejects an Added or
        /// Unchanged record left with only this role. Throws when the item's roles don't include
        /// it.
        /// </summary>
        private IEnumerable<SecurityRole> GetLimitedAccessRoleCollection() {
            SecurityRole limitedAccess = null;
            //find limited access role object
            //it will be preselected by default
            foreach (var role in _allRoles) {
                if (role is SPRoleDefinition && ((SPRoleDefinition)role).SpsId == SPS2007PermissionRepository.LimitedAccess.SpsId) {
                    limitedAccess = role;
                    break;
                }
            }
            if (limitedAccess == null) {
                throw new DEUnexpectedException("limitedAccess not found");
            }
            return new List<SecurityRole> { limitedAccess };
        }

        /// <summary>
        /// Refreshes the name and group description of an existing row; the entity must already
        /// have a row in _userToLvi, or the indexer throws KeyNotFoundException.
        /// </summary>
        protected void ModifySecurityEntity(SecurityEntity entity, bool select) {
            ListViewItem lvi = _userToLvi[entity];

            lvi.SubItems[0].Text = entity.Name;
            lvi.SubItems[1].Text = entity is Group ? ((Group)entity).Description : string.Empty;

            //select it
            if (select) {
                SelectUser(entity);
            }
        }

        protected void RemoveSecurityEntity(SecurityEntity entity) {
            RemoveSecurityEntity(entity, false);
        }

        /// <summary>
        /// removes the given security entities from the ui
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="autoRemoved"></param>
        protected void RemoveSecurityEntityList(List<SecurityEntity> entities, bool autoRemoved) {
            // Cleared first so a later UpdateLastSelectedUser cannot write check-box state for a
            // removed entity.
            _lastSelectedEntity = null;
            foreach (var securityEntity in entities) {
                _allUsers.Remove(securityEntity);
                if (autoRemoved) {
                    if (_modifiedEntities.ContainsKey(securityEntity)) {
                        _modifiedEntities.Remove(securityEntity);
                    }
                    return;
                }
                AceOptions ace;
                // An Added record is dropped, since the entity never reached the ACL. An Unchanged
                // record becomes Removed, and an existing Removed record is left as is. With no
                // record, a new Removed record is created with the Limited Access role, so it
                // still has one role and passes the closing check.
                if (_modifiedEntities.TryGetValue(securityEntity, out ace)) {
                    var aceManageOptions = ace as AceRoleOptions;
                    if (aceManageOptions.Modification == ModificationType.Added) {
                        _modifiedEntities.Remove(securityEntity);
                    } else if (aceManageOptions.Modification == ModificationType.Unchanged) {
                        aceManageOptions.Modification = ModificationType.Removed;
                    }
                } else {
                    IEnumerable<SecurityRole> limitedAccessRoleCollection = GetLimitedAccessRoleCollection();
                    ace = new AceRoleOptions(securityEntity, limitedAccessRoleCollection, ModificationType.Removed);
                    _modifiedEntities[securityEntity] = ace;
                }
            }
            // Reassigning AllItems once for the whole batch is what makes the virtual list drop
            // the removed rows.
            listViewUsers.AllItems = _allUsers;
            RefreshButtons();

        }

        /// <summary>
        /// Single-entity removal. With autoRemoved, used for ACL removal events where the entry is
        /// already gone, any pending record for the entity is discarded. Otherwise the pending
        /// record is updated the same way as in RemoveSecurityEntityList.
        /// </summary>
        protected void RemoveSecurityEntity(SecurityEntity entity, bool autoRemoved) {
            _lastSelectedEntity = null;
            _allUsers.Remove(entity);
            listViewUsers.AllItems = _allUsers;
            if (autoRemoved) {
                if (_modifiedEntities.ContainsKey(entity)) {
                    _modifiedEntities.Remove(entity);
                }
                return;
            }
            AceOptions ace;
            if (_modifiedEntities.TryGetValue(entity, out ace)) {
                var aceManageOptions = ace as AceRoleOptions;
                if (aceManageOptions.Modification == ModificationType.Added) {
                    _modifiedEntities.Remove(entity);
                } else if (aceManageOptions.Modification == ModificationType.Unchanged) {
                    aceManageOptions.Modification = ModificationType.Removed;
                }
            } else {
                IEnumerable<SecurityRole> limitedAccessRoleCollection = GetLimitedAccessRoleCollection();
                ace = new AceRoleOptions(entity, limitedAccessRoleCollection, ModificationType.Removed);
                _modifiedEntities[entity] = ace;
            }
            RefreshButtons();
        }

        /// <summary>
        /// Adds one permission row with two 15-pixel check boxes embedded in the Allow and Deny
        /// columns and registers the role in both lookup maps, which must not already contain it.
        /// Allow follows CanUpdateSecurity, and Deny also needs the deny option. Built-in role
        /// definitions of type Reserved are greyed and both of their boxes disabled.
        /// </summary>
        protected void AddRole(SecurityRole permission) {
            ListViewItem lvi = new ListViewItem(permission.DisplayName);
            CheckBox checkBoxAllow = new CheckBox();
            CheckBox checkBoxDeny = new CheckBox();

            checkBoxDeny.Height = checkBoxAllow.Height = checkBoxAllow.Width = checkBoxDeny.Width = 15;
            checkBoxDeny.FlatStyle = checkBoxAllow.FlatStyle = FlatStyle.System;
            checkBoxDeny.CheckAlign = checkBoxAllow.CheckAlign = ContentAlignment.MiddleCenter;

            // The row must be in the list before embedding, because the embedded controls are
            // placed by lvi.Index.
            listViewPermissions.Items.Add(lvi);
            listViewPermissions.AddEmbeddedControl(checkBoxAllow, 1, lvi.Index, DockStyle.None);
            listViewPermissions.AddEmbeddedControl(checkBoxDeny, 2, lvi.Index, DockStyle.None);
            {
                _permissionToLvi.Add(permission, lvi);
                _lviToPermission.Add(lvi, permission);
                checkBoxDeny.Enabled = _securityVisualManager.HasDenyPermissionOption() && _item.InfoStore.CanUpdateSecurity;
                checkBoxAllow.Enabled = _item.InfoStore.CanUpdateSecurity;
                checkBoxAllow.CheckedChanged += checkBoxAllow_CheckedChanged;
                checkBoxDeny.CheckedChanged += checkBoxDeny_CheckedChanged;
                bool needDisableRole = false;
                if (permission.BuiltIn && permission is SPRoleDefinition && ((SPRoleDefinition)permission).Type == SPRoleType.Reserved) {
                    needDisableRole = true;
                }
                if (needDisableRole) {
                    lvi.ForeColor = Color.Gray;
                    checkBoxAllow.Enabled = false;
                    checkBoxDeny.Enabled = false;
                }
            }



        }



        /// <summary>
        /// Clears focus and selection first, then selects the entity's row only if a row was built
        /// for it and the entity passes the current filter; otherwise the list is left with no
        /// selection.
        /// </summary>
        protected void SelectUser(SecurityEntity entity) {
            listViewUsers.Focus();
            if (listViewUsers.FocusedItem != null) {
                listViewUsers.FocusedItem.Focused = false;
            }
            listViewUsers.SelectedItemsClear();
            if (_userToLvi.TryGetValue(entity, out var lvi) && listViewUsers.AllFilteredItems.Cast<SecurityEntity>().Any(_entity => _entity.Equals(entity))) {
                lvi.Selected = true;
                listViewUsers.EnsureVisible(lvi.Index);
                lvi.Focused = true;
            }
        }
        #endregion // initialization (fill)

        #region update controls routines
        /// <summary>
        /// Ignored while _initializing, so boxes set by UpdatePermissionControl or during loading
        /// are not taken as user edits.
        /// </summary>
        private void checkBoxAllow_CheckedChanged(object sender, EventArgs e) {
            if (_initializing) {
                return;
            }
            if (!_lastSelectedEntityModified) {
                _lastSelectedEntityModified = true;
            }
        }

        /// <summary>
        /// Same rule as the Allow box, though only Allow states are read back by
        /// UpdateLastSelectedUser.
        /// </summary>
        private void checkBoxDeny_CheckedChanged(object sender, EventArgs e) {
            if (_initializing) {
                return;
            }
            if (!_lastSelectedEntityModified) {
                _lastSelectedEntityModified = true;
            }
        }

        /// <summary>
        /// user was selected in the users view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listViewUsers_SelectedIndexChanged(object sender, EventArgs e) {
            // The permission list is re-enabled on every selection change; ClearSelection is what
            // disables it.
            listViewPermissions.Enabled = true;
            if (_initializing) {
                return;
            }
            // An event with nothing selected, such as the deselect step of a selection change, is
            // skipped, so the previous user is committed only once a new row is chosen.
            if (listViewUsers.SelectedIndices.Count == 0) {
                return;
            }
            // Commits the previous user's boxes before _lastSelectedEntity and the modified flag
            // are replaced; doing it after the next two lines would silently lose those edits.
            UpdateLastSelectedUser();

            // Rows are tagged with their entity by CreateListViewItem; with several rows selected,
            // only the first drives the permission view.
            SecurityEntity entity = (SecurityEntity)listViewUsers.Items[listViewUsers.SelectedIndices[0]].Tag;
            _lastSelectedEntity = entity;
            _lastSelectedEntityModified = false;
            labelUser.Text = string.Format("&Permissions for {0}:", _lastSelectedEntity.DisplayName);
            UpdatePermissionControl(_lastSelectedEntity);
            RefreshButtons();
        }

        /// <summary>
        /// calculates 'unmodified permissions' mask, this mask is then combined with the newly created to preserver untouched permissions
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults")]
        protected void CalculateUnModifiedBaseMask() {
            // Valid only while loading, and it needs at least one permission row, since Items[0]
            // supplies the mask length.
            if (!_initializing) {
                throw new DEUnexpectedException("not initializing");
            }
            //to calculate it we will assume that all meaningful permissions are known (covered by ui)
            //we know they because we correctly fetch them (accutally we cannot know it, but anyway)
            //we calculate the largest permission set and assume its unmodified. 
            //all permission written in future will be combined with the calculated birthday suit
            if (!_lviToPermission.TryGetValue(listViewPermissions.Items[0], out var samplePermission)) {
                throw new NullReferenceException("samplePermission");
            }

            // Every bit starts set, then each shown permission's bits are cleared in the first
            // word only, leaving the bits no row controls. Example: rows with values 0x1 and 0x4
            // give a first word of ~0x5, i.e. 0xFFFFFFFFFFFFFFFA, while the other words stay all
            // ones.
            _unmodifiedPermissionsMask = new ulong[samplePermission.Value.Length];
            for (int maskArrayIndex = 0; maskArrayIndex < _unmodifiedPermissionsMask.Length; maskArrayIndex++) {
                _unmodifiedPermissionsMask[maskArrayIndex] = ulong.MaxValue;
            }
            foreach (var pair in _permissionToLvi) {
                SecurityPermission permission = pair.Key;
                _unmodifiedPermissionsMask[0] &= ~permission.Value[0];
            }
        }

        /// <summary>
        /// Commits the last selected user's Allow boxes into _modifiedEntities. With no pending
        /// record, it starts an Unchanged record from the roles the ACL lists for the entity, then
        /// adds each checked role and removes each unchecked one. A new record is stored only if
        /// some role changed; an existing record is edited in place. Example: ACL roles {Read}; the
        /// user checks Contribute, so Roles becomes {Read, Contribute} and the record is stored.
        /// </summary>
        protected void UpdateLastSelectedUser() {
            if (_lastSelectedEntity == null || !_lastSelectedEntityModified) {
                return;
            }

            AceOptions aceOptions;
            AceRoleOptions aceManageOptions;
            if (!_modifiedEntities.TryGetValue(_lastSelectedEntity, out aceOptions)) {
                //ace not found in modified entities, create new ace
                var roles = _acl[_lastSelectedEntity].Select(e => e.Role);
                aceOptions = new AceRoleOptions(_lastSelectedEntity, roles, ModificationType.Unchanged);
            }
            aceManageOptions = aceOptions as AceRoleOptions;
            var IsRolesChanged = false;
            //get sum masks from all CheckBoxes
            foreach (var pair in _permissionToLvi) {
                SecurityRole role = (SecurityRole)pair.Key;
                ListViewItem lvi = pair.Value;

                CheckBox allowCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index);
                if (allowCheckBox.Checked) {
                    if (!aceManageOptions.Roles.Contains(role)) {
                        aceManageOptions.Roles.Add(role);
                        if (!IsRolesChanged) {
                            IsRolesChanged = true;
                        }
                    }
                } else {
                    if (aceManageOptions.Roles.Contains(role)) {
                        aceManageOptions.Roles.Remove(role);
                        if (!IsRolesChanged) {
                            IsRolesChanged = true;
                        }
                    }
                }
            }

            if (IsRolesChanged && !_modifiedEntities.ContainsKey(_lastSelectedEntity)) {
                _modifiedEntities[_lastSelectedEntity] = aceOptions;
            }
        }

        /// <summary>
        /// Mask-based commit. It takes masks from the first ACL entry or from the pending record,
        /// and ORs the values of checked rows into fresh first words. Bits outside the UI keep
        /// their stored values through _unmodifiedPermissionsMask, so CalculateUnModifiedBaseMask
        /// must have run first.
        /// </summary>
        protected void UpdateLastSelectedUserOld() {
            //if entity was not selected dont do anything (may occur when filtering users)
            if (_lastSelectedEntity == null || !_lastSelectedEntityModified) {
                return;
            }

            ulong[] allowMask;
            ulong[] denyMask;
            AceOptions aceOptions;

            if (!_modifiedEntities.TryGetValue(_lastSelectedEntity, out aceOptions)) {
                //ace not found in modified entities, create new ace
                var entry = _acl[_lastSelectedEntity]?.FirstOrDefault();
                if (entry == null) {
                    throw new NullReferenceException("entry");
                }
                // Copies keep the edits below from writing into the ACL entry's own mask arrays.
                allowMask = GetCopyOfMask(entry.AllowMask);
                denyMask = GetCopyOfMask(entry.DenyMask);
                aceOptions = new AceManageOptions(_lastSelectedEntity, allowMask, denyMask, ModificationType.Unchanged);
            } else {
                allowMask = aceOptions.AllowMask;
                denyMask = aceOptions.DenyMask;
            }

            //get sum masks from all CheckBoxes
            var allowMaskSum = new ulong[allowMask.Length];
            var denyMaskSum = new ulong[denyMask.Length];

            foreach (var pair in _permissionToLvi) {
                SecurityPermission permission = pair.Key;
                ListViewItem lvi = pair.Value;

                bool allow = ((CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index)).Checked;
                bool deny = ((CheckBox)listViewPermissions.GetEmbeddedControl(DenyColumnIndex, lvi.Index)).Checked;

                if (allow) {
                    allowMaskSum[0] |= permission.Value[0];
                }
                if (deny) {
                    denyMaskSum[0] |= permission.Value[0];
                }
            }

            //combine the ui mask with existing unmodified mask
            allowMaskSum[0] = _unmodifiedPermissionsMask[0] & allowMask[0] | allowMaskSum[0];
            // Both masks combine as (unmodified & stored) | ui, because & binds tighter than |:
            // bits no row controls keep their stored value, and the rest come from the boxes.
            // Example: unmodified ~0x5, stored allow 0x12, and Allow checked on the 0x4 row give
            // 0x12 | 0x4 = 0x16.
            denyMaskSum[0] = _unmodifiedPermissionsMask[0] & denyMask[0] | denyMaskSum[0];

            //check whether sum mask is not equal to ace mask
            if (allowMaskSum[0] != allowMask[0] || denyMaskSum[0] != denyMask[0]) {
                // store new entity in the map
                aceOptions.AllowMask[0] = allowMaskSum[0];
                // Writes go into the record's own arrays (the copies when it was just built), and
                // the record is added to the map only now that a difference was found.
                aceOptions.DenyMask[0] = denyMaskSum[0];

                if (!_modifiedEntities.ContainsKey(_lastSelectedEntity)) {
                    _modifiedEntities[_lastSelectedEntity] = aceOptions;
                }
            }
        }

        /// <summary>
        /// makes a copy of a unit64 array
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        private static ulong[] GetCopyOfMask(ulong[] mask) {
            var result = new ulong[mask.Length];
            for (int maskIndex = 0; maskIndex < mask.Length; maskIndex++) {
                result[maskIndex] = mask[maskIndex];
            }
            return result;
        }


        /// <summary>
        /// Allow boxes are editable only when the entity's permissions may be modified and the item
        /// does not inherit; Deny boxes ignore inheritance and need SupportsDeny instead. Reserved
        /// built-in roles are disabled again after the general rule, which would otherwise enable
        /// them.
        /// </summary>
        private void UpdatePermissionsEnable(SecurityEntity entity) {
            bool editable = _sec.CanModifyEntityPermissions(entity);
            foreach (var pair in _permissionToLvi) {
                SecurityRole permission = (SecurityRole)pair.Key;
                ListViewItem lvi = pair.Value;

                CheckBox allowCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index);
                CheckBox denyCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(DenyColumnIndex, lvi.Index);

                allowCheckBox.Enabled = editable && !_inherit;
                denyCheckBox.Enabled = editable && _sec.SupportsDeny;

                bool needDisableRole = false;
                if (permission.BuiltIn && permission is SPRoleDefinition && ((SPRoleDefinition)permission).Type == SPRoleType.Reserved) {
                    needDisableRole = true;
                }
                if (needDisableRole) {
                    lvi.ForeColor = Color.Gray;
                    allowCheckBox.Enabled = false;
                    denyCheckBox.Enabled = false;
                }
            }
        }

        /// <summary>
        /// updates permission masks 
        /// </summary>
        /// <param name="user"></param>
        protected void UpdatePermissionControl(SecurityEntity user) {
            // Loads the boxes for one entity with _initializing set, so the CheckedChanged
            // handlers don't flag these changes as user edits. It clears _initializing at the end,
            // so it must not run in the middle of Fill.
            _initializing = true;

            // No ACL entries for the entity, as with one added in this dialog, triggers a fresh
            // read, which also updates _inherit.
            if (!_acl[user].Any()) {
                _acl = GetAcl();
            }


            ClearAllPermissionsValues();

            UpdatePermissionsEnable(user);

            // A pending record takes precedence over the ACL, so reselecting a user shows their
            // unsaved edits; only Allow boxes are set either way.
            if (!_modifiedEntities.ContainsKey(user)) {
                //update checkboxes for their bits

                var aceRoles = _acl[user];
                // Each ACL entry for the entity must carry a role that has a row; anything else
                // throws.
                foreach (var ace in aceRoles) {
                    var role = ace.Role;
                    if (role == null) {
                        throw new NullReferenceException("should be a role based entry");
                    }

                    if (!_permissionToLvi.TryGetValue(role, out var lvi)) {
                        throw new NullReferenceException("there must be LVI for each role");
                    }
                    var allowCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index);
                    allowCheckBox.Checked = true;
                }
            } else {
                if (_modifiedEntities.TryGetValue(user, out var ace)) {
                    var aceManageOptions = ace as AceRoleOptions;
                    // Iterating _allRoles means pending roles that have no row are skipped.
                    foreach (var role in _allRoles) {
                        if (aceManageOptions.Roles.Contains(role)) {
                            if (_permissionToLvi.TryGetValue(role, out var lvi)) {
                                var allowCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index);
                                allowCheckBox.Checked = true;
                            }
                        }
                    }
                }
            }
            _initializing = false;
        }

        /// <summary>
        /// clears all permissions values
        /// </summary>
        private void ClearSelection() {
            // _lastSelectedEntity is cleared before the boxes are cleared, so the CheckedChanged
            // events raised there cannot be committed to any user.
            _lastSelectedEntity = null;
            listViewUsers.SelectedItemsClear();
            ClearAllPermissionsValues();

            listViewPermissions.Enabled = false;
            labelUser.Text = "&Permissions:";
            RefreshButtons();
        }

        /// <summary>
        /// Unchecks only boxes that are checked, so unchecked boxes raise no CheckedChanged event.
        /// </summary>
        protected void ClearAllPermissionsValues() {
            foreach (var pair in _permissionToLvi) {
                var lvi = pair.Value;
                var allowCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(AllowColumnIndex, lvi.Index);
                var denyCheckBox = (CheckBox)listViewPermissions.GetEmbeddedControl(DenyColumnIndex, lvi.Index);

                if (allowCheckBox.Checked) {
                    allowCheckBox.Checked = false;
                }
                if (denyCheckBox.Checked) {
                    denyCheckBox.Checked = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Empties all rows, maps, pending changes and commands, and detaches the event handlers so
        /// Fill can rebuild the dialog from scratch; unsaved edits are discarded. _allRoles and
        /// _manager are not cleared here but are overwritten by the next Fill.
        /// </summary>
        private void ClearForm() {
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

        /// <summary>
        /// handles form closing event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccessControlForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Commits the last user's boxes first, so edits made just before OK are included in
            // ModifiedEntitiesAcls and in the check below.
            UpdateLastSelectedUser();

            //check if ok button before closing is pressed
            if (DialogResult != DialogResult.OK) {
                //changing acl is only available when ok buttuns was pressed, so just quit dialog if not in such case
            } else {

                //check that users keep at least one permission besides limited access
                foreach (var pair in _modifiedEntities) {
                    var aces = pair.Value as AceRoleOptions;
                    // Rejects an Added or Unchanged record holding only the Limited Access role,
                    // and any record with no roles at all, since && binds tighter than ||. The
                    // dialog stays open with that user selected, and the handlers stay attached
                    // because the return skips the detach below.
                    if (aces != null &&
                        ((aces.Modification == ModificationType.Added || aces.Modification == ModificationType.Unchanged) && aces.Roles.Count == 1 && aces.Roles[0] is SPRoleDefinition && ((SPRoleDefinition)aces.Roles[0]).SpsId == SPS2007PermissionRepository.LimitedAccess.SpsId
                            || aces.Roles.Count == 0)) {
                        MessageBoxManager.Instance.Show(this, "ACL.AtLeastOnePermission");
                        SelectUser(pair.Key);
                        e.Cancel = true;
                        return;
                    }
                }
            }
            // Reached on Cancel and on an accepted OK, once the form is about to close.
            _sec.ItemEntitiesModified -= OnItemEntitiesModified;
            _sec.AccessControlListEntryAdded -= OnAccessControlListEntryAdded;
            _sec.AccessControlListEntryRemoved -= OnAccessControlListEntryRemoved;
        }

        /// <summary>
        /// does refresh state of buttons
        /// </summary>
        private void RefreshButtons() {
            //security entity selected
            var selectedSecurityEntity = listViewUsers.SelectedIndices.Count > 0 ? (SecurityEntity)listViewUsers.Items[listViewUsers.SelectedIndices[0]].Tag : null;

            // Remove and update commands are rebuilt for the selected entity through (item,
            // entity) constructors, so they act on the row currently selected.
            if (selectedSecurityEntity != null) {
                if (_buttonRemoveCommandType != null) {
                    _buttonRemoveCommand = (InfoItemCommand)Activator.CreateInstance(_buttonRemoveCommandType, _item, selectedSecurityEntity);
                }

                if (_buttonUpdateCommandType != null) {
                    _buttonUpdateCommand = (InfoItemCommand)Activator.CreateInstance(_buttonUpdateCommandType, _item, selectedSecurityEntity);
                }
            }


            //can pressing Remove
            var canRemove = selectedSecurityEntity != null ?
                                                            _sec.CanModifyEntityPermissions(selectedSecurityEntity)
                                                            : false;

            //update button enabled status
            buttonAddEntity.Enabled = _item.InfoStore.CanUpdateSecurity && !_inherit && ((_buttonAddCommand != null && _buttonAddCommand.Enabled) || _securityVisualManager.EnableAclVisualModifications(_item));
            // Add and Remove need the item not to inherit and either an enabled command or visual
            // ACL edits allowed by the manager; Update and Manage need an enabled command.
            // Example: with no remove command type and visual edits allowed, Remove is enabled for
            // any selected entity whose permissions can be modified.
            buttonRemoveEntity.Enabled = !_inherit && canRemove && ((_buttonRemoveCommand != null && _buttonRemoveCommand.Enabled) || _securityVisualManager.EnableAclVisualModifications(_item));
            buttonUpdateEntity.Enabled = _buttonUpdateCommand != null && _buttonUpdateCommand.Enabled && !_inherit;
            buttonManageSecurityEntities.Enabled = _buttonManageCommand != null && _buttonManageCommand.Enabled && !_inherit;


            // Keeps the box in step with _inherit; during Fill _initializing is set, so this
            // assignment doesn't reach the inheritance prompt.
            checkBoxInherit.Checked = _inherit;
            checkBoxInherit.Enabled = _sec.CanChangeInheritance(_item);

            listViewUsers.FilterText = textBoxFindName.Text;
        }

        /// <summary>
        /// With no add command, each entity chosen in the fallback picker is added as new and
        /// user-added, recording a pending Added change with Limited Access. The list view is
        /// refreshed once at the end. A null SelectedEntities ends the call with nothing changed.
        /// </summary>
        private void buttonAddEntity_Click(object sender, EventArgs e) {
            if (_buttonAddCommand != null) {
                if (!_buttonAddCommand.Enabled) {
                    throw new DEUnexpectedException();
                }
                _buttonAddCommand.Execute();
            } else {
                StartAddAclEntryCommand cmd = new StartAddAclEntryCommand(_manager, _item);
                cmd.Execute();
                if (cmd.SelectedEntities == null) {
                    return;
                }

                foreach (SecurityEntity entity in cmd.SelectedEntities) {
                    AddSecurityEntity(entity, false, true, false, false);
                }
                listViewUsers.AllItems = _allUsers;
            }
        }

        private void buttonUpdateEntity_Click(object sender, EventArgs e) {
            if (_buttonUpdateCommand == null) {
                throw new DEUnexpectedException();
            }
            _buttonUpdateCommand.Execute();
        }

        /// <summary>
        /// With no remove command, all selected rows are marked removed in one batch; SelectedItems
        /// here holds the entities themselves, as the foreach casts them. The selection is then
        /// cleared on both paths, except when nothing was selected.
        /// </summary>
        private void buttonRemoveEntity_Click(object sender, EventArgs e) {
            if (_buttonRemoveCommand != null) {
                if (!_buttonRemoveCommand.Enabled) {
                    throw new DEUnexpectedException();
                }
                _buttonRemoveCommand.Execute();
            } else {
                ArrayList entitiesToRemove = this.listViewUsers.SelectedItems;
                if (entitiesToRemove.Count > 0) {
                    List<SecurityEntity> securityEntities = new List<SecurityEntity>();
                    foreach (SecurityEntity securityEntity in entitiesToRemove) {
                        securityEntities.Add(securityEntity);
                    }
                    RemoveSecurityEntityList(securityEntities, false);
                } else {
                    return;
                }
            }
            ClearSelection();
        }

        private void buttonManageSecurityEntities_Click(object sender, System.EventArgs e) {
            if (_buttonManageCommand == null) {
                throw new DEUnexpectedException();
            }
            _buttonManageCommand.Execute();
        }

        /// <summary>
        /// On Yes, in either direction, the form's state is discarded, the inheritance command runs
        /// on the item and Fill reloads it, so pending edits are lost. On No, the box is flipped
        /// back under _inheritReverseCheck, which stops this handler from prompting about its own
        /// change.
        /// </summary>
        private void checkBoxInherit_CheckedChanged(object sender, EventArgs e) {
            if (_initializing || _inheritReverseCheck) {
                return;
            }
            if (checkBoxInherit.Checked) {
                if (MessageBoxManager.Instance.Show(this, "ACL.InheritPermissions") == DialogResult.Yes) {
                    ClearForm();
                    InfoItemCommand inherit = new CreateSecurityInheritanceCommand(this._item);
                    inherit.Execute();
                    Fill();
                } else {
                    _inheritReverseCheck = true;
                    checkBoxInherit.Checked = !checkBoxInherit.Checked;
                    _inheritReverseCheck = false;
                }
            } else {
                if (MessageBoxManager.Instance.Show(this, "ACL.BreakInheritance") == DialogResult.Yes) {
                    ClearForm();
                    InfoItemCommand breakInheritance = new BreakSecurityInheritanceCommand(this._item);
                    breakInheritance.Execute();
                    Fill();
                } else {
                    _inheritReverseCheck = true;
                    checkBoxInherit.Checked = !checkBoxInherit.Checked;
                    _inheritReverseCheck = false;
                }
            }
        }

        /// <summary>
        /// event handler - record maybe added.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAccessControlListEntryAdded(object sender, AccessControlListEntryEventArgs e) {
            // Only events for this dialog's item are handled. An added entry is listed as
            // auto-added, so no pending change is recorded; an entity that already has a row is
            // treated as an error.
            if (e.AclEntry.Parent.Owner != _item) {
                return;
            }
            //add ace to the view
            SecurityEntity entity = e.AclEntry.Entity;
            if (_userToLvi.ContainsKey(entity)) {
                //it should not happen in any way - new entry in acl and already presented in the view.
                throw new DEUnexpectedException("entity");
            } else {
                AddSecurityEntity(entity, false, true, true, true);
            }
        }

        /// <summary>
        /// event handler - record maybe removed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAccessControlListEntryRemoved(object sender, AccessControlListEntryEventArgs e) {
            // Throws only when the entity neither has a built row nor is listed; otherwise it is
            // removed as auto-removed, which discards any pending record for it.
            if (e.Acl.Owner != _item) {
                return;
            }
            //remove ace from the view
            SecurityEntity entity = e.AclEntry.Entity;
            if (!_userToLvi.ContainsKey(entity) && !_allUsers.Contains(entity)) {
                //it should not happen in any way - removed entry is not presented in the view.
                throw new DEUnexpectedException("entity");
            } else {
                RemoveSecurityEntity(entity, true);
            }
        }

        /// <summary>
        /// event handler - record maybe modified.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemEntitiesModified(object sender, ItemSecurityEntityEventArgs e) {
            if (e.Item != _item) {
                return;
            }
            // Only the first entity in the event is refreshed, and only if a row was built for it.
            if (e.Entities.Count == 0) {
                return;
            }
            var entity = e.Entities[0];

            if (!_userToLvi.ContainsKey(entity)) {
                return;
            }
            ModifySecurityEntity(entity, false);
        }

        /// <summary>
        /// Returns the live pending-change map, not a copy; each record's Modification tells
        /// whether the entity was Added, Removed or kept with changed roles.
        /// </summary>
        public Dictionary<SecurityEntity, AceOptions> ModifiedEntitiesAcls => _modifiedEntities;

        /// <summary>
        /// creates an items to display in list view
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private ListViewItem CreateListViewItem(object o) {
            // Called by the virtual list for each row it builds; items must be SecurityEntity.
            // Each build overwrites the entity's entry in _userToLvi, so the map holds the latest
            // row object that SelectUser, ModifySecurityEntity and the ACL event handlers look up.
            if (!(o is SecurityEntity)) {
                throw new DEUnexpectedException("SecurityEntity");
            }
            SecurityEntity entity = (SecurityEntity)o;

            ListViewItem lvi = new ListViewItem(new string[] { entity.ToString(), entity is Group?
                        ((Group)entity).Description : string.Empty }, _securityVisualManager.GetImageListIconIndex(entity));
            lvi.Tag = entity;
            _userToLvi[entity] = lvi;
            return lvi;
        }

        /// <summary>
        /// Commits the current user's edits and clears the selection before filtering, since the
        /// selected row may drop out of view.
        /// </summary>
        private void textBoxFindName_TextChanged(object sender, EventArgs e) {
            UpdateLastSelectedUser();
            ClearSelection();
            listViewUsers.FilterText = textBoxFindName.Text;
        }

        /// <summary>
        /// Fits the permissions caption into the gap between the entity buttons and the permission
        /// list. Example: buttons at 256 with height 23 give top 282, and the list at 312 gives
        /// bottom 309; a 16-pixel caption fits (309 - 16 = 293 &gt; 282) and is placed at 293.
        /// </summary>
        private void labelUser_TextChanged(object sender, EventArgs e) {
            using (Graphics g = labelUser.CreateGraphics()) {
                // '&' is stripped because it marks the mnemonic and is not drawn.
                SizeF s = g.MeasureString(labelUser.Text.Replace("&", ""), labelUser.Font, labelUser.Width);
                if (labelUser.Height == (int)s.Height) {
                    return;
                }
                int top = buttonAddEntity.Top + buttonAddEntity.Height + 3;
                int bottom = listViewPermissions.Top - 3;
                if (bottom - (int)s.Height > top) {
                    labelUser.Height = (int)s.Height;
                    labelUser.Top = bottom - labelUser.Height;
                } else {
                    // Too tall: the label fills the whole gap and its text is shortened to end in
                    // '...:'; assigning Text raises this handler again for the shortened caption.
                    labelUser.Top = top;
                    labelUser.Height = bottom - top;
                    string text = labelUser.Text.Replace("&", "");
                    while (bottom - (int)s.Height < top) {
                        text = labelUser.Text.Substring(0, text.Length - 1);
                        s = g.MeasureString(text, labelUser.Font, labelUser.Width);
                    }
                    labelUser.Text = text.Substring(0, text.Length - 4) + "...:";
                }
            }
        }
    }
}
