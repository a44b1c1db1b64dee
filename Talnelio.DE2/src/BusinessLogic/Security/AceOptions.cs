/*
 * Holds a security entity together with allow and deny rights masks, which the deploy, manage and
 * role option types share. The constructor throws on a null entity, but either mask may be null.
 */
using System;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public abstract class AceOptions
    {
        public SecurityEntity Entity;
        public ulong[] AllowMask;
        public ulong[] DenyMask;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="entity">Entity</param>
        /// <param name="allowMask">ACE allow mask</param>
        /// <param name="denyMask">ACE deny mask</param>
        protected AceOptions(SecurityEntity entity, ulong[] allowMask, ulong[] denyMask)
        {
            if(entity == null)
            {
                throw new NullReferenceException("entity");
            }
            Entity = entity;
            AllowMask = allowMask;
            DenyMask = denyMask;
        }
    }
}
