/*
 * Contract for a suggestor that is fed SecurityEntity objects through AddEntity and returns
 * candidate entities for a given one; Title, Name and a settable Priority describe it.
 */
using System.Collections.Generic;
using Talnelio.Common.Security.EntityMappings;

namespace Talnelio.Common.Security.EntityMappings
{
    #pragma warning disable 1591
    public interface IEntityMappingSuggestor
    {
        void AddEntity(SecurityEntity entity);

        IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity);

        string Title { get; }

        string Name { get; }

        int Priority { get; set; }
    }
    #pragma warning restore 1591
}
