/*
 * Event data that pairs an InfoItem with a read-only list of security roles. The public
 * constructor wraps one role in a one-element array.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.Security;
using System.Collections.ObjectModel;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class ItemSecurityRoleEventArgs : EventArgs
    {
        public ItemSecurityRoleEventArgs(InfoItem item, SecurityRole role) :
            this(item, new SecurityRole[] { role }) { }

        private ItemSecurityRoleEventArgs(InfoItem item, IList<SecurityRole> roles)
        {
            // The wrapper shares the array rather than copying it, and it blocks handlers from
            // changing the list.
            Roles = new ReadOnlyCollection<SecurityRole>(roles);
            Item = item;
        }

        public readonly ReadOnlyCollection<SecurityRole> Roles;
        public readonly InfoItem Item;
    }
}
