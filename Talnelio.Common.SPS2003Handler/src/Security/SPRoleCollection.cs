/*
 * Holds a list of SPRole objects that converts implicitly into the shared SecurityEntityCollection
 * and GroupCollection types, each conversion building a new collection from the roles.
 */
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    [System.Serializable]
    public class SPRoleCollection : List<SPRole>
    {
        /// <summary>
        /// A null role yields an empty list rather than a list holding null.
        /// </summary>
        public SPRoleCollection(SPRole role)
        {
            if (role != null)
            {
                Add(role);
            }
        }
        public SPRoleCollection(IEnumerable<SPRole> roles)
            : base(roles)
        {

        }

        public SPRoleCollection(int capacity)
            : base(capacity)
        {

        }

        public SPRoleCollection()
            : base()
        {

        }
        
        /// <summary>
        /// Both conversions enumerate the list sequentially and cast each role up to the target
        /// element type.
        /// </summary>
        public static implicit operator Talnelio.Common.Security.SecurityEntityCollection(SPRoleCollection roleCollection)
        {
            return new Talnelio.Common.Security.SecurityEntityCollection(from sPRole in roleCollection select (Common.Security.SecurityEntity)sPRole);
        }

        public static implicit operator Talnelio.Common.Security.GroupCollection(SPRoleCollection roleCollection)
        {
            return new Talnelio.Common.Security.GroupCollection(from sPRole in roleCollection select (Common.Security.Group)sPRole);
        }
    }
}
