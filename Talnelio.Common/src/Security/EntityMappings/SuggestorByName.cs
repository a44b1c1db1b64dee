using System;
using System.Collections.Generic;

namespace Talnelio.Common.Security.EntityMappings
{
    /// <summary>
    /// Suggests the entities whose name (login) equals the given entity's name, case ignored.
    /// </summary>
    public class SuggestorByName : IEntityMappingSuggestor
    {
        private int _priority;

        private readonly Dictionary<string, SecurityEntityCollection> _byNames =
            new Dictionary<string, SecurityEntityCollection>(StringComparer.OrdinalIgnoreCase);

        public SuggestorByName()
        {
            Priority = 2;
        }

        public void AddEntity(SecurityEntity entity)
        {
            if (string.IsNullOrEmpty(entity.Name)) return;
            if (!_byNames.ContainsKey(entity.Name))
                _byNames[entity.Name] = new SecurityEntityCollection(1);

            _byNames[entity.Name].Add(entity);
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        {
            if (string.IsNullOrEmpty(entity.Name)) yield break;
            if (!_byNames.TryGetValue(entity.Name, out SecurityEntityCollection objs)) yield break;

            foreach (var o in objs)
            {
                yield return o;
            }
        }

        public string Title => "Suggest by name";

        public string Name => nameof(SuggestorByName);

        public int Priority
        {
            get => _priority;
            set => _priority = value;
        }
    }
}
