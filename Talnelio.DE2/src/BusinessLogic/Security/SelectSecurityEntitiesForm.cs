/*
 * Shows a checkable, filterable list of the security entities that the security object offers for
 * an item's ACL, leaving out deleted ones, and exposes the entities checked by the user. The
 * constructor stores its inputs, creates a visual manager for the icons, builds the controls, then
 * fills the list. Rows are built on demand through CreateListViewItem, which stores each entity in
 * its Tag. Text typed in the filter box is passed to the list's FilterText.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public partial class SelectSecurityEntitiesForm : Form
    {
        /// <summary>
        /// Updated by ItemChecked. As a set, it holds each entity at most once, however often the
        /// entity is checked.
        /// </summary>
        private readonly HashSet<SecurityEntity> _checkedSecurityEntities = new HashSet<SecurityEntity>();
        
        public SelectSecurityEntitiesForm(InfoStoreSecurity security, InfoItem item)
        {
            if (security == null)
                throw new NullReferenceException("security");

            _security = security;
            // The form owns this manager and disposes it in Dispose.
            _securityVisualManager = _security.CreateVisualManager();
            _item = item;

            InitializeComponent();

            // The item delegate and the filtering delay are set after InitializeComponent so they
            // override the designer values, including the filtering delay of 100 which becomes
            // 500.
            listViewAllMembers.FilteringDelay = 500;
            listViewAllMembers.SmallImageList = _securityVisualManager.GetSecurityEntityImageList();
            listViewAllMembers.SetCreateListViewItemDelegate(CreateListViewItem);

            // Fill runs last, once the image list and the row delegate are in place.
            Fill();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_securityVisualManager != null)
                {
                    _securityVisualManager.Dispose();
                    // Setting the field to null means a second Dispose call skips the manager.
                    _securityVisualManager = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected void Fill()
        {
            var allItems = new SecurityEntityCollection();

            foreach (var entity in _security.GetAclAvailableEntities(_item))
            {
                // Deleted entities never appear in the list, so they can never be selected.
                if (entity.IsDeleted)
                    continue;
                allItems.Add(entity);
            }

            listViewAllMembers.AllItems = allItems;
        }

        private ListViewItem CreateListViewItem(object o)
        {
            // The list holds only SecurityEntity objects. Any other object throws
            // DEUnexpectedException.
            if (!(o is SecurityEntity))
                throw new DEUnexpectedException("SecurityEntity");

            // The row text comes from ToString and the icon index from the visual manager. The Tag
            // keeps the entity for CheckedItemsTags and for ItemChecked.
            return new ListViewItem(o.ToString(), _securityVisualManager.GetImageListIconIndex((SecurityEntity) o))
                       {
                           Tag = o
                       };
        }

        public SecurityEntityCollection SelectedEntities
        {
            get
            {
                // A new collection is built from the checked tags on each read.
                return new SecurityEntityCollection(listViewAllMembers.CheckedItemsTags);
            }
        }

        #region Events

        private void textBoxAllMembersFilter_TextChanged(object sender, EventArgs e)
        {
            listViewAllMembers.FilterText = textBoxAllMembersFilter.Text;
        }

        #endregion

        private void listViewAllMembers_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            var entity = e.Item.Tag as SecurityEntity;
            // Rows without a SecurityEntity tag are ignored.
            if (entity == null)
                return;
            if (e.Item.Checked)
                _checkedSecurityEntities.Add(entity);
            else
                _checkedSecurityEntities.Remove(entity);
        }
    }
}
