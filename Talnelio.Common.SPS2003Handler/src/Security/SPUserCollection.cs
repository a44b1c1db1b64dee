using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    [System.Serializable]
    public class SPUserCollection : List<SPUser>
    {
        /// <summary>
        /// A null user gives an empty collection instead of one holding null.
        /// </summary>
        public SPUserCollection(SPUser user)
        {
            if (user != null)
                Add (user);
        }

        public SPUserCollection(IEnumerable<SPUser> users)
            : base(users)
        {
        }

        public SPUserCollection(int capacity)
            : base(capacity)
        {
        }

        public SPUserCollection()
        {
        }

        public static implicit operator  SecurityEntityCollection (SPUserCollection userCollection)
        {
            // AsParallel does not preserve order here, so the resulting collection may be in a
            // different order than this list.
            return new SecurityEntityCollection(userCollection.AsParallel().Cast<SecurityEntity>());
        }
        public static implicit operator UserCollection(SPUserCollection userCollection)
        {
            return new UserCollection(userCollection.AsParallel().Cast<User>());
        }
        /// <summary>
        /// Find user in a user list based on his SharePoint ID.
        /// If no such user is found a null SPUser object is returned
        /// </summary>
        /// <param name="spId"> SharePoint user ID. Not AD user SID </param>
        /// <returns>SPUser object if exist in the list, otherwise null.</returns>
        public SPUser FindSPUserBySPId(string spId)
        {
           // In a parallel query, FirstOrDefault follows source order, so the first match in the
           // list wins when IDs repeat.
           return this.AsParallel().FirstOrDefault(u => u.SpsId == spId);
        }
    }
}
