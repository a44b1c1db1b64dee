/*
 * Runs a Windows Forms dialog that picks IADSecurityEntity users who are not yet on a SPS2003Site,
 * lets their email and display name be edited, and chooses which modifiable site groups they join.
 * The constructor fills three list views: site groups, existing site users, and the remaining
 * entities. Moving a row between the two user lists adds or drops an SPUserDetails entry keyed by
 * its entity. Text box edits are copied back to that entry only when another site member is
 * selected or the form closes without Cancel. Callers read SiteGroups and NewUsersToDetails after
 * the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003.Security
{
    public class CreateEditSPUserForm
    : Form
    {
        #region Fileds

        /// <summary>
        /// Created in Fill once the lists are populated and disposed in Dispose; each filter is
        /// bound to one text box and one list view.
        /// </summary>
        private ListViewFilter _filterAllUsers;
        private ListViewFilter _filterSiteMembers;
        private Container components = null;
        private readonly InfoItem _item;
        private readonly SPSInfoStoreSecurity _sec;
        private InfoStoreSecurityVisualManager _securityVisualManager;        
        /// <summary>
        /// Site member whose values are shown in the two text boxes; UpdateLastSelectedEntity
        /// writes edits back to it, and removal resets it to null.
        /// </summary>
        private SecurityEntity _lastSelectedEntity;
        /// <summary>
        /// Count of checked site group rows, kept only by listViewSiteGroups_ItemCheck; rows start
        /// unchecked, so it starts at zero.
        /// </summary>
        private int _numOfSelectedSiteGroups;
        private readonly Dictionary<ListViewItem, SPRole> _lviToSiteGroup = new Dictionary<ListViewItem, SPRole>();
        /// <summary>
        /// Shared by both user lists; a row keeps its entry while it moves between them, so a
        /// lookup works in whichever list holds the row.
        /// </summary>
        private readonly Dictionary<ListViewItem, SecurityEntity> _lviToUser = new Dictionary<ListViewItem, SecurityEntity>();
        /// <summary>
        /// Keyed by each existing site user's Sid, while entities are looked up by Uid, so an
        /// entity whose Uid equals a member's Sid is left out of All Users and its fields stay
        /// locked.
        /// </summary>
        private readonly Dictionary<string, SPUser> _sidToExistUser = new Dictionary<string, SPUser>();
        /// <summary>
        /// Pending new users and their editable details; exposed without copying through
        /// NewUsersToDetails.
        /// </summary>
        private readonly Dictionary<SecurityEntity, SPUserDetails> _newUsersToDetails = new Dictionary<SecurityEntity, SPUserDetails>();

        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Button buttonCancel;
        private Button buttonOK;
        private ListView listViewSiteGroups;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Button buttonRemove;
        private Button buttonAdd;
        private Label label7;
        private Label label6;
        private Label label5;
        private Label label4;
        private ColumnHeader columnHeaderAllMembersName;
        private ColumnHeader columnHeaderGroupMembersName;
        private ListView listViewAllUsers;
        private ListView listViewSiteMembers;
        private TextBox textBoxAllUsersFilter;
        private TextBox textBoxSiteMemeberFilter;
        private TextBox textBoxEmailAddress;
        private TextBox textBoxDisplayName;
        private Label label1;
        private Label label2;

        #endregion

        #region Creation

        /// <summary>
        /// Throws on a null item or one that is not an SPS2003Site. InitializeComponent must run
        /// before the image list is assigned and Fill runs, because both use the designer-created
        /// controls. The cast throws InvalidCastException if the store security is not
        /// SPSInfoStoreSecurity.
        /// </summary>
        public CreateEditSPUserForm(InfoItem item)
        {
            if (item == null)
            {
                throw new NullReferenceException("item");
            }

            if (!(item is SPS2003Site))
            {
                throw new DEUnexpectedException("item");
            }

            _item = item;
            InitializeComponent();
            _sec = (SPSInfoStoreSecurity)_item.InfoStore.InfoStoreSecurity;
            _securityVisualManager = _sec.CreateVisualManager();
            listViewSiteGroups.SmallImageList = _securityVisualManager.GetSecurityEntityImageList();
            Fill();
        }

        #endregion

        #region Protected methods

        protected void Fill()
        {
            listViewAllUsers.SmallImageList = listViewSiteMembers.SmallImageList = _securityVisualManager.GetSecurityEntityImageList();

            #region Groups List

            {
                //Add the SP Groups to the list
                foreach (SPRole current in _sec.GetSiteSPRoles((SPS2003Site)_item))
                {
                    // Only groups that are not deleted and that the security object reports as
                    // modifiable are offered for checking.
                    if (!current.IsDeleted &&
                        _sec.CanBeModified(current))
                    {
                        AddSiteGroup(current);
                    }
                }
                listViewSiteGroups.Sorting = SortOrder.Ascending;
            }

            #endregion

            #region Members Lists

            // Existing site users are shown grayed and recorded by Sid, which later blocks their
            // editing and removal.
            List<ListViewItem> siteMembersLviList = new List<ListViewItem>();
            foreach (SPUser user in _sec.GetSiteSPUsers((SPS2003Site)_item))
            {
                siteMembersLviList.Add(AddSiteUser(user, false));
                _sidToExistUser[user.Sid] = user;
            }        

            List<ListViewItem> allUsersLviList = new List<ListViewItem>();
            // Relies on _sidToExistUser being filled first, so entities already on the site are
            // skipped.
            foreach (SecurityEntity _entity in _sec.Entities)
            {
                if (_entity is IADSecurityEntity && !_sidToExistUser.ContainsKey(_entity.Uid))
                {
                    allUsersLviList.Add(AddAdUser(_entity));
                }
            }

            // Items are inserted in one range with no sorter attached; attaching ListViewComparer
            // with ascending order then sorts them once by text before the sorter is detached.
            listViewAllUsers.BeginUpdate();
            listViewAllUsers.ListViewItemSorter = null;
            listViewAllUsers.Items.AddRange(allUsersLviList.ToArray());
            listViewAllUsers.ListViewItemSorter = new ListViewComparer();
            listViewAllUsers.Sorting = SortOrder.Ascending;
            listViewAllUsers.ListViewItemSorter = null;
            listViewAllUsers.EndUpdate();

            listViewSiteMembers.BeginUpdate();
            listViewSiteMembers.ListViewItemSorter = null;
            listViewSiteMembers.Items.AddRange(siteMembersLviList.ToArray());
            listViewSiteMembers.ListViewItemSorter = new ListViewComparer();
            listViewSiteMembers.Sorting = SortOrder.Ascending;
            listViewSiteMembers.ListViewItemSorter = null;
            listViewSiteMembers.EndUpdate();

            _filterAllUsers = new ListViewFilter(textBoxAllUsersFilter, listViewAllUsers);
            _filterSiteMembers = new ListViewFilter(textBoxSiteMemeberFilter, listViewSiteMembers);

            #endregion

            // With nothing selected, this disables the text boxes and Remove, and disables OK
            // because no users are pending yet.
            RefreshButtonsAndFields();
        }        

        /// <summary>
        /// Builds and registers the row but does not insert it; Fill adds the collected rows in
        /// bulk.
        /// </summary>
        protected ListViewItem AddAdUser(SecurityEntity adUser)
        {
            ListViewItem lvi = new ListViewItem(new string[] { adUser.ToString() }, _securityVisualManager.GetImageListIconIndex(adUser));
            _lviToUser.Add(lvi, adUser);
            return lvi;
        }

        /// <summary>
        /// Rows with newMember false are grayed to mark users already on the site.
        /// </summary>
        protected ListViewItem AddSiteUser(SPUser siteUser, bool newMember)
        {
            ListViewItem lvi = new ListViewItem(new string[] { siteUser.ToString() }, _securityVisualManager.GetImageListIconIndex(siteUser));
            _lviToUser.Add(lvi, siteUser);
            if (!newMember)
            {
                lvi.ForeColor = Color.Gray;
            }
            return lvi;
        }

        protected void AddSiteGroup(SPRole siteGroup)
        {
            ListViewItem lvi = new ListViewItem(new string[] { siteGroup.Name, siteGroup.Description }, _securityVisualManager.GetImageListIconIndex(siteGroup));
            listViewSiteGroups.Items.Add(lvi);
            _lviToSiteGroup.Add(lvi, siteGroup);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Changing selection raises this event once for the deselect, with zero items, and again
        /// for the select. Returning on zero means the write-back runs on the second call, while
        /// _lastSelectedEntity still names the previous row, before Refresh replaces it.
        /// </summary>
        private void listViewSiteMembers_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (listViewSiteMembers.SelectedItems.Count == 0)
            {
                return;
            }        
            
            UpdateLastSelectedEntity();
            RefreshButtonsAndFields();
        }

        /// <summary>
        /// Only Add's enabled state depends on this list, so no fields are saved or loaded here.
        /// </summary>
        private void listViewAllUsers_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (listViewAllUsers.SelectedItems.Count == 0)
            {
                return;
            }        

            RefreshButtonsAndFields();
        }

        /// <summary>
        /// Copies trimmed text box values into the pending details of the previously shown user. It
        /// does nothing when no user is shown, the user already exists on the site, or the user has
        /// no pending entry. It must run before RefreshButtonsAndFields overwrites the text boxes.
        /// </summary>
        private void UpdateLastSelectedEntity()
        {
            if (_lastSelectedEntity == null)
            {
                return;
            }

            //Don't modify if existing user
            if (_sidToExistUser.ContainsKey(_lastSelectedEntity.Uid))
            { 
                return;
            }
            
            SPUserDetails userDetails;
            if (!_newUsersToDetails.TryGetValue(_lastSelectedEntity, out userDetails))
            {
                return;
            }
            
            userDetails.Email = textBoxEmailAddress.Text.Trim();
            userDetails.DisplayName = textBoxDisplayName.Text.Trim();
        }

        private void RefreshButtonsAndFields()
        {
            // Defaults to true so that, with no site member selected, the text boxes and Remove
            // stay disabled.
            bool isExists = true;

            #region Refresh fields

            if (listViewSiteMembers.SelectedItems.Count > 0)
            {
                ListViewItem lvi = listViewSiteMembers.SelectedItems[0];
                SecurityEntity entity;
                if (!_lviToUser.TryGetValue(lvi, out entity))
                {
                    // Returning here skips the enabled-state updates below.
                    return;
                }
                
                _lastSelectedEntity = entity;
                isExists = _sidToExistUser.ContainsKey(entity.Uid);

                // Existing members show their stored values; pending entities show their pending
                // details, which may already hold earlier edits.
                if (entity is SPUser)
                {
                    textBoxEmailAddress.Text = ((SPUser)entity).Email;
                    textBoxDisplayName.Text = entity.DisplayName;
                }               	    
            	else if(_newUsersToDetails.TryGetValue(entity, out SPUserDetails user))
               	{
                    textBoxEmailAddress.Text = user.Email;
                    textBoxDisplayName.Text = user.DisplayName;
                }
            }
            
            textBoxEmailAddress.Enabled = textBoxDisplayName.Enabled = buttonRemove.Enabled = !isExists 
                                          && listViewSiteMembers.SelectedItems.Count > 0;
            buttonAdd.Enabled = listViewAllUsers.SelectedItems.Count > 0;
            // OK needs at least one pending user and a positive group count; for example, one
            // added user with zero checked groups leaves it disabled.
            buttonOK.Enabled = _newUsersToDetails.Count > 0 & _numOfSelectedSiteGroups > 0;

            #endregion
        }

        private void buttonAdd_Click(object sender, System.EventArgs e)
        {
            AddSelectedSecurityEntity();
        }

        private void buttonRemove_Click(object sender, System.EventArgs e)
        {
            RemoveSelectedSecurityEntity();
        }

        private void listViewAllUsers_DoubleClick(object sender, System.EventArgs e)
        {
            AddSelectedSecurityEntity();
        }

        private void listViewSiteMembers_DoubleClick(object sender, System.EventArgs e)
        {
            RemoveSelectedSecurityEntity();
        }

        /// <summary>
        /// Moves the selected All Users row to Site Members and seeds its details from the entity's
        /// own email and display name. The IADSecurityEntity cast matches Fill, which only places
        /// such entities in All Users. Dictionary.Add throws on a duplicate key, but a pending
        /// entity's row sits in Site Members, not here.
        /// </summary>
        private void AddSelectedSecurityEntity()
        {
            if (listViewAllUsers.SelectedItems.Count == 0)
            {
                return;
            }
            
            ListViewItem lvi = listViewAllUsers.SelectedItems[0];

            SecurityEntity entity;
            if (!_lviToUser.TryGetValue(lvi, out entity))
            {
                return;
            }     
            
            SPUserDetails user = new SPUserDetails(entity, ((IADSecurityEntity)entity).Email, ((IADSecurityEntity)entity).DisplayName);
            _newUsersToDetails.Add(entity, user);

            listViewAllUsers.Items.Remove(lvi);
            listViewSiteMembers.Items.Add(lvi);
            // Selecting the moved row raises Site Members' selection event, which saves the
            // previous user's edits and loads this user's details.
            lvi.Selected = true;

            listViewSiteMembers.EnsureVisible(lvi.Index);
            listViewSiteMembers.Refresh();
        }

        /// <summary>
        /// Sends a pending user's row back to All Users and discards its details; existing site
        /// users cannot be removed.
        /// </summary>
        private void RemoveSelectedSecurityEntity()
        {
            if (listViewSiteMembers.SelectedItems.Count == 0)
            {
                return;
            }            

            ListViewItem lvi = listViewSiteMembers.SelectedItems[0];
            SecurityEntity entity;
            if (!_lviToUser.TryGetValue(lvi, out entity))
            {
                return;
            }

            //Don't remove site users
            if (_sidToExistUser.ContainsKey(entity.Uid))
            { 
                return;
            }
            
            listViewSiteMembers.Items.Remove(lvi);
            _newUsersToDetails.Remove(entity);
            // Cleared so the removed user's text box contents are not written back later.
            _lastSelectedEntity = null;

            listViewAllUsers.Items.Add(lvi);
        }

        /// <summary>
        /// ItemCheck carries the value the check state is about to take; only Checked increments
        /// the count. For example, checking two groups gives 2, and unchecking one leaves 1.
        /// </summary>
        private void listViewSiteGroups_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!(sender is ListView))
            { 
                return;
            }

            if (e.NewValue != CheckState.Unchecked && e.NewValue != CheckState.Indeterminate)
            {
                _numOfSelectedSiteGroups++;
            }
            else
            {
                _numOfSelectedSiteGroups--;
            }

            RefreshButtonsAndFields();
        }

        /// <summary>
        /// On OK, flushes the edits still shown in the text boxes into the selected pending user so
        /// NewUsersToDetails is complete; Cancel discards them.
        /// </summary>
        private void CreateEditSPUserForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(DialogResult == DialogResult.Cancel)
            {
                return;
            }

            UpdateLastSelectedEntity();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases the visual manager and both filters before the designer components; each field
        /// is nulled so a repeated call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_securityVisualManager != null)
                {
                    _securityVisualManager.Dispose();
                    _securityVisualManager = null;
                }

                if (_filterAllUsers != null)
                {
                    _filterAllUsers.Dispose();
                    _filterAllUsers = null;
                }

                if (_filterSiteMembers != null)
                {
                    _filterSiteMembers.Dispose();
                    _filterSiteMembers = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewSiteGroups = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxDisplayName = new System.Windows.Forms.TextBox();
            this.textBoxEmailAddress = new System.Windows.Forms.TextBox();
            this.listViewAllUsers = new System.Windows.Forms.ListView();
            this.columnHeaderAllMembersName = new System.Windows.Forms.ColumnHeader();
            this.listViewSiteMembers = new System.Windows.Forms.ListView();
            this.columnHeaderGroupMembersName = new System.Windows.Forms.ColumnHeader();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxAllUsersFilter = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textBoxSiteMemeberFilter = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewSiteGroups
            // 
            this.listViewSiteGroups.CheckBoxes = true;
            this.listViewSiteGroups.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
            this.listViewSiteGroups.HideSelection = false;
            this.listViewSiteGroups.Location = new System.Drawing.Point(15, 21);
            this.listViewSiteGroups.MultiSelect = false;
            this.listViewSiteGroups.Name = "listViewSiteGroups";
            this.listViewSiteGroups.Size = new System.Drawing.Size(465, 116);
            this.listViewSiteGroups.TabIndex = 63;
            this.listViewSiteGroups.UseCompatibleStateImageBehavior = false;
            this.listViewSiteGroups.View = System.Windows.Forms.View.Details;
            this.listViewSiteGroups.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewSiteGroups_ItemCheck);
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
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(263, 456);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 70;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(175, 456);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 69;
            this.buttonOK.Text = "OK";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.listViewSiteGroups);
            this.groupBox1.Location = new System.Drawing.Point(8, 288);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(496, 152);
            this.groupBox1.TabIndex = 72;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Add users to selected Site Groups";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.textBoxDisplayName);
            this.groupBox2.Controls.Add(this.textBoxEmailAddress);
            this.groupBox2.Controls.Add(this.listViewAllUsers);
            this.groupBox2.Controls.Add(this.listViewSiteMembers);
            this.groupBox2.Controls.Add(this.buttonRemove);
            this.groupBox2.Controls.Add(this.buttonAdd);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.textBoxAllUsersFilter);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.textBoxSiteMemeberFilter);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Location = new System.Drawing.Point(8, 8);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(496, 272);
            this.groupBox2.TabIndex = 73;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Select Site Members";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(24, 240);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 23);
            this.label2.TabIndex = 17;
            this.label2.Text = "Display Name:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 216);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 16;
            this.label1.Text = "Email Address:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxDisplayName
            // 
            this.textBoxDisplayName.Location = new System.Drawing.Point(128, 240);
            this.textBoxDisplayName.Name = "textBoxDisplayName";
            this.textBoxDisplayName.Size = new System.Drawing.Size(152, 20);
            this.textBoxDisplayName.TabIndex = 15;
            // 
            // textBoxEmailAddress
            // 
            this.textBoxEmailAddress.Location = new System.Drawing.Point(128, 216);
            this.textBoxEmailAddress.Name = "textBoxEmailAddress";
            this.textBoxEmailAddress.Size = new System.Drawing.Size(152, 20);
            this.textBoxEmailAddress.TabIndex = 14;
            // 
            // listViewAllUsers
            // 
            this.listViewAllUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAllMembersName});
            this.listViewAllUsers.Location = new System.Drawing.Point(281, 40);
            this.listViewAllUsers.MultiSelect = false;
            this.listViewAllUsers.Name = "listViewAllUsers";
            this.listViewAllUsers.Size = new System.Drawing.Size(199, 128);
            this.listViewAllUsers.TabIndex = 13;
            this.listViewAllUsers.UseCompatibleStateImageBehavior = false;
            this.listViewAllUsers.View = System.Windows.Forms.View.Details;
            this.listViewAllUsers.DoubleClick += new System.EventHandler(this.listViewAllUsers_DoubleClick);
            this.listViewAllUsers.SelectedIndexChanged += new System.EventHandler(this.listViewAllUsers_SelectedIndexChanged);
            // 
            // columnHeaderAllMembersName
            // 
            this.columnHeaderAllMembersName.Text = "Name";
            this.columnHeaderAllMembersName.Width = 150;
            // 
            // listViewSiteMembers
            // 
            this.listViewSiteMembers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderGroupMembersName});
            this.listViewSiteMembers.Location = new System.Drawing.Point(16, 40);
            this.listViewSiteMembers.MultiSelect = false;
            this.listViewSiteMembers.Name = "listViewSiteMembers";
            this.listViewSiteMembers.Size = new System.Drawing.Size(200, 128);
            this.listViewSiteMembers.TabIndex = 12;
            this.listViewSiteMembers.UseCompatibleStateImageBehavior = false;
            this.listViewSiteMembers.View = System.Windows.Forms.View.Details;
            this.listViewSiteMembers.DoubleClick += new System.EventHandler(this.listViewSiteMembers_DoubleClick);
            this.listViewSiteMembers.SelectedIndexChanged += new System.EventHandler(this.listViewSiteMembers_SelectedIndexChanged);
            // 
            // columnHeaderGroupMembersName
            // 
            this.columnHeaderGroupMembersName.Text = "Name";
            this.columnHeaderGroupMembersName.Width = 150;
            // 
            // buttonRemove
            // 
            this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRemove.Location = new System.Drawing.Point(224, 112);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(48, 23);
            this.buttonRemove.TabIndex = 10;
            this.buttonRemove.Text = ">";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAdd.Location = new System.Drawing.Point(224, 80);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(48, 23);
            this.buttonAdd.TabIndex = 9;
            this.buttonAdd.Text = "<";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // label7
            // 
            this.label7.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label7.Location = new System.Drawing.Point(280, 176);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(40, 16);
            this.label7.TabIndex = 7;
            this.label7.Text = "Filter:";
            // 
            // textBoxAllUsersFilter
            // 
            this.textBoxAllUsersFilter.Location = new System.Drawing.Point(328, 176);
            this.textBoxAllUsersFilter.Name = "textBoxAllUsersFilter";
            this.textBoxAllUsersFilter.Size = new System.Drawing.Size(152, 20);
            this.textBoxAllUsersFilter.TabIndex = 6;
            // 
            // label6
            // 
            this.label6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label6.Location = new System.Drawing.Point(16, 176);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(40, 16);
            this.label6.TabIndex = 5;
            this.label6.Text = "Filter:";
            // 
            // textBoxSiteMemeberFilter
            // 
            this.textBoxSiteMemeberFilter.Location = new System.Drawing.Point(64, 176);
            this.textBoxSiteMemeberFilter.Name = "textBoxSiteMemeberFilter";
            this.textBoxSiteMemeberFilter.Size = new System.Drawing.Size(152, 20);
            this.textBoxSiteMemeberFilter.TabIndex = 4;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(280, 24);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 16);
            this.label5.TabIndex = 3;
            this.label5.Text = "All Users:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(24, 24);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 16);
            this.label4.TabIndex = 2;
            this.label4.Text = "Site Members:";
            // 
            // CreateEditSPUserForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(512, 486);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = Branding.WindowsIcon;
            this.MaximizeBox = false;
            this.Name = "CreateEditSPUserForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add User";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.CreateEditSPUserForm_Closing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Properties

        /// <summary>
        /// Builds a new collection on each read from the rows checked at that moment.
        /// </summary>
        public SPRoleCollection SiteGroups
        {
            get
            {
                SPRoleCollection result = new SPRoleCollection();
                foreach (ListViewItem lvi in listViewSiteGroups.Items)
                {
                    SPRole group;
                    if (lvi.Checked && _lviToSiteGroup.TryGetValue(lvi, out group))
                    {
                        result.Add(group);    
                    }                    
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the live dictionary, whose entries hold the edited email and display name for
        /// each pending entity.
        /// </summary>
        public Dictionary<SecurityEntity, SPUserDetails> NewUsersToDetails
        {
            get { return _newUsersToDetails; }
        }

        #endregion

        #region Inner Types

        /// <summary>
        /// Sorts rows by their text using string.CompareTo, which is culture-sensitive; any pair
        /// that is not two ListViewItems compares as equal.
        /// </summary>
        public class ListViewComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                if (x is ListViewItem && y is ListViewItem)
                {
                    return (x as ListViewItem).Text.CompareTo((y as ListViewItem).Text);
                }

                return 0;
            }
        }

        #endregion        
    }

    /// <summary>
    /// Holds one pending user's values; Email and DisplayName are mutable so the form can overwrite
    /// them from its text boxes.
    /// </summary>
    public class SPUserDetails
    {
        public readonly SecurityEntity SecurityEntity;
        public string Email;
        public string DisplayName;

        public SPUserDetails(SecurityEntity entity, string email, string displayName)
        {
            SecurityEntity = entity;
            Email = email;
            DisplayName = displayName;
        }
    }
}
