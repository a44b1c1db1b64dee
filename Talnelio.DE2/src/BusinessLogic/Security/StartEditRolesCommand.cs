/*
 * Opens a dialog for editing security roles and applies the changes to the source security. One
 * constructor takes the security from the manager's store. The other takes it from a
 * PermissionMapping and requires a context item. On OK the dialog's ModifiedRoles are stored in
 * Changes, and UpdateRoles applies each entry according to its ModificationType. On SharePoint
 * stores the changes go through item-level role calls on the selected item; other stores use role
 * calls keyed by the permission context type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartEditRolesCommand : InfoStoreVisualManagerCommandBase
    {
        #region Private Fields

        /// <summary>
        /// Security that receives the role changes, fixed at construction: the manager's store
        /// security or mapping.SourceSecurity.
        /// </summary>
        private readonly InfoStoreSecurity _sourceSecurity;
        /// <summary>
        /// Only set by the mapping constructor; it stands in for the manager's selection when there
        /// is none.
        /// </summary>
        private readonly InfoItem _contextItem;
        private readonly PermissionMapping _mapping;
        /// <summary>
        /// Keyed by the role as it was before editing; the value holds the modification kind, mask,
        /// new name and role object.
        /// </summary>
        private IDictionary<SecurityRole, RolePermissions> _changes = new Dictionary<SecurityRole, RolePermissions>();

        #endregion

        #region Constructors

        public StartEditRolesCommand(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
            _sourceSecurity = manager.InfoStore.InfoStoreSecurity;
        }

        public StartEditRolesCommand(InfoStoreVisualManager manager, PermissionMapping mapping, InfoItem contextItem)
            : base(manager, contextItem)
        {
            // The context item is required here, because ConcreteEnabled and UpdateRoles use it
            // when there is no usable manager selection.
            if (contextItem == null) throw new System.ArgumentNullException("contextItem");

            _mapping = mapping;
            _contextItem = contextItem;
            _sourceSecurity = mapping.SourceSecurity;
        }

        #endregion

        #region Public Properties

        [Browsable(false)]
        public override string Description
        {
            get { return "Edit Roles"; }
        }

        /// <summary>
        /// Reads the store from the manager when there is one, otherwise from the context item. The
        /// command is enabled only for a ready Source store with a ready project and security, and
        /// a first item that is not broken, has permission definitions and has at least one
        /// permission.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }
                InfoStore store;
                if (_manager != null)
                {
                    store = _manager.InfoStore;
                }
                else
                {
                    store = _contextItem.InfoStore;
                }

                return store.Location == InfoStoreLocation.Source &&
                       store.IsReady &&
                       store.InfoProject.IsReady &&
                       store.InfoStoreSecurity != null &&
                       FirstItem != null &&
                       !FirstItem.IsBroken &&
                       store.InfoStoreSecurity.HasPermissionDefinitions(FirstItem) &&
                       store.InfoStoreSecurity.GetPermissions(FirstItem).Count > 0;
            }
        }

        protected override bool ConcreteExecute()
        {
            // Reset before the dialog is shown, so a cancelled dialog leaves Changes empty rather
            // than holding the previous run's edits.
            _changes = new Dictionary<SecurityRole, RolePermissions>();

            InfoItem context = _contextItem ?? FirstItem;

            //get roles ownership option
            bool isSPSItemRole = context.InheritSecurity &&
                                 InfoStoreUtility.GetInfoStoreGenericType(_sourceSecurity.InfoStore.InfoStoreType) == InfoStoreGenericType.SharePoint;

            using (var form = new ManageSecurityRolesForm(context, isSPSItemRole))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    _changes = form.ModifiedRoles;
                    UpdateRoles();
                }
            }
            return true;
        }

        /// <summary>
        /// Applies every entry of _changes in dictionary order. The target item is the manager's
        /// first selected item, or the context item when there is no manager or no selection.
        /// </summary>
        private void UpdateRoles()
        {
            InfoItem selectedItem = _manager != null && _manager.SelectedItems != null && _manager.SelectedItems.Count > 0 ? _manager.SelectedItems[0] : null;
            if (selectedItem == null)
            {
                selectedItem = _contextItem;
            }

            // Unlike the dialog option in ConcreteExecute, this depends only on the store type.
            bool isSPSItemRole = InfoStoreUtility.GetInfoStoreGenericType(_sourceSecurity.InfoStore.InfoStoreType) == InfoStoreGenericType.SharePoint;

            foreach (KeyValuePair<SecurityRole, RolePermissions> active in _changes)
            {
                SecurityRole oldRole = active.Key;

                RolePermissions rp = active.Value;

                // The permission set of the entry's context type; GetPermissionsByMask turns the
                // entry's mask into the subset granted by the role.
                SecurityPermissionCollection permissions = _sourceSecurity.GetPermissions(rp.ContextType);

                switch (rp.Type)
                {
                    case ModificationType.Delete:
                        if (isSPSItemRole)
                        {
                            _sourceSecurity.RemoveItemSecurityRole(selectedItem, rp.Role);
                        }
                        else
                        {
                            _sourceSecurity.RemoveRole(rp.ContextType, rp.Role);
                        }
                        break;
                    case ModificationType.Add:
                        // An added role gets its permissions from the mask and, when a new name is
                        // given, the same value for both DisplayName and Name before it is
                        // registered.
                        rp.Role.Permissions = permissions.GetPermissionsByMask(rp.Mask);
                        if (rp.NewName != null)
                        {
                            rp.Role.DisplayName = rp.NewName;
                            rp.Role.Name = rp.NewName;
                        }
                        if (isSPSItemRole)
                        {
                            _sourceSecurity.AddItemSecurityRole(selectedItem, rp.Role);
                        }
                        else
                        {
                            _sourceSecurity.AddRole(rp.ContextType, rp.Role);
                        }
                        break;
                    case ModificationType.Change:
                        rp.Role.Permissions = permissions.GetPermissionsByMask(rp.Mask);
                        // On SharePoint the role is removed and then added again, and the rename
                        // falls between the two steps, so the removal sees the role still under
                        // its old name.
                        if (isSPSItemRole)
                        {
                            _sourceSecurity.RemoveItemSecurityRole(selectedItem, rp.Role);
                            if (rp.NewName != null)
                            {
                                rp.Role.DisplayName = rp.NewName;
                                rp.Role.Name = rp.NewName;
                            }
                            _sourceSecurity.AddItemSecurityRole(selectedItem, rp.Role);
                        }
                        else
                        {
                            // Other stores modify the role in place, with oldRole (the dictionary
                            // key) identifying it; without a new name the old DisplayName is
                            // passed again.
                            if (rp.NewName != null)
                            {
                                _sourceSecurity.ModifyRole(rp.ContextType, oldRole, rp.NewName, permissions.GetPermissionsByMask(rp.Mask));
                            }
                            else
                            {
                                _sourceSecurity.ModifyRole(rp.ContextType, oldRole, oldRole.DisplayName, permissions.GetPermissionsByMask(rp.Mask));
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Holds the edits of the last run, or an empty dictionary if that run was cancelled.
        /// </summary>
        [Browsable(false)]
        public IDictionary<SecurityRole, RolePermissions> Changes
        {
            get { return _changes; }
        }

        /// <summary>
        /// Adds the mapping's text after the base parameters, and only when the command was built
        /// from a mapping.
        /// </summary>
        public override System.Collections.ArrayList GetParameters()
        {
            var args = new System.Collections.ArrayList();
            args.AddRange(base.GetParameters());
            if (_mapping != null)
            {
                args.Add(_mapping.ToString());
            }
            return args;
        }
        #endregion
    }
}
