/*
 * Lets the user edit the security roles of an InfoItem and which permissions each role grants,
 * recording every change as a RolePermissions record keyed by role rather than writing to the
 * store. The constructor loads roles and permissions from the item's InfoStoreSecurity and fills
 * two list views. Two pairs of dictionaries map each role and each permission to its ListViewItem
 * and back. Check boxes show the selected role's permissions, and UpdateLastSelectedRole folds
 * them into that role's record before the selection moves, before adding or renaming, and on
 * closing. On OK, the Closing handler finds roles with matching permission sets and asks before
 * marking or dropping the duplicates; callers read the outcome through ModifiedRoles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using SecurityPermission = Talnelio.Common.Security.SecurityPermission;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public partial class ManageSecurityRolesForm : Form
    {
        /// <summary>
        /// InitializeComponent never assigns this container, so Dispose only disposes it if
        /// something else has set it.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set by Add until a rename is validated or Rename starts; while true, a duplicate name
        /// found by NameExists removes the just-added row and its record.
        /// </summary>
        private bool _isNewRole = false;
        /// <summary>
        /// True while the form itself changes check boxes, so ItemCheck ignores those programmatic
        /// changes and does not mark the role as edited.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// When true every role is read-only here: permission changes are reverted, rows are
        /// greyed, and Add, Remove, Rename, Check All and Clear All are disabled.
        /// </summary>
        private readonly bool _inheritedRoles;
        /// <summary>
        /// Set by a user check change or by Add; UpdateLastSelectedRole only rebuilds a mask while
        /// it is set and clears it afterwards.
        /// </summary>
        private bool _modified;

        /// <summary>
        /// The first two texts are shown by ValidateRoleName when a name is blank or already taken.
        /// </summary>
        private const string EmptyRoleNameMessage = "Role name can not be empty - please provide a different name";
        private const string AlreadyExistingRoleNameMessage = "Name selected is already in use - please select a different name";
        private const string RoleNameContainsInvalidCharMessage = "Role name is not allowed to contain one of the following characters";

        private readonly InfoItem _item;
        private readonly InfoStoreSecurity _security;
        /// <summary>
        /// Created in the constructor and disposed in Dispose; ItemCheck asks it which permissions
        /// are visible before clearing dependents.
        /// </summary>
        private InfoStoreSecurityVisualManager _securityVisual;
        /// <summary>
        /// Handed to every RolePermissions record this form creates.
        /// </summary>
        private readonly Type _entriesType;
        private readonly SecurityRoleCollection _roles;
        private readonly SecurityPermissionCollection _permissions;

        /// <summary>
        /// Two-way role/row maps; FillForm, Add and Remove keep both dictionaries in step, and rows
        /// have no other link back to their role.
        /// </summary>
        private readonly Dictionary<SecurityRole, ListViewItem> _roleToLVI = new Dictionary<SecurityRole, ListViewItem>();
        private readonly Dictionary<ListViewItem, SecurityRole> _LVIToRole = new Dictionary<ListViewItem, SecurityRole>();
        /// <summary>
        /// Only permissions placed in these maps are shown, checked or folded into masks, since
        /// ItemCheck, DisplaySelectedRole and UpdateLastSelectedRole work only through them.
        /// </summary>
        private readonly Dictionary<SecurityPermission, ListViewItem> _permissionToLVI = new Dictionary<SecurityPermission, ListViewItem>();
        private readonly Dictionary<ListViewItem, SecurityPermission> _LVIToPermission = new Dictionary<ListViewItem, SecurityPermission>();
        /// <summary>
        /// Pending change per role: FillForm seeds each loaded role as Unchanged, Add inserts New,
        /// and removal marks loaded roles Deleted but drops roles added in this session.
        /// </summary>
        private readonly Dictionary<SecurityRole, RolePermissions> _modifiedRoles = new Dictionary<SecurityRole, RolePermissions>();

        /// <summary>
        /// Role whose permissions the check boxes currently show; set by DisplaySelectedRole and
        /// Add, cleared by Remove.
        /// </summary>
        private SecurityRole _currRole;


        #region Constructor and Initialization Code

        public ManageSecurityRolesForm(InfoItem item, bool inheritedRoles)
        {
            InitializeComponent();
            Icon = Branding.WindowsIcon;

            // Raised while the lists are filled so ItemCheck ignores check changes made during
            // loading.
            _isUpdating = true;

            _item = item;
            _security = item.InfoStore.InfoStoreSecurity;
            _securityVisual = _security.CreateVisualManager();

            _entriesType = _security.GetPermissionsItemType(item);

            _roles = _security.GetRoles(item);
            // Each loaded role goes through SetRoleBuiltIn before the form reads its BuiltIn flag
            // for the read-only checks.
            foreach (SecurityRole role in _roles)
            {
                _security.SetRoleBuiltIn(role);
            }

            _permissions = _security.GetPermissions(item);

            FillForm();

            _isUpdating = false;
            // Until this assignment the readonly field reads false, so anything run during
            // FillForm treats roles as editable; UpdateControlsEnabled then applies the real
            // value.
            _inheritedRoles = inheritedRoles;
            UpdateControlsEnabled();
        }

        /// <summary>
        /// Releases the visual manager before the designer components and nulls it so a second call
        /// skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_securityVisual != null)
                {
                    _securityVisual.Dispose();
                    _securityVisual = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the dialog's controls and wires their events; OK and Cancel set
        /// DialogResult, which the Closing handler reads to decide whether to look for duplicate
        /// roles.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.listViewRoles = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.buttonRename = new System.Windows.Forms.Button();
            this.listViewPermissions = new System.Windows.Forms.ListView();
            this.columnHeaderAllMembersName = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonCheckAll = new System.Windows.Forms.Button();
            this.buttonClearAll = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 188;
            this.label2.Text = "&Source Roles:";
            // 
            // buttonAdd
            // 
            this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAdd.Location = new System.Drawing.Point(184, 24);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 20;
            this.buttonAdd.Text = "&Add";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRemove.Location = new System.Drawing.Point(184, 53);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 30;
            this.buttonRemove.Text = "&Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(184, 320);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 80;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOk.Location = new System.Drawing.Point(104, 320);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 70;
            this.buttonOk.Text = "OK";
            // 
            // listViewRoles
            // 
            this.listViewRoles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewRoles.FullRowSelect = true;
            this.listViewRoles.HideSelection = false;
            this.listViewRoles.LabelEdit = true;
            this.listViewRoles.Location = new System.Drawing.Point(8, 24);
            this.listViewRoles.MultiSelect = false;
            this.listViewRoles.Name = "listViewRoles";
            this.listViewRoles.Size = new System.Drawing.Size(168, 128);
            this.listViewRoles.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewRoles.TabIndex = 10;
            this.listViewRoles.UseCompatibleStateImageBehavior = false;
            this.listViewRoles.View = System.Windows.Forms.View.Details;
            this.listViewRoles.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewRoles_AfterLabelEdit);
            this.listViewRoles.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewRoles_BeforeLabelEdit);
            this.listViewRoles.SelectedIndexChanged += new System.EventHandler(this.listViewRoles_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 164;
            // 
            // buttonRename
            // 
            this.buttonRename.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRename.Location = new System.Drawing.Point(184, 82);
            this.buttonRename.Name = "buttonRename";
            this.buttonRename.Size = new System.Drawing.Size(75, 23);
            this.buttonRename.TabIndex = 40;
            this.buttonRename.Text = "Re&name";
            this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // listViewPermissions
            // 
            this.listViewPermissions.CheckBoxes = true;
            this.listViewPermissions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAllMembersName});
            this.listViewPermissions.FullRowSelect = true;
            this.listViewPermissions.HideSelection = false;
            this.listViewPermissions.Location = new System.Drawing.Point(8, 184);
            this.listViewPermissions.Name = "listViewPermissions";
            this.listViewPermissions.Size = new System.Drawing.Size(168, 128);
            this.listViewPermissions.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewPermissions.TabIndex = 50;
            this.listViewPermissions.UseCompatibleStateImageBehavior = false;
            this.listViewPermissions.View = System.Windows.Forms.View.Details;
            this.listViewPermissions.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewPermissions_ItemCheck);
            // 
            // columnHeaderAllMembersName
            // 
            this.columnHeaderAllMembersName.Text = "Name";
            this.columnHeaderAllMembersName.Width = 164;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(8, 168);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 13);
            this.label1.TabIndex = 189;
            this.label1.Text = "Source &Permissions:";
            // 
            // buttonCheckAll
            // 
            this.buttonCheckAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCheckAll.Location = new System.Drawing.Point(184, 184);
            this.buttonCheckAll.Name = "buttonCheckAll";
            this.buttonCheckAll.Size = new System.Drawing.Size(75, 23);
            this.buttonCheckAll.TabIndex = 190;
            this.buttonCheckAll.Text = "&Check All";
            this.buttonCheckAll.Click += new System.EventHandler(this.buttonCheckAll_Click);
            // 
            // buttonClearAll
            // 
            this.buttonClearAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClearAll.Location = new System.Drawing.Point(184, 213);
            this.buttonClearAll.Name = "buttonClearAll";
            this.buttonClearAll.Size = new System.Drawing.Size(75, 23);
            this.buttonClearAll.TabIndex = 191;
            this.buttonClearAll.Text = "C&lear All";
            this.buttonClearAll.Click += new System.EventHandler(this.buttonClearAll_Click);
            // 
            // ManageSecurityRolesForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(264, 352);
            this.Controls.Add(this.buttonClearAll);
            this.Controls.Add(this.buttonCheckAll);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listViewPermissions);
            this.Controls.Add(this.buttonRename);
            this.Controls.Add(this.listViewRoles);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageSecurityRolesForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Edit Source Roles Permissions";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ManageSecurityRolesForm_Closing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Adds one row per role and per permission, records both directions of each mapping, and
        /// seeds every loaded role with an Unchanged record.
        /// </summary>
        private void FillForm()
        {
            ListViewItem item;

            foreach (SecurityRole role in _roles)
            {
                item = new ListViewItem(role.DisplayName);
                listViewRoles.Items.Add(item);
                _roleToLVI[role] = item;
                _LVIToRole[item] = role;

                RolePermissions record = new RolePermissions(role, ModificationType.Unchanged, _entriesType);
                _modifiedRoles[role] = record;
            }

            foreach (SecurityPermission permission in _permissions)
            {
                // The permission named "EmptyMask" gets no row and no mapping, so it can never be
                // checked or contribute to a mask.
                if (permission.Name == "EmptyMask")
                    continue;
                item = new ListViewItem(permission.DisplayName);
                listViewPermissions.Items.Add(item);
                _permissionToLVI[permission] = item;
                _LVIToPermission[item] = permission;
            }

            // Selecting the first row displays that role's permissions; with no roles nothing is
            // selected and every box stays unchecked.
            if (listViewRoles.Items.Count > 0)
            {
                item = listViewRoles.Items[0];
                item.Selected = true;
            }
        }

        #endregion


        #region Events

        /// <summary>
        /// The outgoing role's check boxes must be saved into its record before they are redrawn
        /// for the new selection; in the reverse order the edits would be overwritten and lost.
        /// </summary>
        private void listViewRoles_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateLastSelectedRole();
            DisplaySelectedRole();
        }

        /// <summary>
        /// Applies a user's check change for the current role, pulling in what the permission needs
        /// or clearing what needs it, then flags the role as edited.
        /// </summary>
        private void listViewPermissions_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_isUpdating)
                return;

            // Built-in roles, and every role when roles are inherited, are shown read-only: the new
            // check state is reset to the current one, so the click has no effect.
            if (((_currRole != null) && _currRole.BuiltIn) || _inheritedRoles)
            {
                e.NewValue = e.CurrentValue;
                return;
            }

            // Checking a permission also checks every other permission in its Dependencies and
            // every permission whose first mask word is a subset of its own; e.g. checking 0b0110
            // also checks 0b0010 and 0b0100 but not 0b1000.
            ListViewItem item = listViewPermissions.Items[e.Index];
            SecurityPermission permission = _LVIToPermission[item];

            if (e.NewValue == CheckState.Checked)
            {
                foreach (KeyValuePair<SecurityPermission, ListViewItem> pair in _permissionToLVI)
                {
                    SecurityPermission p = pair.Key;
                    if (p == permission)
                        continue;

                    if ((permission.Dependencies != null && permission.Dependencies.Contains(p)) || ((permission.Value[0] & p.Value[0]) == p.Value[0]))
                    {
                        ListViewItem pItem = pair.Value;
                        // The handler is detached while the dependent box is set, so that change
                        // does not re-enter this method; only the clicked permission's direct
                        // dependencies get checked.
                        listViewPermissions.ItemCheck -= listViewPermissions_ItemCheck;
                        pItem.Checked = true;
                        listViewPermissions.ItemCheck += listViewPermissions_ItemCheck;
                    }
                }
            }
            else
            {
                // Unchecking clears each visible permission that lists the unchecked one in its
                // Dependencies; e.g. if B depends on A, unchecking A unchecks B when B is visible,
                // and invisible permissions are left as they are.
                foreach (KeyValuePair<SecurityPermission, ListViewItem> pair in _permissionToLVI)
                {
                    SecurityPermission p = pair.Key;

                    if (_securityVisual.IsPermissionVisible(_item, p))
                    {
                        if (p.Dependencies != null && p.Dependencies.Contains(permission))
                        {
                            ListViewItem pItem = pair.Value;
                            listViewPermissions.ItemCheck -= listViewPermissions_ItemCheck;
                            pItem.Checked = false;
                            listViewPermissions.ItemCheck += listViewPermissions_ItemCheck;
                        }
                    }
                }
            }

            // Makes the next UpdateLastSelectedRole rebuild the mask from the boxes.
            _modified = true;
        }

        #endregion


        #region Data

        /// <summary>
        /// Shows the selected role's permissions: the record's mask is used when the role has one,
        /// otherwise the role's own mask. A box is checked when all bits of the permission's first
        /// word are set in the mask; e.g. mask 0b1011 checks 0b0011 and 0b1000 but not 0b0100.
        /// </summary>
        private void DisplaySelectedRole()
        {
            _isUpdating = true;

            // With no selected role every box is cleared.
            if (listViewRoles.SelectedItems.Count == 0)
            {
                foreach (int i in listViewPermissions.CheckedIndices)
                {
                    listViewPermissions.Items[i].Checked = false;
                }
                return;
            }

            // TryGetValue sets _currRole to null if the row has no mapped role.
            _LVIToRole.TryGetValue(listViewRoles.SelectedItems[0], out _currRole);

            ulong[] mask;
            RolePermissions record;
            if (!_modifiedRoles.TryGetValue(_currRole, out record))
            {
                mask = _currRole.Permissions.GetPermissionsMask();
            }
            else
            {
                mask = record.Mask;
            }

            foreach (KeyValuePair<SecurityPermission, ListViewItem> pair in _permissionToLVI)
            {
                SecurityPermission p = pair.Key;
                ListViewItem item = pair.Value;
                if ((mask[0] & p.Value[0]) == p.Value[0])
                {
                    item.Checked = true;
                }
                else
                {
                    item.Checked = false;
                }
            }

            _isUpdating = false;

            UpdateControlsEnabled();
        }

        /// <summary>
        /// The local flag is true when the current role is built-in or roles are inherited, i.e.
        /// when editing is locked; it then disables the edit buttons and greys the permission rows,
        /// and otherwise restores them.
        /// </summary>
        private void UpdateControlsEnabled()
        {
            bool enable = (((_currRole != null) && _currRole.BuiltIn) || _inheritedRoles);

            buttonClearAll.Enabled = !enable;
            buttonCheckAll.Enabled = !enable;

            foreach (ListViewItem item in listViewPermissions.Items)
            {
                if (enable)
                {
                    item.ForeColor = Color.Gray;
                }
                else
                {
                    item.ForeColor = Color.Black;
                }
            }

            buttonRemove.Enabled = !enable;
            buttonRename.Enabled = !enable;

            // Inherited roles also block adding and grey every role row; since the field is
            // readonly this state never has to be undone.
            if (_inheritedRoles)
            {
                buttonAdd.Enabled = false;
                foreach (ListViewItem item in listViewRoles.Items)
                {
                    item.ForeColor = Color.Gray;
                }
            }
        }

        /// <summary>
        /// Rebuilds the current role's mask from the checked boxes and stores it only when its
        /// first word differs from the record's mask, or from the role's own mask when no record
        /// exists. E.g. record 0b0011 plus a newly checked 0b0100 gives 0b0111, which differs and
        /// is saved.
        /// </summary>
        private void UpdateLastSelectedRole()
        {
            // Nothing to save without a current role or without a user edit since the last save.
            if (_currRole == null)
                return;

            if (!_modified)
                return;

            // The array is sized like the role's Value, but only its first element is filled from
            // the checked permissions.
            ulong[] mask = new ulong[_currRole.Value.Length];
            foreach (ListViewItem item in listViewPermissions.CheckedItems)
            {
                SecurityPermission p = _LVIToPermission[item];
                mask[0] |= p.Value[0];
            }

            RolePermissions record;
            _modifiedRoles.TryGetValue(_currRole, out record);
            if ((record == null && (mask[0] != _currRole.Permissions.GetPermissionsMask()[0])) ||
                (record != null && (mask[0] != record.Mask[0])))
            {
                if (record == null)
                {
                    record = new RolePermissions(_currRole, ModificationType.New, _entriesType);
                }

                // A role loaded from the store becomes Modified; one added in this session stays
                // New.
                if (_roles.Contains(_currRole))
                {
                    record.Type = ModificationType.Modified;
                }
                else
                {
                    record.Type = ModificationType.New;
                }
                record.Mask = mask;
                _modifiedRoles[_currRole] = record;
            }

            // Cleared even when the mask matched, so unchanged boxes are not compared again.
            _modified = false;
        }

        #endregion


        #region Form Events

        /// <summary>
        /// On OK, looks for roles whose permission sets coincide and settles which of each pair to
        /// drop, after asking the user.
        /// </summary>
        private void ManageSecurityRolesForm_Closing(object sender, CancelEventArgs e)
        {
            // Cancel closes without touching the records.
            if (DialogResult == DialogResult.Cancel)
            {
                return;
            }

            // Saves pending check changes of the current role first so the comparison sees them.
            UpdateLastSelectedRole();

            Dictionary<RolePermissions, RolePermissions> identicalPermissions = new Dictionary<RolePermissions, RolePermissions>();

            // For each New or Modified record, scans records earlier in dictionary order, stopping
            // at itself and skipping Deleted ones, for an equal permission set; the first match is
            // its counterpart. Each pair is found once, from the later record, and Unchanged
            // records only serve as counterparts.
            foreach (KeyValuePair<SecurityRole, RolePermissions> pair in _modifiedRoles)
            {
                RolePermissions record = pair.Value;

                SecurityPermissionCollection permissions = _security.GetPermissions(record.ContextType);
                SecurityPermissionCollection myPermissions;
                switch (record.Type)
                {
                    case ModificationType.New:
                    case ModificationType.Modified:
                        myPermissions = permissions.GetPermissionsByMask(record.Mask);
                        foreach (RolePermissions cr in _modifiedRoles.Values)
                        {
                            if (cr.Type == ModificationType.Deleted)
                                continue;

                            if (cr == record)
                                break;

                            SecurityPermissionCollection cp = permissions.GetPermissionsByMask(cr.Mask);

                            if (cp.IsEqual(myPermissions))
                            {
                                identicalPermissions[record] = cr;
                                break;
                            }
                        }
                        break;
                }
            }

            // With no matching sets the dialog closes normally.
            if (identicalPermissions.Count == 0)
            {
                return;
            }

            List<RolePermissions> removed = new List<RolePermissions>();
            List<RolePermissions> builtInRolesWithIdenticalPermissions = new List<RolePermissions>();
            // Choosing who goes: a built-in or read-only side is kept and the other chosen;
            // otherwise a New record goes before an existing one, and between two existing ones
            // the later record goes. If the chosen record is itself protected (both sides are), it
            // is only reported.
            foreach (KeyValuePair<RolePermissions, RolePermissions> pair in identicalPermissions)
            {
                RolePermissions replaced = pair.Key;
                RolePermissions replacing = pair.Value;
                // A record already chosen for removal is not processed again as the later side of
                // another pair.
                if (removed.Contains(replaced))
                {
                    continue;
                }
                else
                {
                    RolePermissions toRemove;

                    if ((replaced.Role.BuiltIn) || replaced.Role.Readonly)
                    {
                        toRemove = replacing;
                    }
                    else if ((replacing.Role.BuiltIn) || replacing.Role.Readonly)
                    {
                        toRemove = replaced;
                    }
                    else if (replaced.Type == ModificationType.New)
                    {
                        toRemove = replaced;
                    }
                    else if (replacing.Type == ModificationType.New)
                    {
                        toRemove = replacing;
                    }
                    else
                    {
                        toRemove = replaced;
                    }

                    if (toRemove.Role.BuiltIn || toRemove.Role.Readonly)
                    {
                        builtInRolesWithIdenticalPermissions.Add(toRemove);
                    }
                    else
                    {
                        removed.Add(toRemove);
                    }
                }
            }

            // Warns about protected roles that share permissions; answering No, also the default
            // button, cancels closing and keeps the dialog open.
            if (builtInRolesWithIdenticalPermissions.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("The following built-in roles don't have unique permissions: \n");
                // Names are joined by commas with a line break after every tenth; e.g. twelve
                // names give ten on the first line and "11, 12" on the second. A pending new name
                // is shown before the display name.
                for (int i = 0; i < builtInRolesWithIdenticalPermissions.Count; i++)
                {
                    RolePermissions rp = builtInRolesWithIdenticalPermissions[i];
                    if (rp.NewName != null)
                    {
                        sb.Append(rp.NewName);
                    }
                    else
                    {
                        sb.Append(rp.Role.DisplayName);
                    }
                    if ((i % 10) == 9)
                    {
                        sb.Append("\n");
                    }
                    else if (i != builtInRolesWithIdenticalPermissions.Count - 1)
                    {
                        sb.Append(", ");
                    }
                }
                sb.Append("\nDo you wish to continue?");

                if (MessageBoxManager.Instance.Show(this, sb.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Lists the roles that will be dropped in the same format, and No again keeps the
            // dialog open.
            if (removed.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("The following roles are similar to other roles, and will be removed: \n");
                for (int i = 0; i < removed.Count; i++)
                {
                    RolePermissions rp = removed[i];
                    if (rp.NewName != null)
                    {
                        sb.Append(rp.NewName);
                    }
                    else
                    {
                        sb.Append(rp.Role.DisplayName);
                    }
                    if ((i % 10) == 9)
                    {
                        sb.Append("\n");
                    }
                    else if (i != removed.Count - 1)
                    {
                        sb.Append(", ");
                    }
                }
                sb.Append("\nDo you wish to continue?");

                if (MessageBoxManager.Instance.Show(this, sb.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // After confirmation, roles added in this session lose their record entirely, while
            // loaded roles are marked Deleted so the caller sees them.
            foreach (RolePermissions rp in removed)
            {
                if (rp.Type == ModificationType.New)
                {
                    _modifiedRoles.Remove(rp.Role);
                }
                else
                {
                    rp.Type = ModificationType.Deleted;
                }
            }
        }

        /// <summary>
        /// Saves the current role's edits, then creates an editable role keyed by a new GUID
        /// string, registers a New record and both mappings, selects its row and opens label
        /// editing.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            UpdateLastSelectedRole();

            ListViewItem item = new ListViewItem("New Role");
            SecurityRole role = new SecurityRole(Guid.NewGuid().ToString(), string.Empty, false, null);
            role.DisplayName = "New Role";
            role.Permissions = new SecurityPermissionCollection();
            _currRole = role;
            _modified = true;
            _isNewRole = true;
            RolePermissions record = new RolePermissions(role, ModificationType.New, _entriesType);
            _modifiedRoles[role] = record;
            _roleToLVI[role] = item;
            _LVIToRole[item] = role;
            listViewRoles.Items.Add(item);
            item.Selected = true;
            // The edit ends in AfterLabelEdit; while _isNewRole is set, a duplicate name makes
            // NameExists remove this row and its record.
            item.BeginEdit();
        }

        /// <summary>
        /// Loaded roles get a Deleted record for the caller; roles added in this session are
        /// dropped from the records and both maps. Built-in and read-only roles are refused with a
        /// message.
        /// </summary>
        private void buttonRemove_Click(object sender, EventArgs e)
        {
            if (listViewRoles.SelectedItems.Count == 0)
            {
                return;
            }

            SecurityRole selectedRole = _LVIToRole[listViewRoles.SelectedItems[0]];
            if (selectedRole.BuiltIn)
            {
                MessageBox.Show(this, "You can't delete a built-in role", "Delete failed");
                return;
            }
            if (selectedRole.Readonly)
            {
                MessageBox.Show(this, "You can't delete a read-only role", "Delete failed");
                return;
            }

            RolePermissions record;
            if (!_modifiedRoles.TryGetValue(_currRole, out record))
            {
                if (_roles.Contains(selectedRole))
                {
                    record = new RolePermissions(selectedRole, ModificationType.Deleted, _entriesType);
                    _modifiedRoles[selectedRole] = record;
                }
                else
                {
                    ListViewItem item = _roleToLVI[selectedRole];
                    _roleToLVI.Remove(selectedRole);
                    _LVIToRole.Remove(item);
                }
            }
            else
            {
                if (_roles.Contains(selectedRole))
                {
                    record.Type = ModificationType.Deleted;
                }
                else
                {
                    _modifiedRoles.Remove(selectedRole);
                    ListViewItem item = _roleToLVI[selectedRole];
                    _roleToLVI.Remove(selectedRole);
                    _LVIToRole.Remove(item);
                }
            }

            // Cleared before the row goes, so the selection change raised by the removal does not
            // save check boxes into the removed role and the boxes are then cleared.
            _currRole = null;
            listViewRoles.Items.Remove(listViewRoles.SelectedItems[0]);
        }

        #endregion


        #region Label Editing

        /// <summary>
        /// Blocks editing the names of built-in and read-only roles; for others, saves pending
        /// permission edits before the edit begins.
        /// </summary>
        private void listViewRoles_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            SecurityRole selectedRole = _LVIToRole[listViewRoles.SelectedItems[0]];
            if (selectedRole.BuiltIn)
            {
                e.CancelEdit = true;
                return;
            }
            if (selectedRole.Readonly)
            {
                e.CancelEdit = true;
                return;
            }

            UpdateLastSelectedRole();
        }

        private void listViewRoles_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (e.CancelEdit)
                return;

            ListViewItem item = listViewRoles.Items[e.Item];
            SecurityRole role;
            if (!_LVIToRole.TryGetValue(item, out role))
            {
                return;
            }
            // Falls back to the row's current text when the event carries no new label.
            string name = e.Label ?? item.Text;
            RolePermissions record;
            // The record is created as Modified before validation, so even a rejected name leaves
            // an entry for the role.
            if (!_modifiedRoles.TryGetValue(role, out record))
            {
                record = new RolePermissions(role, ModificationType.Modified, _entriesType);
                _modifiedRoles[role] = record;
            }

            // A rejected name cancels the change, keeping the old text, and reopens editing.
            if (!ValidateRoleName(name, e.Item))
            {
                e.CancelEdit = true;
                item.BeginEdit();
                return;
            }
            _isNewRole = false;

            // Only the record's NewName changes here; an Unchanged role becomes Modified, while
            // New stays New.
            if (record.NewName != name)
            {
                record.NewName = name;
                if (record.Type == ModificationType.Unchanged)
                {
                    record.Type = ModificationType.Modified;
                }
                _modifiedRoles[role] = record;
            }

            // Redraws the check boxes and control states for the selected role.
            DisplaySelectedRole();
        }

        #endregion

        /// <summary>
        /// Clears _isNewRole so a duplicate name during this edit does not delete the row, saves
        /// pending permission edits, refuses protected roles, then starts the label edit handled by
        /// AfterLabelEdit.
        /// </summary>
        private void buttonRename_Click(object sender, EventArgs e)
        {
            _isNewRole = false;
            UpdateLastSelectedRole();
            if (listViewRoles.SelectedItems.Count == 0)
            {
                return;
            }

            SecurityRole selectedRole = _LVIToRole[listViewRoles.SelectedItems[0]];
            if (selectedRole.BuiltIn)
            {
                MessageBox.Show(this, "You can't rename a built-in role", "Rename failed");
                return;
            }
            if (selectedRole.Readonly)
            {
                MessageBox.Show(this, "You can't rename a read-only role", "Rename failed");
                return;
            }

            listViewRoles.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// Checks run in order: blank after trimming, name used by another row, forbidden
        /// characters; each failure shows a message and returns false. E.g. "  " fails the first,
        /// and "Admins" fails the second when another row reads "admins ".
        /// </summary>
        private bool ValidateRoleName(string name, int itemIndex)
        {
            if (string.IsNullOrEmpty(name.Trim()))
            {
                MessageBox.Show(this, EmptyRoleNameMessage, "Rename failed");
                return false;
            }

            if (NameExists(name, itemIndex))
            {
                MessageBox.Show(this, AlreadyExistingRoleNameMessage, "Rename failed");
                return false;
            }

            if (NameContainsInvalidChar(name))
            {
                // The message appends every forbidden character directly after the text.
                MessageBox.Show(this, string.Format("Role name is not allowed to contain one of the following characters{0}", new string(InvalidCharsForRoleName)), "Rename failed");
                return false;
            }

            return true;
        }

        private bool NameContainsInvalidChar(string newName)
        {
            return newName.IndexOfAny(InvalidCharsForRoleName) != -1;
        }

        /// <summary>
        /// Compares with every other row, ignoring case and trailing whitespace. While a new role
        /// is being named, a match also removes that row and the current role's record.
        /// </summary>
        private bool NameExists(string newName, int itemIndex)
        {
            string trimmedName = newName.TrimEnd();
            for (int i = 0; i < listViewRoles.Items.Count; i++)
            {
                if ((itemIndex != i) && (string.Compare(listViewRoles.Items[i].Text.TrimEnd(), trimmedName, true) == 0))
                {
                    if (_isNewRole)
                    {
                        listViewRoles.Items[itemIndex].Remove();
                        _modifiedRoles.Remove(_currRole);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exposes the live record dictionary: Unchanged for untouched loaded roles, plus New,
        /// Modified and Deleted entries.
        /// </summary>
        public IDictionary<SecurityRole, RolePermissions> ModifiedRoles
        {
            get
            {
                return _modifiedRoles;
            }
        }

        /// <summary>
        /// Builds a new array on each read; any of these characters makes a name invalid.
        /// </summary>
        private char[] InvalidCharsForRoleName
        {
            get
            {
                return new[] { '|', '\\', '"', '\'', '/', '[', ']', ':', ';', '<', '>', '+', '=', ',', '?', '*', '@' };
            }
        }

        /// <summary>
        /// Each change goes through ItemCheck, so dependency rules apply and the role is flagged as
        /// edited; only unchecked rows are touched.
        /// </summary>
        private void buttonCheckAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewPermissions.Items)
            {
                if (!item.Checked)
                {
                    item.Checked = true;
                }
            }
        }

        /// <summary>
        /// Each change goes through ItemCheck, so dependents are cleared too and the role is
        /// flagged as edited.
        /// </summary>
        private void buttonClearAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewPermissions.Items)
            {
                if (item.Checked)
                {
                    item.Checked = false;
                }
            }
        }
    }
}
