/*
 * Removes a user or group from an item's security by calling the item's store security, and
 * reports success once that call returns.
 */
using System;
using System.Collections;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class RemoveItemSecurityEntityCommand : CommitItemSecurityEntityCommand
    {
        /// <summary>
        /// Maintained for dotNet remoting purposes, not to use
        /// </summary>
        public RemoveItemSecurityEntityCommand()
        { }

        public RemoveItemSecurityEntityCommand(InfoItem item, SecurityEntity entity)
            : base(item)
        {
            if (entity == null)
                throw new NullReferenceException("entity");

            _entity = entity;
        }

        protected override bool ConcreteExecute()
        {
            FirstItem.InfoStore.InfoStoreSecurity.RemoveItemSecurityEntity(FirstItem, _entity);
            return true;
        }

        public override string Description
        {
            // The text depends on the entity's runtime type: a Group gives "Removing group",
            // anything else "Removing user".
            get { return string.Format("Removing {0}", (_entity is Group) ? "group" : "user"); }
        }

        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            if (FirstItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(FirstItem.Name);
            }
            // Instances built through the parameterless constructor have no entity, which this
            // check covers.
            if (_entity != null)
            {
                parameters.Add(_entity.Name + " (" + _entity.Uid + ")");
            }
            return parameters;
        }
    }
}
