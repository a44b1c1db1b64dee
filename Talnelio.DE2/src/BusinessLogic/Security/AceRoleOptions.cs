/*
 * Pairs a security entity with the roles to apply and a modification kind; both masks are passed
 * as null, and a null roles sequence leaves Roles empty.
 */
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class AceRoleOptions : AceOptions
    {
        public ModificationType Modification;
        public List<SecurityRole> Roles = new List<SecurityRole>();

        public AceRoleOptions(SecurityEntity entity, IEnumerable<SecurityRole> roles, ModificationType modification) : base(entity,null,null)
        {
            if (roles != null)
            {
                Roles.AddRange(roles);
            }
            this.Modification = modification;
        }
    }
}
