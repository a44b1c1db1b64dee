/*
 * Carries an access control list, or one of its entries along with the list, as the payload for
 * standard event handlers. Both classes only store their constructor arguments in public read-only
 * fields.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using Talnelio.Common;

namespace Talnelio.Common.Security
{
    public class AccessControlListEventArgs : EventArgs
    {
        public readonly AccessControlList Acl;
        public AccessControlListEventArgs(AccessControlList acl)
        {
            Acl = acl;
        }
    }
    public class AccessControlListEntryEventArgs : EventArgs
    {
        public readonly AccessControlListEntry AclEntry;
        public readonly AccessControlList Acl;
        public AccessControlListEntryEventArgs(AccessControlListEntry aclEntry, AccessControlList acl)
        {
            AclEntry = aclEntry;
            Acl = acl;
        }
    }
}
