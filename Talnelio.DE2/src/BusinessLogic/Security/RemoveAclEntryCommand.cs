/*
 * Holds an item and the security entity whose ACL entry it targets, and both must be non-null at
 * construction. It reports itself enabled only when the item's store can update security and has
 * security data for that item. Its parameters list the store type, store location and item URL
 * when an item is set, then the entity as its name with its Uid.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// Removes ACL entry from IInfoItem
    /// </summary>
    public class RemoveAclEntryCommand : InfoItemCommand
    {
        //ACL entry that needs to be removed from item's ACL
        private readonly SecurityEntity _entity;

        /// <summary>
        /// Maintained for dotNet remoting purposes, not to use
        /// </summary>
        public RemoveAclEntryCommand() { }

        public RemoveAclEntryCommand(InfoItem item, SecurityEntity entity)
            : base(item) {
            if (item == null) throw new NullReferenceException("item");
            if (entity == null) throw new NullReferenceException("entity");

            _entity = entity;
        }

        /// <summary>
        /// The checks run left to right and stop at the first false one, so the store's security
        /// object is indexed only after it is known to exist.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                return FirstItem != null &&
                    FirstItem.InfoStore.CanUpdateSecurity &&
                    FirstItem.InfoStore.InfoStoreSecurity != null &&
                    FirstItem.InfoStore.InfoStoreSecurity[FirstItem] != null;
            }
        }

        protected override bool ConcreteExecute()
        {
            return false;
        }

        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            if (FirstItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(_infoItem.Url);
            }
            parameters.Add(_entity.Name + " (" + _entity.Uid + ")");
            return parameters;
        }
    }
}
