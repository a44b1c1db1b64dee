/*
 * Adds an ACL entry for each given security entity on one info item, then runs a
 * ManageAccessControlListCommand on that item and reports its result.
 */
using System;
using System.Collections;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class AddAclEntryCommand : InfoItemCommand
    {
        private readonly SecurityEntityCollection _entities;

        public AddAclEntryCommand()
        {
        }
        /// <summary>
        /// Rejects a null item, a null collection or an empty one, so an instance built here has at
        /// least one entity to add.
        /// </summary>
        public AddAclEntryCommand(InfoItem item, SecurityEntityCollection entities) : base(item)
        {
            if (item == null) throw new NullReferenceException("item");
            if (entities == null) throw new NullReferenceException("entities");
            if (entities.Count == 0)
            {
                throw new ArgumentException("no entities");
            }

            _entities = entities;
        }

        /// <summary>
        /// Enabled only when the item's store allows security updates, has a security object, and
        /// that object returns a non-null entry for this item.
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
            InfoItem firstItem = FirstItem;

            foreach (SecurityEntity entity in _entities)
            {
                firstItem.InfoStore.InfoStoreSecurity.AddAclEntry(firstItem, entity);
            }

            return new ManageAccessControlListCommand(firstItem).Execute();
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

            // Each entity is logged as its name followed by its Uid in parentheses, after the
            // store type, location and item URL when an item is present.
            foreach (SecurityEntity entity in _entities)
            {
                parameters.Add(entity.Name + " (" + entity.Uid + ")");
            }

            return parameters;
        }
    }
}
