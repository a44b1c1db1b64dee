/*
 * Gathers every IEntityMappingSuggestor registered in the IoC container and orders them by
 * priority. Each added entity is passed to all of them, and a lookup returns the result of the
 * first one that finds anything. A suggestor named in Options.OptionEntityMappingSuggestors gets
 * its 1-based position in that list as its priority, replacing its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.Security.EntityMappings
{
    /// <summary>
    /// Предлагает объекты, которые близки по отношению к переданному объекту
    /// </summary>
    public class EntityMappingSuggestor
    {
        private readonly List<IEntityMappingSuggestor> _suggestors;

        /// <summary>
        /// создает новый объект EntityMappingSuggestor и инициализирует все вспомогательные типы
        /// </summary>
        public EntityMappingSuggestor()
        {
            _suggestors = new List<IEntityMappingSuggestor>(Talnelio.Common.IoC.Container.Current.ResolveAll<IEntityMappingSuggestor>());
            var suggestorsString = Options.OptionEntityMappingSuggestors;

            if (!string.IsNullOrEmpty(suggestorsString))
            {
                // Either separator may be used, so "SuggestorByEmail;SuggestorByDisplayName" gives
                // Email priority 1 and DisplayName priority 2.
                var values = suggestorsString.Split(new[] { ';', ',' });

                for (var i = 0; i < values.Count(); ++i)
                {
                    // Unknown names are skipped but still use up a position, so
                    // "X,SuggestorByEmail" gives Email priority 2.
                    if (!_suggestors.Any(s => s.Name == values[i])) continue;
                    _suggestors.First(s => s.Name == values[i]).Priority = i + 1;
                }
            }

            // Lower values are asked first; List.Sort is unstable, so equal priorities can come in
            // any order.
            _suggestors.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        }

        public void AddEntity(SecurityEntity entity)
        {
            // Every suggestor builds its own index, so entities must be added before suggestions
            // can be found for them.
            _suggestors.ForEach(s => s.AddEntity(entity));
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        {
            foreach (var suggestor in _suggestors)
            {
                var suggestions = suggestor.GetSuggestions(entity);
                if (suggestions == null) continue;
                // The first non-empty result wins and later suggestors are not asked; null rather
                // than an empty sequence means no suggestor matched.
                if (suggestions.Any()) return suggestions;
            }
            return null;
        }
    }
}
