/*
 * Combines the registered IGroupMappingSuggestor instances into one ordered chain. The constructor
 * resolves them from the container, renumbers the ones named in the options setting, and sorts
 * them by ascending Priority. AddEntity passes each group to all of them, and GetSuggestions
 * returns the first non-empty answer in that order.
 */
using System.Collections.Generic;
using Talnelio.Common.Security;
using System.Linq;
using Talnelio.Common.IoC;
using System.Collections.Concurrent;

namespace Talnelio.Common.Security.GroupMappings {

	public class GroupMappingSuggestor  {
		private readonly List<IGroupMappingSuggestor> suggestors;

		public GroupMappingSuggestor() {
			suggestors = new List<IGroupMappingSuggestor>(Container.Current.ResolveAll<IGroupMappingSuggestor>());
			var value = Options.OptionGroupMappingSuggestors;
			if (!string.IsNullOrEmpty(value)) {
				var names = value.Split(';', ',');
				for (int i = 0; i < names.Count(); i++) {
					if (suggestors.Any(s => s.Name == names[i])) {
						// The list position becomes the priority, so "a;b" gives a priority 1 and
						// b priority 2. Suggestors not named keep their own Priority, and a
						// repeated name takes its last position.
						suggestors.First(s => s.Name == names[i]).Priority = i + 1; // 1st priority is 1
					}
				}
			}
			suggestors.Sort((a, b) => a.Priority.CompareTo(b.Priority));
		}

		public void AddEntity(Group group, string displayName) {
			suggestors.ForEach(s => s.AddEntity(group, displayName));
		}

		public IEnumerable<Group> GetSuggestions(SecurityEntity entity) {
			foreach (var suggestor in suggestors) {
				var groups = suggestor.GetSuggestions(entity);
				if (groups != null && groups.Any()) {
					return groups;
				}
			}
			// Returns null, not an empty sequence, when no suggestor finds groups.
			return null;
		}
	}
}
