/*
 * Event data that pairs an InfoItem with a read-only list of security entities. The public
 * constructor wraps a single entity in a one-element array.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.Security;
using System.Collections.ObjectModel;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class ItemSecurityEntityEventArgs : EventArgs
    {
        public ItemSecurityEntityEventArgs(InfoItem item, SecurityEntity entity) : this(item, new SecurityEntity[] { entity }) { }
        
        private ItemSecurityEntityEventArgs(InfoItem item, IList<SecurityEntity> entities)
        {
            // ReadOnlyCollection wraps the array without copying it, so handlers cannot add or
            // remove entities.
            Entities = new ReadOnlyCollection<SecurityEntity>(entities);
            Item = item;
        }

        public readonly ReadOnlyCollection<SecurityEntity> Entities;
        public readonly InfoItem Item;
    }
}
