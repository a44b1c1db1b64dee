using System;
using System.Collections.Generic;

namespace Talnelio.Common.Security
{
    /// <summary>
    /// A list of groups.
    /// </summary>
    [Serializable]
    public class GroupCollection : List<Group>
    {
        /// <summary>
        /// A null group gives an empty list instead of a list holding null.
        /// </summary>
        public GroupCollection(Group group)
        {
            if (group != null)
                Add(group);
        }

        public GroupCollection(IEnumerable<Group> groups)
            : base(groups)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Collections.Generic.List`1"/> class that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity">The number of elements that the new collection can initially store.</param>
        public GroupCollection(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Collections.Generic.List`1"/> class that is empty and has the default initial capacity.
        /// </summary>
        public GroupCollection()
        {
        }

        /// <summary>
        /// Builds a new collection each time, so changes to the result do not reach this list; a
        /// null GroupCollection is not accepted by ConvertAll.
        /// </summary>
        public static implicit operator SecurityEntityCollection(GroupCollection groupCollection)
        {
            return new SecurityEntityCollection(groupCollection.ConvertAll(g => (SecurityEntity)g));
        }

        public SecurityEntityCollection ToSecurityEntityCollection()
        {
            return new SecurityEntityCollection(ConvertAll(g => (SecurityEntity) g));
        }
        /// <summary>
        /// Gets specific type of groups
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IEnumerable<T> GetOfType<T>() where T : Group
        {
            // Skip items that are not of type T
            foreach (Group item in this)
            {
                // Uses the runtime type, so subclasses of T are included as well.
                if (!(item is T))
                    continue;
                yield return (T)item;
            }
        }

        /// <summary>
        /// Name match is exact and case-sensitive; with duplicate names the first in list order
        /// wins, and null is returned when none match.
        /// </summary>
        public Group FindGroupByName(string name)
        {
            foreach (var group in this)
            {
                if (group.Name==name)
                {
                    return group;
                }
            }
            return null;
        }

        public bool HasGroupByName(string name)
        {
            return FindGroupByName(name) != null;
        }
    }
}
