using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// Access entry options for deployment, carrying source masks, groups and an optional role name
    /// on top of the base entity and masks.
    /// </summary>
    public class AceDeployOptions : AceOptions
    {
        public SecurityRoleCollection Roles;
        public ulong[] SourceAllowMask;
        public ulong[] SourceDenyMask;
        public string RoleName;

        public AceDeployOptions(SecurityEntity entity, ulong[] allowMask, ulong[] denyMask) : this(entity, allowMask, denyMask, null)
        {
           
        }
        /// <summary>
        /// Chains to the four-argument constructor with no groups, so the source masks default to
        /// single-element zero arrays before the role name is set.
        /// </summary>
        public AceDeployOptions(SecurityEntity entity, string roleName, ulong[] allowMask, ulong[] denyMask) : this(entity, allowMask, denyMask, null)
        {
            RoleName = roleName;
        }

        /// <summary>
        /// Initialized at declaration so it is never null, even when the constructor receives no
        /// groups.
        /// </summary>
        public GroupCollection Groups = new GroupCollection();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="entity">Entity</param>
        /// <param name="allowMask">ACE allow mask</param>
        /// <param name="denyMask">List of AAD (application defined) rights configured for the ACE deny mask</param>
        public AceDeployOptions(SecurityEntity entity, ulong[] allowMask, ulong[] denyMask, GroupCollection groups)
            : this(entity, allowMask, denyMask, new ulong[]{0}, new ulong[]{0}, groups)
        { }

        
        /// <summary>
        /// constructor2
        /// </summary>
        /// <param name="entity">Entity</param>
        /// <param name="allowMask">ACE allow mask</param>
        /// <param name="denyMask">List of AAD (application defined) rights configured for the ACE deny mask</param>
        /// <param name="sourceAllowMask">List of AAD (application defined) rights configured for the ACE allow mask</param>
        /// <param name="sourceDenyMask">List of AAD (application defined) rights configured for the ACE deny mask</param>
        /// <param name="groups">GroupCollection object</param>
        public AceDeployOptions(SecurityEntity entity, ulong[] allowMask, ulong[] denyMask, ulong[] sourceAllowMask, ulong[] sourceDenyMask, GroupCollection groups)
            : base(entity, allowMask, denyMask)
        {
            // A null groups argument leaves Groups empty; otherwise its entries are copied into
            // this instance's own collection.
            if (groups != null) 
                Groups.AddRange(groups);

            // Stored as given, so the caller's arrays are shared rather than copied.
            SourceAllowMask = sourceAllowMask;
            SourceDenyMask = sourceDenyMask;
        }
    }
}
