/*
 * Indexes groups by display name, ignoring case, and answers lookups by an entity's display name.
 * Each group is stored under its full display name. When that name starts with the given display
 * name, the group is also stored under the trimmed remainder. A lookup that misses the exact name
 * retries with Utils.GetValidGroupName.
 */
using System.Collections.Generic;
using System;
using Talnelio.Common.Security;
using System.Collections.Concurrent;

namespace Talnelio.Common.Security.GroupMappings {
	public class SuggestorByDisplayName : IGroupMappingSuggestor {
		private int priority;

		public string Title {
			get { return "Suggestor"; }
		}

		public string Name {
			get { return "suggestor"; }
		}

		public int Priority {
			get { return priority; }
			set { priority = value; }
		}

		private readonly Dictionary<string, GroupCollection> groupsByDisplayName = new Dictionary<string, GroupCollection>(StringComparer.InvariantCultureIgnoreCase);

		public SuggestorByDisplayName() {
			Priority = 5;
		}

		public void AddEntity(Group group, string displayName) {
			if (group.DisplayName == null) return;
			if (!groupsByDisplayName.ContainsKey(group.DisplayName)) groupsByDisplayName[group.DisplayName] = new GroupCollection(1);
			var groups = groupsByDisplayName[group.DisplayName];

			groups.Add(group);

			if (string.IsNullOrEmpty(displayName)) return;
			// This check is case-sensitive, unlike the dictionary. For example, group "Sales
			// Admins" added with displayName "Sales" is also stored under "Admins".
			if (!group.DisplayName.StartsWith(displayName)) return;
			string subGroupName = group.DisplayName.Substring(displayName.Length).Trim();
			if (!groupsByDisplayName.ContainsKey(subGroupName)) groupsByDisplayName[subGroupName] = new GroupCollection(1);
			groupsByDisplayName[subGroupName].Add(group);
		}

		public IEnumerable<Group> GetSuggestions(SecurityEntity entity) {
			// A null display name yields an empty sequence, so GroupMappingSuggestor moves on to
			// the next suggestor.
			if (entity.DisplayName == null) yield break;
			GroupCollection groups;
			if (groupsByDisplayName.TryGetValue(entity.DisplayName, out groups)) {
				foreach (Group group in groups) {
					yield return group;
				}
			} else {
				string validEntityDisplayName = Utils.GetValidGroupName(entity.DisplayName);
				if (groupsByDisplayName.TryGetValue(validEntityDisplayName, out groups)) {
					foreach (Group group in groups) {
						yield return group;
					}
				}
			}
		}
	}
}
