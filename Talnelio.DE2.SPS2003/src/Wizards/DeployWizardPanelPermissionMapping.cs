/*
 * Lets the user build a permission mapping for a deploy by pairing source security roles with
 * target groups or with target permissions, and lets them edit, remove, import and export those
 * pairs. The constructor copies matching entries from the caller's mapping into a fresh working
 * PermissionMapping through AddMapping. Every later edit also goes through AddMapping and the
 * Remove*Mapping methods, which keep the working mapping, the _changes status table and the paired
 * object-to-row dictionaries in step. Each row of the mapped list carries an embedded combo box;
 * dropping it down shows a checked list box over the panel, and leaving that list commits the
 * checks back into the entries. A role leaves the role lists once it is mapped and returns when
 * its last mapping goes, and AllRolesMappedToGroups and AllRolesMappedToPermissions read exactly
 * that.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common.Security;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Windows;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003.Wizards
{
    // IMPORTANT - DO NOT CHANGE THE MAPPING IN ADDMAPPING (ex: 'mapping.Add(newEntry)' if not
    // must, because the permission template display might be changed.

    public class DeployWizardPanelPermissionMapping : WizardPanel
    {
        #region ctor, fields, etc.

        /// <summary>
        /// Designer component container; Dispose releases it together with the three visual
        /// managers.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The kind of target the user is mapping roles to. UpdateView uses it to decide which role
        /// list and target list are visible, and UpdateButtons uses it to pick the rule that
        /// enables Map.
        /// </summary>
        private enum SelectedTarget
        {
            Permissions,
            Groups
        }

        /// <summary>
        /// Working mapping that the panel edits and exposes through Mapping. It starts empty with
        /// the caller's source and target security and is filled by the constructor's replay. After
        /// that, AddMapping is the only place that adds to it, and the removal methods are the only
        /// places that take from it.
        /// </summary>
        private readonly PermissionMapping _mapping = null;
        /// <summary>
        /// Session status of each entry shown by the panel. Replayed entries start as Unchanged and
        /// new ones as Added. Deleting an Added entry drops its key, while deleting any other entry
        /// keeps the key marked Removed, which is why nearly every scan of this table skips Removed
        /// entries.
        /// </summary>
        private readonly Dictionary<PermissionMappingEntry, ModificationType> _changes =
            new Dictionary<PermissionMappingEntry, ModificationType>();
        /// <summary>
        /// Filled by import with pairs whose source role name matches no source role. Export writes
        /// them back unless a live entry already covers that role name.
        /// </summary>
        private Dictionary<String, String> _unreadMappings = null; // source role name ==> target role name (in strings)
        /// <summary>
        /// Target groups the user may pick from. These are the groups of the nearest item, walking
        /// up from the target item, that has any security entities, or dummy groups when none is
        /// found.
        /// </summary>
        private readonly GroupCollection _validGroups = new GroupCollection();
        /// <summary>
        /// The dictionaries below come in forward and reverse pairs (object to row, row to object).
        /// Any code that adds or removes a row has to update both halves, because handlers look
        /// rows up in either direction and an indexer lookup of a missing key throws.
        /// </summary>
        private readonly Dictionary<SecurityPermission, ListViewItem> _permissionToLVI =
            new Dictionary<SecurityPermission, ListViewItem>();
        /// <summary>
        /// Each source role gets two separate rows, one for the group view (G) and one for the
        /// permission view (P), because a single ListViewItem can belong to only one ListView at a
        /// time.
        /// </summary>
        private readonly Dictionary<SecurityRole, ListViewItem> _roleToLVIG =
            new Dictionary<SecurityRole, ListViewItem>();
        private readonly Dictionary<SecurityRole, ListViewItem> _roleToLVIP =
            new Dictionary<SecurityRole, ListViewItem>();
        private readonly Dictionary<Group, ListViewItem> _groupToLVI =
            new Dictionary<Group, ListViewItem>();
        /// <summary>
        /// Several group entries of one role share a single mapped row, so several keys here can
        /// point to the same row, while the reverse map keeps only the entry that created it.
        /// </summary>
        private readonly Dictionary<PermissionMappingEntry, ListViewItem> _entryToLVI =
            new Dictionary<PermissionMappingEntry, ListViewItem>();
        /// <summary>
        /// Links each embedded combo box to its mapped row so the drop-down handler can find the
        /// row, and links the row back to its combo so removal can detach it.
        /// </summary>
        private readonly Dictionary<ComboBox, ListViewItem> _comboToLVI =
            new Dictionary<ComboBox, ListViewItem>();

        private readonly Dictionary<ListViewItem, SecurityPermission> _LVIToPermission =
            new Dictionary<ListViewItem, SecurityPermission>();
        private readonly Dictionary<ListViewItem, SecurityRole> _LVIGToRole =
            new Dictionary<ListViewItem, SecurityRole>();
        private readonly Dictionary<ListViewItem, SecurityRole> _LVIPToRole =
            new Dictionary<ListViewItem, SecurityRole>();
        private readonly Dictionary<ListViewItem, Group> _LVIToGroup =
            new Dictionary<ListViewItem, Group>();
        private readonly Dictionary<ListViewItem, PermissionMappingEntry> _LVIToEntry =
            new Dictionary<ListViewItem, PermissionMappingEntry>();
        private readonly Dictionary<ListViewItem, ComboBox> _LVIToCombo =
            new Dictionary<ListViewItem, ComboBox>();

        /// <summary>
        /// Keyed by position in the checked list boxes rather than by item. checkedListGroups is
        /// sorted, so these indexes only hold once all items have been added.
        /// </summary>
        private readonly Dictionary<int, SecurityPermission> _CLVIToPermission =
            new Dictionary<int, SecurityPermission>();
        private readonly Dictionary<int, Group> _CLVIToGroup =
            new Dictionary<int, Group>();
        private readonly Dictionary<SecurityPermission, int> _permissionToCLVI =
            new Dictionary<SecurityPermission, int>();
        private readonly Dictionary<Group, int> _groupToCLVI =
            new Dictionary<Group, int>();

        private InfoStoreSecurity _sourceSecurity;
        private InfoStoreSecurity _targetSecurity;
        private InfoStoreSecurityVisualManager _sourceSecurityVisual;
        private InfoStoreSecurityVisualManager _targetSecurityVisual;

        /// <summary>
        /// Row whose combo was last dropped down; the checked lists' Leave handlers commit their
        /// checks to the entry behind this row.
        /// </summary>
        private ListViewItem _selectedLVIEntry = null;
        private SelectedTarget _selectedTarget;
        /// <summary>
        /// Number of checked rows in listViewPermissions and listViewGroups. The ItemCheck handlers
        /// keep these counts, and UpdateButtons reads them to enable Map.
        /// </summary>
        private int _numSelectedPermissions = 0;
        private int _numSelectedGroups = 0;

        /// <summary>
        /// Both start true and only receive the constructor's arguments near the end of the
        /// constructor, so FillForm and the replay of previous entries run with both still true.
        /// </summary>
        private readonly bool _allowGroupMapping = true;
        private readonly bool _allowPermissionMapping = true;
        /// <summary>
        /// While true, checkedListPermissions_ItemCheck ignores check changes, so combo_DropDown
        /// can load an entry's current permissions without the dependency rules altering them.
        /// </summary>
        private bool _updatingDropDown = false;

        /// <summary>
        /// Permission item type of the target item; entries of any other type are skipped during
        /// replay and in the group scans.
        /// </summary>
        private Type _entriesType;
        private readonly InfoItemCollection _sourceItems;
        /// <summary>
        /// Keeps checkedListGroups_Leave from running again while it is still rebuilding rows.
        /// </summary>
        private bool _updating;
        private InfoItem _targetItem;
        /// <summary>
        /// Source item that new entries are tagged with. The value "General", compared
        /// case-insensitively, means the first item of _sourceItems; any other value is looked up
        /// in the source InfoStore. Replay keeps only entries whose SourceItemUrl matches it.
        /// </summary>
        private readonly string _sourceItemURL;
        private InfoStoreVisualManager _sourceVisualManager;
        /// <summary>
        /// Command behind the Edit roles button; buttonEditRules_Click applies the role changes it
        /// reports.
        /// </summary>
        private readonly StartEditRolesCommand _editRolesCommand;
        private ListView listViewPermissions;
        private ColumnHeader columnHeaderAllMembersName;
        private ColumnHeader columnHeaderGroupMembersName;
        private Label label2;
        private ListView listViewGroups;
        private ColumnHeader columnHeader1;
        private RadioButton radioPermissions;
        private RadioButton radioGroups;
        private CheckBox checkBreakInheritance;
        private Button buttonEditRules;
        private ColumnHeader columnHeader2;
        private Button buttonRemove;
        private Button buttonAdd;
        private ListViewEx listViewMapped;
        private ColumnHeader columnHeader3;
        private CheckedListBox checkedListPermissions;
        private CheckedListBox checkedListGroups;
        private ListView listViewRolesG;
        private ListView listViewRolesP;
        private ColumnHeader columnHeader4;
        private Button buttonRemoveAll;
        private Button buttonImport;
        private Button buttonExport;
        private CheckBox checkIsStrict;

        /// <summary>
        /// Convenience constructor that allows both group and permission mapping.
        /// </summary>
        public DeployWizardPanelPermissionMapping(PermissionMapping mapping, InfoItemCollection sourceItems,
            InfoItem targetItem, string sourceItemURL)
            : this(mapping, sourceItems, targetItem, true, true, sourceItemURL)
        {
        }

        /// <summary>
        /// Builds the panel for one source item and one target item. The order of steps matters:
        /// FillForm needs the visual managers and the valid groups, and it must create the role
        /// rows before the replay, because AddMapping removes a mapped role's row by looking it up
        /// in the role dictionaries.
        /// </summary>
        public DeployWizardPanelPermissionMapping(PermissionMapping mapping, InfoItemCollection sourceItems,
            InfoItem targetItem, bool allowPermissionMapping, bool allowGroupMapping, string sourceItemURL)
        {
            // At least one kind must be allowed; with both off, UpdateView would disable both
            // radio buttons and hide every role and target list.
            if (!allowPermissionMapping && !allowGroupMapping)
            {
                throw new DEUnexpectedException("allowPermissionMapping & allowGroupMapping both set to false");
            }

            _sourceItemURL = sourceItemURL;
            this.InitializeComponent();
            // Embedded combos in the mapped list appear only for selected rows;
            // listViewMapped_SelectedIndexChanged also shows only the selected row's combo.
            this.listViewMapped.ShowControlOnlyWhenSelected = true;

            this._sourceSecurity = mapping.SourceSecurity;
            this._targetSecurity = mapping.TargetSecurity;
            // A new, empty mapping is used instead of the caller's instance, and the matching
            // entries are copied into it below.
            this._mapping = new PermissionMapping(mapping.SourceSecurity, mapping.TargetSecurity);
            this._sourceItems = sourceItems;
            this._targetItem = targetItem;

            // create visuals
            this._sourceSecurityVisual = this._sourceSecurity.CreateVisualManager();
            this._targetSecurityVisual = this._targetSecurity.CreateVisualManager();
            // The target item's permission type decides which entries of the caller's mapping
            // belong on this panel.
            this._entriesType = this._targetSecurity.GetPermissionsItemType(this._targetItem);
            this._sourceVisualManager = this._sourceSecurity.InfoStore.CreateVisualManager();

            // Same "General" rule as in FillForm and import: the first source item unless a
            // specific URL was given.
            var si = sourceItems[0];
            if (string.Compare(sourceItemURL, "General", true) != 0) si = this._sourceSecurity.InfoStore[sourceItemURL];
            this._editRolesCommand = new StartEditRolesCommand(this._sourceVisualManager, this._mapping, si);
            // Initial state comes from the command; UpdateButtons later sets it from the source
            // security's AllowCustomizedRoles instead.
            this.buttonEditRules.Enabled = this._editRolesCommand.Enabled;

            // Filled only when dummy groups are used, so that replayed entries naming a dummy
            // group are still accepted by name.
            List<string> validGroupNames = new List<string>();
            // Walks from the target item up through its parents and takes the groups of the first
            // item that has any security entities. Example: if the target has none but its parent
            // has three entities, two of them groups, those two become the valid groups and the
            // walk stops there.
            for (InfoItem item = this._targetItem; item != null; item = item.Parent)
            {
                var secEntities = this._targetSecurity.GetItemSecurityEntities(item);
                if (secEntities.Count == 0)
                {
                    continue; // try to get from parent
                }

                this._validGroups.AddRange(secEntities.GetOfType<Group>());
                break;
            }

            // Covers both the case where no item had entities and the case where the entities
            // found contained no groups.
            if (this._validGroups.Count == 0)
            {
                // No valid groups were found - using dummies instead
                this._validGroups.AddRange(this._targetSecurity.GetDummyGroups(this._entriesType));
                for (int i = 0; i < this._validGroups.Count; i++)
                {
                    validGroupNames.Add(this._validGroups[i].Name);
                }
            }

            // fill the form
            this.FillForm();

            // add previous entries
            foreach (PermissionMappingEntry entry in mapping)
            {
                // Replay filter. An entry is copied only if it has the target's permission type
                // and its kind is allowed. A group entry must also name a valid group, by object
                // or, for dummy groups, by name. Finally, its source item URL must match this
                // panel's, compared case-insensitively.
                if (entry.Type != this._entriesType)
                {
                    continue;
                }

                if (!allowGroupMapping && entry is RoleToGroupEntry)
                {
                    continue;
                }

                if (!allowPermissionMapping && entry is RoleToPermissionsEntry)
                {
                    continue;
                }

                if (entry is RoleToGroupEntry &&
                    !this._validGroups.Contains(((RoleToGroupEntry)entry).Group) &&
                    !validGroupNames.Contains(((RoleToGroupEntry)entry).Group.Name))
                {
                    continue;
                }

                if (string.Compare(entry.SourceItemUrl, this._sourceItemURL, true) == 0)
                {
                    // The clone is what gets stored in _mapping and _changes. AddMapping called
                    // with newEntryExistedPreviously true returns Unchanged, so replayed entries
                    // are not reported as additions.
                    PermissionMappingEntry clone = (PermissionMappingEntry)entry.Clone();
                    this._changes[clone] = this.AddMapping(clone, true, true);
                }
            }
            this.checkIsStrict.Checked = this._mapping.IsStrict;
            this.checkBreakInheritance.Checked = this._mapping.BreakInheritance;

            this._allowGroupMapping = allowGroupMapping;
            this._allowPermissionMapping = allowPermissionMapping;

            // set selection
            if (this._allowGroupMapping)
            {
                // Groups is preferred whenever group mapping is allowed. Setting a radio button
                // raises the CheckedChanged handlers when its value actually changes, and those
                // clear the target checks.
                this._selectedTarget = SelectedTarget.Groups;
                this.radioGroups.Checked = true;
            }
            else
            {
                this._selectedTarget = SelectedTarget.Permissions;
                this.radioPermissions.Checked = true;
            }

            // Applies visibility and button state once the allow flags hold their final values.
            this.UpdateView();
        }
        #endregion

        /// <summary>
        /// Disposes the three visual managers the constructor created, then the designer
        /// components. The manager fields are nulled, so a repeated call does not dispose them
        /// twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_sourceSecurityVisual != null)
                {
                    _sourceSecurityVisual.Dispose();
                    _sourceSecurityVisual = null;
                }
                if (_targetSecurityVisual != null)
                {
                    _targetSecurityVisual.Dispose();
                    _targetSecurityVisual = null;
                }
                if (_sourceVisualManager != null)
                {
                    _sourceVisualManager.Dispose();
                    _sourceVisualManager = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Switching target first clears every check in both target lists, so checks made for one
        /// kind never carry over into the other.
        /// </summary>
        private void radioPermissions_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UncheckAll();
            this._selectedTarget = SelectedTarget.Permissions;
            this.UpdateView();
        }

        private void radioGroups_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UncheckAll();
            this._selectedTarget = SelectedTarget.Groups;
            this.UpdateView();
        }

        /// <summary>
        /// Rebuilds the role, group and mapped lists from scratch. The constructor calls it before
        /// any entries are replayed, and it clears the mapped list and its row maps so the replay
        /// starts from an empty view.
        /// </summary>
        private void FillForm()
        {
            this._roleToLVIG.Clear();
            this._LVIGToRole.Clear();
            this._roleToLVIP.Clear();
            this._LVIPToRole.Clear();
            this.listViewRolesG.Items.Clear();
            this.listViewRolesP.Items.Clear();

            // Roles come from the chosen source item under the "General" rule; each role gets a
            // row in both role lists with the same display text.
            var si = this._sourceItems[0];
            if (string.Compare(this._sourceItemURL, "General", true) != 0) si = this._sourceSecurity.InfoStore[this._sourceItemURL];
            SecurityRoleCollection roles = this._sourceSecurity.GetRoles(si);
            foreach (SecurityRole sRole in roles)
            {
                string displayName = this._sourceSecurityVisual.GetSecurityRoleDisplayName(sRole);
                ListViewItem itemG = new ListViewItem(displayName);
                ListViewItem itemP = new ListViewItem(displayName);
                this.listViewRolesG.Items.Add(itemG);
                this.listViewRolesP.Items.Add(itemP);
                this._roleToLVIG[sRole] = itemG;
                this._LVIGToRole[itemG] = sRole;
                this._roleToLVIP[sRole] = itemP;
                this._LVIPToRole[itemP] = sRole;
            }

            this._groupToLVI.Clear();
            this._LVIToGroup.Clear();
            this.listViewGroups.Items.Clear();
            // Each valid group goes into both the checkable group list and the sorted checked list
            // used by the combos.
            foreach (Group group in this._validGroups)
            {
                int imgIndex = this._targetSecurityVisual.GetImageListIconIndex(group);
                ListViewItem item = new ListViewItem(group.DisplayName, imgIndex);
                this.listViewGroups.Items.Add(item);
                this.checkedListGroups.Items.Add(group.DisplayName);
                this._groupToLVI[group] = item;
                this._LVIToGroup[item] = group;
            }

            // Indexes are looked up only after every group has been added, because
            // checkedListGroups is sorted and each insertion can shift earlier items. Example:
            // adding "B" then "A" leaves "A" at 0 and "B" at 1, which is what FindStringExact
            // reports. Two groups with the same display name get the same index, and the later one
            // takes the _CLVIToGroup slot.
            this._CLVIToGroup.Clear();
            foreach (Group group in this._validGroups)
            {
                int I = this.checkedListGroups.FindStringExact(group.DisplayName);
                this._CLVIToGroup[I] = group;
                this._groupToCLVI[group] = I;
            }

            this._entryToLVI.Clear();
            this._LVIToEntry.Clear();
            this.listViewMapped.Items.Clear();
        }

        /// <summary>
        /// Shows the role list and target list for the selected target and hides the other pair. A
        /// kind that is not allowed stays hidden and its radio button disabled even if it is the
        /// selected target. Ends with UpdateButtons so button state always follows the view.
        /// </summary>
        private void UpdateView()
        {
            this.listViewPermissions.Visible = (this._selectedTarget == SelectedTarget.Permissions) ? true : false;
            this.listViewGroups.Visible = (this._selectedTarget == SelectedTarget.Groups) ? true : false;
            this.listViewRolesG.Visible = (this._selectedTarget == SelectedTarget.Groups) ? true : false;
            this.listViewRolesP.Visible = (this._selectedTarget == SelectedTarget.Permissions) ? true : false;

            if (this._allowGroupMapping == false)
            {
                this.radioGroups.Enabled = false;
                this.listViewGroups.Visible = false;
                this.listViewRolesG.Visible = false;
            }

            if (this._allowPermissionMapping == false)
            {
                this.radioPermissions.Enabled = false;
                this.listViewPermissions.Visible = false;
                this.listViewRolesP.Visible = false;
            }

            this.UpdateButtons();
        }

        /// <summary>
        /// Clearing a checked item raises the ItemCheck handlers, which keeps the checked counters
        /// in step.
        /// </summary>
        private void UncheckAll()
        {
            foreach (ListViewItem item in this.listViewGroups.Items)
            {
                item.Checked = false;
            }
            foreach (ListViewItem item in this.listViewPermissions.Items)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// Remove needs a selected mapped row. Map needs a selected role in the visible role list
        /// and at least one checked target in the matching target list.
        /// </summary>
        private void UpdateButtons()
        {
            this.buttonRemove.Enabled = (this.listViewMapped.SelectedItems.Count > 0) ? true : false;

            if (this._selectedTarget == SelectedTarget.Permissions)
            {
                this.buttonAdd.Enabled = (this.listViewRolesP.SelectedItems.Count > 0 &&
                    this._numSelectedPermissions > 0) ? true : false;
            }
            else if (this._selectedTarget == SelectedTarget.Groups)
            {
                this.buttonAdd.Enabled = (this.listViewRolesG.SelectedItems.Count > 0 &&
                    this._numSelectedGroups > 0) ? true : false;
            }

            // Edit roles follows the source security's setting on every refresh, replacing the
            // value taken from the command in the constructor.
            this.buttonEditRules.Enabled = (this._sourceSecurity.AllowCustomizedRoles == true) ? true : false;
        }

        /// <summary>
        /// ItemCheck is raised before the check state changes, so the counter follows e.NewValue
        /// rather than the item's Checked.
        /// </summary>
        private void listViewGroups_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                this._numSelectedGroups++;
            }
            else
            {
                this._numSelectedGroups--;
            }
            this.UpdateView();
        }

        /// <summary>
        /// Keeps permission checks consistent. Checking a permission also checks every other listed
        /// permission that it names as a dependency or whose first mask word is contained in its
        /// own. Unchecking one unchecks every visible permission that depends on it.
        /// </summary>
        private void listViewPermissions_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                this._numSelectedPermissions++;
            }
            else
            {
                this._numSelectedPermissions--;
            }

            ListViewItem item = this.listViewPermissions.Items[e.Index];
            this._LVIToPermission.TryGetValue(item, out SecurityPermission curPerm);
            if (e.NewValue == CheckState.Checked)
            {
                foreach (SecurityPermission perm in this._permissionToLVI.Keys)
                {
                    if (perm != curPerm)
                    {
                        // Containment test is (cur & p) == p on the first mask word. Example: cur
                        // 6 (binary 110) and p 2 (010) give 6 & 2 = 2, so p is checked too; p 1
                        // (001) gives 0, so it is not. A permission whose first word is 0 passes
                        // for every cur.
                        if ((curPerm.Dependencies != null && curPerm.Dependencies.Contains(perm)) ||
                            (curPerm.Value[0] & perm.Value[0]) == perm.Value[0])
                        {
                            ListViewItem LVIPerm = this._permissionToLVI[perm];
                            // The handler is detached around the programmatic check so it does not
                            // re-enter itself. That is why the counter is adjusted here by hand,
                            // and only when the item was not already checked. It also means
                            // propagation reaches only the clicked permission's direct matches,
                            // not their own dependencies.
                            this.listViewPermissions.ItemCheck -= new ItemCheckEventHandler(this.listViewPermissions_ItemCheck);
                            if (!LVIPerm.Checked)
                            {
                                this._numSelectedPermissions++;
                            }
                            LVIPerm.Checked = true;
                            this.listViewPermissions.ItemCheck += new ItemCheckEventHandler(this.listViewPermissions_ItemCheck);
                        }
                    }
                }
            }
            else
            {
                foreach (var kvp in this._permissionToLVI)
                {
                    var removedPerm = kvp.Key;
                    // Permissions hidden for the target item are left untouched when a permission
                    // is unchecked.
                    if (this._targetSecurityVisual.IsPermissionVisible(this._targetItem, removedPerm) == false)
                    {
                        continue;
                    }

                    // removedPerm is being disabled - disable all its dependents (if any are enabled)
                    if (removedPerm.Dependencies != null && removedPerm.Dependencies.Contains(curPerm))
                    {
                        ListViewItem LVIPerm = this._permissionToLVI[removedPerm];
                        // Same detach pattern as above, decrementing only for items that were
                        // actually checked.
                        this.listViewPermissions.ItemCheck -= new ItemCheckEventHandler(this.listViewPermissions_ItemCheck);
                        if (LVIPerm.Checked)
                        {
                            this._numSelectedPermissions--;
                        }
                        LVIPerm.Checked = false;
                        this.listViewPermissions.ItemCheck += new ItemCheckEventHandler(this.listViewPermissions_ItemCheck);
                    }
                }
            }

            this.UpdateView();
        }

        /// <summary>
        /// At most one combo is visible at a time: all are hidden, then the first selected row's
        /// combo is shown.
        /// </summary>
        private void listViewMapped_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.UpdateView();

            foreach (ComboBox comboBox in this._LVIToCombo.Values)
            {
                comboBox.Visible = false;
            }

            if (this.listViewMapped.SelectedItems.Count > 0)
            {
                ComboBox selectedCombo = this._LVIToCombo[this.listViewMapped.SelectedItems[0]];
                selectedCombo.Visible = true;
            }
        }

        /// <summary>
        /// Throws if the selected row has no role behind it, meaning the role rows and _LVIPToRole
        /// are out of step; otherwise it only refreshes the Map button.
        /// </summary>
        private void listViewRolesP_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.listViewRolesP.SelectedItems.Count == 0)
            {
                return;
            }
            if (this._LVIPToRole.TryGetValue(this.listViewRolesP.SelectedItems[0], out SecurityRole selSecurityRole) == false)
            {
                throw new DEUnexpectedException();
            }
            this.UpdateView();
        }

        /// <summary>
        /// Same check as for the permission role list, against the group role rows.
        /// </summary>
        private void listViewRolesG_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.listViewRolesG.SelectedItems.Count == 0)
            {
                return;
            }
            if (this._LVIGToRole.TryGetValue(this.listViewRolesG.SelectedItems[0], out SecurityRole selSecurityRole) == false)
            {
                throw new DEUnexpectedException();
            }
            this.UpdateView();
        }

        /// <summary>
        /// The combo serves only as a display and a trigger. It holds no items, code sets its text,
        /// and its key handlers swallow every key so nothing can be typed. ItemHeight 1 with
        /// IntegralHeight off keeps its own drop-down small, while combo_DropDown shows a checked
        /// list under it. Its width matches the Target column plus one pixel.
        /// </summary>
        private ComboBox CreateComboBox()
        {
            ComboBox combo = new ComboBox();
            combo.DropDown += new EventHandler(this.combo_DropDown);
            combo.KeyPress += new KeyPressEventHandler(combo_KeyPress);
            combo.KeyDown += new KeyEventHandler(combo_KeyDown);
            combo.Width = this.listViewMapped.Columns[1].Width + 1;
            combo.DropDownStyle = ComboBoxStyle.DropDown;
            combo.ItemHeight = 1;
            combo.IntegralHeight = false;
            combo.Visible = false;
            return combo;
        }

        /// <summary>
        /// Marks every key as handled so the combo's text stays as code set it.
        /// </summary>
        private static void combo_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private static void combo_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Opens the editor for a mapped row. It finds the row and entry behind the combo and moves
        /// the matching checked list to the top-level control so it can float over the whole
        /// wizard. It then pre-checks the current targets and gives the list focus; that list's
        /// Leave handler later commits the changes.
        /// </summary>
        private void combo_DropDown(object sender, System.EventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo == null)
            {
                return;
            }

            this._selectedLVIEntry = this._comboToLVI[combo];
            this._LVIToEntry.TryGetValue(this._selectedLVIEntry, out PermissionMappingEntry selEntry);

            // compute offsets
            Control ctrl = this;
            // Sums Left and Top from this panel up to, but not including, the containing Form (or
            // the topmost parent). Example: a panel at (10,40) inside a host at (5,5) on a Form
            // gives offsets (15,45).
            int xOffset = 0, yOffset = 0;
            while (ctrl.Parent != null && !(ctrl is Form))
            {
                xOffset += ctrl.Left;
                yOffset += ctrl.Top;
                ctrl = ctrl.Parent;
            }

            // make sure check-lists are on top of all other controls
            this.checkedListGroups.Parent = ctrl;
            this.checkedListGroups.BringToFront();
            this.checkedListPermissions.Parent = ctrl;
            this.checkedListPermissions.BringToFront();

            // A group row stands for every live group entry of its role, so a check is set for
            // each group mapped to that role, not only for the entry behind the row.
            if (selEntry is RoleToGroupEntry)
            {
                this._updatingDropDown = true;
                ClearCheckList(this.checkedListGroups);

                foreach (PermissionMappingEntry entry in this._changes.Keys)
                {
                    if (this._changes[entry] == ModificationType.Removed)
                    {
                        continue;
                    }
                    if (!(entry is RoleToGroupEntry))
                    {
                        continue;
                    }

                    if (entry.SourceRole != selEntry.SourceRole)
                    {
                        continue;
                    }

                    // The index comes from _groupToCLVI, so the entry's group must be one of the
                    // valid groups that FillForm added.
                    int index = this._groupToCLVI[((RoleToGroupEntry)entry).Group];
                    this.checkedListGroups.SetItemChecked(index, true);
                }

                // Placed two pixels right of the combo's left edge and two pixels below its
                // bottom, shifted by the panel offsets and the mapped list's position.
                this.checkedListGroups.Left = xOffset + this.listViewMapped.Left + combo.Left + 2;
                this.checkedListGroups.Width = combo.Width;
                this.checkedListGroups.Top = yOffset + this.listViewMapped.Top + combo.Top + combo.Height + 2;
                this.checkedListGroups.SelectedIndex = 0;
                this.checkedListGroups.Visible = true;
                this.checkedListGroups.Focus();
                this._updatingDropDown = false;
            }
            else if (selEntry is RoleToPermissionsEntry)
            {
                this._updatingDropDown = true;
                ClearCheckList(this.checkedListPermissions);

                // Pre-checks by position, asking the entry's TargetPermissions about the
                // permission registered at each index.
                for (int i = 0; i < this.checkedListPermissions.Items.Count; i++)
                {
                    SecurityPermission permission = this._CLVIToPermission[i];
                    if (((RoleToPermissionsEntry)selEntry).TargetPermissions.Contains(permission) == false)
                    {
                        continue;
                    }

                    this.checkedListPermissions.SetItemChecked(i, true);
                }

                this.checkedListPermissions.Left = this.listViewMapped.Left + combo.Left + 2;
                this.checkedListPermissions.Width = combo.Width;
                this.checkedListPermissions.Top = this.listViewMapped.Top + combo.Top + combo.Height + 2;
                this.checkedListPermissions.SelectedIndex = 0;
                this.checkedListPermissions.Visible = true;
                this.checkedListPermissions.Focus();
                this._updatingDropDown = false;
            }

            this.UpdateView();
        }

        /// <summary>
        /// Clears the selection and every check of a list before an entry's current targets are
        /// loaded into it.
        /// </summary>
        private static void ClearCheckList(CheckedListBox list)
        {
            list.ClearSelected();
            for (int j = 0; j < list.Items.Count; j++)
            {
                list.SetItemChecked(j, false);
            }
        }

        /// <summary>
        /// Commits permission checks to the entry behind _selectedLVIEntry. Each checked permission
        /// is added to TargetPermissions if missing, each unchecked one is removed, and the row and
        /// combo show the checked display names joined by "; ". Example: checks on P1 and P3 give
        /// "P1; P3". The entry becomes Modified unless it was added in this session, in which case
        /// it stays Added.
        /// </summary>
        private void checkedListPermissions_Leave(object sender, EventArgs e)
        {
            this.checkedListPermissions.Visible = false;
            PermissionMappingEntry curEntry = this._LVIToEntry[this._selectedLVIEntry];

            string allSelectedPermissions = "";
            for (int i = 0; i < this.checkedListPermissions.Items.Count; i++)
            {
                SecurityPermission permission = this._CLVIToPermission[i];
                if (this.checkedListPermissions.CheckedIndices.Contains(i))
                {
                    if (((RoleToPermissionsEntry)curEntry).TargetPermissions.Contains(permission) == false)
                    {
                        ((RoleToPermissionsEntry)curEntry).TargetPermissions.Add(permission);
                    }

                    if (allSelectedPermissions == "")
                    {
                        allSelectedPermissions += permission.DisplayName;
                    }
                    else
                    {
                        allSelectedPermissions += "; " + permission.DisplayName;
                    }
                }
                else
                {
                    if (((RoleToPermissionsEntry)curEntry).TargetPermissions.Contains(permission))
                    {
                        ((RoleToPermissionsEntry)curEntry).TargetPermissions.Remove(permission);
                    }
                }
            }
            ComboBox combo = this._LVIToCombo[this._selectedLVIEntry];
            this._selectedLVIEntry.SubItems[1].Text = allSelectedPermissions;
            combo.Text = allSelectedPermissions;

            if (this._changes[curEntry] != ModificationType.Added)
            {
                this._changes[curEntry] = ModificationType.Modified;
            }
        }

        /// <summary>
        /// Commits group checks for the role of the row being edited, in two passes over the role's
        /// group entries.
        /// </summary>
        private void checkedListGroups_Leave(object sender, EventArgs e)
        {
            if (this._updating)
            {
                return;
            }

            this._updating = true;
            this.checkedListGroups.Visible = false;
            PermissionMappingEntry selEntry = this._LVIToEntry[this._selectedLVIEntry];

            // Pass one walks the role's live group entries. An entry whose group is unchecked is
            // queued for removal, and a still-checked group is unchecked in the list so that pass
            // two only sees new groups. Removals are queued because RemoveMapping changes
            // _changes, which cannot change while it is being enumerated.
            List<PermissionMappingEntry> remove = new List<PermissionMappingEntry>();
            foreach (PermissionMappingEntry entry in this._changes.Keys)
            {
                if (entry.Type != this._entriesType)
                {
                    continue;
                }

                if (this._changes[entry] == ModificationType.Removed)
                {
                    continue;
                }
                if (!(entry is RoleToGroupEntry))
                {
                    continue;
                }

                if (entry.SourceRole != selEntry.SourceRole)
                {
                    continue;
                }

                int CLVIGroupIndex = this._groupToCLVI[((RoleToGroupEntry)entry).Group];
                if (this.checkedListGroups.CheckedIndices.Contains(CLVIGroupIndex) == false)
                {
                    remove.Add(entry);
                }
                else
                {
                    this.checkedListGroups.SetItemChecked(CLVIGroupIndex, false);
                }
            }

            foreach (PermissionMappingEntry entry in remove)
            {
                // singleMap removes one entry at a time. It rewrites the shared row text, or, when
                // the role's last group goes, removes the row and returns the role to the role
                // list.
                this.RemoveMapping(entry, singleMap: true);
            }

            // Pass two adds an entry for each group still checked. Example: a role mapped to A and
            // B is edited to B and C. A is removed, leaving row text "B"; B is skipped because
            // pass one unchecked it; C is added and AddMapping appends it to the existing row,
            // giving "B; C".
            for (int i = 0; i < this.checkedListGroups.Items.Count; i++)
            {
                Group group = this._CLVIToGroup[i];

                if (this.checkedListGroups.CheckedIndices.Contains(i))
                {
                    RoleToGroupEntry entry = new RoleToGroupEntry(this._sourceItemURL, selEntry.SourceRole, group,
                        this._entriesType);
                    this.AddMapping(entry, true, false);
                    this._changes[entry] = ModificationType.Added;
                }
            }
            this._updating = false;
        }

        // DO ***NOT*** CHANGE mapping !!!!
        private ModificationType AddMapping(PermissionMappingEntry newEntry, bool addToMapping,
            bool newEntryExistedPreviously)
        {
            // create LVI
            ListViewItem LVI = null;

            // Returns Unchanged for an entry that existed before this session and Added otherwise.
            // Callers record the status in _changes themselves, because AddMapping does not touch
            // that table.
            ModificationType modificationType = ModificationType.Unchanged;
            if (!newEntryExistedPreviously)
            {
                modificationType = ModificationType.Added;
            }

            if (newEntry is RoleToGroupEntry)
            {
                // Group entries of one role share a row. The scan looks for another live group
                // entry of the same role and type in _changes and reuses its row; the new entry
                // itself is skipped in case it is already a key there.
                RoleToGroupEntry entry = newEntry as RoleToGroupEntry;

                // first go over existing changes and check if this change was already added earlier
                foreach (PermissionMappingEntry prevEntry in this._changes.Keys)
                {
                    if (prevEntry.Type != this._entriesType)
                    {
                        continue;
                    }

                    if (this._changes[prevEntry] == ModificationType.Removed)
                    {
                        continue; // ignore
                    }

                    if (prevEntry == newEntry)
                    {
                        continue;
                    }

                    if (prevEntry.SourceRole != entry.SourceRole)
                    {
                        continue;
                    }

                    if (!(prevEntry is RoleToGroupEntry))
                    {
                        continue;
                    }

                    this._entryToLVI.TryGetValue(prevEntry, out LVI);
                    break;
                }

                // No row exists yet for this role, so a new row with the role display name and
                // group name is added, with a combo embedded in column 1 at the row's index.
                if (LVI == null)
                {
                    string displaySourceRole = this._sourceSecurityVisual.GetSecurityRoleDisplayName(entry.SourceRole);
                    LVI = new ListViewItem(new string[] { displaySourceRole, entry.Group.DisplayName });
                    var combo = this.CreateComboBox();
                    combo.Text = entry.Group.DisplayName;
                    this.listViewMapped.Items.Add(LVI);
                    this.listViewMapped.AddEmbeddedControl(combo, 1, LVI.Index, DockStyle.Fill);

                    this._entryToLVI[newEntry] = LVI;
                    this._LVIToEntry[LVI] = newEntry;

                    this._comboToLVI[combo] = LVI;
                    this._LVIToCombo[LVI] = combo;
                }
                else
                {
                    // The row already exists, so the group name is appended to both the row text
                    // and the combo. Example: "G1" plus G2 gives "G1; G2". Only the new entry's
                    // forward mapping is recorded; the row's reverse mapping keeps pointing at the
                    // entry that created the row.
                    LVI.SubItems[1].Text += "; " + entry.Group.DisplayName;
                    this._entryToLVI[newEntry] = LVI;
                    ComboBox combo = this._LVIToCombo[LVI];
                    combo.Text += "; " + entry.Group.DisplayName;
                }

                // Once a role has any group mapping, its row leaves the group role list;
                // RemoveGroupMapping puts it back when the role's last group mapping goes. The
                // lookup throws if the role has no row.
                ListViewItem itemG = this._roleToLVIG[newEntry.SourceRole];
                this.listViewRolesG.Items.Remove(itemG);
            }
            else if (newEntry is RoleToPermissionsEntry)
            {
                // Each permission entry gets a row of its own, whose target text lists its
                // permissions joined by "; ".
                string displaySourceRole = this._sourceSecurityVisual.GetSecurityRoleDisplayName(newEntry.SourceRole);
                string allSelectedPermissions = "";
                foreach (SecurityPermission permission in ((RoleToPermissionsEntry)newEntry).TargetPermissions)
                {
                    if (allSelectedPermissions == "")
                    {
                        allSelectedPermissions += permission.DisplayName;
                    }
                    else
                    {
                        allSelectedPermissions += "; " + permission.DisplayName;
                    }
                }

                LVI = new ListViewItem(new string[] { displaySourceRole, allSelectedPermissions });
                var combo = this.CreateComboBox();
                combo.Text = allSelectedPermissions;
                this.listViewMapped.Items.Add(LVI);
                this.listViewMapped.AddEmbeddedControl(combo, 1, LVI.Index, DockStyle.Fill);

                this._entryToLVI[newEntry] = LVI;
                this._LVIToEntry[LVI] = newEntry;

                this._comboToLVI[combo] = LVI;
                this._LVIToCombo[LVI] = combo;

                // As with groups, the role's row leaves the permission role list until
                // RemovePermissionMapping returns it.
                ListViewItem itemP = this._roleToLVIP[newEntry.SourceRole];
                this.listViewRolesP.Items.Remove(itemP);
            }

            // add to mapping?
            if (addToMapping)
            {
                // Every call in this class passes true, so each entry shown on the panel is also
                // in the working mapping.
                this._mapping.Add(newEntry);
            }

            return modificationType;
        }

        /// <summary>
        /// Dispatches by entry kind. singleMap affects group entries only: false removes every
        /// group mapping of the entry's role together with its row, while true removes just this
        /// entry.
        /// </summary>
        private void RemoveMapping(PermissionMappingEntry entry, bool singleMap = false)
        {
            if (entry is RoleToPermissionsEntry)
            {
                this.RemovePermissionMapping(entry);
            }
            else if (entry is RoleToGroupEntry)
            {
                this.RemoveGroupMapping(entry, singleMap);
            }
        }

        private void RemoveGroupMapping(PermissionMappingEntry oldEntry, bool singleMap)
        {
            ListViewItem LVI = null;

            // Whole-role removal, used by Remove, Remove All, the Delete key and the role
            // deletions reported by Edit roles.
            if (singleMap == false)
            {
                List<PermissionMappingEntry> remove = new List<PermissionMappingEntry>();
                // Rows and dictionaries are cleaned while scanning. _changes and _mapping are
                // updated only afterwards from the remove list, because _changes is being
                // enumerated here.
                foreach (PermissionMappingEntry entry in this._changes.Keys)
                {
                    if (entry.Type != this._entriesType)
                    {
                        continue;
                    }

                    if (this._changes[entry] == ModificationType.Removed)
                    {
                        continue; // ignore
                    }

                    if (!(entry is RoleToGroupEntry))
                    {
                        continue;
                    }

                    if (oldEntry.SourceRole != entry.SourceRole)
                    {
                        continue;
                    }

                    LVI = this._entryToLVI[entry];

                    // The shared row's combo is detached at the role's first entry. For the role's
                    // other entries the combo lookup then fails, and only their map entries are
                    // dropped.
                    if (this._LVIToCombo.TryGetValue(LVI, out ComboBox combo))
                    {
                        // remove from Combo
                        combo.DropDown -= new EventHandler(this.combo_DropDown);
                        combo.KeyPress -= new KeyPressEventHandler(combo_KeyPress);
                        combo.KeyDown -= new KeyEventHandler(combo_KeyDown);
                        this.listViewMapped.RemoveEmbeddedControl(combo);
                        this.listViewMapped.Items.Remove(LVI);
                        this._LVIToCombo.Remove(LVI);
                        this._comboToLVI.Remove(combo);
                    }

                    // remove from LVI
                    this._entryToLVI.Remove(entry);
                    this._LVIToEntry.Remove(LVI);

                    if (this.listViewMapped.Items.Contains(LVI))
                    {
                        this.listViewMapped.Items.Remove(LVI);
                    }

                    remove.Add(entry);
                }

                // Entries added in this session vanish from _changes, while earlier ones stay
                // marked Removed, so the change set still reports them.
                foreach (var entry in remove)
                {
                    if (this._changes[entry] != ModificationType.Added)
                    {
                        this._changes[entry] = ModificationType.Removed;
                    }
                    else
                    {
                        this._changes.Remove(entry);
                    }
                    this._mapping.Remove(entry);
                }

                // Returns the role's row to the group role list so the role can be mapped again.
                LVI = this._roleToLVIG[oldEntry.SourceRole];
                this.listViewRolesG.Items.Add(LVI);
                return;
            }

            // Single-entry removal drops the entry from the maps, _changes and the mapping, then
            // rebuilds the row text from the role's remaining live group entries.
            LVI = this._entryToLVI[oldEntry];
            this._entryToLVI.Remove(oldEntry);

            if (this._changes[oldEntry] != ModificationType.Added)
            {
                this._changes[oldEntry] = ModificationType.Removed;
            }
            else
            {
                this._changes.Remove(oldEntry);
            }
            this._mapping.Remove(oldEntry);

            {
                // Collects the display names of the role's remaining live group entries, joined by
                // "; ". Example: entries A, B and C with B removed give "A; C".
                string allSelectedPermissions = "";
                foreach (var kvp in this._changes)
                {
                    PermissionMappingEntry entry = kvp.Key;

                    if (this._changes[entry] == ModificationType.Removed)
                    {
                        continue;
                    }

                    if (entry.Type != this._entriesType)
                    {
                        continue;
                    }

                    if (!(entry is RoleToGroupEntry))
                    {
                        continue;
                    }

                    if (oldEntry.SourceRole != entry.SourceRole)
                    {
                        continue;
                    }

                    if (allSelectedPermissions == "")
                    {
                        allSelectedPermissions += ((RoleToGroupEntry)entry).Group.DisplayName;
                    }
                    else
                    {
                        allSelectedPermissions += "; " + ((RoleToGroupEntry)entry).Group.DisplayName;
                    }
                }

                {
                    var combo = this._LVIToCombo[LVI];
                    // No group is left for the role, so the row and its combo are removed and the
                    // role row goes back to the group list, as in the whole-role path.
                    if (allSelectedPermissions == "")
                    {
                        combo.DropDown -= new EventHandler(this.combo_DropDown);
                        combo.KeyPress -= new KeyPressEventHandler(combo_KeyPress);
                        combo.KeyDown -= new KeyEventHandler(combo_KeyDown);
                        this.listViewMapped.RemoveEmbeddedControl(combo);
                        this.listViewMapped.Items.Remove(LVI);
                        this._LVIToCombo.Remove(LVI);
                        this._comboToLVI.Remove(combo);
                        this._LVIToEntry.Remove(LVI);
                        this.listViewMapped.Items.Remove(LVI);

                        LVI = this._roleToLVIG[oldEntry.SourceRole];
                        this.listViewRolesG.Items.Add(LVI);
                        return;
                    }

                    // Otherwise the row and its combo show the remaining groups.
                    combo.Text = allSelectedPermissions;
                    LVI.SubItems[1].Text = allSelectedPermissions;
                }
            }
        }

        /// <summary>
        /// Removes a permission entry's own row and combo and updates _changes and the mapping as
        /// in the group path. It then returns the role row to the permission role list unless the
        /// row is already there.
        /// </summary>
        private void RemovePermissionMapping(PermissionMappingEntry oldEntry)
        {
            var LVI = this._entryToLVI[oldEntry];

            var combo = this._LVIToCombo[LVI];
            combo.DropDown -= new EventHandler(this.combo_DropDown);
            combo.KeyPress -= new KeyPressEventHandler(combo_KeyPress);
            combo.KeyDown -= new KeyEventHandler(combo_KeyDown);
            this._LVIToCombo.Remove(LVI);
            this._comboToLVI.Remove(combo);
            this.listViewMapped.RemoveEmbeddedControl(combo);
            this.listViewMapped.Items.Remove(LVI);

            if (this._changes[oldEntry] != ModificationType.Added)
            {
                this._changes[oldEntry] = ModificationType.Removed;
            }
            else
            {
                this._changes.Remove(oldEntry);
            }
            this._mapping.Remove(oldEntry);

            LVI = this._roleToLVIP[oldEntry.SourceRole];
            if (this.listViewRolesP.Items.Contains(LVI) == false)
            {
                this.listViewRolesP.Items.Add(LVI);
            }
        }

        /// <summary>
        /// Runs the role editor and, only if it reports success, applies each role change to the
        /// lists and mappings.
        /// </summary>
        private void buttonEditRules_Click(object sender, System.EventArgs e)
        {
            if (this._editRolesCommand.Execute())
            {
                foreach (var kvp in this._editRolesCommand.Changes)
                {
                    SecurityRole role = kvp.Key;
                    RolePermissions info = kvp.Value;
                    switch (info.Type)
                    {
                        // For a deleted role, the first live entry found for it is removed through
                        // RemoveMapping, which for a group entry takes all of the role's group
                        // entries. The role's rows then leave both role lists and all four role
                        // maps.
                        case ModificationType.Removed:
                            {
                                // we have to remove existed mappings
                                PermissionMappingEntry mapping = null;
                                foreach (PermissionMappingEntry entry in this._changes.Keys)
                                {
                                    if (this._changes[entry] == ModificationType.Removed)
                                    {
                                        continue;
                                    }
                                    if (entry.SourceRole != role)
                                    {
                                        continue;
                                    }
                                    mapping = entry;
                                    break;
                                }

                                if (mapping != null)
                                {
                                    this.RemoveMapping(mapping);
                                }

                                ListViewItem itemG = this._roleToLVIG[role];
                                this.listViewRolesG.Items.Remove(itemG);
                                this._LVIGToRole.Remove(itemG);
                                this._roleToLVIG.Remove(role);

                                ListViewItem itemP = this._roleToLVIP[role];
                                this.listViewRolesP.Items.Remove(itemP);
                                this._LVIPToRole.Remove(itemP);
                                this._roleToLVIP.Remove(role);
                            }
                            break;

                        // For a new role, rows are added to both role lists using role.DisplayName
                        // rather than the visual manager's display name that FillForm uses.
                        case ModificationType.Added:
                            {
                                ListViewItem itemG = new ListViewItem(role.DisplayName);
                                ListViewItem itemP = new ListViewItem(role.DisplayName);
                                this.listViewRolesG.Items.Add(itemG);
                                this.listViewRolesP.Items.Add(itemP);
                                this._roleToLVIG[role] = itemG;
                                this._LVIGToRole[itemG] = role;
                                this._roleToLVIP[role] = itemP;
                                this._LVIPToRole[itemP] = role;
                            }
                            break;

                        // rename
                        case ModificationType.Modified:
                            {
                                // For a renamed role, the first column of each of its mapped rows
                                // and both of its role rows take the new name.
                                foreach (PermissionMappingEntry entry in this._changes.Keys)
                                {
                                    if (this._changes[entry] == ModificationType.Removed)
                                    {
                                        continue;
                                    }
                                    if (entry.SourceRole != role)
                                    {
                                        continue;
                                    }

                                    var LVIEntry = this._entryToLVI[entry];
                                    LVIEntry.Text = info.NewName;
                                }
                                var itemG = this._roleToLVIG[role];
                                itemG.Text = info.NewName;
                                var itemP = this._roleToLVIP[role];
                                itemP.Text = info.NewName;
                            }
                            break;
                    } // switch
                }

                this.UpdateView();
            }
        }

        /// <summary>
        /// Maps each selected role to every checked group.
        /// </summary>
        private void buttonAdd_Click(object sender, System.EventArgs e)
        {
            if (this._selectedTarget == SelectedTarget.Groups)
            {
                // Each pass ends with AddMapping removing the role's row from listViewRolesG,
                // which drops it from SelectedItems, so the loop moves to the next selected role.
                // Map is only enabled while at least one group is counted as checked.
                while (this.listViewRolesG.SelectedItems.Count > 0)
                {
                    SecurityRole selSecurityRole = this._LVIGToRole[this.listViewRolesG.SelectedItems[0]];
                    foreach (ListViewItem item in this.listViewGroups.CheckedItems)
                    {
                        Group group = this._LVIToGroup[item];

                        PermissionMappingEntry entry =
                            new RoleToGroupEntry(this._sourceItemURL, selSecurityRole, group, this._entriesType);
                        this.AddMapping(entry, true, false);
                        this._changes[entry] = ModificationType.Added;
                    }
                }
            }

            // Clearing the checks after mapping resets the counters through ItemCheck, which in
            // turn refreshes the buttons.
            this.UncheckAll();
        }

        /// <summary>
        /// Removes the whole mapping behind each selected row; for a group row that means every
        /// group mapped to its role.
        /// </summary>
        private void buttonRemove_Click(object sender, System.EventArgs e)
        {
            if (this.listViewMapped.SelectedItems.Count == 0)
            {
                return;
            }

            foreach (ListViewItem item in this.listViewMapped.SelectedItems)
            {
                if (this._LVIToEntry.TryGetValue(item, out PermissionMappingEntry removeEntry))
                {
                    this.RemoveMapping(removeEntry, singleMap: false);
                }
            }
            this.UpdateView();
        }

        /// <summary>
        /// The Delete key does the same as the Remove button.
        /// </summary>
        private void listViewMapped_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if (this.listViewMapped.SelectedItems.Count == 0)
                {
                    return;
                }

                foreach (ListViewItem item in this.listViewMapped.SelectedItems)
                {
                    if (this._LVIToEntry.TryGetValue(item, out PermissionMappingEntry removeEntry))
                    {
                        this.RemoveMapping(removeEntry, singleMap: false);
                    }
                }

                this.UpdateView();
            }
        }

        /// <summary>
        /// Nothing to prepare when the panel is shown.
        /// </summary>
        public override void Start()
        {
        }

        /// <summary>
        /// The panel never blocks the wizard; callers can read the AllRolesMapped properties to
        /// check coverage.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// True when permission mapping is off, or when every role row has left listViewRolesP,
        /// which AddMapping causes as each role receives a permission entry.
        /// </summary>
        public bool AllRolesMappedToPermissions
        {
            get { return ((!this._allowPermissionMapping) || (this.listViewRolesP.Items.Count == 0)); }
        }

        /// <summary>
        /// True when group mapping is off, or when every role row has left listViewRolesG because
        /// each role received at least one group entry.
        /// </summary>
        public bool AllRolesMappedToGroups
        {
            get { return ((!this._allowGroupMapping) || (this.listViewRolesG.Items.Count == 0)); }
        }

        public bool BreakInheritance
        {
            // Read directly from the check box; the designer starts it checked.
            get { return this.checkBreakInheritance.Checked; }
        }
        public bool IsStrict
        {
            get { return this.checkIsStrict.Checked; }
        }
        /// <summary>
        /// The working mapping, holding the entries currently shown; the removal methods take
        /// deleted entries out of it.
        /// </summary>
        public PermissionMapping Mapping
        {
            get { return this._mapping; }
        }

        #region Windows Forms Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBreakInheritance = new System.Windows.Forms.CheckBox();
            this.radioPermissions = new System.Windows.Forms.RadioButton();
            this.listViewRolesG = new System.Windows.Forms.ListView();
            this.columnHeaderGroupMembersName = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.listViewGroups = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.listViewPermissions = new System.Windows.Forms.ListView();
            this.columnHeaderAllMembersName = new System.Windows.Forms.ColumnHeader();
            this.listViewRolesP = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.checkedListGroups = new System.Windows.Forms.CheckedListBox();
            this.checkedListPermissions = new System.Windows.Forms.CheckedListBox();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.listViewMapped = new Talnelio.Common.Windows.ListViewEx();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.checkIsStrict = new System.Windows.Forms.CheckBox();
            this.radioGroups = new System.Windows.Forms.RadioButton();
            this.buttonEditRules = new System.Windows.Forms.Button();
            this.buttonRemoveAll = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.buttonExport = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkBreakInheritance
            // 
            this.checkBreakInheritance.Checked = true;
            this.checkBreakInheritance.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBreakInheritance.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBreakInheritance.Location = new System.Drawing.Point(8, 266);
            this.checkBreakInheritance.Name = "checkBreakInheritance";
            this.checkBreakInheritance.Size = new System.Drawing.Size(216, 16);
            this.checkBreakInheritance.TabIndex = 213;
            this.checkBreakInheritance.Text = "Break &inheritance in sites when needed.";
            // 
            // radioPermissions
            // 
            this.radioPermissions.Checked = true;
            this.radioPermissions.Location = new System.Drawing.Point(272, 8);
            this.radioPermissions.Name = "radioPermissions";
            this.radioPermissions.Size = new System.Drawing.Size(80, 16);
            this.radioPermissions.TabIndex = 206;
            this.radioPermissions.TabStop = true;
            this.radioPermissions.Text = "&Permissions";
            this.radioPermissions.Visible = false;
            this.radioPermissions.CheckedChanged += new System.EventHandler(this.radioPermissions_CheckedChanged);
            // 
            // listViewRolesG
            // 
            this.listViewRolesG.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderGroupMembersName});
            this.listViewRolesG.FullRowSelect = true;
            this.listViewRolesG.HideSelection = false;
            this.listViewRolesG.Location = new System.Drawing.Point(8, 24);
            this.listViewRolesG.MultiSelect = true;
            this.listViewRolesG.Name = "listViewRolesG";
            this.listViewRolesG.Size = new System.Drawing.Size(248, 112);
            this.listViewRolesG.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewRolesG.TabIndex = 204;
            this.listViewRolesG.UseCompatibleStateImageBehavior = false;
            this.listViewRolesG.View = System.Windows.Forms.View.Details;
            this.listViewRolesG.Visible = false;
            this.listViewRolesG.SelectedIndexChanged += new System.EventHandler(this.listViewRolesG_SelectedIndexChanged);
            // 
            // columnHeaderGroupMembersName
            // 
            this.columnHeaderGroupMembersName.Text = "Name";
            this.columnHeaderGroupMembersName.Width = 244;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(69, 13);
            this.label2.TabIndex = 202;
            this.label2.Text = "&Source roles:";
            // 
            // listViewGroups
            // 
            this.listViewGroups.CheckBoxes = true;
            this.listViewGroups.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewGroups.FullRowSelect = true;
            this.listViewGroups.HideSelection = false;
            this.listViewGroups.Location = new System.Drawing.Point(264, 24);
            this.listViewGroups.Name = "listViewGroups";
            this.listViewGroups.Size = new System.Drawing.Size(248, 112);
            this.listViewGroups.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewGroups.TabIndex = 209;
            this.listViewGroups.UseCompatibleStateImageBehavior = false;
            this.listViewGroups.View = System.Windows.Forms.View.Details;
            this.listViewGroups.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewGroups_ItemCheck);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 244;
            // 
            // listViewPermissions
            // 
            this.listViewPermissions.CheckBoxes = true;
            this.listViewPermissions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAllMembersName});
            this.listViewPermissions.FullRowSelect = true;
            this.listViewPermissions.HideSelection = false;
            this.listViewPermissions.Location = new System.Drawing.Point(264, 24);
            this.listViewPermissions.Name = "listViewPermissions";
            this.listViewPermissions.Size = new System.Drawing.Size(248, 112);
            this.listViewPermissions.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewPermissions.TabIndex = 208;
            this.listViewPermissions.View = System.Windows.Forms.View.Details;
            this.listViewPermissions.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewPermissions_ItemCheck);
            // 
            // columnHeaderAllMembersName
            // 
            this.columnHeaderAllMembersName.Text = "Name";
            this.columnHeaderAllMembersName.Width = 187;
            // 
            // listViewRolesP
            // 
            this.listViewRolesP.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4});
            this.listViewRolesP.FullRowSelect = true;
            this.listViewRolesP.HideSelection = false;
            this.listViewRolesP.Location = new System.Drawing.Point(8, 24);
            this.listViewRolesP.MultiSelect = true;
            this.listViewRolesP.Name = "listViewRolesP";
            this.listViewRolesP.Size = new System.Drawing.Size(248, 112);
            this.listViewRolesP.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewRolesP.TabIndex = 203;
            this.listViewRolesP.UseCompatibleStateImageBehavior = false;
            this.listViewRolesP.View = System.Windows.Forms.View.Details;
            this.listViewRolesP.SelectedIndexChanged += new System.EventHandler(this.listViewRolesP_SelectedIndexChanged);
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Name";
            this.columnHeader4.Width = 187;
            // 
            // checkedListGroups
            // 
            this.checkedListGroups.CheckOnClick = true;
            this.checkedListGroups.Location = new System.Drawing.Point(520, 104);
            this.checkedListGroups.Name = "checkedListGroups";
            this.checkedListGroups.Size = new System.Drawing.Size(120, 79);
            this.checkedListGroups.Sorted = true;
            this.checkedListGroups.TabIndex = 218;
            this.checkedListGroups.Visible = false;
            this.checkedListGroups.Leave += new System.EventHandler(this.checkedListGroups_Leave);
            // 
            // checkedListPermissions
            // 
            this.checkedListPermissions.CheckOnClick = true;
            this.checkedListPermissions.Location = new System.Drawing.Point(512, 88);
            this.checkedListPermissions.Name = "checkedListPermissions";
            this.checkedListPermissions.Size = new System.Drawing.Size(120, 79);
            this.checkedListPermissions.Sorted = true;
            this.checkedListPermissions.TabIndex = 217;
            this.checkedListPermissions.Visible = false;
            this.checkedListPermissions.Leave += new System.EventHandler(this.checkedListPermissions_Leave);
            this.checkedListPermissions.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListPermissions_ItemCheck);
            // 
            // buttonRemove
            // 
            this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRemove.Location = new System.Drawing.Point(520, 168);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 212;
            this.buttonRemove.Text = "&Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAdd.Location = new System.Drawing.Point(520, 24);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 210;
            this.buttonAdd.Text = "&Map";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // listViewMapped
            // 
            this.listViewMapped.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
            this.listViewMapped.FullRowSelect = true;
            this.listViewMapped.HideSelection = false;
            this.listViewMapped.Location = new System.Drawing.Point(8, 168);
            this.listViewMapped.Name = "listViewMapped";
            this.listViewMapped.ShowControlOnlyWhenSelected = false;
            this.listViewMapped.Size = new System.Drawing.Size(504, 96);
            this.listViewMapped.TabIndex = 211;
            this.listViewMapped.View = System.Windows.Forms.View.Details;
            this.listViewMapped.UseCompatibleStateImageBehavior = false;
            this.listViewMapped.View = System.Windows.Forms.View.Details;
            this.listViewMapped.SelectedIndexChanged += new System.EventHandler(this.listViewMapped_SelectedIndexChanged);
            this.listViewMapped.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewMapped_KeyDown);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Source Role";
            this.columnHeader2.Width = 253;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Target";
            this.columnHeader3.Width = 247;
            // 
            // checkIsStrict
            //
            this.checkIsStrict.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkIsStrict.Location = new System.Drawing.Point(8, 282);
            this.checkIsStrict.Name = "checkIsStrict";
            this.checkIsStrict.Size = new System.Drawing.Size(392, 16);
            this.checkIsStrict.TabIndex = 214;
            this.checkIsStrict.Text = "Perform strict mapping (otherwise permissive mapping will be performed)";
            // 
            // radioGroups
            // 
            this.radioGroups.Location = new System.Drawing.Point(368, 8);
            this.radioGroups.Name = "radioGroups";
            this.radioGroups.Size = new System.Drawing.Size(80, 16);
            this.radioGroups.TabIndex = 207;
            this.radioGroups.Text = "&Groups";
            this.radioGroups.Visible = false;
            this.radioGroups.CheckedChanged += new System.EventHandler(this.radioGroups_CheckedChanged);
            // 
            // buttonEditRules
            // 
            this.buttonEditRules.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonEditRules.Location = new System.Drawing.Point(8, 136);
            this.buttonEditRules.Name = "buttonEditRules";
            this.buttonEditRules.Size = new System.Drawing.Size(75, 23);
            this.buttonEditRules.TabIndex = 205;
            this.buttonEditRules.Text = "&Edit roles...";
            this.buttonEditRules.Click += new System.EventHandler(this.buttonEditRules_Click);
            // 
            // buttonRemoveAll
            // 
            this.buttonRemoveAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRemoveAll.Location = new System.Drawing.Point(520, 192);
            this.buttonRemoveAll.Name = "buttonRemoveAll";
            this.buttonRemoveAll.Size = new System.Drawing.Size(75, 23);
            this.buttonRemoveAll.TabIndex = 223;
            this.buttonRemoveAll.Text = "Remove &All";
            this.buttonRemoveAll.Click += new System.EventHandler(this.buttonRemoveAll_Click);
            // 
            // buttonImport
            // 
            this.buttonImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonImport.Location = new System.Drawing.Point(520, 216);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(75, 23);
            this.buttonImport.TabIndex = 222;
            this.buttonImport.Text = "Im&port...";
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // buttonExport
            // 
            this.buttonExport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonExport.Location = new System.Drawing.Point(520, 240);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(75, 23);
            this.buttonExport.TabIndex = 221;
            this.buttonExport.Text = "E&xport...";
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // DeployWizardPanelPermissionMapping
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(600, 326);
            this.Controls.Add(this.buttonRemoveAll);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.checkBreakInheritance);
            this.Controls.Add(this.radioPermissions);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.listViewRolesG);
            this.Controls.Add(this.listViewGroups);
            this.Controls.Add(this.listViewPermissions);
            this.Controls.Add(this.listViewRolesP);
            this.Controls.Add(this.checkedListGroups);
            this.Controls.Add(this.checkedListPermissions);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.listViewMapped);
            this.Controls.Add(this.checkIsStrict);
            this.Controls.Add(this.radioGroups);
            this.Controls.Add(this.buttonEditRules);
            this.Name = "DeployWizardPanelPermissionMapping";
            this.Text = "DeployWizardPanelFinish";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DeployWizardPanelPermissionMapping_MouseDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Applies the same dependency rules as listViewPermissions_ItemCheck to the checked list
        /// behind the permission combos: checking adds dependencies and contained permissions, and
        /// unchecking clears dependents. It is skipped while _updatingDropDown is set. Unlike the
        /// list view version, it has no visibility filter and keeps no counter.
        /// </summary>
        private void checkedListPermissions_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (this._updatingDropDown)
            {
                return;
            }

            var perm = this._CLVIToPermission[e.Index];
            if (e.NewValue == CheckState.Checked)
            {
                foreach (var p in this._permissionToCLVI)
                {
                    var perm2 = p.Key;
                    if (perm2 != perm)
                    {
                        if ((perm.Dependencies != null && perm.Dependencies.Contains(perm2)) ||
                            (perm.Value[0] & perm2.Value[0]) == perm2.Value[0])
                        {
                            var I = p.Value;
                            // Detached around SetItemChecked so the handler does not re-enter,
                            // which limits propagation to the clicked permission's direct matches.
                            this.checkedListPermissions.ItemCheck -= new ItemCheckEventHandler(this.checkedListPermissions_ItemCheck);
                            this.checkedListPermissions.SetItemChecked(I, true);
                            this.checkedListPermissions.ItemCheck += new ItemCheckEventHandler(this.checkedListPermissions_ItemCheck);
                        }
                    }
                }
            }
            else
            {
                foreach (var p in this._permissionToCLVI)
                {
                    var perm2 = p.Key;
                    if (perm2.Dependencies != null && perm2.Dependencies.Contains(perm))
                    {
                        var I = this._permissionToCLVI[perm2];
                        this.checkedListPermissions.ItemCheck -= new ItemCheckEventHandler(this.checkedListPermissions_ItemCheck);
                        this.checkedListPermissions.SetItemChecked(I, false);
                        this.checkedListPermissions.ItemCheck += new ItemCheckEventHandler(this.checkedListPermissions_ItemCheck);
                    }
                }
            }
        }

        /// <summary>
        /// Clicking the panel background hides both overlay lists.
        /// </summary>
        private void DeployWizardPanelPermissionMapping_MouseDown(object sender, MouseEventArgs e)
        {
            this.checkedListGroups.Visible = false;
            this.checkedListPermissions.Visible = false;
        }

        /// <summary>
        /// Runs whole-role removal for the entry behind every mapped row.
        /// </summary>
        private void buttonRemoveAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.listViewMapped.Items)
            {
                if (this._LVIToEntry.TryGetValue(item, out PermissionMappingEntry removeEntry))
                {
                    this.RemoveMapping(removeEntry, singleMap: false);
                }
            }
            this.UpdateView();
        }

        /// <summary>
        /// Exports the live mappings as XML: a PermissionMapping root holding one Pair element per
        /// source role name, with a Source attribute for the role display name and a Target
        /// attribute for its targets.
        /// </summary>
        private void buttonExport_Click(object sender, EventArgs e)
        {
            int numItems = 0;
            string fileName;
            using (var fileDialog = new SaveFileDialog())
            {
                fileDialog.Filter = "XML files (*.xml)|*.xml";

                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                fileName = fileDialog.FileName;
            }
            try
            {
                // source role name ==> target permission mask (or target group names) (in strings)
                var roleMappings = new Dictionary<string, string>();

                // Entries of the same role are joined with "; " in _changes order. A group target
                // is the group's ToString, and a permission target is the first word of the
                // permission mask in decimal. Example: two group entries give "X; Y", and a
                // permission entry with mask word 5 gives "5".
                foreach (var kvp in this._changes)
                {
                    if (kvp.Value == ModificationType.Removed)
                    {
                        continue; // ignore
                    }

                    var entry = kvp.Key;

                    string targets;
                    string separator = string.Empty;
                    if (roleMappings.TryGetValue(entry.SourceRole.DisplayName, out targets))
                    {
                        separator = "; ";
                    }

                    if (entry is RoleToGroupEntry)
                    {
                        targets += separator + ((RoleToGroupEntry)entry).Group?.ToString();
                    }
                    else if (entry is RoleToPermissionsEntry)
                    {
                        targets += separator +
                            ((RoleToPermissionsEntry)entry).TargetPermissions.GetPermissionsMask()[0].ToString();
                    }
                    roleMappings[entry.SourceRole.DisplayName] = targets;
                }

                // Pairs from earlier imports that matched no role are written back, unless a live
                // entry already uses that role name as is or in lower case.
                if (this._unreadMappings != null)
                {
                    foreach (var kvp in this._unreadMappings)
                    {
                        if (kvp.Key == null)
                        {
                            continue;
                        }

                        if (roleMappings.ContainsKey(kvp.Key) ||
                            roleMappings.ContainsKey(kvp.Key.ToLower()))
                        {
                            continue;  // already exists
                        }

                        roleMappings[kvp.Key] = kvp.Value;
                    }
                }

                var doc = new XmlDocument();
                var root = doc.CreateElement("PermissionMapping");
                foreach (var kvp in roleMappings)
                {
                    // A pair that fails to build is logged and left out; numItems counts only the
                    // pairs written.
                    try
                    {
                        var pair = doc.CreateElement("Pair");
                        pair.SetAttribute("Source", kvp.Key);
                        pair.SetAttribute("Target", kvp.Value);
                        root.AppendChild(pair);
                        numItems++;
                    }
                    catch (Exception orex)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed adding permission mapping:\n{0}\n{1}",
                            kvp.Key, kvp.Value, orex);
                        continue;
                    }
                }

                doc.AppendChild(root);
                doc.Save(fileName);

                // Success is logged and the user is shown how many pairs were written.
                Log.WriteLine(LogLevel.Error, this, "Permission mapping exported successfully to file '{0}'.", fileName);
                MessageBoxManager.Instance.Show(this, "MappingExported", numItems);
            }
            catch (Exception ex)
            {
                // A failure while building or saving the document is only logged; no message is
                // shown.
                Log.WriteLine(LogLevel.Error, this, "Failed exporting permission mapping to file '{0}'",
                    fileName, ex);
            }
        }

        /// <summary>
        /// Imports pairs in the export format and adds them as new entries.
        /// </summary>
        private void buttonImport_Click(object sender, EventArgs e)
        {
            string fileName;
            using (var fileDialog = new OpenFileDialog())
            {
                fileDialog.Filter = "XML files (*.xml)|*.xml";

                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                fileName = fileDialog.FileName;
            }
            try
            {
                int numItems = 0;

                var si = this._sourceItems[0];
                if (string.Compare(this._sourceItemURL, "General", true) != 0)
                    si = this._sourceSecurity.InfoStore[this._sourceItemURL];
                // Lookups by display name cover the source roles of the current source item, the
                // valid target groups, and all target permissions of the target item for mask
                // parsing. A later duplicate display name replaces an earlier one.
                var allRoles = this._sourceSecurity.GetRoles(si);
                var allPerms = this._targetSecurity.GetPermissions(this._targetItem);
                var sourceRoleNameToRole = new Dictionary<string, SecurityRole>(allRoles.Count);
                var groupNameToGroup = new Dictionary<string, Group>(this._validGroups.Count);

                foreach (var role in allRoles)
                {
                    sourceRoleNameToRole[role.DisplayName] = role;
                }

                foreach (var group in this._validGroups)
                {
                    groupNameToGroup[group.DisplayName] = group;
                }

                var fileDoc = new XmlDocument();
                // A null XmlResolver stops Load from fetching external DTDs or entities that the
                // file refers to.
                fileDoc.XmlResolver = null;
                fileDoc.Load(fileName);

                if (this._unreadMappings == null)
                {
                    this._unreadMappings = new Dictionary<string, string>();
                }

                // when there are already mappings to same source roles, ask user
                // whether to add anyway or overwrite existing mappings (of same sourceRole)
                bool askedAboutExistingMappings = false;
                // The overwrite question is asked at most once per import, and the answer applies
                // to every later pair. The set records roles already cleared, so entries added for
                // a role earlier in the same import are not removed again.
                bool overwriteExisting = false;
                var sourceRolesOfMappingsAsked = new HashSet<SecurityRole>();

                // Matches Pair elements under a PermissionMapping element at any depth. A failing
                // pair is logged and skipped without stopping the import.
                foreach (XmlNode pairNode in fileDoc.SelectNodes("//PermissionMapping//Pair"))
                {
                    string mappedFrom = "[UNKNOWN]";
                    string mappedTo = "[UNKNOWN]";
                    try
                    {
                        var pairElement = pairNode as XmlElement;
                        if (pairElement == null)
                        {
                            continue;
                        }

                        mappedFrom = pairElement.GetAttribute("Source").Trim();
                        mappedTo = pairElement.GetAttribute("Target").Trim();
                        PermissionMappingEntry entry;

                        sourceRoleNameToRole.TryGetValue(mappedFrom, out SecurityRole role);

                        // Once the user has declined to overwrite, a pair is skipped whenever its
                        // role already has entries in the working mapping, including entries added
                        // earlier in this import.
                        if (askedAboutExistingMappings && !overwriteExisting &&
                            this._mapping.GetRoleEntries(role).Any())
                        {
                            // skip - user requested to ask about mappings with same
                            // source role - not overwrite them but just add
                            continue;
                        }

                        // A pair naming no known role is kept in _unreadMappings so export can
                        // carry it through; a later pair with the same name replaces an earlier
                        // one.
                        if (role == null)
                        {
                            this._unreadMappings[mappedFrom] = mappedTo;
                            continue;
                        }

                        List<PermissionMappingEntry> entries = new List<PermissionMappingEntry>();
                        // Targets are resolved in order: first the whole text as a group name;
                        // then, if it holds semicolons, each trimmed part as a group name,
                        // dropping unknown parts; otherwise the text as an unsigned mask. Example:
                        // "Owners; Members" yields two group entries when both groups exist, and
                        // "5" yields a permissions entry from mask 5. A single unknown non-numeric
                        // name yields nothing.
                        string[] trgts = mappedTo.Split(StringSplits.SemiColon);
                        if (trgts.Length == 1)
                        {
                            mappedTo = trgts[0];
                        }

                        Group gr = null;
                        if (groupNameToGroup.TryGetValue(mappedTo, out gr))
                        {
                            entry = new RoleToGroupEntry(this._sourceItemURL, role, gr, this._entriesType);
                            entries.Add(entry);
                        }
                        else if (trgts.Length > 1)
                        {
                            for (int i = 0; i < trgts.Length; i++)
                            {
                                var mt = trgts[i].Trim();
                                if (groupNameToGroup.TryGetValue(mt, out gr))
                                {
                                    entry = new RoleToGroupEntry(this._sourceItemURL, role, gr, this._entriesType);
                                    entries.Add(entry);
                                }
                            }
                        }
                        else
                        {
                            ulong permMask;
                            if (ulong.TryParse(mappedTo, out permMask))
                            {
                                var perms = allPerms.GetPermissionsByMask(new ulong[] { permMask });
                                entry = new RoleToPermissionsEntry(this._sourceItemURL, role, perms, this._entriesType);
                                entries.Add(entry);
                            }
                        }

                        foreach (var currEntry in entries)
                        {
                            if (currEntry == null)
                            {
                                this._unreadMappings[mappedFrom] = mappedTo;
                            }
                            else
                            {
                                #region Overwrite existing mappings

                                // Only permission entries raise the overwrite question, and only
                                // for a role that already has permission entries and has not been
                                // cleared in this import.
                                if ((currEntry is RoleToPermissionsEntry) && this._mapping.HasPermissionEntries(role) &&
                                    (!sourceRolesOfMappingsAsked.Contains(role)))
                                {
                                    // for now remove existing "same mapping target field" mappings - and potentially
                                    // allow adding other ones - not already existing

                                    if (!askedAboutExistingMappings)
                                    {
                                        overwriteExisting = (MessageBoxManager.Instance.Show(this, "PermissionsMapping.OverwriteExisting") == DialogResult.Yes);
                                        askedAboutExistingMappings = true;
                                    }

                                    if (!overwriteExisting)
                                    {
                                        continue;
                                    }

                                    // When overwriting, all of the role's existing entries, of any
                                    // kind, are removed one by one. The role is then recorded, so
                                    // later entries for it in this file are kept.
                                    sourceRolesOfMappingsAsked.Add(role);

                                    // get mapping entries to remove
                                    var entriesToRemove = this._mapping.GetRoleEntries(role).ToList();
                                    foreach (var entryToRemove in entriesToRemove)
                                    {
                                        // Each entry is removed on its own, together with its row,
                                        // combo and change record.
                                        this.RemoveMapping(entryToRemove, singleMap: true);
                                    }
                                }

                                #endregion

                                // An entry is added only if the mapping holds nothing similar to
                                // it. numItems counts each added permission entry, while a group
                                // entry counts only if its role had no group entries yet, so a
                                // role mapped to several groups counts once.
                                if (this._mapping.ContainsSimilar(currEntry) == false)
                                {
                                    if (!(currEntry is RoleToGroupEntry &&
                                        this._mapping.HasGroupEntries(role)))
                                    {
                                        // don't count multiple group entries of same role mapping
                                        numItems++;
                                    }
                                    this.AddMapping(currEntry, true, false);
                                    // Imported entries are new to this session, so they are marked
                                    // Added like entries made with Map.
                                    this._changes[currEntry] = ModificationType.Added;
                                }
                            }
                        }
                    }
                    catch (Exception innerEx)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed adding permission mapping:\n{0}\n{1}",
                            mappedFrom, mappedTo, innerEx);
                        continue;
                    }
                }

                Log.WriteLine(LogLevel.Error, this, "Permission mapping imported successfully from file '{0}'.", fileName);
                // The summary shows "No" when nothing was added.
                MessageBoxManager.Instance.Show(this, "NewMappingsImported", (numItems == 0) ? "No" : numItems.ToString());
            }
            catch (Exception ex)
            {
                // A failure outside a single pair, such as an unreadable file, shows a message and
                // is logged; pairs handled before the failure stay added.
                MessageBoxManager.Instance.Show(this, "PermissionsMapping.CantImport");
                Log.WriteLine(LogLevel.Error, this, "Failed importing permission mapping from file '{0}'",
                    fileName, ex);
            }
        }
    }
}
