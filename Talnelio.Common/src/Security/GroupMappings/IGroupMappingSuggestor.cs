/*
 * Same shape as the entity suggestor, except that it is fed groups with a display name and
 * suggests groups for a SecurityEntity.
 */
using System.Collections.Generic;

namespace Talnelio.Common.Security.GroupMappings
{
    #pragma warning disable 1591
    public interface IGroupMappingSuggestor
    {
        void AddEntity(Group group, string displayName);

        IEnumerable<Group> GetSuggestions(SecurityEntity entity);

        string Title { get; }

        string Name { get; }

        int Priority { get; set; }
    }
    #pragma warning restore 1591
}
