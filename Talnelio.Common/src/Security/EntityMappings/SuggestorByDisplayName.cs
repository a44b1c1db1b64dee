/*
 * Indexes entities by display name, ignoring case under the invariant culture. A name of the form
 * "Last, First" is also indexed as "First Last", so a lookup by either spelling finds the entity.
 * The default priority is 5 unless the option string overrides it.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.Security.EntityMappings
{
    public class SuggestorByDisplayName : IEntityMappingSuggestor
    {
        private int _priority;

        /// <summary>
        /// The comparer lets "john smith" find an entity stored as "John Smith".
        /// </summary>
        private readonly Dictionary<string, SecurityEntityCollection> _byDisplayNames =
            new Dictionary<string, SecurityEntityCollection>(StringComparer.InvariantCultureIgnoreCase);

        public SuggestorByDisplayName()
        {
            Priority = 5;
        }

        public void AddEntity(SecurityEntity entity)
        {
            if (entity.DisplayName == null) return;
            if (!_byDisplayNames.ContainsKey(entity.DisplayName))
                _byDisplayNames[entity.DisplayName] = new SecurityEntityCollection(1);

            _byDisplayNames[entity.DisplayName].Add(entity);

            // Any exception here is swallowed, and the entity stays indexed under its original
            // name, which was added above.
            try
            {
                var names = entity.DisplayName.Split(',');
                // "Smith, John" splits into "Smith" and " John" and is stored again as "John
                // Smith". Only the first two parts are used, so "Smith, John, Jr" also gives "John
                // Smith". A name without a comma is stored once.
                if (names.Length < 2) return;

                var reversedName = names[1].Trim() + " " + names[0].Trim();
                if (!_byDisplayNames.ContainsKey(reversedName))
                    _byDisplayNames[reversedName] = new SecurityEntityCollection(1);
                _byDisplayNames[reversedName].Add(entity);
            }
            catch (Exception)
            {
            }
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        {
            // This is an iterator, so these checks run only when the result is enumerated. A
            // missing or unknown name yields an empty sequence, which makes the aggregator try the
            // next suggestor.
            if (entity.DisplayName == null) yield break;
            if (!_byDisplayNames.TryGetValue(entity.DisplayName, out SecurityEntityCollection objs)) yield break;

            foreach (var o in objs)
            {
                yield return o;
            }
        }

        public string Title => "Поиск по DisplayName";

        public string Name => nameof(SuggestorByDisplayName);

        public int Priority
        {
            get => _priority;
            set => _priority = value;
        }
    }
}
