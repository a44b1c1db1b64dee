using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// Access entry options that record which kind of modification applies to the entry.
    /// </summary>
    public class AceManageOptions : AceOptions
    {
        protected ModificationType _modification; 
        /// <summary>
        /// Defaults the modification to Unchanged.
        /// </summary>
        public AceManageOptions(SecurityEntity entity, ulong[] allowMask, ulong[] denyMask) : this(entity, allowMask, denyMask, ModificationType.Unchanged)
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="entity">Entity</param>
        /// <param name="allowMask">ACE allow mask</param>
        /// <param name="denyMask">List of AAD (application defined) rights configured for the ACE deny mask</param>
        /// <param name="modification">Modification Type</param>
        public AceManageOptions(SecurityEntity entity, ulong[] allowMask, ulong[] denyMask, ModificationType modification)
            : base(entity, allowMask, denyMask)
        {
            _modification = modification;
        }

        /// <summary>
        /// Settable after construction, so the modification kind can change once the options exist.
        /// </summary>
        public ModificationType ModificationType
        {
            get { return _modification; }
            set { _modification = value; }
        }
    }
}
