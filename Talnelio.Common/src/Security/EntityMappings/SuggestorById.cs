/*
 * Indexes security entities by their Uid so that an entity can later be matched with previously
 * added entities that share the same Uid. Callers fill the index through AddEntity, then
 * GetSuggestions reads it. The dictionary is the only state the two methods share. The default
 * string comparer makes keys exact and case-sensitive.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace Talnelio.Common.Security.EntityMappings
{
    public class SuggestorById : IEntityMappingSuggestor
    {
        private int priority;

        private readonly Dictionary<string, SecurityEntityCollection> mapByNameToDisplay = new Dictionary<string, SecurityEntityCollection>();

        public SuggestorById()
        {
            Priority = 1;
        }

        public void AddEntity(SecurityEntity entity)
        {
            string login = entity.Uid;

            if (login == null)
            {
                return;
            }

            // Plain groups are left out of the index, so they never come back as suggestions,
            // while ADGroup instances are kept.
            if (entity is Group && !(entity is ADGroup))
            {
                return;
            }

            if (!mapByNameToDisplay.ContainsKey(entity.Uid))
            {
                // Each Uid gets one collection on first sight, and later entities with that Uid
                // are appended to it.
                mapByNameToDisplay[entity.Uid] = new SecurityEntityCollection(1);
            }

            mapByNameToDisplay[entity.Uid].Add(entity);
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        {
            if (entity.Uid == null)
            {
                yield break;
            }

            // An unknown Uid yields an empty sequence rather than an error.
            if (!mapByNameToDisplay.TryGetValue(entity.Uid, out var collection))
            {
                yield break;
            }

            foreach (var securityEntity in collection)
            {
                yield return securityEntity;
            }
        }

        public string Title => "Suggest by login";

        public string Name => "Suggester_By_UID";

        public int Priority
        {
            get => priority;
            set => priority = value;
        }
    }
}
