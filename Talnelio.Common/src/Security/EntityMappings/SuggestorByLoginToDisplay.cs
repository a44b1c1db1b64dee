/*
 * Indexes entities under their lowercased display name and suggests matches for another entity
 * whose Name yields the same key. AddEntity builds the keys, and GetSuggestions must derive a key
 * from Name the same way to hit them. Both methods strip a leading "UpnUser:" so that prefixed and
 * unprefixed forms meet. GetSuggestions also drops a leading segment ending in any split
 * character, so that only the trailing part is compared.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace Talnelio.Common.Security.EntityMappings
{
    public class SuggestorByLoginToDisplay : IEntityMappingSuggestor
    {
        private int priority;

        private readonly Dictionary<string, SecurityEntityCollection> mapByNameToDisplay = new Dictionary<string, SecurityEntityCollection>();

        private readonly char[] charsToSplit = StringSplits.Slashes;

        public SuggestorByLoginToDisplay()
        {
            Priority = 10;
        }

        public void AddEntity(SecurityEntity entity)
        {
            string name = entity.DisplayName;

            // Entities without a display name cannot form a key and are skipped.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Substring(8) removes exactly the eight characters of "UpnUser:", so "UpnUser:Alpha"
            // is stored under "alpha".
            string key = name.StartsWith("UpnUser:") ? name.Substring(8).ToLower() : name.ToLower();

            if (!mapByNameToDisplay.ContainsKey(key))
            {
                mapByNameToDisplay[key] = new SecurityEntityCollection(1);
            }

            mapByNameToDisplay[key].Add(entity);
        }

        public IEnumerable<SecurityEntity> GetSuggestions(SecurityEntity entity)
        {
            if (entity.Name == null)
            {
                yield break;
            }

            // IndexOfAny finds the first split character and returns -1 when none is present,
            // which selects the branch below.
            int slashIndex = entity.Name.IndexOfAny(charsToSplit);

            string bykey;

            if (0 > slashIndex)
            {
                bykey = entity.Name.StartsWith("UpnUser:") ? entity.Name.Substring(8).ToLower() : entity.Name.ToLower();
            }
            else
            {
                // Everything after the first split character becomes the key, and the "UpnUser:"
                // prefix is not stripped on this path. For a split character at index 6, the key
                // starts at index 7.
                bykey = entity.Name.Substring(slashIndex + 1).ToLower();
            }

            if (!mapByNameToDisplay.TryGetValue(bykey, out var collection))
            {
                yield break;
            }

            foreach (var securityEntity in collection)
            {
                yield return securityEntity;
            }
        }

        public string Title => "Suggest by display name";

        public string Name => "Suggester_By_Name";

        public int Priority
        {
            get => priority;
            set => priority = value;
        }
    }
}
