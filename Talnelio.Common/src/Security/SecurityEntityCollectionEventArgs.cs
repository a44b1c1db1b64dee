/*
 * Event data for Modified, holding the collection that changed; the constructor rejects null, so
 * Entities is never null.
 */
namespace Talnelio.Common.Security
{
    using System;

    public class SecurityEntityCollectionEventArgs : EventArgs
    {
        public readonly SecurityEntityCollection Entities;

        public SecurityEntityCollectionEventArgs(SecurityEntityCollection entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            this.Entities = entities;
        }
    }
}
