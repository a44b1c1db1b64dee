/*
 * Event data carrying one SecurityEntity, stored as given, including null.
 */
namespace Talnelio.Common.Security
{
    using System;

    public class SecurityEntityEventArgs : EventArgs
    {
        public readonly SecurityEntity Entity;

        public SecurityEntityEventArgs(SecurityEntity entity)
        {
            this.Entity = entity;
        }
    }
}
