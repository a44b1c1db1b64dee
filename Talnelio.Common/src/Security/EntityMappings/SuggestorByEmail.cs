/*
 * Indexes users by email and returns every user stored under the same address, skipping groups
 * entirely. The default priority is 6 unless the option string overrides it.
 */
using System.Collections.Generic;

namespace Talnelio.Common.Security.EntityMappings
{
    public class SuggestorByEmail : IEntityMappingSuggestor
    {
        private int _priority;

        private readonly Dictionary<string, SecurityEntityCollection> _byEmails =
            new Dictionary<string, SecurityEntityCollection>();

        public SuggestorByEmail()
        {
            Priority = 6;
        }

        public void AddEntity(SecurityEntity entity)
        {
            if (entity is Group) return;
            // Users with a null or empty email are not indexed.
            if (entity is User && string.IsNullOrEmpty((entity as User).Email)) return;

            if (!_byEmails.ContainsKey((entity as User).Email))
                _byEmails[(entity as User).Email] = new SecurityEntityCollection(1);

            // Users sharing an email accumulate in one collection, so a lookup can suggest several
            // of them.
            _byEmails[(entity as User).Email].Add(entity);
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        {
            if (entity is Group) yield break;
            // An empty email passes this check but is never found, because AddEntity never stores
            // an empty key for a user.
            if ((entity as User).Email == null) yield break;
            if (!_byEmails.TryGetValue((entity as User).Email, out SecurityEntityCollection objs)) yield break;

            foreach (var o in objs)
            {
                yield return o;
            }
        }

        public string Title => "Поиск по Email";

        public string Name => nameof(SuggestorByEmail);

        public int Priority
        {
            get => _priority;
            set => _priority = value;
        }
    }
}
