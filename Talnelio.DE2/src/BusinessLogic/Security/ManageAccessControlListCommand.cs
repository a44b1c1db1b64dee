/*
 * Applies a set of add, modify and delete changes to one item's access control list as a commit
 * command. ConcreteExecute runs ModifyAccessControlList between the infostore's
 * StartManagingSecurity and EndManagingSecurity calls. GetProperties and SetProperties store the
 * command as the ACL's database id plus a package GUID, and rebuild it from those two values.
 * GetParameters lists the store, the item and the affected entities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class ManageAccessControlListCommand : CommitItemCommand, ISPOMigrationPackageSecurityCommand
    {
        protected Dictionary<SecurityEntity, AceOptions> _modifiedAclEntries;
        protected InfoItem _item;
        protected AccessControlList _acl;

        /// <summary>
        /// Leaves every field unset. SetProperties can later fill _acl, _infoItem, CommitInfoItem
        /// and _item from stored properties.
        /// </summary>
        public ManageAccessControlListCommand()
        {
        }

        public ManageAccessControlListCommand(InfoItem item) : base(item)
        {
            if (item == null)
                throw new NullReferenceException("item");

            _modifiedAclEntries = new Dictionary<SecurityEntity, AceOptions>();

            _item = item;
            CommitInfoItem = item;
        }

        /// <summary>
        /// Keeps the caller's dictionary as it is. ModifyAccessControlList reads each value as
        /// AceManageOptions.
        /// </summary>
        public ManageAccessControlListCommand(Dictionary<SecurityEntity, AceOptions> modifiedAcls, InfoItem item) : base(item)
        {
            if (modifiedAcls == null)
                throw new NullReferenceException("modifiedAcls");

            if (item == null)
                throw new NullReferenceException("item");

            _modifiedAclEntries = modifiedAcls;
            _item = item;
            // CommitInfoItem is taken from the inherited _infoItem field, not from the item
            // argument.
            CommitInfoItem = _infoItem;

        }

        protected override bool ConcreteExecute()
        {
            // The finally block makes EndManagingSecurity run even when a modification throws. The
            // exception still propagates, so true is returned only on success.
            try
            {
                _item.InfoStore.StartManagingSecurity();
                ModifyAccessControlList();
            }
            finally
            {
                _item.InfoStore.EndManagingSecurity();
            }

            return true;
        }

        public override ArrayList GetProperties()
        {
            ArrayList arrProps = new ArrayList();
            // The list order is ACL id first and package GUID second, which is the order
            // SetProperties reads back.
            AccessControlList acl = _item.InfoStore.InfoStoreSecurity[_item];

            // First add acl's id to the specific properties
            arrProps.Add(acl.Id);
            // Now add package's GUID
            arrProps.Add(PackageId);

            return arrProps;
        }

        public override void SetProperties(ArrayList properties, IItemContainer db)
        {
            // We are migrating this command
            int aclId = int.Parse(properties[0].ToString());
            // properties[0] goes through ToString and int.Parse. The owner of the loaded ACL
            // becomes both _infoItem and the commit item.
            _acl = (AccessControlList) db.GetSecurityItemByDbId(aclId, typeof(AccessControlList));
            _infoItem = (InfoItem) _acl.Owner;
            CommitInfoItem = _infoItem;
            _item = FirstItem;

            // properties[1] must be text that the Guid constructor accepts, as GetProperties
            // writes it.
            PackageId = new Guid(properties[1].ToString());
        }

        protected virtual void ModifyAccessControlList()
        {
            // The ACL is looked up again on each run, replacing anything SetProperties loaded.
            _acl = _item.InfoStore.InfoStoreSecurity[_item];

            if (_acl == null)
            {
                throw new NullReferenceException("_acl");
            }

            foreach (KeyValuePair<SecurityEntity, AceOptions> entry in _modifiedAclEntries)
            {
                SecurityEntity entity = entry.Key;
                AceManageOptions options = entry.Value as AceManageOptions;

                // Delete and Modify act on the first entry that the ACL holds for the entity.
                if (options.ModificationType == ModificationType.Delete)
                {
                    AccessControlListEntry aclEntry = _acl[entity].First();
                    _acl.RemoveEntry(aclEntry);
                }
                else if (options.ModificationType == ModificationType.Modify)
                {
                    AccessControlListEntry aclEntry = _acl[entity].First();
                    // Only element 0 of each mask is compared and written. For example, stored
                    // allow 5 and deny 0 against requested allow 5 and deny 0 leaves the entry
                    // alone, while a requested allow of 7 replaces it.
                    if (aclEntry.AllowMask[0] != options.AllowMask[0] || aclEntry.DenyMask[0] != options.DenyMask[0])
                    {
                        // remove aclEntry and add new one, forcing CheckIn event
                        _acl.RemoveEntry(aclEntry);
                        _acl.AddEntry(options.Entity, options.AllowMask[0], options.DenyMask[0]);
                    }
                }
                else if (options.ModificationType == ModificationType.Add)
                {
                    // Add creates the entry through InfoStoreSecurity and then copies element 0 of
                    // both masks onto it.
                    AccessControlListEntry aclEntry = _item.InfoStore.InfoStoreSecurity.AddAclEntry(_item, entity);
                    aclEntry.AllowMask[0] = options.AllowMask[0];
                    aclEntry.DenyMask[0] = options.DenyMask[0];
                }
            }
        }

        public override ArrayList GetParameters()
        {
            ArrayList arrParams = new ArrayList();

            // Store type, location and URL are added only when FirstItem exists. Each modified
            // entity then adds one Name (Uid) entry; for example, name Readers with uid 12 gives
            // Readers (12).
            if (FirstItem != null)
            {
                arrParams.Add(FirstItem.InfoStore.GetType().ToString());
                arrParams.Add(FirstItem.InfoStore.Location.ToString());
                arrParams.Add(_infoItem.Url);
            }

            foreach (SecurityEntity entity in _modifiedAclEntries.Keys)
            {
                arrParams.Add(entity.Name + " (" + entity.Uid + ")");
            }

            return arrParams;
        }

        public override string Description
        {
            get
            {
                return "Modifying permissions";
            }
        }

        public override bool CanExecuteAsync
        {
            get
            {
                return false;
            }
        }

        public override CommitCommandType CommandType
        {
            get
            {
                return CommitCommandType.SecurityAcl;
            }
        }

        /// <summary>
        /// Null until ModifyAccessControlList or SetProperties assigns it.
        /// </summary>
        public AccessControlList ACL
        {
            get
            {
                return _acl;
            }
        }

        public InfoItem InfoItem
        {
            get { return _item; }
        }

        public Guid PackageId { get; set; }
    }
}
