using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// Class type that represents a wrapper for Generic List of <see cref="SPGroup"/> Objects
    /// </summary>
    [System.Serializable]
    public class SPGroupCollection : List<SPGroup>
    {
        /// <summary>
        /// Initializes an instance of <see cref="SPGroupCollection"/> class, adding the <see cref="SPGroup"/> <see cref="SPGroupCollection"/> instance
        /// </summary>
        /// <param name="group">The group to add</param>
        public SPGroupCollection(SPGroup group)
        {
            // A null group yields an empty collection instead of a collection holding null.
            if (group != null)
            {
                Add(group);
            }
        }
        /// <summary>
        /// Initializes an instance of <see cref="SPGroupCollection"/> class
        /// </summary>
        /// <param name="groups"></param>
        public SPGroupCollection(IEnumerable<SPGroup> groups)
            : base(groups)
        {
            
        }

        /// <summary>
        /// Initializes an instance of <see cref="SPGroupCollection"/> class
        /// </summary>
        /// <param name="capacity"></param>
        public SPGroupCollection(int capacity)
            : base(capacity)
        {

        }
        
        /// <summary>
        /// Initialize an instance of <see cref="SPGroupCollection"/> class
        /// </summary>
        public SPGroupCollection()
            : base()
        {

        }

        /// <summary>
        /// Implicit conversion between <see cref="SPGroupCollection"/> and <see cref="SecurityEntityCollection"/>
        /// </summary>
        /// <param name="groupCollection">Group collection object to convert</param>
        /// <returns>New <see cref="SecurityEntityCollection"/> instance</returns>
        public static implicit operator Talnelio.Common.Security.SecurityEntityCollection(SPGroupCollection groupCollection)
        {
            // AsParallel does not keep source order here, so the converted collection may list
            // groups in a different order than this list.
            return new Common.Security.SecurityEntityCollection(from sPGroup in groupCollection.AsParallel() select (Common.Security.SecurityEntity)sPGroup);
        }

        /// <summary>
        /// Implicit conversion between <see cref="SPGroupCollection"/> and <see cref="Talnelio.Common.Security.GroupCollection"/>
        /// </summary>
        /// <param name="groupCollection">Group collection to convert</param>
        /// <returns>New <see cref="Talnelio.Common.Security.GroupCollection"/> instance</returns>
        public static implicit operator Talnelio.Common.Security.GroupCollection(SPGroupCollection groupCollection)
        {

            return new Common.Security.GroupCollection(from sPGroup in groupCollection.AsParallel() select (Common.Security.Group)sPGroup);
        }

        /// <summary>
        /// Returns the first group whose SpsId equals the given id, or null when none matches; with
        /// duplicate ids, which match is returned is not fixed because the search runs in parallel.
        /// </summary>
        public SPGroup FindSPGroupBySPId(string spId)
        {
            return this.AsParallel().FirstOrDefault(g => g.SpsId == spId);
        }
    }
}
